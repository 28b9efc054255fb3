using System.Collections;
using System;
using UnityEngine;

public class ScreenSizeManager : Singleton<ScreenSizeManager>
{
    [Header("Runtime State")]
    public ScreenSize currentScreenSize = ScreenSize.NULL;
    
    // 화면 크기 프리셋 (각 프리셋에 맞는 해상도 등을 조정)
    public void SetPresetLayout(ScreenSize size, bool force = false)
    {
        // 같은 요청을 반복하면 이미 만들어진 레이아웃을 다시 계산하지 않는다.
        ScreenSize targetSize = NormalizeSize(size);
        // force re-applies the current preset anyway.
        if (!force && currentScreenSize == targetSize)
        {
            return;
        }

        // Stored before the resolution lookup, so an unknown preset still becomes current even
        // though nothing is applied.
        currentScreenSize = targetSize;
        int width;
        int height;

        // 해상도를 알 수 있는 프리셋만 적용한다.
        if (!TryGetResolution(targetSize, out width, out height))
        {
            return;
        }

        // false requests windowed mode.
        Screen.SetResolution(width, height, false);
        // Listeners are told before the new resolution takes effect; the layout catches up a frame
        // later.
        OnScreenSizeChanged?.Invoke(targetSize);
        StartCoroutine(RefreshLayout());
    }

    // 설정이 없으면 시작 화면 크기를 기본값으로 사용한다.
    private static ScreenSize NormalizeSize(ScreenSize size)
    {
        if (size != ScreenSize.NULL)
        {
            return size;
        }

        return ScreenSize.Default;
    }

    // 화면 크기 프리셋별 해상도 지정
    private static bool TryGetResolution(ScreenSize size, out int width, out int height)
    {
        switch (size)
        {
            case ScreenSize.Default:
                // Half the monitor resolution with integer division: 1366x768 gives 683x384.
                width = Screen.currentResolution.width / 2;
                height = Screen.currentResolution.height / 2;
                return true;
            case ScreenSize.FIT:
                width = Screen.currentResolution.width;
                height = Screen.currentResolution.height;
                return true;
            default:
                Debug.LogWarning($"알 수 없는 화면 크기 프리셋: {size}");
                width = 0;
                height = 0;
                return false;
        }
    }

    // 한 프레임 넘긴 뒤 레이아웃 동기화
    private IEnumerator RefreshLayout()
    {
        // Screen.SetResolution takes effect after the current frame, so the layout is rebuilt one
        // frame later.
        yield return null;

        Canvas.ForceUpdateCanvases();
        DockRoot.instance.UpdateLayout();
    }

    public event Action<ScreenSize> OnScreenSizeChanged;
}
