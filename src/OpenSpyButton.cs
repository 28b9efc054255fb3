/*
 * Opens a single spy window when the attached button is clicked. The handler refuses if a
 * SpyWindow instance is already registered, then spawns the assigned prefab through WindowFactory
 * and initializes its LayoutWindow with a title and WindowType.None. Every failure path logs and
 * returns without opening anything.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// SpyWindow를 생성하는 버튼.
/// 버튼 클릭 이벤트에 OnClickOpenSpyWindow를 등록한다.
/// WindowFactory를 통해 창을 생성한다.
/// </summary>
public class OpenSpyButton : MonoBehaviour
{
    [Header("References")]
    public GameObject windowPrefab;

    [Header("Components")]
    [SerializeField] private Button openButton;

    private void Awake()
    {
        // References are resolved before the listener is attached, so a Button found through
        // GetComponent is the one that gets subscribed.
        ResolveReferences();

        if (openButton != null)
            openButton.onClick.AddListener(OnClickOpenSpyWindow);
    }

    private void OnDestroy()
    {
        // Removes the handler added in Awake; the null check matches Awake for the case where no
        // Button could be found.
        if (openButton != null)
            openButton.onClick.RemoveListener(OnClickOpenSpyWindow);
    }

    private void ResolveReferences()
    {
        if (openButton == null)
        {
            Debug.LogWarning("OpenSpyButton: Button 컴포넌트 참조가 누락되었습니다. 같은 GameObject에서 자동으로 참조를 시도합니다.", this);
            openButton = GetComponent<Button>();
        }
    }

    private void OnClickOpenSpyWindow()
    {
        // SpyWindow.instance is set in SpyWindow's own Awake and cleared in its OnDestroy, so a
        // window opened by an earlier click blocks a second one until that window is destroyed.
        if (SpyWindow.instance != null)
        {
            Debug.LogWarning($"{nameof(SpyWindow)} 인스턴스가 이미 열려 있습니다.");
            SpyManager.instance?.Warn("OpenSpyButton", $"{nameof(SpyWindow)}가 이미 열려 있습니다.");
            return;
        }

        if (windowPrefab == null)
        {
            Debug.LogError("OpenSpyButton: Window 프리팹 참조 없음");
            return;
        }

        if (WindowFactory.instance == null)
        {
            Debug.LogError("OpenSpyButton: WindowFactory 인스턴스 없음");
            return;
        }

        GameObject window = WindowFactory.instance.SpawnPrefab(windowPrefab);
        if (window == null)
        {
            Debug.LogError("OpenSpyButton: Spy 창 생성 실패");
            return;
        }

        LayoutWindow layoutWindow = window.GetComponent<LayoutWindow>();
        if (layoutWindow == null)
        {
            Debug.LogError("OpenSpyButton: LayoutWindow 컴포넌트 없음");
            return;
        }

        // 기본 창 설정 적용
        layoutWindow.Initialize("Spy Window", WindowType.None);
    }
}
