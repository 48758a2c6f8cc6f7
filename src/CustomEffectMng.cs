/*
 * Keeps an offscreen render target that the main and sky box cameras draw into, then turns it into
 * the final screen image. Start finds the cameras and the battle encount effect, builds the copy
 * material and picks the formats the device supports, then creates the target. Each frame, Update
 * follows GraphicsUtil.enablePostEffects and moves the cameras between that target and the display
 * buffers. EffectProcess, called from PostEffectCamera after rendering, either copies the target
 * to the screen or chains the active effects. StartWindowMode, StartColorCorrection and
 * StartFadeIn set state that EffectProcess reads.
 */
using UnityEngine;

using System.Collections.Generic;

public class CustomEffectMng : SingletonMonoBehaviour<CustomEffectMng> {

  /// <summary>
  /// On both scene start and scene end, both static flags are put back to true.
  /// </summary>
  public class ResetableUtil : Resetable
  {
    public override void OnStartScene_Impl()
    {
      IS_PRO = true;
      IS_IPHONE6 = true;
    }

    public override void OnEndScene_Impl()
    {
      IS_PRO = true;
      IS_IPHONE6 = true;
    }
  }
  
  public Shader m_copy_shader;
  public Material m_copy_material;

  // 使うRenderTextureの形式
  private RenderTextureFormat m_renderTextureFormat = RenderTextureFormat.Default;

  // m_validFormatsの中でのインデックス
  private int m_renderTextureIndex;

  // シーン中のオブジェクトをレンダリングする用のテクスチャ
  public RenderTexture m_mainTargetTexture;
  private int m_mainTargetWidth  = 1024;
  private int m_mainTargetHeight = 1024;

  public RenderTexture m_screenTexture;

  public static bool IS_PRO = true;
  /// <summary>
  /// IS_IPHONE6 picks a 32-bit depth buffer for the main target instead of 16-bit.
  /// </summary>
  public static bool IS_IPHONE6 = true;

  public RenderTexture GetMainTargetTexture(){ return m_mainTargetTexture; }
  public RenderTextureFormat GetRenderTextureFormat(){ return m_renderTextureFormat; }
  public int GetRenderTextureIndex(){ return m_renderTextureIndex; }

  /// <summary>
  /// Indexes m_effects, and Count sizes that array. This file fills only the CCorrection slot, so
  /// every loop over m_effects skips null entries.
  /// </summary>
  enum CustomEffect {
    SSAO,
    CCorrection,

    Count,
  }
  private CustomEffectBase[] m_effects = new CustomEffectBase[(int)CustomEffect.Count];

  // ShaderPhase - シェーダーのPassをスクリプトから選択するための名前
  public enum ShaderPhase {
    Copy = 0,
    CopyWithOffset,
    CopyWithOffset_CC,
    Copy_CC,
    Fade,
    Fill,
    OverWrite,
    Clear,
    Test,
    Warning
  }

  public List<RenderTextureFormat> m_validFormats = new List<RenderTextureFormat>();
  /// <summary>
  /// Start probes these candidates, and the supported ones go into m_validFormats in this order.
  /// </summary>
  private RenderTextureFormat[] rtFormats = { RenderTextureFormat.ARGB32,
                                              RenderTextureFormat.ARGB1555,
					      RenderTextureFormat.ARGB4444,
					      RenderTextureFormat.RGB565,
					      RenderTextureFormat.R8 };

  // カメラ
  private Camera m_mainCamera;       // メインのカメラ

  private Camera m_effectCamera;     // ポストエフェクト用カメラ
  private bool m_enablePostEffects = true;

  private Camera m_skyBoxCamera;     // スカイボックス用カメラ

  protected override void Awake()
  {
    base.Awake();

    // With both references cleared, the first DestroyRenderTexture call in Start has nothing to
    // release.
    m_mainTargetTexture = null;
    m_screenTexture     = null;
  }

  public void Setup()
  {
    // Builds the material only if none exists yet. Start later replaces it with a new one whatever
    // happens here.
    if( m_copy_material == null ){
      m_copy_material                 = new Material( m_copy_shader );
      m_copy_material.hideFlags       = HideFlags.HideAndDontSave;
    }
  }
  // Use this for initialization
  public void Start()
  {
    m_mainCamera   = Camera.main;
    m_effectCamera = GameObject.Find( "PostEffectCamera" ).GetComponent<Camera>();
    m_skyBoxCamera = GameObject.Find( "SkyBoxCam" ).GetComponent<Camera>(); 
    // The ColorCorrectionCustom component must be on this GameObject, or the ProcSwitch call on
    // the next line throws.
    m_effects[(int)CustomEffect.CCorrection] = (ColorCorrectionCustom)gameObject.GetComponent<ColorCorrectionCustom>();
    m_effects[(int)CustomEffect.CCorrection].ProcSwitch( true );
    
    // Without render texture support, the effects are switched off and the whole object is
    // deactivated, so its Update stops running.
    if( !SystemInfo.supportsRenderTextures ){
      for( int i = 0; i < (int)CustomEffect.Count; i++ ){
	if( m_effects[i] != null ){
	  m_effects[i].ProcSwitch( false );
	}
      }
      this.gameObject.SetActive( false );
      return;
    } 

    m_copy_material              = new Material( m_copy_shader );
    m_copy_material.hideFlags    = HideFlags.HideAndDontSave;

    startTimer = 0.0f;        // フェードインタイマー
    
    // 今使っている画面サイズを取っておく
    int width  = Screen.width;
    int height = Screen.height;
    
    // The target size is taken from the screen only here. Later calls to CreateMainTargetTexture
    // reuse this size even if the screen has changed.
    m_mainTargetWidth  = width;
    m_mainTargetHeight = height;
    
    DestroyRenderTexture();

    // 生成できるフォーマットを列挙
    m_validFormats.Clear();
    for( int i = 0; i < rtFormats.Length; i ++ ){    
      if( SystemInfo.SupportsRenderTextureFormat( rtFormats[i] ) ){
        m_validFormats.Add( rtFormats[i] );
      }
    }

    // エンカウントエフェクト
    m_battleEncountEffect = GameObject.Find( "PostEffectCamera" ).GetComponent<BattleEncountEffect>();
    CreateMainTargetTexture();
  }
  
  // フォーマットを変更する
  public void ResetRenderTextureFormat( RenderTextureFormat format )
  {
    // The requested format may be overwritten by the format the new texture actually reports.
    m_renderTextureFormat = format;
    CreateMainTargetTexture();
  }

  // レンダーテクスチャ破棄
  private void DestroyRenderTexture()
  {
    // Each texture goes back to RenderTextureMng and its reference is nulled, so calling this
    // twice is harmless.
    if( m_mainTargetTexture != null ){
      RenderTextureMng.Release( m_mainTargetTexture );
      m_mainTargetTexture = null;
    }

    if( m_screenTexture != null ){
      RenderTextureMng.Release( m_screenTexture );
      m_screenTexture = null;
    }      
  }

  // レンダーテクスチャ生成
  private void CreateMainTargetTexture()
  {
    int height = Screen.height;
    
    DestroyRenderTexture();

    // 新規にレンダーテクスチャを生成        
    RenderTextureFormat targetFormat = m_renderTextureFormat;

    if( IS_IPHONE6 ){
      m_mainTargetTexture   = RenderTextureMng.New( m_mainTargetWidth, m_mainTargetHeight, 32, targetFormat );
    }else{
      m_mainTargetTexture   = RenderTextureMng.New( m_mainTargetWidth, m_mainTargetHeight, 16, targetFormat );
    }

    // Stores the format the texture really got, so that the index lookup below matches it.
    m_renderTextureFormat = m_mainTargetTexture.format;

    m_mainTargetTexture.wrapMode    = TextureWrapMode.Clamp;
    m_mainTargetTexture.filterMode  = FilterMode.Point;
    m_mainTargetTexture.useMipMap   = false;
    m_mainTargetTexture.generateMips = false;
    m_mainTargetTexture.name        = "mainTargetTexture";

    // RenderTextureをシーン全体のターゲットに設定
    Camera.main.SetTargetBuffers( m_mainTargetTexture.colorBuffer, m_mainTargetTexture.depthBuffer );

    // 現在のターゲットのインデックスを特定
    for( int i = 0; i < m_validFormats.Count; i++ ){
      if( m_validFormats[i] == m_renderTextureFormat ){
	m_renderTextureIndex = i;
	break;
      }
    }
    
    // EarthViewとかの漫画風描画に使う半分サイズのテクスチャも生成
    int pow  = GraphicsUtil.GetExponentLE(height / 1);	
    if( pow > 256 ){
      pow = 256;
    }
    int pow2 = pow / 2;

    m_screenTexture = RenderTextureMng.New( pow2, pow, 0, targetFormat );
    m_screenTexture.wrapMode       = TextureWrapMode.Clamp;
    m_screenTexture.filterMode     = FilterMode.Bilinear;
    m_screenTexture.useMipMap      = false;
    m_screenTexture.generateMips   = false;
    m_screenTexture.name           = "ScrTex";

    // The sky box camera is looked up by name again here instead of using m_skyBoxCamera.
    GameObject skyCam = GameObject.Find( "SkyBoxCam" );
    Camera     cam    = skyCam.GetComponent<Camera>();
    if( cam != null ){
      cam.SetTargetBuffers( m_mainTargetTexture.colorBuffer, m_mainTargetTexture.depthBuffer ); 
    }

    // ScrTexはシェーダで参照するので、グローバルに設定
    Shader.SetGlobalTexture("_ScrTex", m_screenTexture);

    ResetCameraSetting();
  }

  // エフェクト
  public void ResetCameraSetting()
  {
    // Does nothing while the component is disabled. Otherwise it makes the main camera recompute
    // its aspect after retargeting.
    if( !enabled ){
      return;
    }
    m_mainCamera.ResetAspect();
  }
  
  void Update()
  {
    Camera cam = Camera.main;

    if( cam == null ){
      return;
    }
 
    // enablePostEffectの更新
    if( m_enablePostEffects != GraphicsUtil.enablePostEffects ){
      m_enablePostEffects = GraphicsUtil.enablePostEffects;
	
      if( m_enablePostEffects ){
	       CreateMainTargetTexture();
	       cam.SetTargetBuffers( SingletonMonoBehaviour<CustomEffectMng>.instance.m_mainTargetTexture.colorBuffer ,SingletonMonoBehaviour<CustomEffectMng>.instance.m_mainTargetTexture.depthBuffer );
	       m_skyBoxCamera.SetTargetBuffers( SingletonMonoBehaviour<CustomEffectMng>.instance.m_mainTargetTexture.colorBuffer ,SingletonMonoBehaviour<CustomEffectMng>.instance.m_mainTargetTexture.depthBuffer ); 
      }else{
	      cam.SetTargetBuffers( Display.main.colorBuffer, Display.main.depthBuffer );
        m_skyBoxCamera.SetTargetBuffers( Display.main.colorBuffer, Display.main.depthBuffer );
        Shader.SetGlobalTexture( "_ScrTex", null ); 
	      GraphicsUtil.SetSSAOActive( false );
	      cam.pixelRect   = new Rect( 0.0f, 0.0f, Screen.width, Screen.height );
	      cam.ResetAspect();
	      DestroyRenderTexture();
      }
    }

    // Copying the clip planes every frame keeps the post effect camera's depth range the same as
    // the main camera's.
    m_effectCamera.nearClipPlane = cam.nearClipPlane;
    m_effectCamera.farClipPlane  = cam.farClipPlane;
    
    for( int i = 0; i < m_effects.Length; i++ ){
      if( m_effects[i] != null ){
	       m_effects[i].MyUpdate();
      }
    }

    if( m_enablePostEffects ){
      // レンダーテクスチャが消えていたら作成
      if( m_mainTargetTexture == null || m_mainTargetTexture.IsCreated() == false ){
	       CreateMainTargetTexture();
      }
    }
  }

  public void EffectProcess()
  {
    // ポストエフェクト
    if( !m_enablePostEffects ){
      return;
    }

    // メインレンダーターゲットが消えていたらリターン
    if( m_mainTargetTexture == null || m_mainTargetTexture.IsCreated() == false ){
      return;
    }

    // エフェクト
    int     cnt                     = 0;
    int     frameCount              = Time.frameCount;
    // A fresh array each call, holding the active effects packed in m_effects order, with cnt
    // entries used.
    CustomEffectBase[] eff          = new CustomEffectBase[(int)CustomEffect.Count];

    // 漫画風描画用の縮小バッファは2フレーム毎に作る
    if( frameCount % 2 == 0 ){
      Copy( m_mainTargetTexture, m_screenTexture );
    }

    // プロセスが走るエフェクトをリストアップ
    for( var e = 0; e < m_effects.Length; e++ ){
      if( m_effects[e] != null && m_effects[e].IsProc() ){
	    eff[cnt] = m_effects[e];
	    cnt++;
      }
    }

    bool isFieldMission = m_battleEncountEffect.enabled && SingletonMonoBehaviour<EarthViewSwitch>.instance.isMissionTypeField;
    // startTimer grows only after StartFadeIn. Until it exceeds endFI, the fade pass runs instead
    // of the window or plain copy.
    if( m_start_fadein ){
      startTimer += Time.deltaTime;
    }

    if( cnt == 0 ){
      if( startTimer <= endFI ) {
         var target = m_mainTargetTexture;
	       CopyWithFade( target );  
      }else{
	       if( m_useCopyOffset ){	   
	         if( isFieldMission ){
	       	   // The battle effect draws the main target onto itself before the copy to the
	       	   // screen.
	       	   m_battleEncountEffect.RenderImage( m_mainTargetTexture, m_mainTargetTexture );
	         }
           if( !m_use_cc ){
	           CopyWithOffset( m_mainTargetTexture, null, m_posOffset, m_uvOffset);
           }else{
              // The color correction blend ramps with time. With m_fiTime at 2, after 1 s the
              // ratio is 0.5, and it stays at 1 from 2 s on.
              m_fiTimer += Time.deltaTime;
              float ratio = m_fiTimer / m_fiTime;
              if( ratio > 1.0f ){ ratio = 1.0f; }
              m_copy_material.SetFloat("_Ratio", ratio);
              CopyWithOffset_CC( m_mainTargetTexture, null, m_posOffset, m_uvOffset);
           }
	      }else{
	        // A null destination makes Blit draw to the frame buffer.
	        Copy( m_mainTargetTexture, null );
	      }
      }
    }else{
      if( isFieldMission ){
	      m_battleEncountEffect.RenderImage( m_mainTargetTexture, m_mainTargetTexture );
      }

      RenderTexture temp_tex = null;
      int targetW = m_mainTargetTexture.width;
      int targetH = m_mainTargetTexture.height;

      // This loop chains the effects: the first reads the main target, each middle effect writes
      // to a temporary, and the last writes to the frame buffer. For cnt 2: effect 0 goes from the
      // main target to temp A, then effect 1 goes from A to the screen and A is released.
      for( var l = 0; l < cnt; l++ ){

	// テンポラリなテクスチャを取得
	bool releas_temp_src = false;
	bool releas_temp_dst = false;
	RenderTexture src;
	RenderTexture dest;
	if( l == cnt - 1 ){
	  dest = null; /// frame buffer
	  releas_temp_dst = true;

	  if( l == 0 ){
	    src = m_mainTargetTexture;
	  }else{
	    src = temp_tex;
	    releas_temp_src = true;
	  }
	}else{
	  dest = RenderTextureMng.GetTemporary( targetW, targetH, 0 );

	  if( l == 0 ){
	    src = m_mainTargetTexture;
	  }else{
	    src = temp_tex;
	    releas_temp_src = true;
	  }
	}

	if( m_useCopyOffset ){
	  eff[l].EffectProcess( src, dest, m_posOffset, m_uvOffset ); 
	}else{
	  eff[l].EffectProcess( src, dest );
	}

	// テンポラリなテクスチャなので開放しちゃって良い
	if( !releas_temp_dst ){
	  temp_tex = dest;
	}
	if( releas_temp_src ){
	  RenderTextureMng.ReleaseTemporary( src );
	}
      }
    }

    // ミノムシ警告
    if( SingletonMonoBehaviour<ExternalMng>.instance.IsFileAmountMax() ){
      WarningBlit();
    }
  }
  
  public void Copy( Texture source, RenderTexture destination )
  {
    Graphics.Blit( source, destination, m_copy_material, 0 );
  }

  // ずらして表示
  public void CopyWithOffset( Texture source, RenderTexture destination, Vector4 posOffset, Vector4 uvOffset )
  {
    // _PosOfs and _UVOfs feed pass 1. The default (1,1,0,0) stands for full scale with no shift.
    m_copy_material.SetVector("_PosOfs", posOffset);
    m_copy_material.SetVector("_UVOfs", uvOffset);
    Graphics.Blit( source, destination, m_copy_material, 1);
  }

  public void CopyWithOffset_CC( Texture source, RenderTexture destination, Vector4 posOffset, Vector4 uvOffset )
  {
    m_copy_material.SetVector("_PosOfs", posOffset);
    m_copy_material.SetVector("_UVOfs", uvOffset);
    // Pass 2 also reads the _RampTex and _Ratio values set by StartColorCorrection and
    // EffectProcess.
    Graphics.Blit( source, destination, m_copy_material, 2);
  }

  // フェードイン
  public void CopyWithFade( Texture source )
  {
    // With endFI at 4 and startTimer at 1, the scale is 0.25. From startTimer 4 onward it stays at
    // 1.
    float scale = Mathf.Clamp01( startTimer / endFI );

    m_copy_material.SetFloat("_ColorScale", scale );
    Graphics.Blit( source, null, m_copy_material, (int)ShaderPhase.Fade );
  }

  // ターゲットを指定した色で塗りつぶす
   public void FillTarget(RenderTexture dest, Color fillColor)
   {
     m_copy_material.SetColor("_Color", fillColor);
     // A null source means the Fill pass gets its output only from _Color. OverWriteTarget below
     // differs only in the pass it uses.
     Graphics.Blit( null, dest, m_copy_material, (int)ShaderPhase.Fill );
   }
   
  // 前のpass を reset し　新規に描画する
  public void OverWriteTarget(RenderTexture dest, Color fillColor){
    m_copy_material.SetColor("_Color", fillColor); 
    Graphics.Blit(null,dest,m_copy_material,(int)ShaderPhase.OverWrite);
  }
 
  // ターゲットをクリアする
  public void ClearRenderTexture(RenderTexture dest)
  {
    Graphics.Blit( null, dest, m_copy_material, (int)ShaderPhase.Clear );
  }

  public void TestBlit( Texture source, Color color ){
    m_copy_material.SetColor("_Color", color);
    // Draws the source, tinted through _Color, straight to the frame buffer.
    Graphics.Blit( source, null, m_copy_material, (int)ShaderPhase.Test );
  }

  // ミノムシ警告（main frame buffer）
  public void WarningBlit(){
    Graphics.Blit( null, null, m_copy_material, (int)ShaderPhase.Warning );
  }
  
  /// <summary>
  /// Stay at full scale with no shift until StartWindowMode supplies new offsets.
  /// </summary>
  private Vector4 m_posOffset = new Vector4( 1.0f, 1.0f, 0.0f, 0.0f );
  private Vector4 m_uvOffset  = new Vector4( 1.0f, 1.0f, 0.0f, 0.0f );
  
  private bool m_useCopyOffset = false;

  public void StartWindowMode( Vector4 posOffset, Vector4 uvOffset )
  {
    // Until EndWindowMode is called, EffectProcess uses the offset copies and passes these offsets
    // to each effect.
    m_useCopyOffset = true;

    m_posOffset  = posOffset;
    m_uvOffset   = uvOffset;
  }

  public void EndWindowMode()
  {
    m_useCopyOffset = false;
  }

  // // カラーコレクションの開始、終了－－－－－－
  private bool m_use_cc = false;
  private float m_fiTimer = 0.0f;
  private float m_fiTime  = 1.0f;

  /// <summary>
  /// The copy material must already exist, because it is set here. Resetting _Ratio and the timer
  /// starts the blend from 0 over fiTime seconds.
  /// </summary>
  public void StartColorCorrection( ColorCorrectionCustom.FilterType type, float fiTime ) 
  {
    ColorCorrectionCustom cc = gameObject.GetComponent<ColorCorrectionCustom>();
    cc.m_filterType = type;

    m_copy_material.SetTexture( "_RampTex", cc.GetTexture() );
    m_copy_material.SetFloat("_Ratio", 0.0f);
    m_fiTimer = 0.0f;
    m_fiTime  = fiTime;

    m_use_cc  = true;
  }

  public void EndColorCorrection() 
  {
    ColorCorrectionCustom cc  = gameObject.GetComponent<ColorCorrectionCustom>();
    // Clears the filter type and the flag only. _RampTex and _Ratio keep their last values.
    cc.m_filterType = ColorCorrectionCustom.FilterType.None;
    m_use_cc  = false;
  }
  
  // // フェードインの開始――－－－－－－
  private bool  m_start_fadein = false;
  private float startTimer;
  /// <summary>
  /// The fade length in seconds. It defaults to 4 until StartFadeIn changes it.
  /// </summary>
  private float endFI = 4.0f;

  // バトルエンカウントエフェクト
  private BattleEncountEffect m_battleEncountEffect;

  // フェードイン開始
  public void StartFadeIn( float time )
  {
    // Doesn't reset startTimer, so call ResetStartTimer to replay a fade that has already run.
    m_start_fadein = true;
    endFI = time;
  }

  // フェードインタイマーをリセットする
  public void ResetStartTimer(){
    startTimer = 0.0f;
  }
}
