/*
 * Root settings window whose two buttons each open a child settings window. A click first checks
 * that child type's static instance so that only one of each is open. OpenChildWindow then spawns
 * the prefab through WindowFactory, confirms it carries the expected LayoutWindow subtype, and
 * initializes it with a title and WindowType.None. The root window keeps itself to a single
 * instance in the same way.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 설정 루트 창. 설정 종류에 따라 하위 전용 창을 생성하는 역할을 담당한다.
/// </summary>
public class SettingsWindow : LayoutWindow
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy; a second copy spawned while one exists destroys
    /// itself.
    /// </summary>
    public static SettingsWindow instance;

    [Header("Buttons")]
    [SerializeField] private Button programSettingsButton;
    [SerializeField] private Button connectionSettingsButton;

    [Header("Prefabs")]
    [SerializeField] private GameObject programSettingsWindowPrefab;
    [SerializeField] private GameObject connectionSettingsWindowPrefab;

    protected override void Awake()
    {
        base.Awake();
        if (!TryRegisterInstance())
            return;

        BindUiEvents();
    }

    private void OnDestroy()
    {
        UnbindUiEvents();

        if (instance == this)
            instance = null;
    }

    private bool TryRegisterInstance()
    {
        if (instance != null && instance != this)
        {
            Debug.LogError($"{nameof(SettingsWindow)} 인스턴스가 이미 존재합니다.");
            Destroy(gameObject);
            return false;
        }

        instance = this;
        return true;
    }

    private void BindUiEvents()
    {
        // A missing button reference is logged and that button is left without a handler; the
        // other button is still bound.
        if (programSettingsButton != null)
            programSettingsButton.onClick.AddListener(OnClickProgramSettings);
        else
            Debug.LogError($"{nameof(SettingsWindow)}: {nameof(programSettingsButton)} 참조 없음", this);

        if (connectionSettingsButton != null)
            connectionSettingsButton.onClick.AddListener(OnClickConnectionSettings);
        else
            Debug.LogError($"{nameof(SettingsWindow)}: {nameof(connectionSettingsButton)} 참조 없음", this);
    }

    private void UnbindUiEvents()
    {
        if (programSettingsButton != null)
            programSettingsButton.onClick.RemoveListener(OnClickProgramSettings);

        if (connectionSettingsButton != null)
            connectionSettingsButton.onClick.RemoveListener(OnClickConnectionSettings);
    }

    private void OnClickProgramSettings()
    {
        if (ProgramSettingsWindow.instance != null)
        {
            Debug.LogWarning($"{nameof(ProgramSettingsWindow)} 인스턴스가 이미 열려 있습니다.");
            // Besides the console warning, the message is passed to SpyManager.Warn under the tag
            // "OpenSettingsButton" when a SpyManager exists.
            SpyManager.instance?.Warn("OpenSettingsButton", $"{nameof(ProgramSettingsWindow)}가 이미 열려 있습니다.");
            return;
        }

        OpenChildWindow<ProgramSettingsWindow>(programSettingsWindowPrefab, "Program Settings");
    }

    private void OnClickConnectionSettings()
    {
        if (ConnectionSettingsWindow.instance != null)
        {
            Debug.LogWarning($"{nameof(ConnectionSettingsWindow)} 인스턴스가 이미 열려 있습니다.");
            SpyManager.instance?.Warn("OpenSettingsButton", $"{nameof(ConnectionSettingsWindow)}가 이미 열려 있습니다.");
            return;
        }

        OpenChildWindow<ConnectionSettingsWindow>(connectionSettingsWindowPrefab, "Connection Settings");
    }

    /// <summary>
    /// Generic over the window type so that one routine serves both children. The type parameter
    /// only selects the component that is checked and initialized; the prefab decides what is
    /// actually spawned.
    /// </summary>
    private void OpenChildWindow<TWindow>(GameObject windowPrefab, string windowTitle) where TWindow : LayoutWindow
    {
        if (windowPrefab == null)
        {
            Debug.LogError($"{nameof(SettingsWindow)}: {typeof(TWindow).Name} 프리팹 참조 없음", this);
            return;
        }

        if (WindowFactory.instance == null)
        {
            Debug.LogError($"{nameof(SettingsWindow)}: {nameof(WindowFactory)} 인스턴스가 없습니다.", this);
            return;
        }

        GameObject window = WindowFactory.instance.SpawnPrefab(windowPrefab);

        // Initialize is reached only after this check confirms that the spawned object has the
        // requested component.
        if (window.GetComponent<TWindow>() == null)
        {
            Debug.LogError($"{nameof(SettingsWindow)}: {windowPrefab.name} 프리팹에 {typeof(TWindow).Name} 컴포넌트가 없습니다.", this);
            return;
        }

        // 기본 창 설정 적용
        window.GetComponent<TWindow>().Initialize(windowTitle, WindowType.None);
    }
}
