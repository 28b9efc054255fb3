/*
 * Base class for windows. Awake finds the child title bar and close button and links them back to
 * this window. Initialize sets the shown name and the save fields, and a pointer press raises the
 * floating container to the front. Close removes the window from DockRoot when one exists,
 * destroys any floating container, then destroys the window itself.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class LayoutWindow : MonoBehaviour, IPointerDownHandler
{
	[Header("Parent UI References")]
	public string windowName;

	public TextMeshProUGUI nameText;

	[Header("Parent Components")]
	public WindowTitleBar titleBar;

	public CloseWindowButton closeButton;

	[Header("Parent State")]
	public FloatingWindow currentFloating;

	/// <summary>
	/// Initialize overwrites this with its targetID argument, which defaults to 0.
	/// </summary>
	public uint targetId = 1u;

	[Header("Save Data")]
	public WindowType windowType;

	public WindowMode windowMode = WindowMode.Index;

	public Vector2 undockedSize = new Vector2(300f, 300f);

	protected virtual void Awake()
	{
		titleBar = GetComponentInChildren<WindowTitleBar>();
		closeButton = GetComponentInChildren<CloseWindowButton>();
		if (titleBar == null || closeButton == null)
		{
			Debug.LogError("WindowTitleBar 또는 CloseWindowButton 컴포넌트 없음");
			return;
		}
		titleBar.window = this;
		closeButton.window = this;
	}

	public virtual void Initialize(string windowName, WindowType windowType, WindowMode windowMode = WindowMode.Index, uint targetID = 0u)
	{
		this.windowName = windowName;
		nameText.text = windowName;
		targetId = targetID;
		this.windowType = windowType;
		this.windowMode = windowMode;
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		BringToFront();
	}

	public void BringToFront()
	{
		if (currentFloating != null)
		{
			currentFloating.transform.SetAsLastSibling();
		}
	}

	public void Close()
	{
		if (DockRoot.instance != null)
		{
			DockRoot.instance.TryRemoveDockedWindow(this);
		}
		currentFloating?.DestroyWindow();
		Destroy(gameObject);
	}
}
