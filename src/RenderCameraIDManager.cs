/*
 * Maps cameras to numeric IDs. As the render pipeline begins each camera, the camera's ID is
 * published as the global shader int _CameraBaseID. An unregistered camera leaves the previous
 * value in place.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class RenderCameraIDManager : Singleton<RenderCameraIDManager>
{
	private static readonly int CameraBaseIDHash = Shader.PropertyToID("_CameraBaseID");

	private readonly Dictionary<Camera, uint> cameraIDs = new Dictionary<Camera, uint>();

	protected override void Awake()
	{
		base.Awake();
		RenderPipelineManager.beginCameraRendering += OnBeginCameraRendering;
	}

	private void OnDestroy()
	{
		RenderPipelineManager.beginCameraRendering -= OnBeginCameraRendering;
	}

	public void Register(Camera cam, uint id)
	{
		cameraIDs[cam] = id;
	}

	public void Unregister(Camera cam)
	{
		cameraIDs.Remove(cam);
	}

	private void OnBeginCameraRendering(ScriptableRenderContext context, Camera renderingCamera)
	{
		if (cameraIDs.TryGetValue(renderingCamera, out var value))
		{
			// The uint is cast because SetGlobalInt takes an int.
			Shader.SetGlobalInt(CameraBaseIDHash, (int)value);
		}
	}
}
