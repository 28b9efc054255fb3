/*
 * Quits the application when the Button on the same GameObject is clicked, adding the listener in
 * Awake and removing it in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExitButton : MonoBehaviour
{
    [Header("Components")]
    private Button button;

    private void Awake()
    {
        button = GetComponent<Button>();
        
        if (button == null)
        {
            Debug.LogError("ExitButton: Button 컴포넌트 없음");
        }
        
        button.onClick.AddListener(OnButtonClick);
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
        // In the Editor's play mode this has no effect; only a built player quits.
        Application.Quit();
    }
}
