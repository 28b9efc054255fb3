/*
 * Closes the assigned LayoutWindow when the Button on this GameObject is clicked. The listener is
 * added in Start and removed in OnDestroy; a missing Button or window only logs an error.
 */
using UnityEngine;
using UnityEngine.UI;

public class CloseWindowButton : MonoBehaviour
{
	[Header("References")]
	public LayoutWindow window;

	[Header("Components")]
	private Button button;

	private void Awake()
	{
		button = GetComponent<Button>();
		if (button == null)
		{
			Debug.LogError("CloseWindowButton: Button 컴포넌트 없음");
		}
	}

	private void Start()
	{
		if (button != null)
		{
			button.onClick.AddListener(OnButtonClick);
		}
	}

	private void OnDestroy()
	{
		if (button != null)
		{
			button.onClick.RemoveListener(OnButtonClick);
		}
	}

	private void OnButtonClick()
	{
		if (window == null)
		{
			Debug.LogError("CloseWindowButton: LayoutWindow 참조 없음");
		}
		else
		{
			window.Close();
		}
	}
}
