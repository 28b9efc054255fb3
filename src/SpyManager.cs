/*
 * Accumulates a shared log of sender-tagged messages and broadcasts the whole log text through
 * TextChanged after each change. Before adding its red entry, Warn makes sure a Spy window exists,
 * either spawning one through WindowFactory or bringing the open one to the front.
 */
using System;
using System.Text;
using UnityEngine;

/// <summary>
/// 로그 데이터 관리 클래스
/// 메시지를 누적 저장하고 외부에 이벤트로 전달함.
/// 로그 문자열 포맷팅 및 중앙 집중식 관리.
/// 발신자 정보 자동 첨부.
/// </summary>
public class SpyManager : Singleton<SpyManager>
{
    [Header("Runtime State")]
    private readonly StringBuilder logBuilder = new StringBuilder(1024);

    [Header("References")]
    public GameObject windowPrefab;

    /// <summary>
    /// Subscribers receive the full accumulated text each time, not only the new entry.
    /// </summary>
    public event Action<string> TextChanged;

    public void Send(string sender, string message, params object[] args)
    {
        AppendEntry(sender, message, args);
        NotifyTextChanged();
    }

    public void Warn(string sender, string message, params object[] args)
    {
        OpenSpyWindow();

        // Spy 창이 열린 상태에서 진행
        AppendEntry(sender, $"<color=red>{message}</color>", args);
        NotifyTextChanged();
    }

    public string CurrentText => logBuilder.ToString();

    public void Clear()
    {
        // An already empty log skips the event.
        if (logBuilder.Length == 0)
        {
            return;
        }

        logBuilder.Clear();
        NotifyTextChanged();
    }

    /// <summary>
    /// 기존에 열려 있던 창에도 현재 로그를 즉시 동기화한다.
    /// </summary>
    public void ApplyToWindow()
    {
        NotifyTextChanged();
    }

    /// <summary>
    /// Each entry is a bracketed sender line, the message line and a blank line: Send("CAN", "id
    /// {0}", 5) appends "[CAN]", "id 5" and an empty line. A null or whitespace sender becomes
    /// "Unknown", and an empty message leaves only the header.
    /// </summary>
    private void AppendEntry(string sender, string message, object[] args)
    {
        string safeSender = string.IsNullOrWhiteSpace(sender) ? "Unknown" : sender;
        string formatted = FormatMessage(message, args);

        logBuilder.Append('[').Append(safeSender).AppendLine("]");
        if (!string.IsNullOrEmpty(formatted))
        {
            logBuilder.AppendLine(formatted);
        }
        logBuilder.AppendLine();
    }

    private void NotifyTextChanged()
    {
        TextChanged?.Invoke(CurrentText);
    }

    private static string FormatMessage(string message, object[] args)
    {
        if (string.IsNullOrEmpty(message))
        {
            return string.Empty;
        }

        if (args == null || args.Length == 0)
        {
            return message;
        }

        try
        {
            // If the placeholders do not fit the arguments, as with "id {1}" and a single argument
            // 5, the result is "id {1} | Args: 5".
            return string.Format(message, args);
        }
        catch (FormatException)
        {
            // 포맷 인자가 맞지 않아도 원본 데이터를 유실하지 않도록 연결 출력으로 fallback
            return message + " | Args: " + string.Join(", ", args);
        }
    }

    private void OpenSpyWindow()
    {
        // 스팸 방지
        if (SpyWindow.instance != null)
        {
            SpyWindow.instance.GetComponent<LayoutWindow>()?.BringToFront();
            return;
        }

        // 창 생성
        LayoutWindow window;

        if(windowPrefab == null)
        {
            Debug.LogError("SpyManager: Window prefab reference is not set.");
            return;
        }

        GameObject windowObj = WindowFactory.instance.SpawnPrefab(windowPrefab);
        window = windowObj.GetComponent<LayoutWindow>();
        
        if (window == null)
        {
            Debug.LogError("SpyManager: LayoutWindow 컴포넌트 없음");
            return;
        }

        window.Initialize("Spy Window", WindowType.None, WindowMode.Index);
    }
}
