/// <summary>
/// CAN driver contract: initialize with or without FD mode, send frames by id, DLC and data, poll
/// for received frames with TryReceive, and pause, resume, clear or shut down.
/// </summary>
public interface ICANDriver
{
    bool SupportsFdMode { get; }
    bool IsRunning { get; }

    bool Initialize(bool useFdMode);
    
    void Send(uint id, byte dlc, byte[] data, bool log = true);
    bool TryReceive(out CANFrame frame);
    
    void Shutdown();
    void Pause();
    void Resume();
    void ClearBuffer();
}
