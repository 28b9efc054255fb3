/*
 * Abstract base for UI buttons that each run one CANManager command. Awake subscribes to the
 * sibling Button's click and OnDestroy unsubscribes. A click runs the subclass's ExecuteAction
 * only when CANManager.instance exists, and each of the three subclasses forwards to a single
 * CANManager call.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public abstract class CANActionButtonBase : MonoBehaviour
{
    [Header("Components")]
    private Button actionButton;

    protected abstract void ExecuteAction();

    /// <summary>
    /// Subclasses that override Awake or OnDestroy must call the base version, or the click
    /// listener is never added or never removed.
    /// </summary>
    protected virtual void Awake()
    {
        actionButton = GetComponent<Button>();

        // RequireComponent adds a Button when this component is attached in the editor, so this
        // branch only logs and returns without subscribing anything.
        if (actionButton == null)
        {
            Debug.LogError($"{GetType().Name}: Button 컴포넌트 없음");
            return;
        }

        actionButton.onClick.AddListener(OnClickButton);
    }

    protected virtual void OnDestroy()
    {
        if (actionButton != null)
        {
            actionButton.onClick.RemoveListener(OnClickButton);
        }
    }

    private void OnClickButton()
    {
        // Checked here so ExecuteAction overrides can dereference CANManager.instance without a
        // null check of their own.
        if (CANManager.instance == null)
        {
            Debug.LogWarning($"{GetType().Name}: CANManager 인스턴스가 준비되지 않았습니다.");
            return;
        }

        ExecuteAction();
    }
}

public class ZeroSetButton : CANActionButtonBase
{
    protected override void ExecuteAction()
    {
        CANManager.instance.ResetCalibration();
    }
}

public class SystemBiasButton : CANActionButtonBase
{
    protected override void ExecuteAction()
    {
        CANManager.instance.SystemBias();
    }
}

public class RestartButton : CANActionButtonBase
{
    protected override void ExecuteAction()
    {
        CANManager.instance.Restart();
    }
}
