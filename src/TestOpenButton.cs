/*
 * Opens a test layout window from a button: each click spawns the assigned prefab and initializes
 * it as a ContactPointList window in Thumb mode with target 0. Without a button reference no
 * listener is added.
 */
using UnityEngine;
using UnityEngine.UI;

public class TestOpenButton : MonoBehaviour
{
    [Header("References")]
    public GameObject windowPrefab;

    [Header("Components")]
    [SerializeField] private Button openButton;

    private void Awake()
    {
        // 버튼 참조 확인
        if (openButton == null)
        {
            Debug.LogError("TestOpenButton: Button 컴포넌트 참조 없음");
            return;
        }

        openButton.onClick.AddListener(OnClickOpenTestWindow);
    }

    private void OnClickOpenTestWindow()
    {
        // 버튼 클릭 시 테스트 윈도우 생성
        if(windowPrefab != null)
        {
            WindowFactory.instance
                .SpawnPrefab(windowPrefab)
                .GetComponent<LayoutWindow>().Initialize("Test Window", WindowType.ContactPointList, WindowMode.Thumb, 0);
        }
        else
        {
            Debug.LogError("TestOpenButton: Window 프리팹 참조 없음");
        }
    }
}
