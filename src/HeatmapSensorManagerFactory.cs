/*
 * Builds heatmap boards from presets. A singleton maps each WindowMode to a prefab from the
 * inspector list. Create instantiates that prefab and registers its manager under the preset ID.
 * DestroyManager removes a registered board by destroying its whole hierarchy root. An ID that is
 * already registered returns the existing manager instead of a new one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HeatmapSensorManagerFactory : Singleton<HeatmapSensorManagerFactory>
{
    [Serializable]
    public class PrefabEntry
    {
        public WindowMode mode;
        public GameObject prefab;
    }

    [SerializeField] private List<PrefabEntry> prefabEntries = new List<PrefabEntry>();

    private Dictionary<WindowMode, GameObject> prefabDict;

    protected override void Awake()
    {
        base.Awake();

        prefabDict = new Dictionary<WindowMode, GameObject>();
        foreach (var entry in prefabEntries)
        {
            if (entry?.prefab != null)
            {
                // A later entry for the same mode replaces an earlier one; entries without a
                // prefab are skipped.
                prefabDict[entry.mode] = entry.prefab;
            }
        
        }
    }

    public HeatmapSensorManager Create(IDSelectionPresetData presetData)
    {
        if (presetData == null)
        {
            Debug.LogError("HeatmapSensorManagerFactory: presetData가 null입니다.");
            return null;
        }

        if (HeatmapSensorManager.instances.ContainsKey(presetData.id))
        {
            Debug.LogWarning($"HeatmapSensorManagerFactory: 0x{presetData.id:X3}에 해당하는 HeatmapSensorManager가 이미 존재합니다.");
            return HeatmapSensorManager.instances[presetData.id];
        }

        // 프리팹 선택
        if (!prefabDict.TryGetValue(presetData.mode, out var prefab) || prefab == null)
        {
            Debug.LogError($"HeatmapSensorManagerFactory: {presetData.mode} 모드에 대한 프리팹이 없습니다.");
            return null;
        }
        
        // 프리팹 생성
        GameObject instance = GameObject.Instantiate(prefab);
        // Searched in children, so the manager may sit below the prefab root.
        HeatmapSensorManager manager = instance.GetComponentInChildren<HeatmapSensorManager>();

        if (manager == null)
        {
            Debug.LogError($"HeatmapSensorManagerFactory: {presetData.mode} 모드에 대한 HeatmapSensorManager 컴포넌트가 없습니다.");
            return null;
        }

        // Instantiate has already run the manager's Awake, which registers by itself only when the
        // prefab's targetId is nonzero; here the manager is registered under presetData.id.
        manager.Initialize(presetData.id);

        return manager;
    }

    public void DestroyManager(uint targetId)
    {
        if (!HeatmapSensorManager.instances.TryGetValue(targetId, out var manager))
        {
            Debug.LogWarning($"HeatmapSensorManagerFactory: 0x{targetId:X3}에 해당하는 HeatmapSensorManager가 없습니다.");
            return;
        }

        // Removing the entry first leaves nothing for the manager's own OnDestroy ownership check
        // to remove.
        HeatmapSensorManager.instances.Remove(targetId);
        // The root is destroyed, which takes the instantiated prefab and everything under it.
        GameObject.Destroy(manager.gameObject.transform.root.gameObject); // Root 대상 파괴
    }
}
