/*
 * Fades a full-screen UI panel in and out over a blurred snapshot of the background. SetFadeObject
 * has to run first. It sizes the given widget and its collider to the screen, builds a disabled
 * capture camera whose CaptureFramebuffer blurs into a pooled 128x128 render texture, and shows
 * that texture on the widget. Capture and FadeTo both restart one coroutine, UpdateFade. When a
 * capture is pending, it waits for the shared capture flag on uiCameraMng, takes it, may load the
 * party model background, runs the camera for a frame and frees the flag. It then applies
 * renderQueueNext and moves the panel alpha toward alphaNext.
 */
using UnityEngine;
using System.Collections;

public class euiBlurPanel : MonoBehaviour
{
	const int TextureSize = 128;
	/// <summary>
	/// CreateRenderTexture falls back to the default format when the device cannot render to this
	/// one.
	/// </summary>
	const RenderTextureFormat FormatRT = RenderTextureFormat.RGB565;
	const TextureFormat FormatT  = TextureFormat.RGB24;

	// Fade parameters --------------------------
	float m_alpha;
	float m_time;
	float m_timeMax;
	IEnumerator m_update;
	Transform m_trans;
	UIPanel m_panel;
	UITexture m_textureUI;

	// Utility Objects --------------------------
	GameObject m_captureCamera;
	CaptureFramebuffer m_captureComp;
	RenderTexture m_captureTexture;

	// Control flag -----------------------------
	bool m_capture;
	/// <summary>
	/// True only while this panel holds uiCameraMng's capture flag, so a stopped coroutine can hand
	/// the flag back.
	/// </summary>
	bool m_usedCaptureLayer;
	PartyTopModelController m_modelCtrl;

	#region 外部公開パラメータ
	public float alphaNext;
	public int renderQueueNext;
	public bool IsPlay()
	{
		// Stays true while the current alpha differs from the target or a coroutine is still
		// pending.
		return m_alpha != alphaNext || m_update != null;
	}
	public bool IsActive()
	{
		return 0f < m_alpha;
	}
	#endregion

	RenderTexture CreateRenderTexture(string texName)
	{
		RenderTextureFormat fmt = FormatRT;
		if(!SystemInfo.SupportsRenderTextureFormat(FormatRT)){fmt = RenderTextureFormat.Default;}
		var tex = RenderTextureMng.New(TextureSize, TextureSize, 16, fmt);
		tex.name = texName;
		tex.filterMode = FilterMode.Bilinear;
		tex.hideFlags = HideFlags.DontSave;
		return tex;
	}
	void ReleaseRenderTexture(RenderTexture tex)
	{
		RenderTextureMng.Release(tex);
	}

	public void SetFadeObject(GameObject obj, UIPanel panel, PartyTopModelController modelCtrl)
	{
		Camera camera = null;
		var layer = LayerMask.NameToLayer("capture");

		if(obj != null && panel != null)
		{
			m_trans = transform;
			m_panel = panel;
			m_modelCtrl = modelCtrl;

			// Init UI Texture -----------------------
			m_textureUI = obj.GetComponent<UITexture>();
			if(m_textureUI != null){uiUtil.SetActive(m_textureUI.gameObject, true);}

			// Resize Collider -----------------------
			var collider = obj.GetComponent<BoxCollider>();
			if(collider == null){collider = obj.AddComponent<BoxCollider>();}
			
			var widget = obj.GetComponent<UIWidget>();
			if(widget != null)
			{
				// Rounds the screen size up and adds two units of margin, e.g. a 1136.4 wide
				// screen gives 1137 + 2 = 1139.
				widget.width = Mathf.CeilToInt(uiUtil.screenWidth) + 2;
				widget.height = Mathf.CeilToInt(uiUtil.screenHeight) + 2;
				collider.size = new Vector3(widget.width, widget.height);
			}

			// Change texture object parent
			uiUtil.SetParent(obj.transform, m_trans);

			// Init Capture object -------------------
			if(m_captureCamera == null)
			{
				// Create Capture camera
				m_captureCamera = new GameObject("BlurCamera", typeof(Camera));
				m_captureCamera.layer = layer;

				if(m_modelCtrl != null)
				{
					camera = m_captureCamera.camera;

					// Copy to model captured camera
					m_modelCtrl.CopyToCamera(camera);
					// The camera draws only the capture layer, keeps whatever is already in the
					// target and renders before cameras of higher depth.
					camera.cullingMask = 1 << layer;
					camera.clearFlags = CameraClearFlags.Nothing;
					camera.depth = -2;

					// Copy to model captured camera transform
					m_modelCtrl.CopyToCameraTrans(m_captureCamera.transform);
				}

				// Add CaptureFramebuffer component
				m_captureComp = m_captureCamera.AddComponent<CaptureFramebuffer>();
				m_captureComp.captureTexture = null;
				m_captureComp.shader = Shader.Find("Custom/FastBlurCustum");
				m_captureComp.blur = true;
				// The camera stays off until UpdateFade turns it on for the capture frame.
				uiUtil.SetActive(m_captureCamera, false);
			}

			// Attach Texture
			if(m_captureTexture == null)
			{
				// Created once and shared by the capture component, which writes into it, and the
				// widget, which displays it.
				m_captureTexture = CreateRenderTexture("BlurTexture");
				if(m_captureComp != null)
				{
					m_captureComp.captureTexture = m_captureTexture;
				}
				if(m_textureUI != null)
				{
					m_textureUI.mainTexture = m_captureTexture;
				}
			}
		}

		// Hides the panel and texture on every call, also when obj or panel is null.
		SetTexActive(false);
	}
	public GameObject button{get{return m_textureUI == null ? null : m_textureUI.gameObject;}}

	#region RenderQueue
	/// <summary>描画順</summary>
	public int renderQueue
	{
		get{return m_panel != null ? m_panel.startingRenderQueue : 0;}
		set
		{
			// Nothing changes when there is no panel or the value is already set. Otherwise depth
			// follows the render queue and the whole hierarchy moves to the matching layer.
			if(m_panel != null && m_panel.startingRenderQueue != value)
			{
				m_panel.startingRenderQueue = value;
				m_panel.depth = value;
				if(m_trans != null){uiUtil.SetLayer(m_trans, euiRenderQueue.ToLayer(value));}
				m_panel.Refresh();
			}
		}
	}
	/// <summary>レイヤー</summary>
	public int layer{get{return euiRenderQueue.ToLayer(renderQueue);}}
	#endregion

	/// <summary>透明度変更</summary>
	/// <param name="a">透明度</param>
	/// <param name="time">変更にかかる時間</param>
	public void FadeTo(float a, float time)
	{
		// FadeTo reads m_panel with no null check, so SetFadeObject must already have stored a
		// panel. The fade starts from the alpha the panel shows now.
		m_alpha = m_panel.alpha;
		m_time = 0f;
		alphaNext = Mathf.Clamp01(a);
		m_timeMax = time;
		StartUpdate();
	}
	void StartUpdate()
	{
		if(m_update != null)
		{
			CoroutineMng.Stop(m_update);
			// A capture stopped while it holds the capture layer gives it back, so the restarted
			// one can take it again.
			if(m_usedCaptureLayer){uiCameraMng.instance.usedCaptureLayer = m_usedCaptureLayer = false;}
		}
		m_update = UpdateFade();
		CoroutineMng.Start(m_update);
	}
	IEnumerator UpdateFade()
	{
		// Capture
		if(m_capture)
		{
			// Wait until capturing other blur screen
			while(uiCameraMng.instance.usedCaptureLayer)
			{
				// Polls once per frame so only one blur panel captures at a time.
				yield return null;
			}

			// Start capturing new blur screen
			uiCameraMng.instance.usedCaptureLayer = m_usedCaptureLayer = true;

			// Setup model
			if(m_modelCtrl != null)
			{
				m_modelCtrl.partyNum = 1;
				m_modelCtrl.capture = true;
				m_modelCtrl.SetupBackground();

				// Wait until loading finished
				while(m_modelCtrl.WaitLoading())
				{
					yield return null;
				}

				// Activate the model
				m_modelCtrl.SetActiveBackground(true);
			}

			// Capture
			if(m_captureCamera != null){uiUtil.SetActive(m_captureCamera, true);}
			// Keeps the camera active for exactly one frame so the framebuffer capture can run
			// before the flag is released.
			yield return null;

			// Release
			uiCameraMng.instance.usedCaptureLayer = m_usedCaptureLayer = false;

			// Deactivate the model
			if(m_modelCtrl != null)
			{
				m_modelCtrl.SetActiveBackground(false);
			}
			
			// Finish
			m_capture = false;
		}

		// 透明度もどりやすいように直前だけど描画順を変更しておく
		if(0f < alphaNext){renderQueue = renderQueueNext;}

		// A zero or negative time jumps straight to the target alpha.
		if(0f < m_timeMax)
		{
			while(m_alpha != alphaNext)
			{
				// Fade in/out
				m_time += Time.deltaTime;
				// Lerps from the current alpha, not the start alpha, so the fade eases out and
				// lands exactly on the target once m_time reaches m_timeMax. Example from 0 to 1
				// with timeMax 1 and 0.25 s frames: 0.25, 0.625, 0.906, then 1.
				m_alpha = Mathf.Lerp(m_alpha, alphaNext, Mathf.Clamp01(m_time / m_timeMax));
				if(m_panel != null){m_panel.alpha = m_alpha;}
				SetTexActive(0f < m_alpha);

				yield return null;
			}
		}
		else
		{
			m_alpha = alphaNext;
		}
		if(m_panel != null){m_panel.alpha = m_alpha;}

		SetTexActive(0f < m_alpha);
		// Clearing the handle lets IsPlay report false and lets StartUpdate skip the stop step.
		m_update = null;
	}
	void SetTexActive(bool active)
	{
		if(m_panel != null){m_panel.enabled = active;}
		if(m_textureUI != null){uiUtil.SetActive(m_textureUI.gameObject, active);}
	}

	/// <summary>背景のキャプチャ</summary>
	public void Capture()
	{
		// The flag is consumed, and cleared, by the next UpdateFade run.
		m_capture = true;
		StartUpdate();
	}

	/// <summary>キャプチャ中？</summary>
	public bool IsCapture()
	{
		return m_capture;
	}

	/// <summary>オブジェクト破棄時の処理</summary>
	public void OnDestroy()
	{
		// Release
		if(m_captureTexture != null)
		{
			// Returns the texture to RenderTextureMng's pool.
			ReleaseRenderTexture(m_captureTexture);
			m_captureTexture = null;
		}
	}
}
