/*
 * Runs a composed screen effect as an ordered list of parts that are loaded, played one after
 * another, then released. Bunch holds the parts and drives them with coroutines started on
 * CoroutineMng: Load loads every part in list order, Play waits each part's delay and then creates
 * it, and Unload or Close releases them. Desc carries the effect kind and named string parameters
 * that UI parts write into labels. BunchPart subclasses supply the loading and creation for NGUI
 * prefabs, particle assets and pure delays, and the static euiEffectBunch.playingCount is raised
 * when a bunch starts playing and lowered when it is unloaded or closed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EffectBunch
{
	/// <summary>
	/// Parts are kept in insertion order, and that order is both the load order and the play order;
	/// loadState moves from Initialize to Loading, Loaded and finally Unloaded.
	/// </summary>
	public class Bunch
	{
		public Desc m_desc;

		List<BunchPart> listParts = new List<BunchPart>();
		euiScene scene;
		int loadPriority;
		
		public enum eLoadState
		{
			Initialize,
			Loading,
			Loaded,
			Unloaded
		}
		float outWaitTime;
		public eLoadState loadState{ get; private set; }
		public bool isLoaded { get { return loadState == eLoadState.Loaded; } }
		
		/// <summary>
		/// loadPriority is handed to every part's Load, and scene is the parent for created objects
		/// and the loader UI parts use.
		/// </summary>
		public Bunch( euiScene scene,int loadPriority )
		{
			this.scene = scene;
			this.loadPriority = loadPriority;
			loadState = eLoadState.Initialize;
		}

		public void Add( BunchPart part )
		{
			if( part == null ) return;
			
			listParts.Add( part );
		}
		
		/// <summary>
		/// Full lifetime of optional load, sequential play, then unload. Unload runs as soon as
		/// Play finishes, so a trailing BunchPart_Wait or BunchPart_WaitForDestroy is what keeps
		/// the created objects up; DISCOVERY_LAND, for example, ends with a 2.5 second wait before
		/// its parts are released.
		/// </summary>
		public IEnumerator PlayLife( bool load = true )
		{
			if( load ) yield return CoroutineMng.Start( Load() );

			yield return CoroutineMng.Start( Play( m_desc ) );
			
			
			
			Unload();
		}
		/// <summary>
		/// For a bunch that was already loaded, such as one returned by
		/// euiEffectBunch.LoadInstance, so the load step is skipped.
		/// </summary>
		public IEnumerator PlayLifeAfterLoad()
		{
			return PlayLife( false );
		}
		/// <summary>
		/// Loads and plays but never unloads, so the caller must later call Close or Unload, as
		/// euiEffectBunch does for its managed bunches.
		/// </summary>
		public IEnumerator LoadAndPlay()
		{
			yield return CoroutineMng.Start( Load() );
			yield return CoroutineMng.Start( Play( m_desc ) );
		}
		/// <summary>
		/// Only flags each part; the flag cuts short a part's timed Wait and ends
		/// BunchPart_WaitForDestroy, which lets a running Play finish and PlayLife reach Unload.
		/// </summary>
		public void Destroy()
		{
			int maxCount = listParts.Count;
			for( int i = 0; i < maxCount; i++ )
			{
				BunchPart part = listParts[i];
				if( part == null ) continue;
				
				part.Destroy();
			}
		}
		
		/// <summary>
		/// Each part's Load coroutine finishes before the next one starts. The state becomes Loaded
		/// after the loop even if some parts failed, since failures are only recorded in each
		/// part's own isLoaded.
		/// </summary>
		public IEnumerator Load()
		{
			loadState = eLoadState.Loading;

			int maxCount = listParts.Count;
			for( int i = 0; i < maxCount; i++ )
			{
				BunchPart part = listParts[i];
				if( part == null ) continue;
				
				yield return CoroutineMng.Start( part.Load( scene, loadPriority ) );
			}

			loadState = eLoadState.Loaded;
		}

		/// <summary>
		/// Each part waits its own delay and is then created, so delays add up: a part with a 2
		/// second wait placed after one with 1 second appears 3 seconds after play starts.
		/// </summary>
		IEnumerator Play( Desc desc )
		{
			euiEffectBunch.playingCount++;
			
			int maxCount = listParts.Count;
			for( int i = 0; i < maxCount; i++ )
			{
				BunchPart part = listParts[i];
				if( part == null ) continue;
				
				//待ち
				yield return CoroutineMng.Start( part.Wait() );
				
				//生成
				part.Play( scene, desc );
			}
		}
		
		
		/// <summary>
		/// Differs from Unload only in calling each part's Close, which for BunchPartUIWithClose
		/// starts a closing animation and defers its unload until the animation ends.
		/// </summary>
		public void Close()
		{
			int maxCount = listParts.Count;
			for( int i = 0; i < maxCount; i++ )
			{
				BunchPart part = listParts[i];
				if( part == null ) continue;
				
				part.Close();
			}
			
			loadState = eLoadState.Unloaded;
			
			
			euiEffectBunch.playingCount--;
		}
		public void Unload()
		{
			int maxCount = listParts.Count;
			for( int i = 0; i < maxCount; i++ )
			{
				BunchPart part = listParts[i];
				if( part == null ) continue;
				
				part.Unload();
			}
			
			loadState = eLoadState.Unloaded;
			
			
			euiEffectBunch.playingCount--;
		}
	}

	/// <summary>
	/// Parameters live in one dictionary, and str_01 and str_02 are just entries under those names,
	/// so a label bound with AddLabelMsg(path, "str_01") reads the value given to the constructor.
	/// </summary>
	public class Desc
	{
		public euiEffectBunch.eKind kind;

		Dictionary<string,string> dict = new Dictionary<string, string>();

		public Desc( euiEffectBunch.eKind kind, string str_01, string str_02 )
		{
			this.kind = kind;
			this.str_01 = str_01;
			this.str_02 = str_02;
		}

		public string str_01 { get { return GetParam( "str_01" ); } set { SetParam( "str_01", value ); } }
		public string str_02 { get { return GetParam( "str_02" ); } set { SetParam( "str_02", value ); } }

		/// <summary>
		/// A null name is ignored, and an existing name is replaced, so each name holds at most one
		/// value.
		/// </summary>
		public void SetParam( string paramName, string param )
		{
			if( paramName == null ) return;

			if( dict.ContainsKey( paramName ) )
			{
				dict.Remove( paramName );
			}
			dict.Add( paramName, param );
		}

		/// <summary>
		/// Returns null for a name that was never set.
		/// </summary>
		public string GetParam( string paramName )
		{
			if( dict.ContainsKey( paramName ) )
			{
				return dict[paramName];
			}
			return null;
		}
	}

	/// <summary>
	/// One step of a bunch: the base holds where the step's object goes and how long to wait before
	/// it, while subclasses decide what is loaded and created. isDestroy is set by Destroy and
	/// checked while waiting.
	/// </summary>
	public abstract class BunchPart
	{
		protected string filepath;
		protected string prefabname;
		
		protected eLOAD_PATH loadPathValue;
		
		float waitTime;
		protected Vector3 localPosition;
		protected bool isLoaded = false;
		protected bool isDestroy = false;
		
		public abstract IEnumerator Load( euiScene scene , int priority );
		public abstract GameObject Create( euiScene scene, Desc desc );
		public abstract void Unload();
		
		/// <summary>
		/// An infinite coordinate becomes a screen edge: positive infinity turns into half the
		/// screen size and negative infinity into minus half, so COMMON_CONFETTI's y of
		/// PositiveInfinity becomes uiUtil.screenHeight * 0.5. A negative wait time is clamped to
		/// 0.
		/// </summary>
		public BunchPart( string filepath, string prefabname,
		                 eLOAD_PATH loadPathValue,
		                 Vector3 localPosition,
		                 float beforeWaitTime )
		{
			//special
			if( float.IsPositiveInfinity( localPosition.x ) ) localPosition.x = uiUtil.screenWidth * 0.5f;
			if( float.IsNegativeInfinity( localPosition.x ) ) localPosition.x = -uiUtil.screenWidth * 0.5f;
			
			if( float.IsPositiveInfinity( localPosition.y ) ) localPosition.y = uiUtil.screenHeight * 0.5f;
			if( float.IsNegativeInfinity( localPosition.y ) ) localPosition.y = -uiUtil.screenHeight * 0.5f;
			
			
			this.filepath = filepath;
			this.prefabname = prefabname;
			
			this.loadPathValue = loadPathValue;
			
			this.localPosition = localPosition;
			this.waitTime = Mathf.Max( 0, beforeWaitTime );
			this.isLoaded = false;
		}
		
		/// <summary>
		/// Create and OnCreate are separate so subclasses can adjust the result afterwards;
		/// OnCreate is still called when Create returned null.
		/// </summary>
		public void Play( euiScene scene, Desc desc )
		{
			GameObject createdObject = Create( scene, desc );
			OnCreate(createdObject, scene, desc);
		}

		public void Destroy()
		{
			this.isDestroy = true;
		}
		
		/// <summary>
		/// Measured with Time.realtimeSinceStartup, so the delay counts real seconds whatever
		/// Time.timeScale is, and it is checked once per frame. A zero wait returns at once, and
		/// Destroy ends it early.
		/// </summary>
		public virtual IEnumerator Wait()
		{
			if( waitTime > 0 )
			{
				float startTime = Time.realtimeSinceStartup;
				while( ( Time.realtimeSinceStartup - startTime ) < waitTime )
				{
					if( this.isDestroy ) break;
					yield return 0;
				}
			}
		}
		
		public virtual void Close()
		{
		}
		
		/// <summary>
		/// Moves the created instance to the part's localPosition, replacing whatever position it
		/// was created at.
		/// </summary>
		public virtual void OnCreate( GameObject createdObject, euiScene scene, Desc desc )
		{
			if( createdObject != null )
			{
				createdObject.transform.localPosition = localPosition;
			}
		}
	}
	
	/// <summary>
	/// Part that loads an NGUI prefab through the scene and fills its labels from Desc parameters
	/// after creation.
	/// </summary>
	public class BunchPartUI : BunchPart
	{
		/// <summary>
		/// Pairs a label path under the loaded object with the name of the Desc parameter written
		/// into it.
		/// </summary>
		protected struct LabelMsgSet
		{
			public string labelPath;
			public string descParamName;

			public LabelMsgSet( string labelPath, string descParamName )
			{
				this.labelPath = labelPath;
				this.descParamName = descParamName;
			}
		}
		
		protected nguiObject loadedObject;
		
		protected List<LabelMsgSet> labelMsgSetList = new List<LabelMsgSet>();

		public BunchPartUI( string prefabname, Vector3 localPosition )
				: base( null, prefabname, eLOAD_PATH.DEFAULT, localPosition, 0 )
		{
		}
		
		/// <summary>
		/// Polls the scene loader each frame until the object reports loaded. loadedObject is
		/// stored only when the object loaded and is enabled, so every failure leaves it null.
		/// </summary>
		public override IEnumerator Load( euiScene scene, int priority )
		{
			nguiObject loadedObject = scene.LoadObject( prefabname, priority );
			if( loadedObject == null )
			{
				this.isLoaded = false;
				yield break;
			}
			
			while( !loadedObject.isLoaded )
			{
				yield return 0;
			}

			if( !loadedObject.isEnable )
			{
				this.isLoaded = false;
				yield break;
			}

			this.loadedObject = loadedObject;
			
			this.isLoaded = true;
			
			yield break;
		}
		
		public override GameObject Create( euiScene scene, Desc desc )
		{
			// If Load failed, loadedObject is null and nothing is created.
			if( this.loadedObject == null ) return null;
			return this.loadedObject.Instantiate( scene.gameObject );
		}

		/// <summary>
		/// Scales the loaded object by uiUtil.screenScale, writes each bound Desc parameter into
		/// its label (an unset parameter gives null), and enables an Animator if one is present.
		/// </summary>
		public override void OnCreate( GameObject createdObject, euiScene scene, Desc desc )
		{
			base.OnCreate(createdObject, scene, desc);
			if( this.loadedObject == null ) return;
			this.loadedObject.transform.localScale = Vector3.one * uiUtil.screenScale;
			
			int maxCount = labelMsgSetList.Count;
			for( int i = 0; i < maxCount; i++ )
			{
				LabelMsgSet labelMsgSet = labelMsgSetList[i];
				uiUtil.SetLabelMsg( this.loadedObject.transform, labelMsgSet.labelPath, desc.GetParam( labelMsgSet.descParamName ) );
			}
			
			Animator animator = this.loadedObject.gameObject.GetComponent<Animator>();
			if( animator != null )
			{
				animator.enabled = true;
			}
		}

		public override void Unload()
		{
			if( this.loadedObject != null )
			{
				this.loadedObject.Unload();
			}
		}

		/// <summary>
		/// A plain UI part unloads as soon as it is closed.
		/// </summary>
		public override void Close()
		{
			this.Unload();
		}
		
		
		/// <summary>
		/// Returns this so label bindings can be chained onto the constructor, as CreateBunch does.
		/// </summary>
		public BunchPartUI AddLabelMsg( string labelObjectRelativePath, string descParamName )
		{
			labelMsgSetList.Add( new LabelMsgSet( labelObjectRelativePath, descParamName ) );
			return this;
		}

	}
	//閉じることが可能
	public class BunchPartUIWithClose : BunchPartUI
	{
		/// <summary>
		/// Makes Close start the close animation at most once.
		/// </summary>
		bool isClosed = false;

		public BunchPartUIWithClose( string prefabname, Vector3 localPosition )
				: base( prefabname, localPosition )
		{
		}
		
		/// <summary>
		/// The callback unloads the part when the animation signals the tag close, so the part is
		/// released at the end of the close animation rather than inside Close.
		/// </summary>
		public override void OnCreate( GameObject createdObject, euiScene scene, Desc desc )
		{
			base.OnCreate( createdObject, scene, desc );
			if( loadedObject == null ) return;
			uiUtil.RegisterAnimCallBack( loadedObject.transform
			                            , delegate( GameObject sender, string tag ) { if( tag == "close" ) { this.Unload();} }
			                            );
		}
		
		/// <summary>
		/// Later calls return at once; a part whose prefab never loaded has nothing to animate.
		/// </summary>
		public override void Close()
		{
			if( this.isClosed ) return;
			this.isClosed = true;
			if( loadedObject == null ) return;
			
			//アニメ中
			uiUtil.PlayAnim( loadedObject.gameObject, "close" );
		}
	}
	/// <summary>
	/// UI part for a particle prefab that can be drawn behind the scene's own UI.
	/// </summary>
	public class BunchPartUIPtcl : BunchPartUI
	{
		bool renderBack;
		
		public BunchPartUIPtcl( string prefabname, bool renderBack, Vector3 localPosition )
				: base( prefabname, localPosition )
		{
			this.renderBack = renderBack;
		}
		
		public override void OnCreate( GameObject createdObject, euiScene scene, Desc desc )
		{
			base.OnCreate( createdObject, scene, desc );
			if( this.loadedObject == null ) return;
			this.loadedObject.transform.localScale = Vector3.one * uiUtil.screenScale;
			
			// Every particle renderer goes one queue below the scene, so a scene renderQueue of
			// 3000 puts them at 2999. A negative scene queue leaves them unchanged.
			if( renderBack )
			{
				int parentRenderQueue = scene.renderQueue;
				if( parentRenderQueue >= 0 )
				{
					ParticleSystem[] ptcls = loadedObject.gameObject.GetComponentsInChildren<ParticleSystem>( true );
					int partsCount = ptcls.Length;
					for( int i = 0; i < partsCount; i++ )
					{
						ParticleSystem ptcl = ptcls[ i ];
						if( ptcl != null )
						{
							ptcl.renderer.material.renderQueue = parentRenderQueue - 1;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Part that loads a particle prefab through ExternalMng and spawns it with a
	/// ParticleController.
	/// </summary>
	public class BunchPartPtcl : BunchPart
	{
		ExternalRequest loadedObject;
		ParticleController ctrl;
		
		public BunchPartPtcl( string filepath, string prefabname, eLOAD_PATH loadPathValue, Vector3 localPosition )
						: base( filepath, prefabname, loadPathValue, localPosition, 0f )
		{
		}
		
		/// <summary>
		/// Waits each frame until the request reports loaded, then releases its asset bundle; the
		/// request is kept only when its asset is non-null.
		/// </summary>
		public override IEnumerator Load( euiScene scene , int priority )
		{
			ExternalRequest request = SingletonMonoBehaviour<ExternalMng>.instance.LoadAsset( filepath, prefabname, typeof( GameObject ), priority, loadPathValue );
			
			while( !request.IsLoaded() )
			{
				yield return 0;
			}
			
 	           //*** アンロードして読み込んだアセットを自由に使えるようにします
			SingletonMonoBehaviour<ExternalMng>.instance.ReleaseAssetBundle( request );

			if( request.asset == null )
			{
				this.isLoaded = false;
				yield break;
			}
			
			this.loadedObject = request;
			
			this.isLoaded = true;
			
			yield break;
		}

		/// <summary>
		/// Spawns under the scene transform starting from the prefab's own local position and plays
		/// at once; a null controller makes Create return null.
		/// </summary>
		public override GameObject Create( euiScene scene, Desc desc )
		{
			Vector3 prefabLocalPosition = ((GameObject)loadedObject.asset).transform.localPosition;

			this.ctrl = ParticleController.Create( (GameObject)loadedObject.asset, scene.transform, 0f, ParticleController.Type.WorldScaleY, ParticleController.DestroyType.Default, prefabLocalPosition );
			if( this.ctrl == null ) return null;

			this.ctrl.Play( -1 );

			return ctrl.gameObject;
		}

		public override void Unload()
		{
			SingletonMonoBehaviour<ExternalMng>.instance.Unload( loadedObject );
		}

		public override void Close()
		{
			this.Unload();
		}
	}



	/// <summary>
	/// Only delays; placed last in a bunch it holds the bunch open for partWaitTime seconds before
	/// PlayLife unloads it.
	/// </summary>
	public class BunchPart_Wait : BunchPart
	{
		public BunchPart_Wait( float partWaitTime )
				: base( null, null, eLOAD_PATH.DEFAULT, Vector3.zero, partWaitTime )
		{
		}
		
		public override IEnumerator Load( euiScene scene, int priority )
		{
			yield break;
		}
		
		public override GameObject Create( euiScene scene, Desc desc )
		{
			return null;
		}

		public override void Unload()
		{
		}
	}

	/// <summary>
	/// The -1 wait time is clamped to 0 by the base constructor and is not used, since Wait is
	/// replaced.
	/// </summary>
	public class BunchPart_WaitForDestroy : BunchPart
	{
		public BunchPart_WaitForDestroy()
				: base( null, null, eLOAD_PATH.DEFAULT, Vector3.zero, -1f )
		{
		}
		
		public override IEnumerator Load( euiScene scene, int priority )
		{
			yield break;
		}
		
		public override GameObject Create( euiScene scene, Desc desc )
		{
			return null;
		}
		
		public override void Unload()
		{
		}

		/// <summary>
		/// Checks isDestroy once per frame, so the bunch's Play blocks until Bunch.Destroy is
		/// called.
		/// </summary>
		public override IEnumerator Wait()
		{
			while( !isDestroy ) yield return 0;
		}
	}
}
