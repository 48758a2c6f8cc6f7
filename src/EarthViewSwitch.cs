/*
 * Switches the earth rendering between a full-screen field view and a mission view shown in a
 * centred window. Start snapshots the main camera and the "SkyBoxCam" camera, and ViewSwitch then
 * either restores those snapshots or moves both cameras into a scissored window.
 * rectBattleViewport must be set before switching to Mission. Start must run before any switch, or
 * componentCache is still null.
 */
using UnityEngine;

public class EarthViewSwitch : SingletonMonoBehaviour<EarthViewSwitch>
{
	public enum eViewType
	{
		Field,
		Mission
	}

	/// <summary>
	/// Records a camera's viewport rect and depth when built, so a later SetDefault can put them
	/// back after Mission mode has changed them.
	/// </summary>
	private class CameraInfo
	{
		public Camera cam;

		private Rect rectViewport;

		private float depth;

		/// <summary>
		/// For a null camera, cam stays null and SetDefault does nothing.
		/// </summary>
		public CameraInfo(Camera camera)
		{
			if (null == camera)
			{
				return;
			}
			cam = camera;
			rectViewport = cam.rect;
			depth = cam.depth;
		}

		public void SetDefault()
		{
			if (!(null == cam))
			{
				cam.rect = rectViewport;
				cam.depth = depth;
				// The aspect and projection are reset as well, so a scissor-driven projection from
				// Mission mode does not outlive the restore.
				cam.ResetAspect();
				cam.ResetProjectionMatrix();
			}
		}
	}

	private class ViewComponentCache
	{
		public CameraInfo earthCamera;

		public CameraInfo skyboxCaemra;

		public CameraInfo postEffectCamera;

		public ViewComponentCache()
		{
			earthCamera = null;
			postEffectCamera = null;
			earthCamera = new CameraInfo(Camera.main);
			// If no "SkyBoxCam" object exists, skyboxCaemra stays null and every skybox step in
			// Change is skipped.
			GameObject skyBoxCamObject = GameObject.Find("SkyBoxCam");
			if (null != skyBoxCamObject)
			{
				skyboxCaemra = new CameraInfo(skyBoxCamObject.GetComponent<Camera>());
			}
		}
	}

	public bool isMissionTypeField;

	private eViewType viewType;

	private ViewComponentCache componentCache;

	public Rect rectBattleViewport
	{
		get;
		set;
	}

	/// <summary>
	/// Start sets isMissionTypeField to true, so this returns FieldMission unless the field is
	/// cleared later.
	/// </summary>
	public Switcher.Mode GetMissionMode()
	{
		if (isMissionTypeField)
		{
			return Switcher.Mode.FieldMission;
		}
		return Switcher.Mode.Mission;
	}

	private void Start()
	{
		isMissionTypeField = true;
		componentCache = new ViewComponentCache();
	}

	[ContextMenu("Field")]
	private void Test_Field()
	{
		ViewSwitch(eViewType.Field);
	}

	[ContextMenu("Mission")]
	private void Test_Mission()
	{
		ViewSwitch(eViewType.Mission);
	}

	public void ViewSwitch(eViewType type)
	{
		Change(type);
	}

	private void SetScissor(Camera c, Rect rect, Vector2 offset)
	{
		Scissor scissor = c.GetComponent<Scissor>();
		if (null != scissor)
		{
			scissor.enabled = true;
			scissor.rect = rect;
			scissor.offset = offset;
			Scissor.SetScissorRect(c, rect, offset);
		}
	}

	private void ResetScissor(Camera c)
	{
		Scissor scissor = c.GetComponent<Scissor>();
		if (null != scissor)
		{
			scissor.enabled = false;
		}
	}

	private void Change(eViewType type)
	{
		// viewType starts as Field, the enum's default, so a first request for Field does nothing
		// until Mission has been applied.
		if (viewType == type)
		{
			return;
		}
		viewType = type;
		switch (viewType)
		{
		case eViewType.Field:
		{
			CameraInfo cameraInfo = componentCache.earthCamera;
			if (cameraInfo != null)
			{
				cameraInfo.SetDefault();
				ResetScissor(cameraInfo.cam);
			}
			cameraInfo = componentCache.postEffectCamera;
			if (cameraInfo != null)
			{
				cameraInfo.SetDefault();
			}
			cameraInfo = componentCache.skyboxCaemra;
			if (cameraInfo != null)
			{
				cameraInfo.SetDefault();
				ResetScissor(cameraInfo.cam);
			}
			// Field mode disables each scissor before EndWindowMode runs.
			SingletonMonoBehaviour<CustomEffectMng>.instance.EndWindowMode();
			break;
		}
		case eViewType.Mission:
		{
			CameraInfo cameraInfo = null;
			Rect rect = rectBattleViewport;
			cameraInfo = componentCache.postEffectCamera;
			if (cameraInfo != null)
			{
				cameraInfo.cam.depth = 3f;
			}
			Vector4 idparam = new Vector4(rect.width, rect.height, rect.x, rect.y);
			// The window is centred. Width 0.6 and height 0.5 give a left edge of 0.5 - 0.3 = 0.2
			// and a bottom edge of 0.5 - 0.25 = 0.25.
			Vector4 sizeparam = new Vector4(rect.width, rect.height, 0.5f - rect.width * 0.5f, 0.5f - rect.height * 0.5f);
			SingletonMonoBehaviour<CustomEffectMng>.instance.StartWindowMode(idparam, sizeparam);
			rect.x = sizeparam.z;
			rect.y = sizeparam.w;
			// The offset holds the vertical shift from the requested y to the centred y. A y of
			// 0.1 with a centred 0.25 gives -0.15. The horizontal offset is always 0.
			Vector2 offset = new Vector2(0f, idparam.w - sizeparam.w);
			if (componentCache.skyboxCaemra != null)
			{
				componentCache.skyboxCaemra.cam.depth = 3f;
				SetScissor(componentCache.skyboxCaemra.cam, rect, offset);
			}
			if (componentCache.earthCamera != null)
			{
				// Depth 4 draws the earth camera after the skybox camera at depth 3, so the earth
				// appears on top inside the same window.
				componentCache.earthCamera.cam.depth = 4f;
				SetScissor(componentCache.earthCamera.cam, rect, offset);
			}
			break;
		}
		}
	}
}
