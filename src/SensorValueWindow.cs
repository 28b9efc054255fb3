/*
 * Sensor readout window whose range selector spans every sensor of the HeatmapSensorManager for
 * targetId. It registers with SensorValueManager in Start and unregisters on destroy.
 */
using TMPro;
using UnityEngine;

public class SensorValueWindow : LayoutWindow
{
	[Header("Components")]
	public SensorRangeSelector rangeSelector;

	public TMP_Text valueText;

	public int MinIndex => rangeSelector.MinIndex;

	public int MaxIndex => rangeSelector.MaxIndex;

	private void Start()
	{
		int sensorCount = HeatmapSensorManager.instances[targetId].sensors.Length;
		rangeSelector.Initialize(0, sensorCount - 1);
		SensorValueManager.instance.activeWindows.Add(this);
	}

	private void OnDestroy()
	{
		SensorValueManager.instance?.activeWindows.Remove(this);
	}
}
