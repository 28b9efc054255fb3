/*
 * Two sliders pick an inclusive min and max index. Moving either slider pushes the other so min
 * stays at or below max, and a label shows both 1-based.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SensorRangeSelector : MonoBehaviour
{
	[Header("UI Elements")]
	public Slider minSlider;

	public Slider maxSlider;

	public TMP_Text rangeText;

	public int MinIndex => (int)minSlider.value;

	public int MaxIndex => (int)maxSlider.value;

	private void Awake()
	{
		minSlider.onValueChanged.AddListener(OnMinChanged);
		maxSlider.onValueChanged.AddListener(OnMaxChanged);
	}

	public void Initialize(int minIndex, int maxIndex)
	{
		minSlider.minValue = minIndex;
		minSlider.maxValue = maxIndex;
		maxSlider.minValue = minIndex;
		maxSlider.maxValue = maxIndex;
		minSlider.value = minIndex;
		maxSlider.value = maxIndex;
		UpdateUI();
	}

	private void OnMinChanged(float value)
	{
		if (value > maxSlider.value)
		{
			// Setting the other slider fires that slider's listener, which finds no conflict and
			// only refreshes the label.
			maxSlider.value = value;
		}
		UpdateUI();
	}

	private void OnMaxChanged(float value)
	{
		if (value < minSlider.value)
		{
			minSlider.value = value;
		}
		UpdateUI();
	}

	private void UpdateUI()
	{
		// Indices are shown 1-based with two digits: indices 0 and 11 read MIN:01~MAX:12.
		int minNumber = MinIndex + 1;
		int maxNumber = MaxIndex + 1;
		if (rangeText != null)
		{
			rangeText.text = $"MIN:{minNumber:00}~MAX:{maxNumber:00}";
		}
	}
}
