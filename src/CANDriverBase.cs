using System.Threading;
using UnityEngine;

/// <summary>
/// CAN 드라이버 구현체의 수신/큐 중복을 제거한 공통 베이스.
///
/// 수신 스레드는 구현체에서 읽은 프레임을 큐에 넣고,
/// Unity 메인 스레드는 TryReceive()로 프레임을 꺼낸다.
/// </summary>
public abstract class CANDriverBase : ICANDriver
{
    private readonly ThreadSafeQueue<CANFrame> receiveQueue =
        new ThreadSafeQueue<CANFrame>();

    private Thread receiveThread;
    private bool isRunning;
    private volatile bool isReading;    // 스레드가 DLL 호출 중일 때 true
    private volatile bool isPaused;    // 수신이 일시정지된 동안 true

    /// <summary>CAN FD 모드를 지원하는지 여부.</summary>
    public abstract bool SupportsFdMode { get; }

    //---Method---------------------------------------------------------------
    // 실제 드라이버가 데이터를 전송할 때 호출하는 공통 함수의 서명입니다.
    // 주요 인자: id(기준 CAN ID), dlc(data byte 개수), data(길이가 충분한 전송 데이터 배열), log(송신 로그 출력 여부).
    public abstract void Send(uint id, byte dlc, byte[] data, bool log = true);

    public bool IsRunning => isRunning;

    //---Method---------------------------------------------------------------
    // 애플리케이션 시작 시 드라이버 구현체를 초기화하고 수신 스레드를 시작하는 공통 진입점입니다.
    // 주요 인자: useFdMode(true이면 CAN FD 초기화 사용).
    public bool Initialize(bool useFdMode)
    {
        // 구현체 드라이버 초기화 실패 시 수신 스레드를 시작하지 않음.
        if (!InitializeDriver(useFdMode))
            return false;

        isRunning = true;
        // The receive thread starts paused, so no frames are queued until Resume.
        isPaused = true; // 초기화 완료 후 상태는 일시정지

        receiveThread = new Thread(ReceiveLoop)
        {
            IsBackground = true
        };
        receiveThread.Start();

        return true;
    }

    /// <summary>
    /// 메인 스레드가 Unity 오브젝트를 건드리지 않고 CAN 프레임을 꺼낸다.
    /// </summary>
    public bool TryReceive(out CANFrame frame)
    {
        // This never blocks and returns false when the queue is empty.
        return receiveQueue.TryDequeue(out frame);
    }

    /// <summary>
    /// 드라이버 종료.
    /// </summary>
    public void Shutdown()
    {
        isRunning = false;
        // This runs before Join so an implementation can release a blocked read. Otherwise Join
        // could wait on it indefinitely.
        BeforeJoinReceiveThread();

        if (receiveThread != null && receiveThread.IsAlive)
            receiveThread.Join();

        // The queue is cleared only after the thread has stopped, so no late frame can be
        // enqueued. Driver handles are released last.
        receiveQueue.Clear();
        ShutdownDriver();
    }

    /// <summary>
    /// 다른 기능이 독점 제어(예: LED Blink) 중일 때 호출.
    /// </summary>
    public void Pause()
    {
        // isPaused is set before waiting so the loop does not start another read. This must not be
        // called from the receive thread, which would spin forever on its own isReading.
        isPaused = true;
        // Full fence: the loop raises isReading before it checks isPaused, and this reads
        // isReading only after isPaused is visible, so one of the two always sees the other.
        Thread.MemoryBarrier();
        // 수신 스레드가 DLL 호출을 마칠 때까지 대기
        while (isReading)
        {
            Thread.Sleep(0);
        }
    }

    public void Resume()
    {
        isPaused = false;
    }

    /// <summary>수신 큐를 비운다.</summary>
    public void ClearBuffer()
    {
        receiveQueue.Clear();
    }

    //---Method---------------------------------------------------------------
    // 특정 드라이버 구현체의 종료 처리 단계입니다.
    // CANDriverBase.Shutdown()가 수신 스레드를 중지/join한 뒤 호출되므로 target 드라이버는 구현체별 핸들 해제만 담당합니다.
    protected virtual void ShutdownDriver() { }

    //---Method---------------------------------------------------------------
    // Shutdown()에서 수신 스레드를 join하기 전에 한 번 호출되는 단계입니다.
    // 블로킹된 수신 호출을 깨우는 등 구현체별 준비를 할 수 있습니다.
    protected virtual void BeforeJoinReceiveThread() { }

    //---Method---------------------------------------------------------------
    // 구현체별 드라이버 초기화를 수행합니다.
    // Initialize(bool useFdMode) 단계에서 호출됩니다
    // 인자: useFdMode(초기화 시 Fd 모드 사용 여부(네이티브 DLL)).
    protected abstract bool InitializeDriver(bool useFdMode);

    /// <summary>
    /// 드라이버별 수신 결과의 백그라운드 전용 계약을 구분하기 위한 상태값.
    /// Unity/메인 스레드 API 접근은 수신 스레드에서 금지된다.
    /// </summary>
    protected enum ReadLoopResult
    {
        Success,
        Idle,
        Retry
    }

    /// <summary>
    /// Unity/메인 스레드 API 접근은 수신 스레드에서 금지된다.
    /// </summary>
    protected abstract ReadLoopResult TryReadFrameCore(out CANFrame frame);

    //---Method---------------------------------------------------------------
    // CAN 수신 스레드 루프입니다.
    // 성공/대기/재시도 결과를 백그라운드에서만 처리하되, Unity/메인 스레드 API 접근은 금지됩니다.
    private void ReceiveLoop()
    {
        while (isRunning)
        {
            // Raised before the pause check, so a Pause that follows the check waits for this read.
            isReading = true;
            Thread.MemoryBarrier();
            if (isPaused)
            {
                isReading = false;
                Thread.Sleep(1);
                continue;
            }

            // Retry is the default, so an exception drops the frame and backs off 1 ms.
            var frame = default(CANFrame);
            ReadLoopResult result = ReadLoopResult.Retry;

            try
            {
                result = TryReadFrameCore(out frame);
            }
            catch (System.Exception exception)
            {
                Debug.LogError(
                    $"{GetType().Name} 수신 루프 예외: {exception}");
            }
            finally
            {
                // Cleared in finally so an exception in the read cannot leave Pause spinning.
                isReading = false;
            }

            switch (result)
            {
                case ReadLoopResult.Success:
                    receiveQueue.Enqueue(frame);
                    break;

                case ReadLoopResult.Idle:
                    // Idle only yields the thread, while Retry waits 1 ms.
                    Thread.Sleep(0);
                    break;

                case ReadLoopResult.Retry:
                    Thread.Sleep(1);
                    break;
            }
        }
    }
}
