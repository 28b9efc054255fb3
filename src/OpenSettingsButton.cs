/*
 * Opens at most one settings window per click. The listener is added in Awake and removed in
 * OnDestroy. Each click checks that no SettingsWindow is open and that a prefab and WindowFactory
 * exist, then spawns the prefab through the factory and initializes its SettingsWindow component.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

public class OpenSettingsButton : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private GameObject settingsWindowPrefab;

    [Header("Components")]
    [SerializeField] private Button openSettingsButton;

    private void Awake()
    {
        BindUiEvents();
    }

    private void OnDestroy()
    {
        UnbindUiEvents();
    }

    private void BindUiEvents()
    {
        if(openSettingsButton == null)
        {
            Debug.LogError("OpenSettingsButton: Button 컴포넌트 참조 없음", this);
            return;
        }

        openSettingsButton.onClick.AddListener(OnClickOpenSettings);
    }

    private void UnbindUiEvents()
    {
        if(openSettingsButton != null)
        {
            openSettingsButton.onClick.RemoveListener(OnClickOpenSettings);
        }
    }

    private void OnClickOpenSettings()
    {
        // Relies on SettingsWindow.instance being set while a window is open, so repeated clicks
        // warn instead of stacking windows.
        if(SettingsWindow.instance != null)
        {
            Debug.LogWarning("SettingsWindow 인스턴스가 이미 열려 있습니다.");
            SpyManager.instance?.Warn("OpenSettingsButton", "SettingsWindow가 이미 열려 있습니다.");
            return;
        }

        if(settingsWindowPrefab == null)
        {
            Debug.LogError("OpenSettingsButton: SettingsWindow 프리팹 참조 없음", this);
            return;
        }

        if(WindowFactory.instance == null)
        {
            Debug.LogError("OpenSettingsButton: WindowFactory 인스턴스가 없습니다.", this);
            return;
        }

        SettingsWindow settingsWindow = WindowFactory.instance.SpawnPrefab(settingsWindowPrefab).GetComponent<SettingsWindow>();

        if(settingsWindow == null)
        {
            Debug.LogError("OpenSettingsButton: 프리팹에 SettingsWindow 컴포넌트가 없습니다.", this);
            return;
        }

        // Runs only after the component check, so the window is initialized with the "Settings"
        // title once it is known to exist.
        settingsWindow.Initialize("Settings", WindowType.None, WindowMode.Index, 0u);
    }
}
