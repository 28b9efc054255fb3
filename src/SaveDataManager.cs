/*
 * Loads a single JSON save file at startup, pushes its parts into the other managers, and writes
 * their current state back on quit or on request. Awake also keeps the app running in the
 * background and targets 60 frames per second. Start builds the path under persistentDataPath,
 * loads the file, then applies the screen layout, settings, transmission presets and ID presets,
 * spawns missing heatmap managers, and finally loads the dock layout. SaveAll runs EnsureDefaults
 * on each manager, gathers their live objects into a new save object, normalizes it and overwrites
 * the file.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using UnityEngine;

public class SaveDataManager : Singleton<SaveDataManager>
{
    [Header("Save Path")]
    private string path;

    [NonSerialized]
    public SensorHeatmapSaveData currentSaveData;

    protected override void Awake()
    {
        base.Awake();

        Application.runInBackground = true;
        Application.targetFrameRate = 60;
        // Vsync is off because Unity ignores targetFrameRate while vSyncCount is nonzero.
        QualitySettings.vSyncCount = 0;
    }

    void Start()
    {
        path = Path.Combine(Application.persistentDataPath, "save.json");

        currentSaveData = Load();
        currentSaveData.Normalize();

        ApplyLoadedState();
    }

    private void ApplyLoadedState()
    {
        // NULL means no stored layout, and in that case the current screen layout is left as it
        // is.
        if (currentSaveData.screenSize != ScreenSize.NULL)
            ScreenSizeManager.instance.SetPresetLayout(currentSaveData.screenSize, true);

        LoadRuntimeSettings();

        if (CANManager.instance != null)
            CANManager.instance.ApplyConnectionSettings();

        LoadTransmissionPresets();
        LoadIDSelectionPresets();
        // Runs after LoadIDSelectionPresets so it walks the presets that came from the loaded
        // data.
        SpawnHeatmapManagers();

        // Runs last; a null root leaves the current dock unchanged, since LoadDockingData ignores
        // null.
        DockRoot.instance.LoadDockingData(currentSaveData.root);
    }

    private void LoadTransmissionPresets()
    {
        if (TransmissionManager.instance == null)
            return;

        // The manager gets the same object that currentSaveData holds, so later edits through the
        // manager change that object as well.
        TransmissionManager.instance.saveData = currentSaveData.transmissionSaveData;
        TransmissionManager.instance.EnsureDefaults();
    }

    private void SpawnHeatmapManagers()
    {
        if (
            HeatmapSensorManagerFactory.instance == null
            || IDSelectionManager.instance == null
        )
            return;

        foreach (var preset in IDSelectionManager.instance.UserPresets)
        {
            // Creates a manager only for IDs that have no instance yet, so repeated calls do not
            // create duplicates.
            if (!HeatmapSensorManager.instances.TryGetValue(preset.id, out _))
            {
                HeatmapSensorManagerFactory.instance.Create(preset);
            }
        }
    }

    private void LoadIDSelectionPresets()
    {
        if (IDSelectionManager.instance == null)
            return;

        IDSelectionManager.instance.saveData = currentSaveData.idSelectionSaveData;
        // Removes null entries and presets whose mode is not a WindowMode, and keeps every valid preset.
        IDSelectionManager.instance.saveData.presets.RemoveAll(p => p == null || !Enum.IsDefined(typeof(WindowMode), p.mode));
        IDSelectionManager.instance.EnsureDefaults();
    }

    private void LoadRuntimeSettings()
    {
        if (SettingsManager.instance == null)
            return;

        // A null section keeps the manager's current value; EnsureDefaults runs in either case.
        if (currentSaveData.connectionSettings != null)
            SettingsManager.instance.connectionSettingsData = currentSaveData.connectionSettings;

        if (currentSaveData.programSettings != null)
            SettingsManager.instance.settingsData = currentSaveData.programSettings;

        SettingsManager.instance.EnsureDefaults();
    }

	private void OnApplicationQuit()
	{
		SaveAll();
	}

	public void SaveAll()
	{
		if (SettingsManager.instance != null)
			SettingsManager.instance.EnsureDefaults();

		if (TransmissionManager.instance != null)
			TransmissionManager.instance.EnsureDefaults();

		if (IDSelectionManager.instance != null)
			IDSelectionManager.instance.EnsureDefaults();

		// A manager that is missing here contributes a freshly created default section instead.
		var saveData = CollectCurrentState();
		saveData.Normalize();

		var serializerSettings = new JsonSerializerSettings
		{
			NullValueHandling = NullValueHandling.Include,
			Formatting = Formatting.Indented,
		};

		string jsonData = JsonConvert.SerializeObject(saveData, serializerSettings);
		// Overwrites the whole file; if writing throws, the exception leaves SaveAll and
		// currentSaveData keeps its previous value.
		File.WriteAllText(path, jsonData);
		currentSaveData = saveData;

		Debug.Log("Data saved to: " + path);
	}

    private SensorHeatmapSaveData CollectCurrentState()
    {
        // screenSize is always saved as Default, not as the layout currently applied.
        return new SensorHeatmapSaveData
        {
            screenSize = ScreenSize.Default,
            connectionSettings = SettingsManager.instance != null
                ? SettingsManager.instance.connectionSettingsData
                : ConnectionSettingsData.CreateDefault(),
            programSettings = SettingsManager.instance != null
                ? SettingsManager.instance.settingsData
                : ProgramSettingsData.CreateDefault(),
            transmissionSaveData = TransmissionManager.instance != null
                ? TransmissionManager.instance.saveData
                : TransmissionSaveData.CreateDefault(),
            idSelectionSaveData = IDSelectionManager.instance != null
                ? IDSelectionManager.instance.saveData
                : IDSelectionSaveData.CreateDefault(),
            root = DockRoot.instance != null ? DockRoot.instance.GetDockingData() : null,
        };
    }

    public SensorHeatmapSaveData Load()
    {
        if (!File.Exists(path))
            return SensorHeatmapSaveData.CreateDefault();

        try
        {
            string jsonData = File.ReadAllText(path);
            var serializerSettings = new JsonSerializerSettings
            {
                ObjectCreationHandling = ObjectCreationHandling.Replace
            };

            var saveData = JsonConvert.DeserializeObject<SensorHeatmapSaveData>(
                jsonData,
                serializerSettings
            );
            // A file that contains only null deserializes to null and falls back to defaults.
            if (saveData == null)
            return SensorHeatmapSaveData.CreateDefault();

            saveData.Normalize();
            return saveData;
        }
        catch (Exception ex)
        {
            // Any read or parse failure is logged and replaced by defaults; the file on disk stays
            // as it is until the next save overwrites it.
            Debug.LogError($"SaveDataManager: 데이터 로드 실패 - {ex}");
            return SensorHeatmapSaveData.CreateDefault();
        }
    }
}
