/*
 * Receives CAN frames from a PCAN-based driver on every Update, turns them into per-sensor values
 * and publishes them, and sends command frames back over the bus. CANManager owns the driver and a
 * CANParser. ApplyConnectionSettings builds the driver, StartCAN initializes it, and a coroutine
 * sends startup commands. After that, Update drains received frames into OnReceive, which remaps
 * some IDs, asks the parser for a completed SensorData and raises OnSensorUpdated. CANParser keeps
 * a CAN mode per window, reassembles multi-frame readings in per-base-ID buffers such as
 * CAN20FrameBuffer, and subtracts a baseline averaged from the first five readings before scaling.
 * CANTransmitter writes single messages as CAN FD or classic frames, depending on the manager's
 * FDMode flag.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Peak.Can.Basic;

public static class CANModeExtensions
{
    /// <summary>
    /// Any mode other than None counts as operational; SetCANMode uses this to ignore requests for
    /// None.
    /// </summary>
    public static bool IsOperational(this CANMode mode)
    {
        return mode != CANMode.None;
    }

    public static string ToDisplayName(this CANMode mode)
    {
        switch (mode)
        {
            case CANMode.OneByte: return "One Byte";
            case CANMode.TwoByteTwoID: return "Two Byte / Two ID";
            case CANMode.TwoByteOneID: return "Two Byte / One ID";
            case CANMode.CAN20: return "CAN 2.0";
            case CANMode.None: return "None";
            // Values outside the named cases print as their byte value in two hex digits, e.g. a
            // raw value of 10 gives "Unknown (0x0A)".
            default: return $"Unknown (0x{(byte)mode:X2})";
        }
    }
}

/// <summary>
/// Singleton component that owns the active driver and the parser; CANTransmitter reaches it
/// through instance to read FDMode.
/// </summary>
public class CANManager : Singleton<CANManager>
{
    [Header("Core Components")]
    private ICANDriver canDriver;
    /// <summary>
    /// The parser lives as long as this component, so its mode table, buffers and baselines survive
    /// the driver re-creation done by ApplyConnectionSettings.
    /// </summary>
    private readonly CANParser parser = new CANParser();

    [Header("Connection Settings")]
    public CANFDSettings currentSettings;
    /// <summary>
    /// Requested FD mode. StartCAN turns it off when the driver cannot do FD, and nothing here
    /// turns it back on. CANTransmitter reads it per send to choose between FD and classic writes.
    /// </summary>
    public bool FDMode = true;


    [Header("Timing")]
    private const float InitializationCommandDelaySeconds = 0.002f;
    /// <summary>
    /// Blocking sleep used twice per mode switch in SetCANMode, so each real switch stalls the main
    /// thread for about 10 ms.
    /// </summary>
    private const int ModeSwitchDelayMilliseconds = 5;

    [Header("Runtime State")]
    private float currentTime = 0;

    // 전역 공유 상태
    public Dictionary<WindowMode, CANMode> CurrentMode => parser.CurrentMode;
    /// <summary>
    /// Raised on the main thread from OnReceive with the base ID and the SensorData instance kept
    /// for that ID; the same object is updated in place for every later reading of that sensor.
    /// </summary>
    public event System.Action<uint, SensorData> OnSensorUpdated;
    /// <summary>
    /// Static, so subscribers need no reference to the instance; raised only after a switch that
    /// actually changed the mode, and only once the driver has resumed.
    /// </summary>
    public static event System.Action<WindowMode, CANMode> OnCANModeChanged;
    protected override void Awake()
    {
        base.Awake();
        // Seeds the parser's mode table in Awake so frames can be parsed before InitializeCAN has
        // run.
        InitializeDefaultModes();
    }

    private void InitializeDefaultModes()
    {
        parser.SetMode(CANMode.TwoByteTwoID, WindowMode.Index);
        parser.SetMode(CANMode.TwoByteTwoID, WindowMode.Thumb);
        parser.SetMode(CANMode.TwoByteTwoID, WindowMode.ProtoType);
        parser.SetMode(CANMode.TwoByteTwoID, WindowMode.Gripper);
    }

    void Start()
    {
        // Subscription happens only if the selection manager already exists at Start; if it
        // appears later, preset add and remove events are not forwarded to the parser.
        if (IDSelectionManager.instance != null)
        {
            IDSelectionManager.instance.OnPresetAdded += OnPresetAdded;
            IDSelectionManager.instance.OnPresetRemoved += OnPresetRemoved;
        }
    }

    void OnDestroy()
    {
        // Mirrors Start so these handlers stop running once this component is destroyed.
        if (IDSelectionManager.instance != null)
        {
            IDSelectionManager.instance.OnPresetAdded -= OnPresetAdded;
            IDSelectionManager.instance.OnPresetRemoved -= OnPresetRemoved;
        }
    }

    private void OnPresetAdded(IDSelectionPresetData preset)
    {
        parser.AddPreset(preset);
    }

    private void OnPresetRemoved(IDSelectionPresetData preset)
    {
        // Drops every parser cache keyed by the preset's id, so the next frame for that id starts
        // with a fresh sensor object, buffer and baseline.
        parser.RemovePreset(preset);
    }
    #region CAN 통신 기능

    /// <summary>
    /// Rebuilds the connection from scratch: resolve settings, shut down any existing driver,
    /// create a new one and start it. RestartCoroutine calls this after its commands.
    /// </summary>
    public void ApplyConnectionSettings()
    {
        currentSettings = ResolveConnectionSettings();

        if (canDriver != null)
        {
            // The old driver is shut down before the new one is created, so the two never run at
            // the same time.
            canDriver.Shutdown();
            canDriver = null;
        }

        canDriver = CreateDriver(currentSettings);
        StartCAN();
    }

    /// <summary>
    /// Falls back to CANFDSettings.CreateDefault in two cases: the settings manager or its data is
    /// missing, or the selected preset fails validation, in which case the reason is logged.
    /// </summary>
    private CANFDSettings ResolveConnectionSettings()
    {
        if (SettingsManager.instance == null || SettingsManager.instance.connectionSettingsData == null)
        {
            Debug.Log("CAN 연결 설정이 준비되지 않아 기본 프리셋을 사용합니다.");
            return CreateDefaultSettings();
        }

        CANFDSettings selectedSettings;
        string invalidReason;

        if (SettingsManager.instance.connectionSettingsData.TryGetSelectedPreset(out selectedSettings, out invalidReason))
        {
            return selectedSettings;
        }

        Debug.Log("선택된 CAN FD 프리셋 값이 올바르지 않아 기본 설정으로 대체합니다. 사유: " + invalidReason);
        return CreateDefaultSettings();
    }

    private CANFDSettings CreateDefaultSettings()
    {
        return CANFDSettings.CreateDefault();
    }

    private ICANDriver CreateDriver(CANFDSettings connectionSettings)
    {
        // 향후 다른 드라이버가 추가되면 여기서 interchangeable 하게 교체 가능하다.
        return new PCANDriver(connectionSettings);
    }

    /// <summary>
    /// FD support is checked before Initialize so the driver is initialized in a mode it can
    /// handle. The command coroutine starts only after initialization succeeds; on failure the
    /// method logs and returns, leaving the new driver assigned.
    /// </summary>
    private void StartCAN()
    {
        if (canDriver == null)
        {
            Debug.LogError("CAN 드라이버 인스턴스를 생성하지 못했습니다.");
            return;
        }

        if (FDMode && !canDriver.SupportsFdMode)
        {
            Debug.LogWarning("선택한 CAN 드라이버는 FD 모드를 지원하지 않아 CAN 2.0 모드로 전환합니다.");
            // Because FDMode is a public field on the component, this downgrade also applies to
            // later ApplyConnectionSettings calls.
            FDMode = false;
        }

        if (!canDriver.Initialize(FDMode))
        {
            Debug.LogError("CAN 드라이버 초기화 실패");
            SpyManager.instance?.Warn("CANManager", "CAN 드라이버 초기화 실패");
            return;
        }

        Debug.Log("CAN 드라이버 초기화 성공");

        StartCoroutine(InitializeCAN());
    }

    /// <summary>
    /// Waits 20 ms, drops anything already queued, resumes reception, then sends one command to
    /// each of 0x321, 0x322 and 0x324, sets every window to TwoByteTwoID, and finishes with a
    /// second command to the same three IDs.
    /// </summary>
    private IEnumerator InitializeCAN()
    {
        yield return new WaitForSeconds(0.02f);
        canDriver.ClearBuffer();
        canDriver.Resume();

        // 각 센서 모드에 따라서 명령어 전송, 명령어는 CAN 장치에 따라 다를 수 있음
        SendCommand(0x321, 4, new byte[] { 0x40, 0x03, 0x04, 0x02 },true); // 모듈별 리셋
        yield return new WaitForSeconds(InitializationCommandDelaySeconds);
        SendCommand(0x322, 4, new byte[] { 0x50, 0x03, 0x04, 0x02 },true);
        yield return new WaitForSeconds(InitializationCommandDelaySeconds);
        SendCommand(0x324, 4, new byte[] { 0x70, 0x03, 0x04, 0x02 },true);
        yield return new WaitForSeconds(InitializationCommandDelaySeconds);


        // If a window's stored mode is already TwoByteTwoID, as it is right after Awake,
        // SetCANMode returns early for it without pausing the driver or resetting baselines. Only
        // windows set to another mode are actually switched.
        SetCANMode(CANMode.TwoByteTwoID, WindowMode.Index);
        SetCANMode(CANMode.TwoByteTwoID, WindowMode.Thumb);
        SetCANMode(CANMode.TwoByteTwoID, WindowMode.Gripper);
        SetCANMode(CANMode.TwoByteTwoID, WindowMode.ProtoType);

        SendCommand(0x321, 4, new byte[] { 0x40, 0x03, 0x03, 0x02 },true); // 디폴트 리셋
        yield return new WaitForSeconds(InitializationCommandDelaySeconds);
        SendCommand(0x322, 4, new byte[] { 0x50, 0x03, 0x03, 0x02 },true);
        yield return new WaitForSeconds(InitializationCommandDelaySeconds);
        SendCommand(0x324, 4, new byte[] { 0x70, 0x03, 0x03, 0x02 },true);
        yield return new WaitForSeconds(InitializationCommandDelaySeconds);
    }

    /// <summary>
    /// Polls the channel status every InitializationCommandDelaySeconds for up to 0.5 s (250
    /// nominal steps), resetting the channel while the bus-off bit is set. elapsed counts nominal
    /// waits, so real time exceeds 0.5 s when frames take longer than 2 ms.
    /// </summary>
    private IEnumerator WaitBusStable()
    {
        float timeout = 0.5f; // 최대 0.5초 대기
        float elapsed = 0f;

        while (elapsed < timeout)
        {
            if ((PCANBasic.GetStatus(PCANDriver.PCANChannel) & TPCANStatus.PCAN_ERROR_BUSOFF) == 0)
            {
                yield break; // BUSOFF가 해제됨 → 정상 통신 가능
            }

            PCANBasic.Reset(PCANDriver.PCANChannel); // 다시 set, 안정화되지 않음으로 판단되면
            yield return new WaitForSeconds(InitializationCommandDelaySeconds);
            elapsed += InitializationCommandDelaySeconds;
        }

        Debug.LogWarning("CAN bus stabilize timeout");
    }

    /// <summary>
    /// Waits up to 0.3 s in 5 ms steps (at most 60 checks) for the status to equal PCAN_ERROR_OK
    /// exactly. Unlike WaitBusStable, it never resets the channel and ends silently on timeout.
    /// </summary>
    private IEnumerator WaitBusQuiet()
    {
        float timeout = 0.3f;
        float elapsed = 0f;
        while (elapsed < timeout)
        {
            if (PCANBasic.GetStatus(PCANDriver.PCANChannel) == TPCANStatus.PCAN_ERROR_OK)
                yield break;
            yield return new WaitForSeconds(0.005f);
            elapsed += 0.005f;
        }
    }

    /// <summary>
    /// Frames that the parser rejects, or that only partly complete a reading, are dropped without
    /// raising OnSensorUpdated.
    /// </summary>
    public void OnReceive(CANFrame frame)
    {
        CANFrame normalizedFrame = frame;

        if ((normalizedFrame.Id >= 0x340 && normalizedFrame.Id <= 0x341)
            || (normalizedFrame.Id >= 0x350 && normalizedFrame.Id <= 0x351)
            || (normalizedFrame.Id >= 0x370 && normalizedFrame.Id <= 0x371))
        {
            // IDs in the three listed pairs are shifted down by 0x100 before parsing, e.g. 0x351
            // is parsed as 0x251; data and DLC are kept.
            normalizedFrame = new CANFrame(normalizedFrame.Id - 0x100, normalizedFrame.Data, normalizedFrame.Dlc);
        }

        uint baseId;
        SensorData sensorData;
        if (!parser.TryParse(normalizedFrame, out baseId, out sensorData))
        {
            return;
        }

        OnSensorUpdated?.Invoke(baseId, sensorData);
    }

    /// <summary>
    /// Logs to SpyManager only when log is true and the manager exists, and the same flag is passed
    /// on to the driver. A request made before any driver exists is logged as a warning and
    /// dropped.
    /// </summary>
    public void SendCommand(uint id, byte dlc, byte[] data, bool log = true)
    {
        if (canDriver == null)
        {
            Debug.LogWarning("CANManager: CAN 드라이버가 초기화되기 전에 전송이 요청되었습니다.");
            return;
        }

        // At most dlc bytes are logged, e.g. dlc 3 with a 4-byte array logs three hyphen-separated
        // hex pairs; a null array or zero dlc logs as EMPTY.
        int loggedLength = data == null ? 0 : Mathf.Min(dlc, data.Length);
        string loggedData = loggedLength > 0
            ? System.BitConverter.ToString(data, 0, loggedLength)
            : "EMPTY";

        if (SpyManager.instance != null && log)
        {
            SpyManager.instance.Send("CANManager", $"SendCommand: ID=0x{id:X3}, DLC={dlc}, Data={loggedData}");
        }

            canDriver.Send(id, dlc, data, log);
    }

    #endregion

    #region CAN 센서 데이터 수신 기능

    /// <summary>
    /// A mode switch follows a fixed order: pause the driver, wait, clear its receive buffer, wait,
    /// store the new mode and drop all baselines, clear the heatmap histories, then resume.
    /// Clearing while paused discards frames queued under the old layout before the parser reads
    /// with the new one.
    /// </summary>
    public void SetCANMode(CANMode mode, WindowMode windowMode)
    {
        if (!mode.IsOperational())
        {
            return;
        }

        if (canDriver == null || !canDriver.IsRunning)
        {
            Debug.LogWarning("CANManager: CAN 드라이버가 준비되지 않아 모드 전환을 건너뜁니다.");
            return;
        }

        CANMode prevMode;
        // Repeating the current mode is a no-op, so OnCANModeChanged fires only on a real change.
        if (parser.CurrentMode.TryGetValue(windowMode, out prevMode) && prevMode == mode)
        {
            return;
        }

        canDriver.Pause();
        System.Threading.Thread.Sleep(ModeSwitchDelayMilliseconds);

        canDriver.ClearBuffer();
        System.Threading.Thread.Sleep(ModeSwitchDelayMilliseconds);

        parser.SetMode(mode, windowMode);
        // Baselines for every sensor are dropped, not just this window's, so all sensors collect
        // five new readings before reporting again.
        parser.ResetInitialValues();
        ResetHeatmapHistories();

        canDriver.Resume();

        OnCANModeChanged?.Invoke(windowMode, mode);
    }

    /// <summary>
    /// Clears the histories of every heatmap instance, matching the parser's global baseline reset.
    /// </summary>
    private void ResetHeatmapHistories()
    {
        foreach (var hm in HeatmapSensorManager.instances.Values)
        {
            hm.sensorHistory.Clear();
            hm.timeHistory.Clear();
        }
    }
    
    /// <summary>
    /// 각 Frame이 수신되었을 때 호출됨
    /// </summary>

    void Update()
    {
        // Stale partial buffers are reset before new frames are drained, so a frame arriving after
        // a long gap starts a fresh reading instead of completing an old one.
        currentTime = Time.time;

        parser.CleanupTimeoutBuffers(currentTime);

        // Drains every queued frame within a single Update; the null check also covers a driver
        // that has not been created yet.
        while (canDriver != null && canDriver.TryReceive(out CANFrame frame))
        {
            OnReceive(frame);
        }

    }

    #endregion

    #region 편의 기능 함수 > 초기화, 재실행, 기준점 설정

    public void ResetCalibration()
    {
        // The next five complete readings of each sensor become its new baseline, and the parser
        // reports nothing for that sensor until then.
        parser.ResetInitialValues();
    }

    public void Restart()
    {
        StartCoroutine(RestartCoroutine());
    }

    /// <summary>
    /// The first command set is sent, without logging, only to a running driver. The connection is
    /// then rebuilt whether or not the commands were sent.
    /// </summary>
    private IEnumerator RestartCoroutine()
    {
        if (canDriver != null && canDriver.IsRunning)
        {
            SendCommand(0x321, 4, new byte[] { 0x40, 0x03, 0x04, 0x02 },false); // 모듈별 리셋
            yield return new WaitForSeconds(InitializationCommandDelaySeconds);
            SendCommand(0x322, 4, new byte[] { 0x50, 0x03, 0x04, 0x02 },false);
            yield return new WaitForSeconds(InitializationCommandDelaySeconds);
            SendCommand(0x324, 4, new byte[] { 0x70, 0x03, 0x04, 0x02 },false);
            yield return new WaitForSeconds(InitializationCommandDelaySeconds);
        }

        ApplyConnectionSettings();
    }

    public void SystemBias()
    {
        if (canDriver == null || !canDriver.IsRunning)
        {
            return;
        }

        StartCoroutine(PresetSystemBiasCoroutine());
    }

    /// <summary>
    /// For each user preset whose mode is 0, sends a three-byte frame on 0x102 whose first byte is
    /// the low byte of the preset id, e.g. id 0x1A3 gives 0xA3. It waits between presets and ends
    /// early when the selection manager is missing.
    /// </summary>
    private IEnumerator PresetSystemBiasCoroutine()
    {
        // 사용자 프리셋 데이터 가져오기
        if (IDSelectionManager.instance == null)
        {
            yield break;
        }

        // 사용자 프리셋만 순회
        foreach (var preset in IDSelectionManager.instance.UserPresets)
        {
            if (preset == null || preset.mode != 0)
                continue;

            // ID를 직접 사용, 하위 8비트 추출
            uint presetId = preset.id;
            byte loId = (byte)(presetId & 0xFF);

            SendCommand(0x102, 3, new byte[] { loId, 0x02, 0x01 },true);
            yield return new WaitForSeconds(InitializationCommandDelaySeconds);
        }

    }

    /// <summary>
    /// Sends one command to each of the three module IDs in turn, without logging, and does not
    /// wait after the last one.
    /// </summary>
    private IEnumerator SystemBiasCoroutine()
    {
        if (canDriver == null || !canDriver.IsRunning)
        {
            yield break;
        }

        SendCommand(0x321, 4, new byte[] { 0x40, 0x03, 0x05, 0x02 },false); // bias
        yield return new WaitForSeconds(InitializationCommandDelaySeconds);
        SendCommand(0x322, 4, new byte[] { 0x50, 0x03, 0x05, 0x02 },false); // bias
        yield return new WaitForSeconds(InitializationCommandDelaySeconds);
        SendCommand(0x324, 4, new byte[] { 0x70, 0x03, 0x05, 0x02 },false); // bias
    }
    /// <summary>
    /// Uses blocking 2 ms sleeps instead of a coroutine so every command is sent before Shutdown
    /// within this call. The bytes match the first command set of InitializeCAN.
    /// </summary>
    void OnApplicationQuit()
    {
        if (canDriver == null || !canDriver.IsRunning)
        {
            return;
        }

        SendCommand(0x321, 4, new byte[] { 0x40, 0x03, 0x04, 0x02 },false);
        System.Threading.Thread.Sleep(2);
        SendCommand(0x322, 4, new byte[] { 0x50, 0x03, 0x04, 0x02 },false);
        System.Threading.Thread.Sleep(2);
        SendCommand(0x324, 4, new byte[] { 0x70, 0x03, 0x04, 0x02 },false);
        System.Threading.Thread.Sleep(2);
        canDriver.Shutdown();

    }

    #endregion
}
/// <summary>
/// CAN 센서 데이터 원시 바이트를 실제 센서 값으로 변환.
/// - baseId별 초기값 기준점을 저장하고 이후 값에서 이를 차감해 상대 변화량으로 표현.
/// - 보정 스케일 값은 모드별로 적용
/// </summary>
public class CANParser
{
    /// <summary>
    /// One SensorData per base ID, created on first use and reused for every reading, so
    /// subscribers holding it see later values.
    /// </summary>
    private readonly Dictionary<uint, SensorData> sensorMap = new Dictionary<uint, SensorData>();
    /// <summary>
    /// Partial-reading buffers, one per base ID, for the modes that spread one reading over several
    /// frames.
    /// </summary>
    private readonly Dictionary<uint, TwoIdFrameBuffer> twoIdBuffers = new Dictionary<uint, TwoIdFrameBuffer>();
    private readonly Dictionary<uint, CAN20FrameBuffer> can20Buffers = new Dictionary<uint, CAN20FrameBuffer>();

    // baseId별 초기값 캐시
    private readonly Dictionary<uint, int[]> calibrationValues = new Dictionary<uint, int[]>();

    // baseId별 초기값 갱설용 버퍼 ( 초깃값을 최근의 N개 평균으로 )
    private const int InitFrameCount = 5;
    /// <summary>
    /// Raw snapshots per ID collected until InitFrameCount is reached; the entry is removed once
    /// the baseline is computed.
    /// </summary>
    private readonly Dictionary<uint, List<int[]>> initAccumulator = new Dictionary<uint, List<int[]>>();

    // 모드별 스케일 배율
    private static readonly Dictionary<CANMode, float> calibrationScales = new Dictionary<CANMode, float> {
        { CANMode.OneByte, 8f },
        { CANMode.TwoByteTwoID, 100.0f },
        { CANMode.TwoByteOneID, 100f },
        { CANMode.CAN20, 100f },
        { CANMode.None, 100f },
    };

    /// <summary>
    /// Window-to-mode table. A window with no entry makes TryParse reject its frames, except for
    /// base IDs that SensorFrameLayout marks as always TwoByteTwoID.
    /// </summary>
    private Dictionary<WindowMode, CANMode> currentMode = new Dictionary<WindowMode, CANMode>();
    public Dictionary<WindowMode, CANMode> CurrentMode => currentMode;
    /// <summary>
    /// Partial buffers untouched for more than 0.2 s are discarded by CleanupTimeoutBuffers.
    /// </summary>
    private const float BufferTimeoutSeconds = 0.2f;

    public void SetMode(CANMode mode, WindowMode windowMode) => currentMode[windowMode] = mode;

    /// <summary>
    /// Checks run in order: at least 2 data bytes, frame ID to base ID, base ID to window, window
    /// to mode, then that mode's exact DLC, before the mode's parser is called. sensorData stays
    /// null on any failure. For example, a TwoByteOneID frame must carry 64 bytes, and a 48-byte
    /// one is logged and rejected.
    /// </summary>
    public bool TryParse(CANFrame frame, out uint baseId, out SensorData sensorData)
    {
        baseId = 0;
        sensorData = null;

        if (!frame.HasAtLeast(2))
        {
            return false;
        }

        if (!TryGetSensorBaseId(frame, out baseId))
        {
            return false;
        }

        WindowMode windowMode;
        if (!SensorFrameLayout.TryGetWindowMode(baseId, out windowMode))
        {
            return false;
        }

        // ProtoType 센서는 모드 체크 우회
        if (SensorFrameLayout.IsAlwaysTwoByteTwoId(baseId))
        {
            // ProtoType frames skip both the mode lookup and the DLC check and are always read as
            // TwoByteTwoID.
            sensorData = ParseTwoByteTwoID(frame);
            return sensorData != null;
        }

        CANMode mode;
        if (!currentMode.TryGetValue(windowMode, out mode))
        {
            return false;
        }

        int expectedDlc;
        switch (mode)
        {
            case CANMode.OneByte:
            case CANMode.TwoByteTwoID:
                // OneByte and TwoByteTwoID share the 48-byte frame size; CAN20 uses classic 8-byte
                // frames.
                expectedDlc = 48;
                break;
            case CANMode.TwoByteOneID:
                expectedDlc = 64;
                break;
            case CANMode.CAN20:
                expectedDlc = 8;
                break;
            default:
                return false;
        }

        if (frame.Dlc != expectedDlc)
        {
            Debug.LogWarning($"Invalid DLC for ID 0x{baseId:X3} in mode {mode}: {frame.Dlc}, expected {expectedDlc}");
            return false;
        }

        switch (mode)
        {
            case CANMode.OneByte:
                sensorData = ParseOneByte(frame, baseId);
                break;
            case CANMode.TwoByteTwoID:
                sensorData = ParseTwoByteTwoID(frame);
                break;
            case CANMode.TwoByteOneID:
                sensorData = ParseTwoByteOneID(frame, baseId);
                break;
            case CANMode.CAN20:
                sensorData = ParseCAN20(frame, baseId);
                break;
            default:
                return false;
        }

        return sensorData != null;
    }

    /// <summary>
    /// Wrapper that discards the base ID and returns null for any rejected or still-incomplete
    /// frame.
    /// </summary>
    public SensorData Parse(CANFrame frame)
    {
        return TryParse(frame, out _, out SensorData sensorData) ? sensorData : null;
    }

    public bool TryGetSensorBaseId(CANFrame frame, out uint baseId)
    {
        return SensorFrameLayout.TryGetBaseId(frame.Id, out baseId);
    }

    private static int? ReadTemperatureOrNull(CANFrame frame, int byteIndex)
    {
        int rawTemperature;
        return frame.TryReadUInt16LittleEndian(byteIndex, out rawTemperature)
            ? rawTemperature
            : (int?)null;
    }

    private static void SetTemperature(SensorData sensor, int? rawTemperature)
    {
        sensor?.SetTemperature(rawTemperature);
    }


    #region CAN 15개 값 <> 모듈

    /// <summary>
    /// Each data byte is one raw value. If the layout expects more values than the frame has bytes,
    /// the rest stay 0; for example, 48 bytes against 60 expected values leaves the last 12 at 0.
    /// </summary>
    private SensorData ParseOneByte(CANFrame frame, uint baseId)
    {
        SensorData sensor = GetOrCreateSensorData(baseId);

        int expectedValueCount = SensorFrameLayout.GetSensorValueCount(baseId);
        int[] raw = new int[expectedValueCount];
        for (int i = 0, loopMax = Mathf.Min(expectedValueCount, frame.Dlc); i < loopMax; i++)
        {
            raw[i] = frame.Data[i];
        }

        if (SensorFrameLayout.HasTemperature(baseId, CANMode.OneByte))
        {
            int? temperatureByteIndex = SensorFrameLayout.GetOneByteTemperatureByteIndex(baseId);
            SetTemperature(sensor,
                temperatureByteIndex.HasValue ? ReadTemperatureOrNull(frame, temperatureByteIndex.Value) : (int?)null);
        }

        return TryFinalizeSensorData(sensor, raw, baseId);
    }

    /// <summary>
    /// Does not use the base ID resolved in TryParse; it derives its own through the two-ID layout
    /// and keys both the buffer and the SensorData by that ID.
    /// </summary>
    private SensorData ParseTwoByteTwoID(CANFrame frame)
    {
        uint baseId;
        if (!TryGetTwoByteTwoIdBaseId(frame, out baseId))
        {
            return null;
        }

        TwoIdFrameBuffer buffer = GetOrCreateTwoIdBuffer(baseId);
        SensorData sensor = GetOrCreateSensorData(baseId);

        int[] completedValues;
        int? completedTemperatureOrNull;
        // Returns false until the buffer holds a complete reading, so nothing is normalized or
        // reported for a partial one.
        if (!buffer.TryStoreFrame(frame, Time.time, out completedValues, out completedTemperatureOrNull))
        {
            return null;
        }

        SetTemperature(sensor, completedTemperatureOrNull);
        return TryFinalizeSensorData(sensor, completedValues, baseId);
    }

    private bool TryGetTwoByteTwoIdBaseId(CANFrame frame, out uint baseId)
    {
        return SensorFrameLayout.TryGetTwoIdBaseId(frame.Id, out baseId);
    }

    /// <summary>
    /// Values are packed as consecutive little-endian 16-bit words. Layout slots marked unused get
    /// 0 and take no payload bytes. For example, with 16 expected values, 1 unused slot and 2 bytes
    /// per value, the frame needs 30 bytes, plus 2 more if the layout includes a temperature.
    /// </summary>
    private SensorData ParseTwoByteOneID(CANFrame frame, uint baseId)
    {
        SensorData sensor = GetOrCreateSensorData(baseId);
        int expectedValueCount = SensorFrameLayout.GetSensorValueCount(baseId);
        int payloadValueCount = expectedValueCount - SensorFrameLayout.GetUnusedTwoByteOneIdCount(baseId);
        int requiredDlc = payloadValueCount * SensorFrameLayout.BytesPerValue;
        if (SensorFrameLayout.HasTemperature(baseId, CANMode.TwoByteOneID))
        {
            requiredDlc += SensorFrameLayout.BytesPerValue;
        }

        if (frame.Dlc < requiredDlc)
        {
            Debug.LogError($"Invalid DLC for TwoByteOneID mode: {frame.Dlc}, expected at least {requiredDlc}");
            return null;
        }

        int[] raw = new int[expectedValueCount];
        int payloadIndex = 0;

        for (int i = 0; i < expectedValueCount; i++)
        {
            if (SensorFrameLayout.IsUnusedTwoByteOneIdIndex(baseId, i))
            {
                raw[i] = 0;
                continue;
            }

            // payloadIndex advances only for used slots, so each value's offset counts only the
            // used slots before it.
            int offset = payloadIndex * SensorFrameLayout.BytesPerValue;
            int specificValue;
            if (!frame.TryReadUInt16LittleEndian(offset, out specificValue))
            {
                return null;
            }

            raw[i] = specificValue;
            payloadIndex++;
        }

        if (SensorFrameLayout.HasTemperature(baseId, CANMode.TwoByteOneID))
        {
            int? temperatureByteIndex = SensorFrameLayout.GetTwoByteOneIdTemperatureByteIndex(baseId);
            SetTemperature(sensor,
                temperatureByteIndex.HasValue ? ReadTemperatureOrNull(frame, temperatureByteIndex.Value) : (int?)null);
        }
        else
        {
            // Clears the temperature explicitly when this layout carries none.
            SetTemperature(sensor, null);
        }
        return TryFinalizeSensorData(sensor, raw, baseId);
    }

    private SensorData ParseCAN20(CANFrame frame, uint baseId)
    {
        CAN20FrameBuffer buffer = GetOrCreateCan20Buffer(baseId);
        SensorData sensor = GetOrCreateSensorData(baseId);
        // The frame's position in the reading is its ID minus the base ID, so base+2 is the third
        // frame. IDs below the base or beyond the buffer's frame count are logged and dropped.
        int frameOffset = (int)(frame.Id - baseId);
        if (frameOffset < 0 || frameOffset >= buffer.FrameCount)
        {
            Debug.LogWarning($"Invalid CAN 2.0 frame ID: {frame.Id:X}, baseId: {baseId:X}");
            return null;
        }

        int[] completedValues;
        int? completedTemperatureOrNull;
        if (!buffer.TryStoreFrame(frameOffset, frame, Time.time, out completedValues, out completedTemperatureOrNull))
        {
            return null;
        }

        SetTemperature(sensor, completedTemperatureOrNull);
        return TryFinalizeSensorData(sensor, completedValues, baseId);
    }

    #endregion


    private SensorData GetOrCreateSensorData(uint id)
    {
        if (!sensorMap.ContainsKey(id))
        {
            sensorMap[id] = new SensorData();
        }

        return sensorMap[id];
    }

    private TwoIdFrameBuffer GetOrCreateTwoIdBuffer(uint baseId)
    {
        TwoIdFrameBuffer buffer;
        if (!twoIdBuffers.TryGetValue(baseId, out buffer))
        {
            buffer = new TwoIdFrameBuffer(baseId);
            twoIdBuffers[baseId] = buffer;
        }

        return buffer;
    }

    private CAN20FrameBuffer GetOrCreateCan20Buffer(uint baseId)
    {
        CAN20FrameBuffer buffer;
        if (!can20Buffers.TryGetValue(baseId, out buffer))
        {
            buffer = new CAN20FrameBuffer(baseId);
            can20Buffers[baseId] = buffer;
        }

        return buffer;
    }

    /// <summary>
    /// Returns null while the sensor's baseline is still being collected; otherwise it overwrites
    /// the shared SensorData in place.
    /// </summary>
    private SensorData TryFinalizeSensorData(SensorData sensor, int[] rawValues, uint baseId)
    {
        float[] normalized = Normalize(rawValues, baseId);
        if (normalized == null)
        {
            return null;
        }

        sensor.SetValues(normalized);
        return sensor;
    }

    /// <summary>
    /// Called every Update with Time.time, the same clock that ParseTwoByteTwoID and ParseCAN20 use
    /// to stamp the buffers.
    /// </summary>
    public void CleanupTimeoutBuffers(float currentTime)
    {
        foreach (var buffer in twoIdBuffers)
        {
            buffer.Value.ResetIfTimedOut(currentTime, BufferTimeoutSeconds);
        }

        foreach (var buffer in can20Buffers)
        {
            buffer.Value.ResetIfTimedOut(currentTime, BufferTimeoutSeconds);
        }
    }

    /// <summary>
    /// The first five raw readings of an ID are copied, summed per index and integer-divided, e.g.
    /// 100, 101, 101, 102 and 103 sum to 507 and give 101; those five readings return null. Later
    /// readings give (raw - baseline) / scale, where the scale comes from the mode of the ID's
    /// window: 8 for OneByte and 100 otherwise. For example, raw 350 against a baseline of 101 in
    /// TwoByteTwoID gives 2.49.
    /// </summary>
    private float[] Normalize(int[] rawValues, uint id)
    {
        // 초기화되지 않은 경우 기준점 및 값 갱신
        if (!calibrationValues.ContainsKey(id))
        {
            if (!initAccumulator.ContainsKey(id))
                initAccumulator[id] = new List<int[]>();

            int[] snapshot = new int[rawValues.Length];
            System.Array.Copy(rawValues, snapshot, rawValues.Length);
            initAccumulator[id].Add(snapshot);

            if (initAccumulator[id].Count >= InitFrameCount)
            {
                int[] avg = new int[rawValues.Length];
                foreach (int[] snap in initAccumulator[id])
                    for (int i = 0; i < rawValues.Length; i++)
                        avg[i] += snap[i];

                for (int i = 0; i < rawValues.Length; i++)
                    avg[i] /= InitFrameCount;

                calibrationValues[id] = avg;
                initAccumulator.Remove(id);
            }
            else
            {
                return null;
            }
        }

        WindowMode windowMode;
        CANMode mode;
        // The return values are ignored. If either lookup fails, mode keeps its default value, and
        // any mode missing from the table is scaled by 100.
        SensorFrameLayout.TryGetWindowMode(id, out windowMode);
        currentMode.TryGetValue(windowMode, out mode);

        float scale;
        if (!calibrationScales.TryGetValue(mode, out scale))
        {
            scale = 100.0f;
        }

        float[] result = new float[rawValues.Length];
        for (int i = 0; i < rawValues.Length; i++)
        {
            result[i] = (rawValues[i] - calibrationValues[id][i]) / scale;
        }

        return result;
    }


    /// <summary>
    /// Clears finished baselines and half-collected snapshots alike, so collection restarts from
    /// zero for every ID.
    /// </summary>
    public void ResetInitialValues()
    {
        calibrationValues.Clear();
        initAccumulator.Clear();
    }

    public void AddPreset(IDSelectionPresetData preset)
    {

    }

    /// <summary>
    /// Only caches stored under that exact id are affected; Dictionary.Remove ignores keys that are
    /// absent.
    /// </summary>
    public void RemovePreset(IDSelectionPresetData preset)
    {
        if (preset == null)
            return;
        
        uint id = preset.id;

        // baseId 맵에서 제거
        sensorMap.Remove(id);

        // TwoID 버퍼 제거
        twoIdBuffers.Remove(id);

        // CAN 2.0 버퍼 제거
        can20Buffers.Remove(id);

        // 캘리브레이션 데이터 제거
        calibrationValues.Remove(id);
        initAccumulator.Remove(id);
    }
}
/// <summary>
/// CAN ID 기반으로 메시지 전송
/// </summary>
public class CANTransmitter
{
    private readonly TPCANHandle handle;

    public CANTransmitter(TPCANHandle handle)
    {
        this.handle = handle;
    }

    /// <summary>
    /// Rejects null or empty data and a zero dlc with a warning. The FD or classic path is chosen
    /// per call from CANManager.FDMode, and the classic path is used when no manager instance
    /// exists.
    /// </summary>
    public void Send(uint id, byte dlc, byte[] data)
    {
        if (data == null || data.Length == 0 || dlc == 0)
        {
            Debug.LogWarning("CANTransmitter: No data to send.");
            return;
        }

        bool useCanFdSend = CANManager.instance != null && CANManager.instance.FDMode;
        if (useCanFdSend)
        {
            SendFd(id, dlc, data);
            return;
        }

        SendStandard(id, dlc, data);

    }


    /// <summary>
    /// Sends at most min(dlc, data length, FD maximum) bytes in a zero-filled buffer of the FD
    /// maximum size. The length is converted to an FD DLC code because CAN FD lengths above 8 map
    /// to a fixed set of codes. Write failures are only logged.
    /// </summary>
    private void SendFd(uint id, byte dlc, byte[] data)
    {
        // bytes 64개 보장
        int copyLen = Mathf.Min(Mathf.Min(dlc, data.Length), CANDlcUtility.FdMaxDataLength);
        TPCANMsgFD msg = new TPCANMsgFD
        {
            ID = id,
            MSGTYPE = TPCANMessageType.PCAN_MESSAGE_STANDARD | TPCANMessageType.PCAN_MESSAGE_FD,
            DLC = CANDlcUtility.LengthToFdDlc(copyLen),
            DATA = new byte[CANDlcUtility.FdMaxDataLength]
        };

        System.Array.Copy(data, msg.DATA, copyLen);

        TPCANStatus result = PCANBasic.WriteFD(handle, ref msg);
        if (result != TPCANStatus.PCAN_ERROR_OK)
        {
            Debug.LogWarning($"CANTransmitter: CAN FD 전송 실패 (0x{id:X3}, {result})");
        }
    }

    /// <summary>
    /// Clamps to the classic maximum, e.g. dlc 12 with a 12-byte array sends only the first
    /// ClassicMaxDataLength bytes; the rest of the full-size buffer is zero.
    /// </summary>
    private void SendStandard(uint id, byte dlc, byte[] data)
    {
        byte length = (byte)Mathf.Min(dlc, data.Length);      
        length = (byte)Mathf.Min(length,CANDlcUtility.ClassicMaxDataLength);                    
        TPCANMsg msg = new TPCANMsg
        {
            ID = id,
            MSGTYPE = TPCANMessageType.PCAN_MESSAGE_STANDARD,
            LEN = length,
            DATA = new byte[CANDlcUtility.ClassicMaxDataLength]                   
        };
        System.Array.Copy(data, msg.DATA, length);

        TPCANStatus result = PCANBasic.Write(handle, ref msg);
        if (result != TPCANStatus.PCAN_ERROR_OK)
        {
            Debug.LogWarning($"CANTransmitter: CAN 전송 실패 (0x{id:X3}, {result})");
        }
    }
}
/// <summary>
/// Classic CAN 8-byte frame 여러 개로 분할 전송되는 센서 값을 하나의 바이트 배열로 복원.
/// </summary>
public sealed class CAN20FrameBuffer
{
    /// <summary>
    /// Number of 16-bit values carried by each frame of one reading; its length is the frame count.
    /// </summary>
    private readonly int[] valueCountsByFrame;
    private readonly int totalValueCount;
    private readonly int? temperatureFrameIndex;
    private readonly int? temperatureByteIndex;

    /// <summary>
    /// Assembly area for one reading, indexed by value position. A frame's values start at the
    /// summed counts of the frames before it.
    /// </summary>
    private readonly int[] values;
    /// <summary>
    /// Marks which frame slots have arrived for the current reading. A repeated frame overwrites
    /// its values without increasing ReceivedFrameCount.
    /// </summary>
    private readonly bool[] receivedFrames;
    private int? pendingTemperature;

    public int FrameCount => valueCountsByFrame.Length;
    public float LastUpdateTime { get; private set; }
    public int ReceivedFrameCount { get; private set; }

    /// <summary>
    /// All layout details come from SensorFrameLayout for the given base ID; a negative value count
    /// is clamped to 0.
    /// </summary>
    public CAN20FrameBuffer(uint baseId = 0x01)
    {
        totalValueCount = Mathf.Max(0, SensorFrameLayout.GetSensorValueCount(baseId));
        valueCountsByFrame = SensorFrameLayout.GetCan20ValueCounts(baseId);
        temperatureFrameIndex = SensorFrameLayout.GetCan20TemperatureFrameIndex(baseId);
        temperatureByteIndex = SensorFrameLayout.GetCan20TemperatureByteIndex(baseId);

        values = new int[totalValueCount];
        receivedFrames = new bool[FrameCount];
    }

    /// <summary>
    /// Stores one frame and reports completion once every slot has arrived at least once, in any
    /// order. A frame too short for its slot is rejected before the slot is marked. The completed
    /// array is a copy, and the buffer resets right away, so the next frame starts a new reading.
    /// </summary>
    public bool TryStoreFrame(int frameIndex, CANFrame frame, float updateTime, out int[] completedValues,
        out int? completedTemperature)
    {
        completedValues = null;
        completedTemperature = null;

        if (frameIndex < 0 || frameIndex >= FrameCount)
        {
            return false;
        }

        int valuesInFrame = valueCountsByFrame[frameIndex];
        int requiredBytes = valuesInFrame * SensorFrameLayout.BytesPerValue;
        if (!frame.HasAtLeast(requiredBytes))
        {
            return false;
        }

        int offset = GetOffset(frameIndex);
        if (!receivedFrames[frameIndex])
        {
            receivedFrames[frameIndex] = true;
            ReceivedFrameCount++;
        }

        if (!frame.TryCopyUInt16LittleEndianValues(0, valuesInFrame, values, offset))
        {
            return false;
        }

        // Temperature is read only from its designated frame and held until completion. If that
        // frame lacks the bytes, the pending value is left unchanged.
        if (temperatureFrameIndex.HasValue && temperatureByteIndex.HasValue &&
            frameIndex == temperatureFrameIndex.Value)
        {
            int rawTemperature;
            if (frame.TryReadUInt16LittleEndian(temperatureByteIndex.Value, out rawTemperature))
            {
                pendingTemperature = rawTemperature;
            }
        }

        LastUpdateTime = updateTime;

        // For example, with three frames, the first two distinct arrivals return false and the
        // third returns the assembled values.
        if (ReceivedFrameCount < FrameCount)
        {
            return false;
        }

        completedValues = new int[totalValueCount];
        System.Array.Copy(values, completedValues, totalValueCount);
        completedTemperature = pendingTemperature;
        Reset();
        return true;
    }

    /// <summary>
    /// Empty buffers are skipped. Otherwise a buffer idle longer than timeout is discarded, e.g.
    /// last frame at 10.0 s, now 10.25 s, timeout 0.2 s.
    /// </summary>
    public void ResetIfTimedOut(float currentTime, float timeout)
    {
        if (ReceivedFrameCount == 0)
        {
            return;
        }

        if (currentTime - LastUpdateTime > timeout)
        {
            Reset();
        }
    }

    /// <summary>
    /// values is not cleared: completion requires every frame again, so every slot is overwritten
    /// before the next result.
    /// </summary>
    public void Reset()
    {
        ReceivedFrameCount = 0;
        LastUpdateTime = 0f;
        pendingTemperature = null;

        System.Array.Clear(receivedFrames, 0, receivedFrames.Length);
    }

    /// <summary>
    /// Sums the value counts of earlier frames, so counts {4, 4, 3} put frame 2 at value offset 8.
    /// </summary>
    private int GetOffset(int frameIndex)
    {
        int offset = 0;
        for (int i = 0; i < frameIndex; i++)
        {
            offset += valueCountsByFrame[i];
        }

        return offset;
    }
}
