/*
 * Routes CANManager sensor events to one heatmap. It subscribes in Start and passes only updates
 * whose ID equals targetId to SetSensorData. Initialize must run before Start, because a connector
 * with no heatmap never subscribes.
 */
using UnityEngine;

public class HeatmapDataConnector : MonoBehaviour
{
    public HeatmapSensorManager heatmap;
    public uint targetId;

    public void Initialize(HeatmapSensorManager heatmap, uint newTargetId)
    {
        this.heatmap = heatmap;
        this.targetId = newTargetId;
    }

    private void Start()
    {
        if (heatmap == null)
        {
            return;
        }

        if (CANManager.instance != null)
        {
            CANManager.instance.OnSensorUpdated += OnSensorUpdated;
        }
    }

    private void OnDestroy()
    {
        if (CANManager.instance != null)
        {
            CANManager.instance.OnSensorUpdated -= OnSensorUpdated;
        }
    }

    private void OnSensorUpdated(uint id, SensorData data)
    {
        // Updates for other boards arrive here too, since every connector listens to the same
        // event.
        if (id != targetId || heatmap == null || data == null)
        {
            return;
        }

        heatmap.SetSensorData(data);
    }
}
