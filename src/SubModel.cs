/*
 * Holds one battle model's asset location and its live instance, and carries it from asynchronous
 * load through instantiation to teardown. Load requests the prefab from the ExternalMng singleton
 * and keeps the request in loader. Once IsLoaded reports done, CreateModel instantiates the asset
 * and prepares layers, shaders and textures, and SetInstance then wires up the transform and the
 * SubModelAnimator. Clear, Unload and Destroy undo this, and CopyParam takes over another model's
 * references. Placement goes through localPosition, which also turns the model toward a camera
 * position cached on first use.
 */
using UnityEngine;
/// <summary>
/// バトル用モデル情報.
/// </summary>
public class SubModel : SubUnit
{
	/// <summary>
	/// コンストラクタ.
	/// </summary>
	/// <param name="modelType"></param>
	/// <param name="path"></param>
	/// <param name="prefabname"></param>
	public SubModel(eType modelType, string path, string prefabname)
		: base()
	{
		this.path = path;
		this.prefabname = prefabname;
		this.loader = null;
		this.gameObject = null;
		this.transform = null;
		this.anim = null;
		this.modelType = modelType;
	}

	/// <summary>
	/// モデルタイプ.
	/// </summary>
	public enum eType
	{
		Unknown = 0,
		PartyMember,
		Enemy,
		TreasureBox,
		BG,
	}
	/// <summary>
	/// モデルパス.
	/// </summary>
	public string path { get; protected set; }
	/// <summary>
	/// モデルプレハブ名.
	/// </summary>
	public string prefabname { get; protected set; }
	/// <summary>
	/// 外部ローダー
	/// </summary>
	public ExternalRequest loader { get; protected set; }
	/// <summary>
	/// ゲームオブジェクト.
	/// </summary>
	public GameObject gameObject { get; protected set; }
	/// <summary>
	/// トランスフォーム.
	/// </summary>
	public Transform transform { get; protected set; }
	/// <summary>
	/// アニメーター.
	/// </summary>
	public SubModelAnimator anim { get; protected set; }

	/// <summary>
	/// スクリーン上の位置.
	/// </summary>
	public Vector3 screenPos
	{
		get
		{
			// Returns Vector3.zero when either the camera or the instance is missing, so a zero
			// result does not tell an absent model from one at the screen origin.
			if( camera != null && transform != null )
			{
				return camera.WorldToScreenPoint( transform.position );
			}

			return Vector3.zero;
		}
		set
		{
			if( camera != null && transform != null )
			{
				// ScreenToWorldPoint reads value.z as the distance in world units in front of the
				// camera, so a z of 0 puts the model at the camera's own position.
				transform.position = camera.ScreenToWorldPoint( value );
			}
		}
	}
	/// <summary>
	/// モデルタイプ.
	/// </summary>
	/// <returns></returns>
	public eType modelType { get; protected set; }

	/// <summary>
	/// パラメータをコピーする.
	/// </summary>
	/// <param name="info"></param>
	public void CopyParam(SubModel info)
	{
		if( info != null )
		{
			// Clear runs first, so this model's own instance and loader are released before the
			// other's references are copied. Afterwards both models point to the same GameObject,
			// loader and animator, and modelType is left unchanged.
			Clear();
			this.path = info.path;
			this.prefabname = info.prefabname;
			this.loader = info.loader;
			this.gameObject = info.gameObject;
			this.transform = info.transform;
			this.anim = info.anim;
			this.camera = info.camera;
		}
	}

	/// <summary>
	/// 消去時の設定.
	/// </summary>
	public override void Clear()
	{
		path = null;
		prefabname = null;

		if( anim != null )
		{
			anim.Clear();
		}
		anim = null;

		// Unload drops the loader before Destroy, so the Unload call inside Destroy finds nothing
		// left to release.
		Unload();
		Destroy();
	}

	/// <summary>
	/// 読み込み優先度を設定する
	/// </summary>
	public void SetLoadPriority(int prio)
	{
		// Only read by Load when it issues a new request, so it must be set before Load to take
		// effect.
		priority = prio;
	}

	/// <summary>
	/// ロード.
	/// </summary>
	public override void Load()
	{
		// A call made while a request already exists does nothing, and an empty path or prefab
		// name leaves loader null.
		if( loader == null )
		{
			if( !string.IsNullOrEmpty( path )
			&&  !string.IsNullOrEmpty( prefabname )
			)
			{
				loader = SingletonMonoBehaviour<ExternalMng>.instance.LoadAsset(path, prefabname, typeof(GameObject), priority);
			}
		}
	}
	
	/// <summary>
	/// アセットバンドルの解放.
	/// </summary>
	public void ReleaseAssetBundle()
	{
		if( loader != null )
		{
			SingletonMonoBehaviour<ExternalMng>.instance.ReleaseAssetBundle( loader );
		}
	}

	/// <summary>
	/// アンロード.
	/// </summary>
	public override void Unload()
	{
		if( loader != null )
		{
			SingletonMonoBehaviour<ExternalMng>.instance.Unload( loader );
			loader = null;
		}
	}

	/// <summary>
	/// ロードが終了しているか.
	/// </summary>
	public override bool IsLoaded()
	{
		if (loader == null)
		{
			// Having no request counts as loaded, so a model that never started loading, or has
			// been unloaded, reports true instead of waiting.
			return true;
		}

		return loader.IsLoaded();
	}

	/// <summary>
	/// モデルを作成する.
	/// </summary>
	/// <returns>The model.</returns>
	public virtual GameObject CreateModel( int layer, Transform root, Transform cam )
	{
		if( loader != null && loader.asset != null )
		{
			GameObject model = Object.Instantiate(loader.asset) as GameObject;
			Transform modelTrans = model.transform;
			model.layer = layer;
			// Iterating a Transform visits direct children only, so deeper descendants keep the
			// prefab's layer.
			foreach( Transform child in modelTrans )
			{
				child.gameObject.layer = layer;
			}
			GraphicsUtil.ReplaceShaders( model );
			modelTrans.parent = root;
			modelTrans.localScale = defaultScale;

			if( model.GetComponent<objAnimEvent>() == null )
			{
				model.AddComponent<objAnimEvent>().enabled = false;
			}

			foreach( Renderer renderer in modelTrans.GetComponentsInChildren<Renderer>() )
			{
				// These are shared materials, so the bias of -1 sharpens the texture for every
				// renderer that uses it, not just this instance.
				foreach( Material material in renderer.sharedMaterials )
				{
					if( material.mainTexture != null )
					{
						material.mainTexture.mipMapBias = -1.0f;
					}
				}
			}
			// The bundle is released once the instance exists, but loader is kept, so IsLoaded and
			// a later Unload still see it.
			ReleaseAssetBundle();
			
			// インスタンスをセット.
			SetInstance(model);

			// The camera is set before localPosition below because that setter caches the camera
			// position on first use to orient the model.
			if( cam != null )
			{
				camera = cam.GetComponent<Camera>();
			}

			this.localPosition = defaultPos;
			return model;
		}
		return null;
	}
	/// <summary>
	/// インスタンスをセット(クォーター版等で使用).
	/// </summary>
	/// <param name="instance"></param>
	public virtual void SetInstance(GameObject instance)
	{
		gameObject = instance;
		// A missing objModel or SubModelAnimator is added, so an instance from any source ends up
		// with an initialised animator at full alpha.
		if( gameObject != null )
		{
			transform = gameObject.transform;
			objModel com = gameObject.GetComponent<objModel>();
			if( com == null )
			{
				com = gameObject.AddComponent<objModel>();
			}
			anim = gameObject.GetComponent<SubModelAnimator>();
			if( anim == null )
			{
				anim = gameObject.AddComponent<SubModelAnimator>();
			}
			anim.Init( com );
			anim.alpha = 1.0f;
		}
		else
		{
			transform = null;
			anim = null;
		}
	}

	/// <summary>
	/// 破棄する.
	/// </summary>
	protected virtual void Destroy()
	{
		Unload();
		if( gameObject != null)
		{
			GameObject.Destroy(gameObject);
		    gameObject = null;
		    transform = null;
		}
	}

	#region position
	/// <summary>
	/// ローカル位置の指定.
	/// </summary>
	public virtual Vector3 localPosition
	{
		get
		{
			return (transform != null) ? transform.localPosition : Vector3.zero;
		}
		set
		{
			if( transform != null )
			{
				transform.localPosition = value;

				// The camera's local position is captured only once. Later camera moves are not
				// picked up here or by ChangeDefaultRot.
				if( !m_isCameraPos && camera != null )
				{
					m_cameraPos = camera.transform.localPosition;
					m_isCameraPos = true;
				}
				
				// カメラを向く.
				if( m_isCameraPos )
				{
					tempRot = defaultRot;
					// The yaw adds the XZ heading from the model to the cached camera. For
					// example, a camera at (10,0,0) and a model at the origin add Atan2(10,0) = 90
					// degrees to defaultRot.y, and a camera at (0,0,10) adds 0.
					tempRot.y += Mathf.Atan2(m_cameraPos.x - value.x, m_cameraPos.z - value.z) * Mathf.Rad2Deg;
					transform.localRotation = Quaternion.Euler(tempRot);
				}
			}
		}
	}
	private bool m_isCameraPos = false;
	private Vector3 m_cameraPos = Vector3.zero;

	/// <summary>
	/// デフォルト回転値変更.
	/// </summary>
	public void ChangeDefaultRot(float x, float y, float z)
	{
		defaultRot.x = x;
		defaultRot.y = y;
		defaultRot.z = z;

		if( m_isCameraPos && transform != null )
		{
			tempRot = defaultRot;
			// This turns toward the camera as seen from the origin, not from the current position.
			// Nothing is rotated while no instance exists.
			tempRot.y += Mathf.Atan2(m_cameraPos.x, m_cameraPos.z) * Mathf.Rad2Deg;
			transform.localRotation = Quaternion.Euler(tempRot);
		}
	}

	/// <summary>
	/// デフォルトのモデル情報.
	/// </summary>
	public Vector3 defaultPos = Vector3.zero;
	/// <summary>
	/// defaultRot is the base Euler rotation that the facing yaw is added to. CreateModel applies
	/// defaultScale as localScale and defaultPos as localPosition.
	/// </summary>
	public Vector3 defaultRot = Vector3.zero;
	public Vector3 defaultScale = Vector3.one;
	
	/// <summary>
	/// 汎用ワーク(メインスレッドだけで使う計算用).
	/// </summary>
	private static Vector3 tempRot = Vector3.zero;

	/// <summary>
	/// Z軸のオフセットを設定.
	/// </summary>
	/// <param name="zoffset">Zoffset.</param>
	public void SetZoffset( float zoffset )
	{
		GraphicsUtil.SetZOffset( gameObject, zoffset );
	}

	/// <summary>
	/// Resets the shared static scratch vector at scene start and end, so no rotation carries over
	/// between scenes.
	/// </summary>
	public class ResetableUtil : Resetable
	{
		public override void OnStartScene_Impl()
		{
			SubModel.tempRot = Vector3.zero;
		}
		public override void OnEndScene_Impl()
		{
			SubModel.tempRot = Vector3.zero;
		}
	}
	#endregion // position

	#region other
	public Camera camera = null;

	#endregion // other

	/// <summary>
	/// Load priority passed to LoadAsset until SetLoadPriority changes it.
	/// </summary>
	int priority = 20;
}
