using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Draws the histories of one HeatmapSensorManager as a line mesh. The y value is the sample times
/// the rect height, so 0.5 in a 200-high rect lands at y=100.
/// </summary>
public class UIGraph : MaskableGraphic
{
    [Header("Graph Target")]
    public uint targetId;
    public List<int> selectedSensors = new List<int>();
    public bool showTemperature = false;

    [Header("Graph Style")]
    public float thickness = 1f;
    /// <summary>
    /// This is redraws per second. Zero or a negative value removes the throttle.
    /// </summary>
    [SerializeField] private float graphRefreshRate = 40f;

    /// <summary>
    /// float.MinValue lets the first pending update render at once.
    /// </summary>
    float _lastRenderTime = float.MinValue;
    bool _pendingDirty = false;

    protected override void OnEnable()
    {
        base.OnEnable();
        HeatmapSensorManager.OnHistoryUpdated += HandleHistoryUpdated;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        HeatmapSensorManager.OnHistoryUpdated -= HandleHistoryUpdated;
    }

    void HandleHistoryUpdated(uint id)
    {
        if (id != targetId) return; // 자신이 감시하는 센서 데이터가 아니면 무시
        _pendingDirty = true;       // 렌더링 예약만 걸어둠
    }

    void LateUpdate()
    {
        if (!_pendingDirty) return; // 들어온 데이터가 없으면 계산 스킵

        // At 40, rebuilds are at least 0.025 s apart. Updates that arrive sooner keep the flag
        // set, so they are drawn later rather than lost.
        float interval = (graphRefreshRate > 0f) ? (1f / graphRefreshRate) : 0f;
        if (Time.time - _lastRenderTime < interval) return; // 지정된 시간(예: 30FPS)이 안 지났으면 스킵

        _pendingDirty = false;
        _lastRenderTime = Time.time;
        
        // 화면 프레임(60FPS)이 끝나기 직전에 딱 한 번만 렌더링 명령을 내림.
        // 이렇게 하면 1초에 수백 번 들어오는 CAN 데이터를 모두 기록하면서도, 
        // 화면 업데이트(OnPopulateMesh) 연산 횟수는 60회 이하로 제한되어 GPU 렉이 완벽히 사라집니다.
        SetVerticesDirty();
    }

    protected override void OnPopulateMesh(VertexHelper vertexHelper)
    {
        vertexHelper.Clear();

        if (selectedSensors == null || (selectedSensors.Count == 0 && !showTemperature)) return;

        HeatmapSensorManager manager;
        if (!TryGetHeatmapManager(out manager))
            return;

        float graphWidth = rectTransform.rect.width;
        float graphHeight = rectTransform.rect.height;

        // 누적된 히스토리 포인트 개수 확인
        int historyCount = manager.timeHistory != null ? manager.timeHistory.Count : 0;

        // At least two samples are needed to form one segment.
        if (graphWidth <= 0f || graphHeight <= 0f || historyCount < 2) return;

        // 양 끝(0%, 100%) 빈 공간 낭비 없이 창 크기에 맞춰 그래프의 X축 점들을 균등 배분
        float columnWidth = graphWidth / Mathf.Max(1, historyCount - 1);

        foreach (int sensorIndex in selectedSensors)
        {
            List<float> currentHistory;
            if (!TryGetSensorHistory(manager, sensorIndex, out currentHistory)) continue;
            if (currentHistory.Count < 2) continue;

            // The count is clamped to timeHistory so a longer sensor history never runs past the
            // right edge. For example, 101 samples in a 500-wide rect gives 5 units per step.
            int pointCount = Mathf.Min(currentHistory.Count, historyCount);

            Color sensorColor = GraphManager.GetSensorColor(sensorIndex);

            // 선들을 순서대로 이어서 실선 그래프 그리기
            for (int i = 0; i < pointCount - 1; i++)
            {
                Vector2 currentPoint = new Vector2(i * columnWidth, currentHistory[i] * graphHeight);
                Vector2 nextPoint = new Vector2((i + 1) * columnWidth, currentHistory[i + 1] * graphHeight);

                // Unity UI Mesh 한계 초과 방지
                if (vertexHelper.currentVertCount > 60000) break;

                AddLine(vertexHelper, currentPoint, nextPoint, thickness, sensorColor);
            }
        }

        if (showTemperature && manager.temperatureHistory != null && manager.temperatureHistory.Count >= 2)
        {
            // Clamped like the sensor lines, so the temperature line never runs past the right edge.
            int pointCount = Mathf.Min(manager.temperatureHistory.Count, historyCount);
            Color tempColor = Color.red;

            for (int i = 0; i < pointCount - 1; i++)
            {
                Vector2 currentPoint = new Vector2(i * columnWidth, manager.temperatureHistory[i] * graphHeight);
                Vector2 nextPoint = new Vector2((i + 1) * columnWidth, manager.temperatureHistory[i + 1] * graphHeight);

                if (vertexHelper.currentVertCount > 60000) break;

                // Temperature is drawn after the sensors, so it sits on top, thicker and in red.
                AddLine(vertexHelper, currentPoint, nextPoint, thickness * 1.5f, tempColor);
            }
        }
    }

    bool TryGetHeatmapManager(out HeatmapSensorManager manager)
    {
        manager = null;
        return HeatmapSensorManager.instances != null &&
               HeatmapSensorManager.instances.TryGetValue(targetId, out manager) &&
               manager != null;
    }

    /// <summary>
    /// An out-of-range index or a null entry yields false, and that sensor is skipped.
    /// </summary>
    static bool TryGetSensorHistory(HeatmapSensorManager manager, int sensorIndex, out List<float> history)
    {
        history = null;

        if (manager.sensorHistory == null ||
            sensorIndex < 0 ||
            sensorIndex >= manager.sensorHistory.Count)
        {
            return false;
        }

        history = manager.sensorHistory[sensorIndex];
        return history != null;
    }

    // 두 점을 잇는 선을 만드는 헬퍼 함수
    void AddLine(VertexHelper vertexHelper, Vector2 pointA, Vector2 pointB, float lineThickness, Color lineColor)
    {
        // 선의 방향 벡터를 구해서 수직 방향(법선 벡터) 계산 (선에 두께를 주기 위함)
        Vector2 direction = (pointB - pointA).normalized;
        // The normal is offset to both sides, so the quad is 2 * thickness wide. A zero-length
        // segment normalizes to zero and collapses to an invisible quad.
        Vector2 normal = new Vector2(-direction.y, direction.x) * lineThickness;

        int vertexIndex = vertexHelper.currentVertCount;

        // 4개의 꼭짓점(사각형) 추가
        vertexHelper.AddVert(pointA - normal, lineColor, Vector2.zero);
        vertexHelper.AddVert(pointA + normal, lineColor, Vector2.zero);
        vertexHelper.AddVert(pointB + normal, lineColor, Vector2.zero);
        vertexHelper.AddVert(pointB - normal, lineColor, Vector2.zero);

        // 삼각형 2개로 사각형 면 채우기
        vertexHelper.AddTriangle(vertexIndex, vertexIndex + 1, vertexIndex + 2);
        vertexHelper.AddTriangle(vertexIndex + 2, vertexIndex + 3, vertexIndex);
    }
}
