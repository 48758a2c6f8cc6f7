/*
 * Stages a scripted enemy appearance on a map object and then removes it. Initialize fills a
 * static table of effect presets. Initialize2 starts Load, which picks the processes for the
 * appearance type, loads them in parallel, then adds the optional shadow and scatter effects and
 * sets isLoaded. PlayAppear later runs those processes on a timed schedule. All processes are kept
 * in dictProcess by Kind. PMonster writes the spawned monster's map id into wpParentEffectMapId,
 * and the movement processes and the shadow read it, so the monster must be loaded before they
 * run. MyDestroy unloads every process and deletes the map entry.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class objUnit_enemy_mission : objUnitExtension
{
	public eMAP_FIND eFind;
	public bool m_touch;

	//出現タイプ
	private eENEMY_APPEAR_TYPE m_type;

	/// <summary>
	/// Filled in Load with the map id of party object 1; PApproach reads it at run time as the
	/// position to chase.
	/// </summary>
	private WritableParam<string> wpMoveTargetMapId = new WritableParam<string>();
	/// <summary>
	/// Empty until PMonster.Load stores the spawned monster's map id here; movement processes read
	/// it when they run, and effects use it as their parent.
	/// </summary>
	private WritableParam<string> wpParentEffectMapId = new WritableParam<string>();

	/// <summary>
	/// Holds at most one process per Kind, because Dictionary.Add throws on a duplicate key; a
	/// second call to Initialize2 on the same instance would throw while adding.
	/// </summary>
	private Dictionary<Kind, Earth.Obj.Effect.Process> dictProcess = new Dictionary<Kind, Earth.Obj.Effect.Process>();

	public objUnit_enemy_mission()
	{

	}

	/// <summary>
	/// Stays false until Load has finished every load, including the shadow and scatter effects
	/// added after the first batch.
	/// </summary>
	public bool isLoaded { get; private set; }

	private enum Kind
	{
		Found,
		Gasa,
		Scatter,
		Appear,
		ShortApproach,
		Approach,// = Dash
		Jump,
		PlaceObj,
		Shadow,
		MoveShadow,
	}

	/// <summary>
	/// Must run before Initialize2, because it fills the static preset table that Load looks up by
	/// effectFilepath.
	/// </summary>
	public override void Initialize(objUnit p_unit, objKind p_kind, objMap p_map)
	{
		base.Initialize(p_unit, p_kind, p_map);
		m_touch = false;
		isLoaded = false;


		Initialize();
	}

	/// <summary>
	/// Returns at once. Readiness is signalled only through isLoaded.
	/// </summary>
	public void Initialize2(eENEMY_APPEAR_TYPE type, Vector3 targetNWHPos, Vector3 appearNWHPos, string continentId, string effectFilepath, bool dispShadow)
	{
		StartCoroutine(Load(type, targetNWHPos, appearNWHPos, continentId, effectFilepath, dispShadow));
	}

	/// <summary>
	/// Is a range test on the enum's declared order, so it is true for any value declared between
	/// Disp_Idle and Disp_DashAndJump inclusive. Reordering the enum changes the result.
	/// </summary>
	private bool CheckTypeDisp(eENEMY_APPEAR_TYPE type)
	{
		return eENEMY_APPEAR_TYPE.Disp_Idle <= type && type <= eENEMY_APPEAR_TYPE.Disp_DashAndJump;
	}

	/// <summary>
	/// Builds the process for one kind, stores it in dictProcess and returns it. It returns null,
	/// with nothing stored, when a path-driven kind (MoveShadow, Scatter, Shadow) lacks
	/// effectFilepath or filename, or when the kind has no case.
	/// </summary>
	private Earth.Obj.Effect.Process AddProcess(Kind kind, eENEMY_APPEAR_TYPE type, Vector3 targetNWHPos, Vector3 appearNWHPos, string continentId, string effectFilepath, string filename = null)
	{
		Earth.Obj.Effect.Process process = null;

		switch (kind)
		{
			case Kind.Gasa:
				process = new Earth.Obj.Effect.PEffect(m_map.id, null, "object_system/effect/ef_gasagasa.unity3d", "ef_gasagasa", true, false, -1, Vector3.zero, Vector3.zero);
				dictProcess.Add(Kind.Gasa, process);
				break;

			case Kind.MoveShadow:
				// The effectFilepath and filename here come from a preset's AssetPath, not from
				// the caller's preset key.
				if (string.IsNullOrEmpty(effectFilepath) || string.IsNullOrEmpty(filename)) break;
				process = new Earth.Obj.Effect.PEffect(m_map.id, wpParentEffectMapId, effectFilepath, filename, false, false, -1, Vector3.zero, Vector3.zero);
				dictProcess.Add(Kind.MoveShadow, process);
				break;

			case Kind.Scatter:
				if(string.IsNullOrEmpty(effectFilepath) || string.IsNullOrEmpty(filename)) break;
				process = new Earth.Obj.Effect.PEffect(m_map.id, wpParentEffectMapId, effectFilepath, filename, false, false, -1, Vector3.zero, Vector3.zero);
				dictProcess.Add(Kind.Scatter, process);
				break;

			case Kind.Shadow:
				if (string.IsNullOrEmpty(effectFilepath) || string.IsNullOrEmpty(filename)) break;

				// Places the shadow in world coordinates at the monster's map position. It faces
				// the outward surface normal and is then tilted 90 degrees about X.
				Vector3 pos = Vector3.zero;
				Vector3 rot = Vector3.zero;

				// Finds the monster only because Load adds Shadow after the first batch has
				// loaded, which is when PMonster has published its id. If no monster is found, the
				// shadow falls back to the origin.
				objMap tmap = SingletonMonoBehaviour<dbObjMap>.instance.Get(wpParentEffectMapId.Get());

				if (tmap != null)
                {
					pos = EarthUtil.NWH2XYZ(tmap.pos);
					rot = (Quaternion.LookRotation(pos.normalized) * Quaternion.Euler(90, 0, 0)).eulerAngles;
				}

				// Passes no map ids, so the effect is placed only by the pos and rot computed
				// above.
				process = new Earth.Obj.Effect.PEffect(null, null, effectFilepath, filename, false, false, -1, pos, rot); 
				dictProcess.Add(Kind.Shadow, process);
				break;

			case Kind.Found:
				process = new Earth.Obj.Effect.PEffect(m_map.id, wpParentEffectMapId, "object_system/effect/ef_foundmark.unity3d", "ef_foundmark", true, false, -1, Vector3.zero, Vector3.zero);
				dictProcess.Add(Kind.Found, process);
				break;

			case Kind.Appear:
				Vector3 dir = m_map.rot;
				// Faces the monster from its appearance point toward the target.
				dir = navUtil.Direction(appearNWHPos, targetNWHPos);
				// Disp types spawn the monster already visible. Other types are revealed later by
				// PMonster.Run.
				bool disp = CheckTypeDisp(type);
				// Uses m_map.param_str1 as the monster id.
				process = new PMonster(m_map.id, disp, appearNWHPos, dir, wpParentEffectMapId, m_map.param_str1, continentId);
				dictProcess.Add(Kind.Appear, process);
				break;

			case Kind.ShortApproach:
				process = new PShortApproach(m_map.id, wpParentEffectMapId, targetNWHPos);
				dictProcess.Add(Kind.ShortApproach, process);
				break;

			case Kind.Approach:
				process = new PApproach(m_map.id, wpParentEffectMapId, wpMoveTargetMapId);
				dictProcess.Add(Kind.Approach, process);
				break;

			case Kind.Jump:
				process = new PJump(m_map.id, wpParentEffectMapId, targetNWHPos);
				dictProcess.Add(Kind.Jump, process);
				break;
		}

		return process;
	}

	private IEnumerator Load(eENEMY_APPEAR_TYPE type, Vector3 targetNWHPos, Vector3 appearNWHPos, string continentId, string effectFilepath, bool dispShadow)
	{
		m_type = type;

		// The approach target is fixed here to party object 1.
		wpMoveTargetMapId.Set(SingletonMonoBehaviour<objMng>.instance.GetObjectIDFromParty(1));

		var disp = CheckTypeDisp(type);

		// The scatter effect is loaded only for non-Disp types that were given a preset key.
		var dispScatter = !disp && !string.IsNullOrEmpty(effectFilepath);

		EffectPreset pathset = null;

		// Only the key "SEA" is registered by Initialize. With "SEA", pathset holds the three
		// watershadow entries. With any other key, pathset stays null, so MoveShadow is skipped
		// and Shadow and Scatter get null paths, which AddProcess rejects.
		if(!string.IsNullOrEmpty(effectFilepath) && dictEffectAssetPath.ContainsKey(effectFilepath))
		{
			pathset = dictEffectAssetPath[effectFilepath];
		}

		// Chooses the processes for each type. Sea types add no Found mark, and only dash types
		// add Approach and MoveShadow.
		switch (m_type)
		{

			case eENEMY_APPEAR_TYPE.Dash:
			case eENEMY_APPEAR_TYPE.Disp_Dash:
				if(pathset != null)
				{
					string abp = null;
					string fn = null;

					abp = pathset.pathMoveShadow.assetbundlePath;
					fn = pathset.pathMoveShadow.filename;

					AddProcess(Kind.MoveShadow, type, targetNWHPos, appearNWHPos, continentId, abp, fn);
				}
				AddProcess(Kind.Found, type, targetNWHPos, appearNWHPos, continentId, effectFilepath);
				AddProcess(Kind.Appear, type, targetNWHPos, appearNWHPos, continentId, effectFilepath);
				AddProcess(Kind.Approach, type, targetNWHPos, appearNWHPos, continentId, effectFilepath);
				break;

			case eENEMY_APPEAR_TYPE.Sea_Dash:
				if (pathset != null)
				{
					string abp = null;
					string fn = null;

					abp = pathset.pathMoveShadow.assetbundlePath;
					fn = pathset.pathMoveShadow.filename;

					AddProcess(Kind.MoveShadow, type, targetNWHPos, appearNWHPos, continentId, abp, fn);
				}
				AddProcess(Kind.Appear, type, targetNWHPos, appearNWHPos, continentId, effectFilepath);
				AddProcess(Kind.Approach, type, targetNWHPos, appearNWHPos, continentId, effectFilepath);
				break;

			case eENEMY_APPEAR_TYPE.Idle:
			case eENEMY_APPEAR_TYPE.Disp_Idle:
				AddProcess(Kind.Found, type, targetNWHPos, appearNWHPos, continentId, effectFilepath);
				AddProcess(Kind.Appear, type, targetNWHPos, appearNWHPos, continentId, effectFilepath);
				break;

			case eENEMY_APPEAR_TYPE.DashAndJump:
			case eENEMY_APPEAR_TYPE.Disp_DashAndJump:
				AddProcess(Kind.Found, type, targetNWHPos, appearNWHPos, continentId, effectFilepath);
				AddProcess(Kind.Appear, type, targetNWHPos, appearNWHPos, continentId, effectFilepath);
				AddProcess(Kind.ShortApproach, type, targetNWHPos, appearNWHPos, continentId, effectFilepath);
				AddProcess(Kind.Jump, type, targetNWHPos, appearNWHPos, continentId, effectFilepath);
				break;
			
			case eENEMY_APPEAR_TYPE.Jump:
			case eENEMY_APPEAR_TYPE.Disp_Jump:
				AddProcess(Kind.Found, type, targetNWHPos, appearNWHPos, continentId, effectFilepath);
				AddProcess(Kind.Appear, type, targetNWHPos, appearNWHPos, continentId, effectFilepath);
				AddProcess(Kind.Jump, type, targetNWHPos, appearNWHPos, continentId, effectFilepath);
				break;

			case eENEMY_APPEAR_TYPE.Sea_Jump:
				AddProcess(Kind.Appear, type, targetNWHPos, appearNWHPos, continentId, effectFilepath);
				AddProcess(Kind.Jump, type, targetNWHPos, appearNWHPos, continentId, effectFilepath);
				break;
		}
		{
			// Starts every load at once and then waits on each, so this step lasts about as long
			// as the slowest load.
			List<Coroutine> corList = new List<Coroutine>();
			foreach (var v in dictProcess)
			{
				corList.Add(StartCoroutine(v.Value.Load_Wrap()));
			}
			foreach (var cor in corList)
			{
				if(cor != null)
					yield return cor;
			}
		}
		{
			// Runs after the first batch because the shadow needs the monster's position through
			// wpParentEffectMapId.
			if (dispShadow)
			{
				string abp = null;
				string fn = null;

				if (pathset != null)
				{
					abp = pathset.pathShadow.assetbundlePath;
					fn = pathset.pathShadow.filename;
				}

				var p = AddProcess(Kind.Shadow, type, targetNWHPos, appearNWHPos, continentId, abp, fn);
				if (p != null)
				{
					yield return StartCoroutine(p.Load_Wrap());
				}
			}
		}
		{
			if (dispScatter)
			{
				string abp = null;
				string fn = null;

				if (pathset != null)
				{
					// The scatter effect uses the preset's pathAppear asset.
					abp = pathset.pathAppear.assetbundlePath;
					fn = pathset.pathAppear.filename;
				}
				var p = AddProcess(Kind.Scatter, type, targetNWHPos, appearNWHPos, continentId, abp, fn);
				if (p != null)
				{
					yield return StartCoroutine(p.Load_Wrap());
				}
			}
		}
		// The shadow starts playing as soon as loading ends, before PlayAppear is called.
		if (isExist(Kind.Shadow))
		{
			StartCoroutine(cor_Play(Kind.Shadow));
		}
		isLoaded = true;
	}

	/// <summary>
	/// けむりば
	/// </summary>
	[ContextMenu("Gasa")]
	public void PlayGasa()
	{
	}

	/// <summary>
	/// モンスターの出現
	/// </summary>
	[ContextMenu("Appear")]
	public void PlayAppear()
	{
		// Kinds not yet in dictProcess are skipped rather than awaited, so this belongs after
		// isLoaded is true.
		StartCoroutine(cor_PlayAppear());
	}

	/// <summary>
	/// Timings are battle-speed seconds. For Dash: at 0 the scatter plays, the shadow stops and the
	/// monster appears. At 2 the found mark and sound play. At 3 the approach and moving shadow
	/// start. Processes started without yield run alongside the schedule.
	/// </summary>
	private IEnumerator cor_PlayAppear()
	{
		switch (m_type)
		{
			case eENEMY_APPEAR_TYPE.Disp_Dash:
			case eENEMY_APPEAR_TYPE.Dash:
				if(isExist(Kind.Scatter))
				{
					StartCoroutine(cor_Play(Kind.Scatter));
				}
				if(isExist(Kind.Shadow))
				{
					Stop(Kind.Shadow);
				}
				StartCoroutine(cor_Play(Kind.Appear));
				yield return StartCoroutine(WaitForSecond(2.0f));

				StartCoroutine(cor_Play(Kind.Found));
				SingletonMonoBehaviour<SoundMng>.instance.PlaySE("seFOUND", -1, -1);
				yield return StartCoroutine(WaitForSecond(1.0f));
				StartCoroutine(cor_Play(Kind.Approach));
				if(isExist(Kind.MoveShadow))
				{
					StartCoroutine(cor_Play(Kind.MoveShadow));
				}
				break;

			case eENEMY_APPEAR_TYPE.Disp_Idle :
			case eENEMY_APPEAR_TYPE.Idle :
				if(isExist(Kind.Scatter))
				{
					StartCoroutine(cor_Play(Kind.Scatter));
				}
				StartCoroutine(cor_Play(Kind.Appear));
				yield return StartCoroutine(WaitForSecond(2.0f));

				StartCoroutine(cor_Play(Kind.Found));
				SingletonMonoBehaviour<SoundMng>.instance.PlaySE("seFOUND", -1, -1);
				break;
			
			case eENEMY_APPEAR_TYPE.Disp_DashAndJump :
			case eENEMY_APPEAR_TYPE.DashAndJump :
				if(isExist(Kind.Scatter))
				{
					StartCoroutine(cor_Play(Kind.Scatter));
				}
				StartCoroutine(cor_Play(Kind.Appear));
				yield return StartCoroutine(WaitForSecond(2.0f));
				
				StartCoroutine(cor_Play(Kind.Found));
				SingletonMonoBehaviour<SoundMng>.instance.PlaySE("seFOUND", -1, -1);
				yield return StartCoroutine(WaitForSecond(0.5f));
				// Awaited, so the jump starts only after the short dash has ended.
				yield return StartCoroutine(cor_Play(Kind.ShortApproach));
				StartCoroutine(cor_Play(Kind.Jump));
				break;

			case eENEMY_APPEAR_TYPE.Disp_Jump :
			case eENEMY_APPEAR_TYPE.Jump:
				if(isExist(Kind.Scatter))
				{
					StartCoroutine(cor_Play(Kind.Scatter));
				}
				StartCoroutine(cor_Play(Kind.Appear));
				yield return StartCoroutine(WaitForSecond(2.0f));
				
				StartCoroutine(cor_Play(Kind.Found));
				SingletonMonoBehaviour<SoundMng>.instance.PlaySE("seFOUND", -1, -1);
				yield return StartCoroutine(WaitForSecond(0.7f));
				StartCoroutine(cor_Play(Kind.Jump));
				break;

			//出現すると間欠泉的なエフェクトが……
			case eENEMY_APPEAR_TYPE.Sea_Jump:

				// Sea_Jump waits 2.7 seconds in total before the shadow is hidden and the monster
				// jumps out.
				yield return StartCoroutine(WaitForSecond(2.0f));

				yield return StartCoroutine(WaitForSecond(0.7f));
				if (isExist(Kind.Shadow))
				{
					// Hides the shadow rather than stopping it. Disp returns early if the process
					// has not loaded.
					Disp(Kind.Shadow, false);
				}
				if (isExist(Kind.Scatter))
				{
					StartCoroutine(cor_Play(Kind.Scatter));
				}
				StartCoroutine(cor_Play(Kind.Appear));
				if (isExist(Kind.Found))
				{
					StartCoroutine(cor_Play(Kind.Found));
					SingletonMonoBehaviour<SoundMng>.instance.PlaySE("seFOUND", -1, -1);
				}
				StartCoroutine(cor_Play(Kind.Jump));
				break;

			//出現すると波紋的なエフェクトが……(水中から滑走するみたいに表示させる)
			case eENEMY_APPEAR_TYPE.Sea_Dash:
				yield return StartCoroutine(WaitForSecond(2.0f));
				if(isExist(Kind.Shadow))
				{
					Disp(Kind.Shadow, false);
				}
				StartCoroutine(cor_Play(Kind.Appear));
				if (isExist(Kind.MoveShadow))
				{
					StartCoroutine(cor_Play(Kind.MoveShadow));
				}
				if (isExist(Kind.Found))
				{
					StartCoroutine(cor_Play(Kind.Found));
					SingletonMonoBehaviour<SoundMng>.instance.PlaySE("seFOUND", -1, -1);
				}
				yield return StartCoroutine(WaitForSecond(1.0f));
				// The sea dash runs for 0.4 seconds and is then cut off through PApproach.Stop.
				// The scatter effect replays at that moment.
				StartCoroutine(cor_Play(Kind.Approach));
				yield return StartCoroutine(WaitForSecond(0.4f));
				if (isExist(Kind.Approach))
				{
					Stop(Kind.Approach);
				}
				if (isExist(Kind.Scatter))
				{
					StartCoroutine(cor_Play(Kind.Scatter));
				}
				break;

		}
	}

	/// <summary>
	/// 場所発生オブジェクトの消去
	/// </summary>
	[ContextMenu("Destroy")]
	public void MyDestroy()
	{
		// Unloads every stored process, including the spawned monster, before this object's own
		// map entry is removed.
		foreach(KeyValuePair<Kind, Earth.Obj.Effect.Process> kvp in dictProcess)
		{
			var t = kvp.Value;
			if(t != null)
				t.Unload_Wrap();
		}

		// Clears the absolute flag before Dead and the map deletion.
		m_map.absolute = false;
		Dead();
		SingletonMonoBehaviour<dbObjMap>.instance.Del(m_map.id);
	}

	/// <summary>
	/// Scales frame time by speedBattleTrue. For example, 2.0 seconds at a speed of 2 ends after
	/// about one real second. It yields once per frame, so it always lasts at least one frame when
	/// sec is above zero.
	/// </summary>
	IEnumerator WaitForSecond(float sec)
	{
		float now = 0.0f;
		while(now < sec)
		{
			yield return 0;
			now += Time.deltaTime * SingletonMonoBehaviour<system>.instance.speedBattleTrue;
		}
	}

	/// <summary>
	/// Does nothing if the kind was never added. Otherwise it waits each frame until the process
	/// reports loaded, then runs it to completion.
	/// </summary>
	IEnumerator cor_Play(Kind kind)
	{
		if(!isExist(kind))
		{
			yield break;
		}
		var process = dictProcess[kind];
		if(process == null)
		{
			yield break;
		}
		while (!process.IsLoaded())
		{
			yield return 0;
		}
		yield return StartCoroutine(process.Run());
	}

	/// <summary>
	/// Ignores kinds that are missing, null or not yet loaded, so it is safe to call during the
	/// schedule.
	/// </summary>
	void Stop(Kind kind)
	{
		if (!isExist(kind))
		{
			return;
		}
		var process = dictProcess[kind];
		if (process == null)
		{
			return;
		}
		if(!process.IsLoaded())
		{
			return;
		}
		process.Stop();
	}

	void Disp(Kind kind, bool enable)
	{
		if (!isExist(kind))
		{
			return;
		}
		var process = dictProcess[kind];
		if (process == null)
		{
			return;
		}
		if (!process.IsLoaded())
		{
			return;
		}
		process.Disp(enable);
	}

	bool isExist(Kind kind)
	{
		return dictProcess.ContainsKey(kind);
	}

	/// <summary>
	/// Holds one preset's assets: the stationary shadow, the shadow that follows a dash, and the
	/// appearance burst used as the scatter effect.
	/// </summary>
	class EffectPreset
	{
		public AssetPath pathShadow;
		public AssetPath pathMoveShadow;
		public AssetPath pathAppear;

		public EffectPreset(AssetPath pathShadow, AssetPath pathMoveShadow, AssetPath pathAppear)
		{
			this.pathShadow = pathShadow;
			this.pathMoveShadow = pathMoveShadow;
			this.pathAppear = pathAppear;
		}

		
		public class AssetPath
		{
			public string assetbundlePath;
			public string filename;

			public AssetPath(string assetbundlePath, string filename)
			{
				this.assetbundlePath = assetbundlePath;
				this.filename = filename;
			}
		}
	}

	/// <summary>
	/// Static, so it is shared by every instance. The flag stops a second Add of "SEA", which would
	/// throw.
	/// </summary>
	private static bool isInitialized = false;

	private static Dictionary<string, EffectPreset> dictEffectAssetPath = new Dictionary<string, EffectPreset>();

	private void Initialize()
	{
		if(!isInitialized)
		{
			//海エフェクト
			dictEffectAssetPath.Add("SEA",
			new EffectPreset(
						new EffectPreset.AssetPath("object_map/MapEffect01/ef_watershadow01.unity3d", "ef_watershadow01"),
						new EffectPreset.AssetPath("object_map/MapEffect01/ef_watershadow02.unity3d", "ef_watershadow02"),
						new EffectPreset.AssetPath("object_map/MapEffect01/ef_watershadow03.unity3d", "ef_watershadow03")));

			isInitialized = true;
		}
	}
	
/// <summary>
/// Clears the static preset table at scene start and end, so the next Initialize refills it.
/// </summary>
public class ResetableUtil : Resetable
	{
	public  override void OnStartScene_Impl()
	{
		isInitialized = false;
		dictEffectAssetPath.Clear();
	}
	public override void OnEndScene_Impl()
	{
		isInitialized = false;
		dictEffectAssetPath.Clear();
	}
}

/// <summary>
/// Spawns the monster as a child map entry with the id mapId + "_child", so there is one monster
/// per source map. It publishes that id through the shared param.
/// </summary>
class PMonster : Earth.Obj.Effect.Process
{
	private string monsterId;
	private string continentId;
	private WritableParam<string> wpMonsterMapId;
	private bool disp;
	private Vector3 nwhPos;
	private Vector3 rot;
	
	private objMap childMap;

	public PMonster(string mapId, bool disp, Vector3 nwhPos, Vector3 rot, WritableParam<string> wpMonsterMapId, string monsterId, string continentId) : base(mapId)
	{
		Initialize(mapId, disp, nwhPos, rot, wpMonsterMapId, monsterId, continentId);
	}
	
	/// <summary>
	/// Takes the position and rotation from the source map when it exists, else zero.
	/// </summary>
	public PMonster(string mapId, bool disp, WritableParam<string> wpMonsterMapId, string monsterId, string continentId) : base(mapId)
	{
		var map = SingletonMonoBehaviour<dbObjMap>.instance.Get(mapId);

		Vector3 pos = Vector3.zero;
		Vector3 rot = Vector3.zero;

		if (map != null)
		{
			pos = map.pos;
			rot = map.rot;
		}
		Initialize(mapId, disp, pos, rot, wpMonsterMapId, monsterId, continentId);
	}

	private void Initialize(string mapId, bool disp, Vector3 nwhPos, Vector3 rot, WritableParam<string> wpMonsterMapId, string monsterId, string continentId)
	{
		this.wpMonsterMapId = wpMonsterMapId;
		this.monsterId = monsterId;
		this.disp = disp;
		this.nwhPos = nwhPos;
		this.rot = rot;
		this.continentId = continentId;
	}

	protected override IEnumerator Load()
	{
		var monsterKindId = SingletonMonoBehaviour<dbMonster>.instance.GetKindIdFromMonsterId(monsterId);
		// A hidden monster is created with discovery 1, and Run raises it to 6, the value a
		// visible monster starts with.
		var discovery = disp ? 6 : 1;
		var child = SingletonMonoBehaviour<dbObjMap>.instance.Add(mapId + "_child",
			monsterKindId,
			SingletonMonoBehaviour<Scene>.instance.m_planetID,
			continentId,
			string.Empty,
			nwhPos,
			rot,
			(int)eOBJECT_ACCESS_METHOD.Move,
			monsterKindId,
			(int)eOBJECT_TYPE.Monster,
			4,
			discovery);
		// If the add fails, nothing is published, and processes that read the id find no monster
		// and end at once.
		if(child == null)
		{
			yield break;
		}
		child.ChangeLoadPriority(10);
		if (disp)
		{
			child.readygo = true;
			// Only visible spawns are marked absolute in the map database.
			SingletonMonoBehaviour<dbObjMap>.instance.SetAbsolute(child, true);
		}
		else
		{
			child.readygo = false;
		}
		childMap = child;
		// The child id is published here. The movement processes and Shadow read it.
		wpMonsterMapId.Set(childMap.id);
		if (childMap != null)
			childMap.readygo = true;
	}

	/// <summary>
	/// Reveals a hidden monster and ends in the same frame.
	/// </summary>
	public override IEnumerator Run()
	{
		if (!disp)
		{
			childMap.discovery = 6;
		}
		yield break;
	}
	/// <summary>
	/// Deletes the spawned monster's map entry, if one was created.
	/// </summary>
	protected override void Unload()
	{
		if(childMap != null)
			SingletonMonoBehaviour<dbObjMap>.instance.Del(childMap.id);
	}
}

/// <summary>
/// Pulls the monster toward the party map each frame until their world distance is 2 units or less,
/// or until Stop is called.
/// </summary>
class PApproach : Earth.Obj.Effect.Process
{
	private WritableParam<string> wpTargetMapId;
	private WritableParam<string> wpMonsterMapId;

	objMap childMap;

	private bool isStop;

	public PApproach(string mapId, WritableParam<string> wpMonsterMapId, WritableParam<string> wpTargetMapId) : base(mapId)
	{
		this.wpTargetMapId = wpTargetMapId;
		this.wpMonsterMapId = wpMonsterMapId;
	}

	protected override IEnumerator Load()
	{
		yield break;
	}

	public override IEnumerator Run()
	{
		var enemyMap = SingletonMonoBehaviour<dbObjMap>.instance.Get(wpMonsterMapId.Get());
		var partyMap = SingletonMonoBehaviour<dbObjMap>.instance.Get(wpTargetMapId.Get());

		// Each frame moves deltaTime/0.7 of the remaining map-space offset. For example, with
		// deltaTime 0.1 the monster covers one seventh of the gap, so steps shrink as it closes
		// in.
		float time = 0.7f;
		float targetRange = 2.0f;
		if (enemyMap == null)
		{
			yield break;
		}
		if (partyMap == null)
		{
			yield break;
		}
		var tempUnit = SingletonMonoBehaviour<objMng>.instance.GetUnit(enemyMap.id);
		if (tempUnit != null)
		{
			var model = tempUnit.GetComponent<objModel>();
			if (model != null)
			{
				model.AnimationFloat("Speed", 1.0f);
			}
		}
		while (true)
		{
			if (isStop)
			{
				break;
			}
			var deltaTime = EarthUtil.GetBattleDeltaTime();
			var tempVec = EarthUtil.NWH2XYZ(partyMap.pos) - EarthUtil.NWH2XYZ(enemyMap.pos);
			// The range is measured in world space after converting both map positions.
			if (Mathf.Abs(tempVec.magnitude) <= targetRange)
			{
				enemyMap.update = true;
				break;
			}
			var direction = ((Vector3)partyMap.pos) - ((Vector3)enemyMap.pos);
			EarthUtil.Revision180(ref direction);
			enemyMap.rot = navUtil.Direction(enemyMap.pos, partyMap.pos);
			var move = deltaTime / time * direction;
			var tempVecAfter = EarthUtil.NWH2XYZ(partyMap.pos) - EarthUtil.NWH2XYZ(enemyMap.pos + move);
			bool finish = false;
			// Shortens a step that would overshoot, so the monster ends near the 2-unit range. For
			// example, a step of world length 1 that would leave 1.5 units gives revise 0.5 and a
			// scale of 0.5.
			if (Mathf.Abs(tempVecAfter.magnitude) <= targetRange)
			{
				finish = true;
				var revise = targetRange - tempVecAfter.magnitude;
				move = (1.0f - revise / (EarthUtil.NWH2XYZ(move) - EarthUtil.NWH2XYZ(Vector3.zero)).magnitude) * move;
			}
			enemyMap.pos += move;
			enemyMap.update = true;
			if (finish)
			{
				break;
			}
			yield return 0;
		}
	}

	/// <summary>
	/// Sets a flag that the loop checks at the top of its next frame.
	/// </summary>
	public override void Stop()
	{
		isStop = true;
	}

	protected override void Unload()
	{
	}
}

/// <summary>
/// Moves the monster along the surface at 0.5 map units per second for 0.3 seconds toward the
/// target.
/// </summary>
class PShortApproach : Earth.Obj.Effect.Process
{
	private WritableParam<string> wpMonsterMapId;
	private Vector3 targetNWHPos;

	objMap childMap;

	public PShortApproach(string mapId, WritableParam<string> wpMonsterMapId, Vector3 targetNWHPos) : base(mapId)
	{
		this.wpMonsterMapId = wpMonsterMapId;
		this.targetNWHPos = targetNWHPos;
	}

	protected override IEnumerator Load()
	{
		yield break;
	}

	public override IEnumerator Run()
	{
		var enemyMap = SingletonMonoBehaviour<dbObjMap>.instance.Get(wpMonsterMapId.Get());

		var productTime = 0.3f;
		var speed = 0.5f;

		if (enemyMap == null)
		{
			yield break;
		}
		var tempUnit = SingletonMonoBehaviour<objMng>.instance.GetUnit(enemyMap.id);
		if (tempUnit != null)
		{
			var model = tempUnit.GetComponent<objModel>();
			if (model != null)
			{
				model.AnimationFloat("Speed", 1.0f);
			}
		}
		float elapsedTime = 0;

		while (true)
		{
			var deltaTime = EarthUtil.GetBattleDeltaTime();
			elapsedTime += deltaTime;

			var direction = targetNWHPos - enemyMap.pos;
			EarthUtil.Revision180(ref direction);
			enemyMap.rot = navUtil.Direction(enemyMap.pos, targetNWHPos);
			// Zeroes the height part of the direction before normalising, so only the horizontal
			// position changes.
			direction.z = 0;
			direction.Normalize();

			// On the frame the elapsed time reaches 0.3, the step uses elapsedTime - productTime
			// instead of deltaTime, and then the loop ends. For example, with frames of 0.25: the
			// first step is 0.125, and the second uses 0.2, giving 0.1.
			var moveTime = deltaTime;
			if (elapsedTime >= productTime)
			{
				moveTime = elapsedTime - productTime;
			}

			enemyMap.pos += moveTime * speed * direction;

			enemyMap.update = true;
			if(elapsedTime >= productTime)
			{
				break;
			}

			yield return 0;
		}
	}
	protected override void Unload()
	{
	}
}

/// <summary>
/// Jumps the monster to the target in 1 second of field time. Its horizontal position moves
/// linearly, and its height follows y = v0*t - g*t*t/2.
/// </summary>
class PJump : Earth.Obj.Effect.Process
{
	private WritableParam<string> wpMonsterMapId;
	private Vector3 targetNWHPos;

	public PJump(string mapId, WritableParam<string> wpMonsterMapId, Vector3 targetNWHPos) : base(mapId)
	{
		this.wpMonsterMapId = wpMonsterMapId;
		this.targetNWHPos = targetNWHPos;
	}

	protected override IEnumerator Load()
	{
		yield break;
	}
		
	public override IEnumerator Run()
	{
		var enemyMap = SingletonMonoBehaviour<dbObjMap>.instance.Get(wpMonsterMapId.Get());

		if (enemyMap == null)
		{
			yield break;
		}
		enemyMap.rot = navUtil.Direction(enemyMap.pos, targetNWHPos);

		var productTime = 1.0f;
		Vector3 spd = new Vector3();
		float g = 40.0f;
		float initSpdZ = 10.0f;

		var originPos = enemyMap.pos;
		spd = targetNWHPos - originPos;
		spd.z = 0;

		NRaycastHit nhit;

		// Sets the landing height from a terrain raycast as distance from the planet centre minus
		// the radius, clamped at zero. Without a hit, the landing height stays 0.
		if (AppTerrainUtil.RaycastTerrain(targetNWHPos.x, targetNWHPos.y, out nhit, false))
		{
			spd.z = nhit.point.magnitude - SingletonMonoBehaviour<Scene>.instance.m_planetEntity.radius;
			if(spd.z < 0)
			{
				spd.z = 0;
			}
		}

		float rt = productTime;
		// Solves g so the arc ends at the landing height. With rt = 1, g = 2*(v0 - dz). For
		// example, with the origin and landing both at height 0, g is 20, the peak at t = 0.5 is
		// 2.5, and y at t = 1 is 0.
		g = (((spd.z - originPos.z) * rt) - initSpdZ) * 2 / Mathf.Pow(rt, 2);
		g = -g;

		float y = 0.0f;
		float v0 = initSpdZ;

		var t = 0.0f;

		var my = 0.0f;
		while (t < rt)
		{
			var deltaTime = EarthUtil.GetFieldDeltaTime();
			t += deltaTime;
			// Clamps t so the last frame lands exactly at the end of the arc.
			t = Mathf.Min(t, rt);

			var tempTime = t / rt;

			my = y;

			y = v0 * t - g * t * t / 2;

			enemyMap.update = true;

			enemyMap.pos.x = originPos.x + spd.x * tempTime;
			enemyMap.pos.y = originPos.y + spd.y * tempTime;
			// Adds only this frame's change in y, so the height builds up from its starting value.
			enemyMap.pos.z = enemyMap.pos.z + (y - my);
			yield return null;
		}
		yield break;
	}
	protected override void Unload()
	{

	}
}
}
