/*
 * Renders each CAN sensor frame as text in every registered value window whose target ID matches
 * the frame. CANManager.instance must already exist by Start, when the handler is subscribed.
 */
using System.Text;
using System.Collections.Generic;
using UnityEngine;

public class SensorValueManager : Singleton<SensorValueManager>
{
    public List<SensorValueWindow> activeWindows = new();
    private readonly StringBuilder sb = new StringBuilder(512);

    void Start()
    {
        CANManager.instance.OnSensorUpdated += OnSensorUpdated;
    }

    void OnDestroy()
    {
        CANManager.instance.OnSensorUpdated -= OnSensorUpdated;
    }

    void OnSensorUpdated(uint id, SensorData data)
    {
        foreach (var view in activeWindows)
        {
            if (view.targetId != id)
                continue;

            // MinIndex and MaxIndex are inclusive and labels are one-based, so 0 and 2 produce
            // "Sensor 1" to "Sensor 3", each value with three decimals.
            for(int i = view.MinIndex; i <= view.MaxIndex; i++)
            {
                sb.Append("Sensor ");
                sb.Append(i + 1);
                sb.Append(": ");
                sb.Append(data.Values[i].ToString("F3"));
                sb.AppendLine();
            }

            if (data.HasTemperature)
            {
                sb.Append("Temperature: ");
                sb.Append(data.TemperatureRaw.ToString("F1"));
            }

            view.valueText.text = sb.ToString();
            // The builder is shared across windows, so it is emptied after each one.
            sb.Clear();
        }
    }
}
