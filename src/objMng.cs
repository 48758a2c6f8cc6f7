/*
 * Places planet map objects as unit GameObjects around the camera and ticks objUpdate entries near
 * the party. RequestUpdate or Setup runs CoroutineUpdate, which waits for the kind and party
 * databases, divides the globe into direction cells with CreateBoundingBox and starts four
 * coroutines: one re-buckets objMaps into the cells, one creates and deletes units near the
 * camera, one destroys dying units under m_DeleteObj and one toggles period-limited objects. Once
 * m_bValid is set, Update ticks the objUpdate entries and pushes queued event-button changes to
 * the UI. It also holds effect-object lists, a kirakira lock, discovery updates and item drops.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class objMng : SingletonMonoBehaviour<objMng>
{
	/// <summary>
	/// Used as divh in CreateBoundingBox, so 12 gives 360 / 12 = 30° between neighbouring cell
	/// centres around the globe.
	/// </summary>
	private static readonly int DivideHNum = 12;				// 東西方向の分割数を指定
	/// <summary>
	/// Latitude ring count without the two poles; CreateBoundingBox uses divw = 8 + 2 = 10, spacing
	/// rings 180 / 9 = 20° apart at 20° to 160°. Every cell array has DivideHNum * DivideWNum + 2 =
	/// 98 slots, the last two being the poles.
	/// </summary>
	private static readonly int DivideWNum = 8;				// 南北方向の分割数を指定
	/// <summary>
	/// While true, CoroutineDistribute only creates units for absolute objects; every other object
	/// needs this false before it can be spawned.
	/// </summary>
	public bool noCreate = true;

    // 途中で必要なオブジェクトだけアクティブにする
	private Dictionary<string,objUpdate>		m_dictMapUpdate = new Dictionary<string,objUpdate>();
	public AnimationCurve						m_lodInterpolation = new AnimationCurve();
	/// <summary>
	/// Index of the BoundingObjMapsTemp buffer that CoroutineUpdateBoundingBox is filling; it flips
	/// between 0 and 1 after each full pass, while BoundingObjMaps points at the other, finished
	/// buffer.
	/// </summary>
	private int BoundingBoxSwap = 1;

	public bool suppressUnitAssetLoad = false;	// マップが切り替わるなど、削除予定になる前にユニットの強制削除を避けるために用いる
	public bool forceDeleteAllUnit = false;		// VRモードに移行するなど、ユニットの強制削除を行う
    /// <summary>
    /// Parent of every unit root created by CreateUnit; GetUnit and DeleteUnit find a unit among
    /// its children by the map id used as the root name.
    /// </summary>
    public GameObject m_RootObj;				
    /// <summary>
    /// CoroutineDeleteDisplay destroys children of this object once their unit reports IsDie, or at
    /// once for cloud units.
    /// </summary>
    public GameObject m_DeleteObj;				
    /// <summary>
    /// Instantiated once per unit by CreateUnit; it must contain the OBJ-NL/OBJ-H/OBJ-MODEL path
    /// with an objUnit on the model.
    /// </summary>
    public GameObject m_PrefabObj;
	public GameObject m_BoxPrefab;

	/// <summary>
	/// ユニットを立て続けに出さないように制限
	/// </summary>
	public byte unitInitCnt = 0;

    public Vector3 m_ldirCamToDown = Vector3.down; // 2014/6/30
    public Vector3 m_axisPitch = Vector3.right;    // 2014/6/30
    public Vector3 m_dirCamToUp = Vector3.up;      // 2014/6/30
    public Matrix4x4 m_camW2L = Matrix4x4.identity;         // 2014/6/30
    public float m_angleParam = 1.0f;              // 2014/6/30

	private GameObject		m_goCamJoint = null;
	/// <summary>
	/// Transform of the root-level CamJoint object; CoroutineDistribute takes its local rotation
	/// times Vector3.forward as the camera direction.
	/// </summary>
	private Transform		m_camTrans = null;
	/// <summary>
	/// Main camera transform; Update reads its direction vectors and its parent's pitch every
	/// frame.
	/// </summary>
	public Transform		m_camTrans2 = null;
	
    /// <summary>
    /// Set at the end of CoroutineUpdate; until then Update does nothing and LockKirakira refuses
    /// every lock.
    /// </summary>
    private bool m_bValid = false;
	/// <summary>
	/// Non-null only while CoroutineUpdate runs, which keeps RequestUpdate from starting a second
	/// copy of it.
	/// </summary>
	private Coroutine m_coUpdate = null;

	/// <summary>
	/// 出現オブジェクト数を制限するか
	/// </summary>
	public bool	isObjUpdateLimit = false;

	/// <summary>
	/// エフェクト用オブジェクト保持
	/// </summary>
	private List<objMap> effectObjects;
	/// <summary>
	/// Effect objects grouped by the id of a base object; DelEffectObject drops a key as soon as
	/// its list becomes empty.
	/// </summary>
	private Dictionary<string, List<objMap>> effectObjectsBase;

	/// <summary>
	/// イベントボタンカウンタ群
	/// </summary>
	private Dictionary<entityChapterMast, int> m_eventButtons;
	/// <summary>
	/// Dirty flag for m_eventButtons, set when a chapter is first counted or its count drops to
	/// zero. Update clears it and sets it again if the UI refuses an add or remove, so the change
	/// is retried next frame.
	/// </summary>
	private bool m_eventChange;

	/// <summary>
	/// きらきらエフェクト対応
	/// </summary>
	private uint m_kirakiraLockId = 0;
	/// <summary>
	/// m_kirakiraLockId is 0 while nobody holds the kirakira lock; m_kirakiraLockCnt rises by one
	/// per granted lock so each holder gets its own non-zero id.
	/// </summary>
	private uint m_kirakiraLockCnt = 0;

	/// <summary>
	/// Object counts of the cells scanned in the latest CoroutineDistribute pass: updateNum around
	/// the party, drawNum around the camera, null entries included.
	/// </summary>
	public int updateNum;
	public int drawNum;
	/// <summary>
	/// Camera cell of the previous CoroutineDistribute pass, -1 before the first; used to find
	/// cells that just left the camera's neighbourhood.
	/// </summary>
	private int beforeBoundingId = -1;

	/// <summary>
	/// Containers are created and counters zeroed here, after base.Awake, so every method below can
	/// rely on non-null collections.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		unitInitCnt = 0;
		
		// エフェクト用オブジェクト保持
		effectObjects = new List<objMap>();
		effectObjectsBase = new Dictionary<string, List<objMap>>();

		// イベントボタンカウント
		m_eventButtons = new Dictionary<entityChapterMast, int>();
		m_eventChange = false;

		m_kirakiraLockId = 0;
		m_kirakiraLockCnt = 0;
	}

	/// <summary>
	/// Returns the stored list itself, not a copy, so a caller that modifies it changes this
	/// manager's state. A null or empty id selects the untagged list, which is never null; an
	/// unknown base id gives null.
	/// </summary>
	public List<objMap> GetEffectObject(string baseObjectId = null)
	{
		if (string.IsNullOrEmpty(baseObjectId))
		{
			return effectObjects;
		}
		else
		{
			List<objMap> list = null;
			if (effectObjectsBase.TryGetValue(baseObjectId, out list))
			{
				return list;
			}
			return null;
		}
	}

	/// <summary>
	/// Peeks at the first map of the selected list without removing it; null when that list is
	/// missing or empty.
	/// </summary>
	public objMap GetEffectObjectHead(string baseObjectId = null)
	{
		if (string.IsNullOrEmpty(baseObjectId))
		{
			if (effectObjects.Count > 0)
			{
				return effectObjects[0];
			}
		}
		else
		{
			List<objMap> list = null;
			if (effectObjectsBase.TryGetValue(baseObjectId, out list))
			{
				if (list.Count > 0)
				{
					return list[0];
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Unlike the getters, which treat an empty id like null, only null selects the untagged list
	/// here, so an empty string becomes its own key. No duplicate check is made: a map added twice
	/// must also be deleted twice.
	/// </summary>
	public void AddEffectObject(objMap map, string baseObjectId = null)
	{
		if (map == null)
		{
			return;
		}

		if (baseObjectId == null)
		{
			effectObjects.Add(map);
		}
		else
		{
			if (!effectObjectsBase.ContainsKey(baseObjectId))
			{
				effectObjectsBase.Add(baseObjectId, new List<objMap>());
			}
			effectObjectsBase[baseObjectId].Add(map);
		}
	}

	/// <summary>
	/// Searches the untagged list first and then every grouped list, so the cost grows with the
	/// total number of stored effect objects.
	/// </summary>
	public bool IsEffectObject(objMap map)
	{
		if (map == null)
		{
			return false;
		}

		if (effectObjects.Contains(map))
		{
			return true;
		}

		foreach (List<objMap> list in effectObjectsBase.Values)
		{
			if (list.Contains(map))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// True when the map's own id is a key of effectObjectsBase, meaning it is registered as a base
	/// of grouped effect objects, not that it is an effect object itself.
	/// </summary>
	public bool IsEffectObjectBase(objMap map)
	{
		if (map == null)
		{
			return false;
		}
		if (effectObjectsBase.ContainsKey(map.id))
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Reports whether the selected list has members; a null or empty id checks the untagged list
	/// and an unknown base id gives false.
	/// </summary>
	public bool IsEffectObject(string baseObjectId = null)
	{
		if (string.IsNullOrEmpty(baseObjectId))
		{
			return (effectObjects.Count > 0);
		}
		else
		{
			List<objMap> list = null;
			if (effectObjectsBase.TryGetValue(baseObjectId, out list))
			{
				return (list.Count > 0);
			}
		}
		return false;
	}

	/// <summary>
	/// Removes the map from the untagged list and from every grouped list, calling
	/// QuestMng.ReceivePreMission once per list that held it. Grouped lists that become empty lose
	/// their key, and the base object of that key is also dropped from the untagged list and has
	/// its unit label rebuilt from its discovery state.
	/// </summary>
	public void DelEffectObject(objMap map)
	{
		if (map == null)
		{
			return;
		}

		if (effectObjects.Contains(map))
		{
			effectObjects.Remove(map);
			// クエスト条件「以下のエリアを移動する」
			SingletonMonoBehaviour<QuestMng>.instance.ReceivePreMission(map.id);
		}

		// Emptied keys are gathered and removed after the loop because removing dictionary entries
		// while enumerating Keys would throw.
		List<string> dellist = new List<string>() ;
		foreach(string key in effectObjectsBase.Keys)
		{
			List<objMap> list = effectObjectsBase[key];
			if (list.Contains(map))
			{
				// クエスト条件「以下のエリアを移動する」
				SingletonMonoBehaviour<QuestMng>.instance.ReceivePreMission(map.id);

				list.Remove(map);

				if (list.Count == 0)
				{
					dellist.Add(key);
				}
			}
		}

		foreach (string key in dellist)
		{
			effectObjectsBase.Remove(key);
			// map is reused from here on for the base object looked up by key, no longer the map
			// passed in.
			if(null !=(map = SingletonMonoBehaviour<dbObjMap>.instance.Get(key))){
				if (effectObjects.Contains(map))
				{
					effectObjects.Remove(map);
				}

				objUnit unit = SingletonMonoBehaviour<objMng>.instance.GetUnit(map.id);
				if (unit != null)
				{
					unit.SetupLabel((eDISCOVERY)map.discovery, false);	// ラベル再設定
				}
			}
		}
	}

	/// <summary>
	/// Clears only the untagged list; grouped effect objects in effectObjectsBase stay.
	/// </summary>
	public void DelEffectObject()
	{
		effectObjects.Clear();
	}

	/// <summary>
	/// イベントボタンカウンタの加算
	/// </summary>
	public void AddEventButton( entityChapterMast add )
	{
		if (add == null)
		{
			return;
		}
		// Chapters without lookObjectId are ignored by both counters; Update later uses
		// lookObjectId to find the unit whose label it removes.
		if ( string.IsNullOrEmpty(add.lookObjectId) )
		{
			return;
		}
		// Only the first add sets m_eventChange; later adds just raise the count.
		if ( m_eventButtons.ContainsKey(add) )
		{
			m_eventButtons[add]++;
		}
		else
		{
			m_eventButtons.Add(add, 1);
			m_eventChange = true;
		}
	}

	/// <summary>
	/// イベントボタンカウンタの減算
	/// </summary>
	public void SubEventButton( entityChapterMast sub)
	{
		if (sub == null)
		{
			return;
		}
		if ( string.IsNullOrEmpty(sub.lookObjectId) )
		{
			return;
		}
		// Unknown chapters are ignored and the entry is never removed here. Example: two adds and
		// two subs give counts 1, 2, 1, 0; only the first add and the last sub set m_eventChange,
		// and Update then takes the button off the UI and drops the entry.
		if ( m_eventButtons.ContainsKey(sub) )
		{
			m_eventButtons[sub]--;
			if ( m_eventButtons[sub] <= 0 )
			{
				m_eventChange = true;
			}
		}
	}

	// 他のオブジェクトがきらきらエフェクトさせているか判定
	bool IsLockKirakira()
	{
		// Reports locked while the manager is not valid, so no kirakira lock can be taken before
		// CoroutineUpdate has finished.
		if (!m_bValid)
		{
			return true;
		}

		if (m_kirakiraLockId != 0)
		{
			return true;
		}
		return false;
	}

	// きらきらエフェクトさせているフラグを設定して、IDを返す
	public bool LockKirakira(ref uint lockId)
	{

		// Grants the lock only when nobody holds it. Example: the first grant returns id 1; after
		// it is unlocked the next grant returns id 2, so the earlier holder's id no longer
		// matches.
		if (IsLockKirakira())
		{
			return false;
		}

		m_kirakiraLockCnt++;
		m_kirakiraLockId = m_kirakiraLockCnt;
		lockId = m_kirakiraLockId;
		return true;
	}

	// きらきらエフェクトさせているフラグを外す
	public void UnlockKirakira(uint lockId)
	{
		// A mismatching id is ignored, so a holder whose lock was already released cannot release
		// a lock granted later.
		if (m_kirakiraLockId != lockId)
		{
			return;
		}
		m_kirakiraLockId = 0;
	}

	public bool IsValid()
	{
		return m_bValid;
	}

	// ユニットの強制削除を行い、以後のロードを行わない
	public void ForceDeleteAndSuppressUnit()
	{
		// CoroutineDistribute performs the forced sweep once and resets forceDeleteAllUnit itself;
		// suppressUnitAssetLoad stays set until RevertDeleteAndSuppressUnit.
		suppressUnitAssetLoad = true;
		forceDeleteAllUnit = true;
	}

	// ユニットの削除行わない状態を解除（ロード通常通りに行われる）
	public void RevertDeleteAndSuppressUnit()
	{
		suppressUnitAssetLoad = false;
		forceDeleteAllUnit = false;
	}

    public bool IsObjActive()
    {
        // CoroutineDistribute ends for good right after loading its caches when this root is
        // inactive.
        return m_RootObj.activeSelf;
    }

	/// <summary>
	/// Fixture objects per cell, added once by CoroutineUpdateBoundingBox and appended to the end
	/// of each published cell list on every pass.
	/// </summary>
	private List<objMap>[] BoundingObjMapFixtures;
    /// <summary>
    /// Two buffers per cell, indexed [buffer, cell]; the buffer named by BoundingBoxSwap is filled
    /// while the other is the one readers see.
    /// </summary>
    private List<objMap>[,] BoundingObjMapsTemp;				// 更新用
    /// <summary>
    /// Per-cell lists read by CoroutineDistribute; each slot aliases one of the BoundingObjMapsTemp
    /// buffers and is switched after every bucketing pass.
    /// </summary>
    private List<objMap>[] BoundingObjMaps;					// 描画用
    /// <summary>
    /// For each cell, every cell whose centre lies within 55° of it, itself included, built once by
    /// CreateBoundingBox.
    /// </summary>
    private List<int>[] AdjacentObjMapIndexes;		// 隣接するインデックス
    /// <summary>
    /// Unit direction of each cell centre, built with the same Quaternion.Euler(x, y, 0) *
    /// Vector3.back form as objMap.dirEarthToMap so dot products compare them directly.
    /// </summary>
    private Vector3[] targetPoints;
    /// <summary>
    /// Set at the end of CreateBoundingBox; CoroutineDistribute scans cell lists only when it is
    /// true and otherwise walks the whole database.
    /// </summary>
    private bool isBounding = false;

	/// <summary>
	/// Builds 98 cells: 12 longitudes by 8 latitude rings plus one cell for each pole. All lists
	/// are allocated first, with BoundingObjMaps pointing at buffer 0, so readers see empty cells
	/// until the first bucketing pass ends. It must run before CoroutineUpdateBoundingBox and the
	/// forced sweep in CoroutineDistribute, which index these arrays.
	/// </summary>
	public void CreateBoundingBox()
	{
        BoundingObjMapsTemp = new List<objMap>[2, DivideHNum*DivideWNum+2];
		BoundingObjMapFixtures = new List<objMap>[DivideHNum * DivideWNum + 2];
		BoundingObjMaps = new List<objMap>[DivideHNum * DivideWNum+2];
		AdjacentObjMapIndexes = new List<int>[DivideHNum * DivideWNum + 2];
        targetPoints = new Vector3[DivideHNum * DivideWNum + 2];
        // Index i * DivideHNum + j covers 0 to 95 here, while the centre loop below fills the same
        // slots as i * 8 + (j - 1); the formulas differ but each covers every ring cell exactly
        // once.
        for (int i = 0; i < DivideWNum; i++)
        {
            for (int j = 0; j < DivideHNum; j++)
            {
                targetPoints[i * DivideHNum + j] = new Vector3();
                AdjacentObjMapIndexes[i * DivideHNum + j] = new List<int>();
				for (int k = 0; k < 2; k++)
				{
					BoundingObjMapsTemp[k, i * DivideHNum + j] = new List<objMap>();
				}
                BoundingObjMaps[i * DivideHNum + j] = BoundingObjMapsTemp[0, i * DivideHNum + j];
				BoundingObjMapFixtures[i * DivideHNum + j] = new List<objMap>();
            }
        }
        // Slot 96 is the pole reached with hAngle 0 and slot 97 the one with hAngle 180; the ring
        // loops never touch them, so they are set up separately.
        targetPoints[DivideHNum * DivideWNum] = new Vector3();
        AdjacentObjMapIndexes[DivideHNum * DivideWNum] = new List<int>();
        BoundingObjMapsTemp[0, DivideHNum * DivideWNum] = new List<objMap>();
		BoundingObjMapsTemp[1, DivideHNum * DivideWNum] = new List<objMap>();
		BoundingObjMaps[DivideHNum * DivideWNum] = BoundingObjMapsTemp[0, DivideHNum * DivideWNum];
		BoundingObjMapFixtures[DivideHNum * DivideWNum] = new List<objMap>();

		targetPoints[DivideHNum * DivideWNum + 1] = new Vector3();
        AdjacentObjMapIndexes[DivideHNum * DivideWNum + 1] = new List<int>();
        BoundingObjMapsTemp[0, DivideHNum * DivideWNum + 1] = new List<objMap>();
		BoundingObjMapsTemp[1, DivideHNum * DivideWNum + 1] = new List<objMap>();
		BoundingObjMaps[DivideHNum * DivideWNum + 1] = BoundingObjMapsTemp[0, DivideHNum * DivideWNum + 1];
		BoundingObjMapFixtures[DivideHNum * DivideWNum + 1] = new List<objMap>();

		int divh = DivideHNum;	//	160°幅で二分割以上※大きいほど尺取り虫の更新単位は増える 
		int divw = DivideWNum + 2;		//	180°幅で二分割以上※大きいほど尺取り虫の更新単位時が小さくなる
		float R = 2000f;
		float wAngleScale = 360f / divh;
		float hAngleScale = 180f / (divw - 1);
		// Each centre starts at +Y, tilts about X by hAngle and then turns about Y by wAngle.
		// Example: i = 3, j = 2 gives wAngle 90° and hAngle 40°, stored at index 3 * 8 + 1 = 25.
		for (int i = 0; i < divh; i++)
		{
			float wAngle = wAngleScale * i;
			Quaternion qW = Quaternion.AngleAxis(wAngle, Vector3.up);
            for (int j = 1; j < divw - 1; j++)
            {
                float hAngle = hAngleScale * j;
                Vector3 point = new Vector3(0, 1, 0);
                Quaternion qH = Quaternion.AngleAxis(hAngle, Vector3.right);
                point = Matrix4x4.TRS(Vector3.zero, qH, Vector3.one).MultiplyPoint(point);
                point = Matrix4x4.TRS(Vector3.zero, qW, Vector3.one).MultiplyPoint(point);
                // R only scales the point passed to EarthUtil.XYZ2NWH; only the x and y it returns
                // are used, turned back into a unit direction the same way map directions are
                // built from map.pos.
                point = point * R;
                Vector3 nwh = EarthUtil.XYZ2NWH(point);
                targetPoints[i * (divw - 2) + (j - 1)] = Quaternion.Euler(nwh.x, nwh.y, 0) * Vector3.back;

            }
           
		}

        // The two poles are built the same way with wAngle 0 and hAngle 0 or hAngleScale * 9 =
        // 180°.
        float wAngle2 = wAngleScale * 0;
        Quaternion qW2 = Quaternion.AngleAxis(wAngle2, Vector3.up);
        float hAngle2 = hAngleScale * 0;
        Vector3 point2 = new Vector3(0, 1, 0);
        Quaternion qH2 = Quaternion.AngleAxis(hAngle2, Vector3.right);

        point2 = Matrix4x4.TRS(Vector3.zero, qH2, Vector3.one).MultiplyPoint(point2);
        point2 = Matrix4x4.TRS(Vector3.zero, qW2, Vector3.one).MultiplyPoint(point2);
        point2 = point2 * R;
        Vector3 nwh2 = EarthUtil.XYZ2NWH(point2);
        targetPoints[DivideHNum * DivideWNum] = Quaternion.Euler(nwh2.x, nwh2.y, 0) * Vector3.back;

        float wAngle3 = wAngleScale * 0;
        Quaternion qW3 = Quaternion.AngleAxis(wAngle3, Vector3.up);
        float hAngle3 = hAngleScale * (divw - 1);
        Vector3 point3 = new Vector3(0, 1, 0);
        Quaternion qH3 = Quaternion.AngleAxis(hAngle3, Vector3.right);

        point3 = Matrix4x4.TRS(Vector3.zero, qH3, Vector3.one).MultiplyPoint(point3);
        point3 = Matrix4x4.TRS(Vector3.zero, qW3, Vector3.one).MultiplyPoint(point3);
        point3 = point3 * R;
        Vector3 nwh3 = EarthUtil.XYZ2NWH(point3);
       targetPoints[DivideHNum * DivideWNum + 1] = Quaternion.Euler(nwh3.x, nwh3.y, 0) * Vector3.back;

        // Two cells are adjacent when the cosine between their centres is at least cos 55°; every
        // cell therefore lists itself (dot 1) and the relation is symmetric.
        float limitAngle = Mathf.Cos(55f * Mathf.Deg2Rad);

        for (int i = 0; i < targetPoints.Length; i++)
        {
            for (int j = 0; j < targetPoints.Length; j++)
            {
               
                    float dot = Vector3.Dot(targetPoints[i], targetPoints[j]);
                    if (dot >= limitAngle)
                    {
                        AdjacentObjMapIndexes[i].Add(j);
                    }
                
            }
        }
        isBounding = true;
	}

    /// <summary>
    /// Picks the cell whose centre has the largest dot product with the direction, which is the
    /// nearest centre. -1 remains only when no dot exceeds float.MinValue, as with a NaN direction.
    /// </summary>
    int GetTargetBoundingBoxIndex(Vector3 dirEarthToMap)
    {
        int max = -1;
        float bestAngle = float.MinValue;
        float dot;

        for(int i = 0; i < targetPoints.Length; i ++)
        {
            dot = Vector3.Dot(targetPoints[i],dirEarthToMap);
            if( dot>bestAngle)
            {
                bestAngle = dot;
                max = i;
            }
        }
        return max;
    }
	/// <summary>
	/// Re-buckets every objMap into cells in an endless loop. Fixtures are bucketed once into
	/// BoundingObjMapFixtures and marked with m_bInFixturesBounding; all other maps are placed
	/// again every pass from their current pos, so moving objects follow their position.
	/// </summary>
	public IEnumerator CoroutineUpdateBoundingBox()
	{
		dbObjMap db = SingletonMonoBehaviour<dbObjMap>.instance;
		int divmax = 8;
		while (true) 
		{
			// While COMMON_UPDATE_FLAG is false, the pass waits until the end of the frame and
			// checks again.
			if(!COMMON_UPDATE_FLAG)
            {
				yield return new WaitForEndOfFrame();
				continue;
			}
			int divnum = 1;

			int dbmax = db.Count();

			for (int i = 0; i < dbmax; i++)
			{
				// 1フレーム内処理数の調整
				if(i >= divnum * dbmax / divmax)
				{
					// Spreads a pass over about divmax frames: with 800 objects it yields at i =
					// 100, 200, ..., 700. The count is re-read after each yield so objects added
					// meanwhile are still reached.
					divnum ++;
					yield return null;
					dbmax = db.Count();
				}
				
				objMap map = db.Get(i);
				if(map == null)
				{
					continue;
				}
				
				if (map.m_bInFixturesBounding)
				{
					continue;
				}
				else
				{
					// m_bInFixturesBounding is always false here, so the branch depends only on
					// map.fixture.
					if (!map.m_bInFixturesBounding && map.fixture)
					{
						// 地球の中心からマップまでの方角を算出
						map.dirEarthToMap = Quaternion.Euler(map.pos.x, map.pos.y, 0) * Vector3.back;
						// どのバウンダリーにいるかを調べる
						int BoundingBoxID = GetTargetBoundingBoxIndex(map.dirEarthToMap);
						// A fixture with no cell is still marked, so it is not tried again on
						// later passes.
						if (BoundingBoxID != -1)
						{
							this.BoundingObjMapFixtures[BoundingBoxID].Add(map);
						}
						map.m_bInFixturesBounding = true;

					}
					else
						{
							// 地球の中心からマップまでの方角を算出
							map.dirEarthToMap = Quaternion.Euler(map.pos.x, map.pos.y, 0) * Vector3.back;
							// どのバウンダリーにいるかを調べる
							int BoundingBoxID = GetTargetBoundingBoxIndex(map.dirEarthToMap);
							if (BoundingBoxID != -1)
							{
								this.BoundingObjMapsTemp[BoundingBoxSwap, BoundingBoxID].Add(map);
							}
						}
					
				}
			}

			yield return null;

			// fixtureをまとめて後ろにもってくる。
			dbmax = DivideHNum * DivideWNum + 2;
            // BoundingObjMaps still refers to buffer NoneBoundingBoxSwap from the previous pass;
            // each cell is switched to the new buffer before the old one is cleared, so
            // CoroutineDistribute never sees a half-filled or emptied list.
            int NoneBoundingBoxSwap = (BoundingBoxSwap + 1) % 2;
			for (int i = 0; i < dbmax; i++)
			{

				// Fixtures are appended after the moving objects, so they sit at the end of every
				// published cell list.
				this.BoundingObjMapsTemp[BoundingBoxSwap, i].AddRange(this.BoundingObjMapFixtures[i]);
                this.BoundingObjMaps[i] = this.BoundingObjMapsTemp[BoundingBoxSwap, i];
                this.BoundingObjMapsTemp[NoneBoundingBoxSwap, i].Clear();
			}
            BoundingBoxSwap = (BoundingBoxSwap + 1) % 2;
			yield return null;
		}
	}

	/// <summary>
	/// ユニット実体生成＆セットアップ
	/// </summary>
	/// <param name="id">Identifier.</param>
	/// <param name="pos">Position.</param>
	/// <param name="kind">Kind.</param>
	public void CreateUnit(string id,Vector3 pos,string kind, bool absolute){	
		// Builds the unit hierarchy: a root named by the id under m_RootObj, turned to longitude
		// pos.y; OBJ-NL tilted to latitude pos.x; OBJ-H pushed out to the planet radius; and the
		// objUnit on OBJ-MODEL initialised from the map and its kind. Unknown ids do nothing.
		// GetUnit and DeleteUnit find the first child with that name, so one root per id is
		// expected.
		objMap map = SingletonMonoBehaviour<dbObjMap>.instance.Get(id);
		if(map == null){
			return ;
		}
		objKind dbobj = null;
		// Maps flagged CHANGE take their kind from dbObjChange, looked up by id and the requested
		// kind; others use kind directly.
		if( map.GetFlag(eOBJ_FLAG.CHANGE) )
		{
			dbobj = SingletonMonoBehaviour<dbObjKind>.instance.Get(SingletonMonoBehaviour<dbObjChange>.instance.GetObjKind(id,kind));
		}else{
			dbobj = SingletonMonoBehaviour<dbObjKind>.instance.Get(kind);
		}

		if(dbobj == null)
		{
			// 仕方なくデフォルトオブジェクトを当てる
			dbobj = SingletonMonoBehaviour<dbObjKind>.instance.Get("mon0203a_c1");		// ここに来ることは本来ありえない
		}
		
		GameObject unitRoot		  = GameObject.Instantiate(m_PrefabObj);		// 普通にインスタンス化
		unitRoot.name = id;
		unitRoot.transform.parent = m_RootObj.transform;
		unitRoot.transform.localRotation = Quaternion.Euler(0f, pos.y, 0f);							// 経度
		unitRoot.transform.localPosition = new Vector3(0f,0f,0f);

		GameObject objnl = unitRoot.transform.FindChild("OBJ-NL").gameObject;
		objnl.transform.localRotation = Quaternion.Euler(pos.x, 0f, 0f);						// 緯度
		objnl.transform.localPosition = new Vector3(0f,0f,0f);

		GameObject objh = objnl.transform.FindChild("OBJ-H").gameObject;
		objh.transform.localPosition = new Vector3(0f,0f,-SingletonMonoBehaviour<Scene>.instance.m_planetEntity.radius);	// 表面へ移動
		
		GameObject model      = objnl.transform.FindChild("OBJ-H/OBJ-MODEL").gameObject;	// 子供を検索
		objUnit unit 			  = model.GetComponent( typeof(objUnit) ) as objUnit;
		unit.Initialize(map, dbobj);															// 初期化
		// CoroutineDistribute reads this flag to choose between its delete path and its create
		// path for the map.
		map.unit = true;

	}

	/// <summary>
	/// ユニット＆エージェント削除
	/// </summary>
	/// <param name="map">Map.</param>
	public void DeleteUnit(objMap map){
		// Calls Finalaize on the unit found by map id and clears map.unit even when no unit
		// exists. It destroys nothing itself; CoroutineDeleteDisplay destroys children of
		// m_DeleteObj once their unit reports IsDie.
		Transform trans = m_RootObj.transform.FindChild(map.id);
		if( trans != null){
			Transform model = trans.transform.FindChild("OBJ-NL/OBJ-H/OBJ-MODEL");	// 子供を検索
			objUnit unit =  model.GetComponent( typeof(objUnit) ) as objUnit;
			unit.Finalaize();
		}
		map.unit = false;
	}
	
	/// <summary>
	/// 実体管理名から、ユニットクラスのポインタを取得
	/// </summary>
	/// <returns>The unit.</returns>
	/// <param name="id">Identifier.</param>
	public objUnit GetUnit(string id){
		// Null when no root of that name exists or it lacks the OBJ-NL/OBJ-H/OBJ-MODEL path.
		Transform trans = m_RootObj.transform.FindChild(id);
		if( trans != null){
			Transform model = trans.transform.FindChild("OBJ-NL/OBJ-H/OBJ-MODEL");	// 子供を検索
			if( model != null){
				return  model.GetComponent( typeof(objUnit) ) as objUnit;
			}
		}
		return null;
	}
	
	private string iGetObjectIDFromParty( int partynum )
	{
		return "user_own_party" + partynum;
	}
	/// <summary>
	/// Returns GAMEDEFINE.AVATAR_OBJECT_ID for any partynum, so every party number maps to the same
	/// objMap id.
	/// </summary>
	public string GetObjectIDFromParty( int partynum )
	{
		return GAMEDEFINE.AVATAR_OBJECT_ID;
	}

	/// <summary>
	/// Adds the party's objMap to dbObjMap at the party's saved tx, ty, tz with zero movement, but
	/// only when no objMap with that id exists; an existing one keeps its position and kind. num 1
	/// selects kind avatar11 and any other num avatar21, whatever the transport.
	/// </summary>
	public void SetupParty(int num,eTRANSPORT transport ){

		string kind = null;
		
		switch( transport )
		{
		case eTRANSPORT.FOOT:
			if(num == 1)
			{
				kind = "avatar11";
			}else{
				kind = "avatar21";
			}
			break;
		case eTRANSPORT.AIR:
		default:
			if(num == 1)
			{
				kind = "avatar11";
			}else{
				kind = "avatar21";
			}
			break;
		}

		if( kind != null ){
			// ※PreUniqueIDで実行してはいけない 
			entityParty party = SingletonMonoBehaviour<dbParty>.instance.GetUser(num);
			Vector3 move = Vector3.zero;
			objMap		map		= SingletonMonoBehaviour<dbObjMap>.instance.Get(GetObjectIDFromParty(num));
			if( map == null ){
				SingletonMonoBehaviour<dbObjMap>.instance.Add(GetObjectIDFromParty(num),kind,SingletonMonoBehaviour<Scene>.instance.m_planetID,string.Empty,string.Empty, new Vector3(party.tx,party.ty,party.tz)  , move);
			
			}
		}
	}
	
	/// <summary>
	/// Once CoroutineUpdate has finished, m_coUpdate is null again, so a later call runs the whole
	/// sequence again and starts another set of its coroutines.
	/// </summary>
	public void RequestUpdate(string filename)
	{
		if(m_coUpdate == null)
		{
			m_coUpdate = this.StartCoroutine( CoroutineUpdate() );
		}
	}

	/// <summary>
	/// 起動シーケンス
	/// </summary>
	/// <returns>The update.</returns>
	public IEnumerator CoroutineUpdate()
	{
		// 地球のカメラ
		m_goCamJoint = GameObject.Find("/CamJoint");
		// Requires a root-level GameObject named CamJoint; its rotation gives the camera direction
		// used by CoroutineDistribute.
		m_camTrans = m_goCamJoint.transform;
		m_camTrans2 = SingletonMonoBehaviour<StaticComponentMng>.instance.mainCamera.transform;

		// 必要なデータベースがロードされるまで待つ
		for(;;){
			// Polls once per frame until both databases report valid; CoroutineDistribute reads
			// party data from dbParty.
			if(		SingletonMonoBehaviour<dbObjKind>.instance.IsValid() 
			   &&	SingletonMonoBehaviour<dbParty>.instance.IsValid()){
				break;
			}
			yield return 0;
		}
	
		SingletonMonoBehaviour<navMng>.instance.SetupParty();
		
		// Must precede the coroutines below: CoroutineUpdateBoundingBox and the forced sweep in
		// CoroutineDistribute index the cell arrays allocated here.
		this.CreateBoundingBox();
		
		// モンスター配置
		// フレームレート制御

		this.StartCoroutine(CoroutineDistribute());
		
		//粒子の更新
		this.StartCoroutine(CoroutineUpdateBoundingBox());

		// 削除表示オブジェクトの点滅更新のコルーチンを設定
		this.StartCoroutine(CoroutineDeleteDisplay());
		// 出現制限オブジェクトの更新コルーチン
		this.StartCoroutine(CoroutineLimitedObject());

		// Set only after every coroutine has started; from the next frame Update uses m_camTrans2
		// and the kirakira lock becomes available.
		m_bValid = true;
		m_coUpdate = null;

	}

	public void Setup(string filename){
		RequestUpdate(filename);
	}
	
	public void Update()
	{
		// 有効な時だけ更新
		if(m_bValid){
			// Camera basis vectors and the world-to-local matrix are stored in public fields each
			// frame.
			m_ldirCamToDown = this.m_camTrans2.TransformDirection(Vector3.down);
			m_axisPitch = this.m_camTrans2.TransformDirection(Vector3.right);
			m_dirCamToUp = this.m_camTrans2.TransformDirection(Vector3.up);
			m_camW2L = this.m_camTrans2.worldToLocalMatrix;

			// カメラが地表に対して垂直にあると仮定して、LOD等の計算を行っている
			// 斜めなってくると、手前はLOD超過しているのに奥の方はLODが合わない、等の現象が
			// GRAVITY等の高所で発生していた
			// f_angleは垂直に近づくにつれて1.0、垂直から最大傾斜角まで0.0～1.0の値
			float cameraMinDeg	= 0.0f;
			float cameraMaxDeg	= 68.0f;
			// Example: a parent pitch of 34° gives 1 - 34 / 68 = 0.5, a pitch of 0° gives 1, and
			// any pitch above 68° is clamped to 0.
			m_angleParam = 1.0f - (this.m_camTrans2.parent.localEulerAngles.x - cameraMinDeg) / (cameraMaxDeg - cameraMinDeg);
			if(m_angleParam < 0)
			{
				m_angleParam = 0;
			}

			// カウンタを減算
			if(unitInitCnt > 0){
				// Counts down by one per frame to 0; the guard keeps the byte from wrapping to
				// 255.
				unitInitCnt --;
			}

			// オブジェクト数がかなり多くなるので注意。
			foreach (System.Collections.Generic.KeyValuePair<string, objUpdate> pair in m_dictMapUpdate) 
			{
				// m_dictMapUpdate holds one objUpdate per map id that CoroutineDistribute keeps
				// within 2° of the party; each is ticked here once per frame.
				pair.Value.Update();	
			}

			// イベントボタンが通過したか。
			if( m_eventChange )
			{
				// Cleared before processing so that a refused UI add or remove below can set it
				// again and be retried next frame.
				m_eventChange = false;
				// Entries are removed after the loop because removing from m_eventButtons while
				// enumerating its Keys would throw.
				List<entityChapterMast>		del = new List<entityChapterMast>();
				foreach (entityChapterMast key in m_eventButtons.Keys)
				{
					// カウンタチェック
					if ( m_eventButtons[key] > 0 )
					{
						// 通過したかチェック
						if (!Earth.TopUI.EventButton.Add(key))
						{
							/// 通過できていないので再処理
							m_eventChange = true;								
						}
						else
						{
							// 通過した //
						}
					}
					else
					{
						// 既に通過しているかチェック
						if (!Earth.TopUI.EventButton.Remove(key))
						{
							/// 通過できていないので再処理
							m_eventChange = true;								
						}
						else
						{
							// ユニットから名前表示削除
							var unit = SingletonMonoBehaviour<objMng>.instance.GetUnit(key.lookObjectId);
							if (unit != null && null != unit.m_label)
							{
								// The label is detached only when the euiMapObjMng scene exists;
								// otherwise the unit keeps its label, but the entry is still
								// removed.
								var msb = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMapObjMng>();
								if (null != msb)
								{
									unit.m_label.dispFlag = euiMapObj.eDispFlag.None;
									msb.DeleteObjUI(unit.m_label);
									unit.m_label = null;
								}
							}
		
							// 通過した
							del.Add(key);	// 削除リストについかしておく
						}
					}
				}
				
				// 削除リストにあったマスターデータであれば削除を行う。
				foreach (entityChapterMast key in del)
				{
					m_eventButtons.Remove(key);
				}
			}

		}
	}
	
	/// <summary>
	/// 遠目の範囲外だったら、オブジェクトを消すのを管理する
	/// </summary>
	/// <returns>The distribute.</returns>
	public IEnumerator CoroutineDistribute(){
						
		// オブジェクト作成
		// 地球中心から見たマップオブジェクトの方角
		Vector3	dirEarthToMap		= new Vector3(0f, 0f, 0f);
		// 地球中心から見たパーティの方角
		Vector3	dirEarthToParty		= new Vector3(0f, 0f, 0f);
		// 地球中心から見たカメラの方角 
		Vector3	dirEarthToCam		= new Vector3(0.0f, 0.0f, 0.0f);

		// Objects whose dot with the party direction is at least cos 2° get an objUpdate entry;
		// beyond that the entry is removed.
		float		update_angle 	= Mathf.Cos(2.0f * Mathf.Deg2Rad);
		

		// オブジェクト配置用のアクションボタン移動先ファイルのロードまち
		Transform transCamera = SingletonMonoBehaviour<StaticComponentMng>.instance.mainCamera.transform;
		// Waits for terrain parameters, then sets up dbObjMap and dbRoute from their cache files
		// in persistent storage when present, or as new (null) otherwise, before any object is
		// placed.
		if (AppTerrainUtil.IsTerrainActive())
		{
			// パラメータのロードを待つ
			while (!SingletonMonoBehaviour<TerrainUpdater>.instance.IsParamLoaded())
			{
				yield return null;
			}
		}

		// キャッシュファイルがあればセットアップし、なければ新規作成として渡す
		if (ExternalUtil.IsExist("dbm/cacheObjMap.bin", eLOAD_PATH.UNDER_PERSISTANT))
		{
			SingletonMonoBehaviour<dbObjMap>.instance.Setup("dbm/cacheObjMap.bin");
		}
		else
		{
			SingletonMonoBehaviour<dbObjMap>.instance.Setup(null);
		}
		
		if (ExternalUtil.IsExist("dbm/cacheRoute.bin", eLOAD_PATH.UNDER_PERSISTANT))
		{
			SingletonMonoBehaviour<dbRoute>.instance.Setup("dbm/cacheRoute.bin");
		}
		else
		{
			SingletonMonoBehaviour<dbRoute>.instance.Setup(null);
		}
		
		// アクティブでなければ抜ける
		if (!this.IsObjActive()) yield break;

		dbObjMap	db		= SingletonMonoBehaviour<dbObjMap>.instance;
		// Party 1 drives the update radius, and its object id is excluded from SetupPos below.
		entityParty party 	= SingletonMonoBehaviour<dbParty>.instance.GetUser(1);
		string 		planetID 	= SingletonMonoBehaviour<Scene>.instance.m_planetID;
		string      partyID    = GetObjectIDFromParty(1);	// 一人目のパーティ(マイキャラ)

		euiMapScaleBar msbScene = null;
		for(;;){
			// Forced sweep: every non-absolute unit in every published cell is deleted, then the
			// flag is reset so the sweep runs once per request; absolute units survive it.
			if(forceDeleteAllUnit)
			{
				// 全ユニット情報（isAlive状態中も含めて）を強制削除する
				int tempMaxCount = this.BoundingObjMaps.Length;
				for(int i = 0; i < tempMaxCount; ++ i){
					this.ForceDeleteUnit(this.BoundingObjMaps[i]);
				}
				forceDeleteAllUnit = false;
			}

			if(!COMMON_UPDATE_FLAG)
			{
				yield return new WaitForEndOfFrame();
				continue;
			}

			// Party and camera directions use the same form as the cell centres, so each dot
			// product is the cosine of the angle at the planet centre.
			dirEarthToParty = Quaternion.Euler(party.tx, party.ty, 0)  * Vector3.back;

            dirEarthToCam = m_camTrans.localRotation * Vector3.forward;
			if( msbScene == null ){
				msbScene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMapScaleBar>(); // スライダーを取得
			}
			// At slider scale index 3 and above, the camera direction is blended toward the
			// camera's normalised world position. Example: slider value 0.875 gives factor (0.875
			// - 0.75) / 0.25 = 0.5, halfway; values at or below 0.75 give 0.
			if( msbScene != null && msbScene.GetSliderScaleIdx() >= 3){
				float MIN = 0.75f;
				float factor = Mathf.Clamp(msbScene.GetSliderValue(),MIN,1.0f);
				factor = (factor-MIN) / (1.0f-MIN );
				dirEarthToCam = Vector3.Lerp(dirEarthToCam,Vector3.Normalize(m_camTrans2.position),factor);
			}

			float pop_angle;
			float draw_angle;

			// pop_angle is the cone in which new units are created and draw_angle the wider cone
			// in which existing units are kept. Example: level 2 creates within 18° and deletes
			// only beyond 22°, so an object near the edge is not created and deleted on alternate
			// passes.
			switch (SingletonMonoBehaviour<earthUI>.instance.GetLodLevel())
			{
				case 0: pop_angle = 30f;  draw_angle = 36f;  break;
				case 1: pop_angle = 30f;  draw_angle = 36f;  break;
				case 2: pop_angle = 18f;  draw_angle = 22f;  break;
				case 3: pop_angle = 12f;  draw_angle = 15f;  break;
				case 4: pop_angle =  6f;  draw_angle =  8f;  break;
				default: pop_angle = 6f; draw_angle = 8f; break;
			}
            // LOD計算用に、GraphicsUtil.objectAngleScaleの補正をかける
			pop_angle = Mathf.Cos(pop_angle * GraphicsUtil.objectAngleScale * Mathf.Deg2Rad);
			draw_angle = Mathf.Cos(draw_angle * GraphicsUtil.objectAngleScale * Mathf.Deg2Rad);
			
			// フレームレートの調整
			int maxCount = db.Count();
			int halfCount = maxCount/2;
            // With cells built, only the party's and the camera's neighbouring cells are scanned,
            // all within one frame; otherwise the else branch walks every objMap with one yield
            // halfway. CoroutineUpdate builds the cells before starting this coroutine, so on that
            // path the cell branch is taken.
            if (isBounding)
            {
                int BoundingBoxID = GetTargetBoundingBoxIndex(dirEarthToParty);
                
                if (BoundingBoxID != -1)
                {
                    updateNum = 0;
                    for (int k = 0; k < AdjacentObjMapIndexes[BoundingBoxID].Count; k++)
                    {
                        List<objMap> ObjMapsList = BoundingObjMaps[AdjacentObjMapIndexes[BoundingBoxID][k]];
                        updateNum += ObjMapsList.Count;
                        for (int i = 0; i < ObjMapsList.Count; i++)
                        {
                            objMap map = ObjMapsList[i];
                            if (map == null)
                            {
                                continue;
                            }
                            dirEarthToMap = map.dirEarthToMap;
                            float inner_p = Vector3.Dot(dirEarthToMap, dirEarthToParty);
                            if (inner_p >= update_angle)
                            {
                                // Both the m_bInDict flag and the dictionary are tested here; the
                                // full-scan branch below tests only the dictionary and leaves
                                // m_bInDict unchanged.
                                if (!map.m_bInDict && !m_dictMapUpdate.ContainsKey(map.id))
                                {
                                    objUpdate update = new objUpdate();
                                    update.Initialize(map);
                                    m_dictMapUpdate.Add(map.id, update);
                                    map.m_bInDict = true;
                                }
                            }
                            else
                            {
                                if (map.m_bInDict && m_dictMapUpdate.ContainsKey(map.id))
                                {
                                    m_dictMapUpdate.Remove(map.id);
                                    map.m_bInDict = false;
                                }
                            }

                        }
                    }
                }

                // When the camera enters another cell, cells adjacent to the old one but not to
                // the new one drop out of the scan below, so their non-absolute units are deleted
                // first.
                BoundingBoxID = GetTargetBoundingBoxIndex(dirEarthToCam);
				if (beforeBoundingId >= 0)
				{
					if ( BoundingBoxID >= 0 && beforeBoundingId != BoundingBoxID)
					{
						// BoundingBox IDが変わったら、新しい場所でDrawの必要がないオブジェクトは削除を行う
						// こうやって削除を行わなければ個数付きの手長猿で見えてるのに、カーソルが当たらない現象が起きる
						for (int k = 0; k < AdjacentObjMapIndexes[beforeBoundingId].Count; k++)
						{
							if (!AdjacentObjMapIndexes[BoundingBoxID].Contains(AdjacentObjMapIndexes[beforeBoundingId][k]))
							{
								List<objMap> ObjMapsList = BoundingObjMaps[AdjacentObjMapIndexes[beforeBoundingId][k]];
								int tempMaxCount = ObjMapsList.Count;
								for (int i = 0; i < tempMaxCount; i++)
								{
									objMap dat = ObjMapsList[i];
									if (dat != null && dat.absolute == false)
									{
										objUnit u = SingletonMonoBehaviour<objMng>.instance.GetUnit(dat.id);
										if (u != null)
										{
											DeleteUnit(dat);
										}
									}
								}
							}
						}
					}
				}
				// Stored even when it is -1, in which case the next pass skips the cleanup above.
				beforeBoundingId = BoundingBoxID;
				drawNum = 0;
                if (BoundingBoxID != -1)
                {

                    for (int k = 0; k < AdjacentObjMapIndexes[BoundingBoxID].Count; k++)
                    {
                        List<objMap> ObjMapsList = BoundingObjMaps[AdjacentObjMapIndexes[BoundingBoxID][k]];
                        drawNum += ObjMapsList.Count;

                        for (int i = 0; i < ObjMapsList.Count; i++)
                        {
                            objMap map = ObjMapsList[i];
                            if (map == null)
                            {
                                continue;
                            }
                            dirEarthToMap = map.dirEarthToMap;
                            float inner_c = Vector3.Dot(dirEarthToMap, dirEarthToCam);
                            // An existing unit is deleted when dead, outside the draw cone, beyond
                            // its draw distance unless production is complete, or period-limited
                            // and out of period. Absolute units are deleted only in the last case,
                            // and only while the map is still in dbObjMap.
                            if (map.unit)
                            {
                                // ユニット描画時の更新を担当
                                // ここで消滅タイミングを判断してモデルの消去とほぼ同時に実態の消去を行っている
                                if (!map.isAlive || inner_c < draw_angle || (transCamera.localPosition.z > map.GetDisDraw() 
									&& !map.IsProductionComplete())
									// 出現制限オブジェクトの消去判定
									|| (map.isLimited && !map.isWithinThePeriod))
                                {
									
									if( ( (!map.absolute ) || map.isLimited && !map.isWithinThePeriod )
									 &&  db.Get(map.id) != null)
									{
										DeleteUnit(map);
									}
                                }
                                else
                                {
                                    map.dis = 1.0f; // 遠い場所から更新すると、色が1.0fに到達するのに遅れが出る
                                }
                            }
                            else
                            {
                                // A dead object without a unit counts generateTime down by this
                                // frame's deltaTime on each visit and is revived when it reaches
                                // 0.
                                if (!map.isAlive)
                                {
                                    // 再ポップまでの時間
                                    map.generateTime -= Time.deltaTime;
                                    if (map.generateTime <= 0)
                                    {
                                        map.isAlive = true;
                                        map.generateTime = 0;
                                    }
                                }

                                // 現在の惑星ならば画面に表示
                                if (planetID == map.planetid)
                                {
                                    // Objects without kind data are skipped before the create
                                    // test.
                                    if (map.wObjKind == null)
                                    {
                                        continue;
                                    }
                                    // 生成判定可能だったら生成
                                    // 距離とかが問題なくて、位置や時間を意識しなくていいオブジェクト
                                    // 常時描画オブジェクト
                                    if ((map.absolute && !(map.isLimited && !map.isWithinThePeriod)) || ( // 常時描画の場合は画面外でもHit判定が可能
                                        !noCreate &&      // 表示モード
                                        map.isAlive &&    // 描画可能
                                        inner_c >= pop_angle &&  // 角度内にいるか
                                        (transCamera.localPosition.z <= map.GetDisDraw()    // 描画距離内にいるか
										|| map.IsProductionComplete())	 // 重要オブジェクトなら距離に左右されない
										// 出現制限オブジェクトの表示判定
										&& !(map.isLimited && !map.isWithinThePeriod)
                                        )
                                        )
                                    {
                                        // LMの更新止める
                                        if (map.id != partyID)
                                        {
                                            // The party object and kinds whose actionid contains L
                                            // skip SetupPos; every other object runs
                                            // SetupPos(false) before its unit is created.
                                            if (!string.IsNullOrEmpty(map.wObjKind.actionid) && map.wObjKind.actionid.Contains("L"))
                                            {

                                            }
                                            else
                                            {
                                                map.SetupPos(false);  // ユニットを設定
                                            }

                                        }
                                        // The dbObjMap lookup is repeated so that an object no
                                        // longer in the database gets no unit.
                                        if (db.Get(map.id) != null)
                                        {
                                            CreateUnit(map.id, map.pos, map.kind, map.absolute);  // OBJMASTのkindからユニットを作成
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

            }
            else
            {
                // Full scan in database index order; directions are computed from map.pos here
                // because no cell data exist yet.
                for (int i = 0; i < maxCount; i++)
                {
                    objMap map = db.Get(i);
                    if (map == null)
                    {
                        continue;
                    }

                    // 出現オブジェクト数を制限する場合
                    if (isObjUpdateLimit)
                    {
                        // 一番ズーム
                        if (SingletonMonoBehaviour<earthUI>.instance.GetLodLevel() <= 1)
                        {
                            // At LOD 0 and 1 each object is skipped with a one-frame yield, so one
                            // pass takes as many frames as there are objects.
                            yield return null; // 何も描画しない
                            continue;
                        }
                        else if (SingletonMonoBehaviour<earthUI>.instance.GetLodLevel() <= 3)
                        {
                            // それ以下ズームはモンスターのみ描画
                            if (map.eFind != eMAP_FIND.DISCOVERY_NONE
                             && map.eFind != eMAP_FIND.DISCOVERY_EFFECT
                             && map.eFind != eMAP_FIND.TRESURE_WAITDEAD
                             && map.eFind != eMAP_FIND.TRESURE_READY
                             && map.eFind != eMAP_FIND.BORN)
                            {
                                // 更新を行っている物リストから削除
                                if (m_dictMapUpdate.ContainsKey(map.id))
                                {
                                    // At LOD 2 and 3, maps outside the five listed eFind states
                                    // leave the update set, and if such a map has a unit but is
                                    // dead and not absolute, the unit is deleted.
                                    m_dictMapUpdate.Remove(map.id);
                                }

                                // 判別に使われてない物は削除
                                if (map.unit && !map.isAlive)
                                {
                                    if (!map.absolute)
                                    {
                                        DeleteUnit(map);
                                    }
                                }

                                continue;
                            }
                        }
                    }

                    // マップオブジェクトから地球の中心を見た方角を算出
                    dirEarthToMap = Quaternion.Euler(map.pos.x, map.pos.y, 0) * Vector3.back;

                    float inner_p = Vector3.Dot(dirEarthToMap, dirEarthToParty);

                    // 更新対象処理
                    if (inner_p >= update_angle)
                    {
                        if (!m_dictMapUpdate.ContainsKey(map.id))
                        {
                            objUpdate update = new objUpdate();
                            update.Initialize(map);
                            m_dictMapUpdate.Add(map.id, update);
                        }
                    }
                    else
                    {
                        if (m_dictMapUpdate.ContainsKey(map.id))
                        {
                            m_dictMapUpdate.Remove(map.id);
                        }
                    }


                    // 作成関連
                    // 距離チェック(中心点とobmap＆マイキャラとobmapの2回チェックしている)
                    float inner_c = Vector3.Dot(dirEarthToMap, dirEarthToCam);

                    // ユニット表示画面
                    if (map.unit)
                    {
						// ユニット描画時の更新を担当
						// ここで消滅タイミングを判断してモデルの消去とほぼ同時に実態の消去を行っている
						if (!map.isAlive || inner_c < draw_angle || (transCamera.localPosition.z > map.GetDisDraw() && !map.IsProductionComplete()))
						{							
							// Same delete test as the cell branch but without the period-limit
							// terms, so absolute units are never deleted on this path.
							if (!map.absolute) 
							{
								DeleteUnit(map);
							}
						}
						else
						{
							map.dis = 1.0f;	// 遠い場所から更新すると、色が1.0fに到達するのに遅れが出る
						}
                    }
                    else
                    {
                        if (!map.isAlive)
                        {
                            // 再ポップまでの時間
                            map.generateTime -= Time.deltaTime;
                            if (map.generateTime <= 0)
                            {
                                map.isAlive = true;
                                map.generateTime = 0;
                            }
                        }
                        // 現在の惑星ならば画面に表示
                        if (planetID == map.planetid)
                        {
                            // 生成判定可能だったら生成
                            // 距離とかが問題なくて、位置や時間を意識しなくていいオブジェクト
                            // 常時描画オブジェクト
                            if (map.wObjKind != null && (map.absolute || (
                                !noCreate &&      // 表示モード
                                map.isAlive &&    // 描画可能
                                inner_c >= pop_angle &&  // 角度内にいるか
                                (transCamera.localPosition.z <= map.GetDisDraw() || map.IsProductionComplete()) // 描画距離内にいるか
                                )
                                ))
                            {
                                // LMの更新止める
                                if (map.id != partyID)
                                {
                                    if (!string.IsNullOrEmpty(map.wObjKind.actionid) && map.wObjKind.actionid.Contains("L"))
                                    {

                                    }
                                    else
                                    {
                                        map.SetupPos(true);  // ユニットを設定
                                    }

                                }
                                CreateUnit(map.id, map.pos, map.kind, map.absolute);  // OBJMASTのkindからユニットを作成
                            }
                        }
                    }

                    // フレーム数調整
                    if (i == halfCount)
                    {
                        // Yields once when i reaches halfCount, splitting the pass over two
                        // frames; the party and camera directions are refreshed and the count
                        // re-read so objects added in between are reached.
                        yield return null;
                        // カメラの数値更新
                        dirEarthToParty = Quaternion.Euler(party.tx, party.ty, 0) * Vector3.back;

                        dirEarthToCam = m_camTrans.localRotation * Vector3.forward;
                        #region 【保険的に残しているコード】
                        // 保険（オブジェクトが途中で増えている可能性を見る）
                        maxCount = db.Count();
                        #endregion 【コード終わり】
                    }
                }
            }
            // Every pass ends with a yield, so the outer loop never runs twice within one frame.
            yield return null;
		}
	}

	/// <summary>
	/// delete配下の子供のオブジェクトを削除する
	/// </summary>
	/// <returns>The delete display.</returns>
	public IEnumerator CoroutineDeleteDisplay()
	{
		// Every frame, destroys children of m_DeleteObj whose model is a cloud unit or whose
		// objUnit reports IsDie. Unity defers Destroy to the end of the frame, so childCount and
		// the GetChild indices stay valid inside the loop.
		Transform parent = m_DeleteObj.transform;

		int maxCount = 0;
		while(true)
		{
			maxCount = parent.childCount;
			for(int i = 0; i < maxCount; ++ i)
			{
				var t = parent.GetChild(i);
				// Each child must have the OBJ-NL/OBJ-H/OBJ-MODEL path, and a child without
				// objUnit_cloud must carry an objUnit.
				var chiledChiledObjModel = t.FindChild("OBJ-NL/OBJ-H/OBJ-MODEL").gameObject;
				var cloud = chiledChiledObjModel.GetComponent<objUnit_cloud>();
				if( cloud )
				{
					// cloudの場合destroyする
					Destroy(t.gameObject);
				}
				else
				{
					var unit  = chiledChiledObjModel.GetComponent<objUnit>();
					if (unit.IsDie())
					{
						Destroy(t.gameObject);
					}
				}
			}

			yield return null;
		}
	}

	/// <summary>
	/// 出現制限オブジェクトを更新
	/// </summary>
	/// <returns>The limited object.</returns>
	private IEnumerator CoroutineLimitedObject()
	{
		// dbObjDispMastから制限のかかったObjに対して制限
		List<entityObjDispMast>[] listArr	= null;
		// The dictionary's lists are copied into an array once, so the endless loop below can
		// yield between entries without enumerating the dictionary; groups added later are not
		// seen.
		Dictionary<string, List<entityObjDispMast>> objDispMast = SingletonMonoBehaviour<dbObjDispMast>.instance.m_dict;
		if( objDispMast != null ){
			int maxCount = objDispMast.Count;
			listArr	= new List<entityObjDispMast>[maxCount];
			int nowIdx = 0;						// 現在のインデックス
			// idからdbobjmapからdbの各パラメータを書き出し
			foreach( KeyValuePair<string, List<entityObjDispMast>> pair in objDispMast )
			{
				// 配列にデータをセット
				listArr[nowIdx ++] = pair.Value;
			}
		}
		// Without period data the coroutine ends at once.
		if( listArr == null || listArr.Length <= 0 )
		{
			yield break;
		}

		// userFlagList.txtが来るまで待つ
		while(!SingletonMonoBehaviour<dbUser>.instance.userFlags.Get(13))
		{
			yield return null;
		}

		// Checks one entry per frame, with a yield before each list and after each entry.
		// isWithinThePeriod is written only when it changes; each change recalculates the area's
		// clouds and copies the new value to the objects related through dbObjDiscovery.
		// CoroutineDistribute withholds or deletes units of limited maps whose flag is false.
		for( ; ; ){
			int arrMaxCount	= listArr.Length;
			for( int i = 0; i < arrMaxCount; i ++)
			{
				yield return null;
				List<entityObjDispMast>	list = listArr[i];
				if( list == null ){	continue; }
				int listMaxCount = list.Count;
				for( int cnt = 0; cnt < listMaxCount; cnt ++)
				{
					entityObjDispMast dat = list[cnt];
					if( dat != null)
					{
						objMap map = SingletonMonoBehaviour<dbObjMap>.instance.Get(dat.id);
						if (map == null)
						{
							// objmapにデータがなければダメ。改竄対策
							continue;
						}
						if (SingletonMonoBehaviour<dbObjDispMast>.instance.IsWithinThePeriod(dat.id, false))
						{
							if (!map.isWithinThePeriod)
							{
								map.isWithinThePeriod = true;
								// 出現制限中状況が変わっているから、雲の表示状態を変更する
								SingletonMonoBehaviour<dbArea>.instance.RecalculateAreaCloud(map.areaid);

								// 発見済なら追従している他のオブジェクトも追従しているオブジェクトをプレゼント箱にしない
								// ※プレゼント箱で追従しているならプレゼント箱は継続
								entityObjDiscovery	entityDiscovery	= SingletonMonoBehaviour<dbObjDiscovery>.instance.Get( map.id );
								if(entityDiscovery != null){
									List<string> relObj = entityDiscovery.GetRelIdList();
									for(int j = 0; j < relObj.Count; j ++)
									{
										objMap mapRel = SingletonMonoBehaviour<dbObjMap>.instance.Get(relObj[j]);
										if (mapRel == null)
										{
											// objmapにデータがなければダメ。改竄対策
											continue;
										}
										mapRel.isWithinThePeriod = true;
									}
								}
							}
						}
						else
						{
							if (map.isWithinThePeriod)
							{
								map.isWithinThePeriod = false;
								// 出現制限中状況が変わっているから、雲の表示状態を変更する
								SingletonMonoBehaviour<dbArea>.instance.RecalculateAreaCloud(map.areaid);

								// 発見済なら追従している他のオブジェクトも追従しているオブジェクトをプレゼント箱にしない
								// ※プレゼント箱で追従しているならプレゼント箱は継続
								entityObjDiscovery	entityDiscovery	= SingletonMonoBehaviour<dbObjDiscovery>.instance.Get( map.id );
								if(entityDiscovery != null){
									List<string> relObj = entityDiscovery.GetRelIdList();
									for(int j = 0; j < relObj.Count; j ++)
									{
										objMap mapRel = SingletonMonoBehaviour<dbObjMap>.instance.Get(relObj[j]);
										if (mapRel == null)
										{
											// objmapにデータがなければダメ。改竄対策
											continue;
										}
										mapRel.isWithinThePeriod = false;
									}
								}
							}
						}
					}
					yield return null;
				}
			}
			yield return 0;
		}
	}
    
    /// <summary>
    /// ひと月のドラゴンのためにイベントオブジェクトの見えかたを再設定する
    /// </summary>
    public void RecalculateEventObject()
    {
		// dbObjDispMastから制限のかかったObjに対して制限
		List<entityObjDispMast>[] listArr	= null;
		// Same snapshot as CoroutineLimitedObject, but done in one call without yielding,
		// recalculating each entry's area clouds whether or not its period changed; an area with
		// several entries is recalculated once per entry.
		Dictionary<string, List<entityObjDispMast>> objDispMast = SingletonMonoBehaviour<dbObjDispMast>.instance.m_dict;
		if( objDispMast != null ){
			int maxCount = objDispMast.Count;
			listArr	= new List<entityObjDispMast>[maxCount];
			int nowIdx = 0;						// 現在のインデックス
			// idからdbobjmapからdbの各パラメータを書き出し
			foreach( KeyValuePair<string, List<entityObjDispMast>> pair in objDispMast )
			{
				// 配列にデータをセット
				listArr[nowIdx ++] = pair.Value;
			}
		}
		if( listArr != null )
		{

			int arrMaxCount	= listArr.Length;
			for( int i = 0; i < arrMaxCount; i ++)
			{
				List<entityObjDispMast>	list = listArr[i];
				if( list == null ){	continue; }
				int listMaxCount = list.Count;
				for( int cnt = 0; cnt < listMaxCount; cnt ++)
				{
					entityObjDispMast dat = list[cnt];
					if( dat != null)
					{
						objMap map = SingletonMonoBehaviour<dbObjMap>.instance.Get(dat.id);
						if (map == null)
						{
							// objmapにデータがなければダメ。改竄対策
							continue;
						}
						// AreaIDのもつ雲の見え方を再計算
						SingletonMonoBehaviour<dbArea>.instance.RecalculateAreaCloud(map.areaid);
					}
				}
			}
		}
    }


	private void ForceDeleteUnit(List<objMap> list)
	{
		// Deletes every non-absolute unit in one cell list and skips null entries; the forced
		// sweep calls it once per cell.
		int maxCount = list.Count;
		for(int i = 0; i < maxCount; ++ i)
		{
			objMap dat = list[i];
			if(dat != null)
            {
				if (dat.absolute == false)
				{
					DeleteUnit(dat);
				}
			}
		}
	}

	// 各オブジェクトの見た目の切り替わり
	private void iChangeDiscovery(objMap map, eDISCOVERY discovery)
	{
		// 宝箱の再ポップがあるため、発見状況を上書きすることは可能だが、
		// 完全に非表示にすることはできない
		bool front = false;
		// Discovery only moves forward: LOOK is applied from RESPAWNWAIT, SECRET or READY, GET
		// from those or from LOOK, and any other target is ignored. Example: a map already at GET
		// asked for LOOK keeps GET and its unit is left untouched.
		if ( map != null ){
			switch( discovery )
			{
			case eDISCOVERY.LOOK:		// 発見済み
				switch( (eDISCOVERY)map.discovery )
				{
				case eDISCOVERY.RESPAWNWAIT:	// 宝箱の再ポップ待ち
				case eDISCOVERY.SECRET:
				case eDISCOVERY.READY:		// 発見してない
					front = true;
					break;
				}
				break;
			case eDISCOVERY.GET:		// 取得済み（元に戻せない）
				switch( (eDISCOVERY)map.discovery )
				{
				case eDISCOVERY.RESPAWNWAIT:	// 宝箱の再ポップ待ち
				case eDISCOVERY.SECRET:
				case eDISCOVERY.READY:		// 発見してない
				case eDISCOVERY.LOOK:
					front = true;
					break;
				}
				break;
			}
		}
		// front is only set when map is non-null; the unit, if present, is updated before the
		// stored discovery value changes.
		if( front )
		{
			// 画面状態再構築
            objUnit unit = SingletonMonoBehaviour<objMng>.instance.GetUnit(map.id);
			if(unit != null){
                unit.Discovery(discovery);
                unit.DispLabel();
			}
			map.discovery = (int)discovery;
		}
	}
	
	// 各オブジェクトの見た目の切り替わり
	public void ChangeDiscovery(string objectId,eDISCOVERY discovery)
	{
		// 再表示
		objMap map = SingletonMonoBehaviour<dbObjMap>.instance.Get(objectId);
		if (map == null)
		{
			return;
		}
		// The object and then each related object from dbObjDiscovery go through the same
		// forward-only rule. A limited source marks its related objects limited too; this method
		// never clears that flag.
		iChangeDiscovery(map, discovery);

		// 連動するアクティブ／パッシブオブジェクトを更新
		entityObjDiscovery	entityDiscovery	= SingletonMonoBehaviour<dbObjDiscovery>.instance.Get( objectId );
		if( entityDiscovery != null )
		{
			List<string> rel_ids = entityDiscovery.GetRelIdList();
			for( int prs = 0 ; prs < rel_ids.Count; prs ++ )
			{
				string rel_id = rel_ids[prs];
				objMap map_prs = SingletonMonoBehaviour<dbObjMap>.instance.Get(rel_id);
				if (map_prs == null)
				{
					continue;
				}

				iChangeDiscovery(map_prs, discovery);
				if( map.isLimited )
				{
					map_prs.isLimited = true;
				}
			}
		}
	}

	/// <summary>
	/// idのオブジェクトの発見状態をマスターへ戻す
	/// </summary>
	/// <param name="objectId">Object identifier.</param>
	private void iRevertDiscovery(string objectId){
		objMap map = SingletonMonoBehaviour<dbObjMap>.instance.Get(objectId);
		if( map != null )
		{
			// Only objects whose master state is READY or RESPAWNWAIT are reset to READY; others
			// keep their current discovery. The unit is deleted in every case, so
			// CoroutineDistribute can create it again with the reverted look.
			switch( (eDISCOVERY)map.discovery_master )
			{
			case eDISCOVERY.READY:
			case eDISCOVERY.RESPAWNWAIT:		// 宝箱
				map.discovery = (int)eDISCOVERY.READY;
				break;
			}
			SingletonMonoBehaviour<objMng>.instance.DeleteUnit(map);
		}
	}

	// マスターへ復帰
	public void RevertDiscovery(string objectId){
		iRevertDiscovery(objectId);
		
		// 関連オブジェクトの復帰
		entityObjDiscovery	entityDiscovery	= SingletonMonoBehaviour<dbObjDiscovery>.instance.Get( objectId );
		if(entityDiscovery != null){
			List<string> relObj = entityDiscovery.GetRelIdList();
			for(int j = 0; j < relObj.Count; j ++)
			{
				iRevertDiscovery(relObj[j]);
			}
		}
	}

	/// <summary>
	/// デバッグ用：エリアを発見する（未発見状態へ巻き戻しもできる）
	/// </summary>
	/// <param name="areaId"> エリアID. nullの場合は全エリア</param>
	/// <param name="discovery">発見（trueで発見済みへ、falseで未発見へ）</param>
	public void DebugDiscoveryArea(string areaId, bool discovery = true)
	{
		if( SingletonMonoBehaviour<dbObjMap>.instance.IsValid() )
		{
			// Does nothing until dbObjMap is valid. Cloud effects are switched on for the area
			// exactly when it is set to undiscovered.
			SingletonMonoBehaviour<dbArea>.instance.Discovery(areaId, (discovery) ? (byte)1 : (byte)0);

			// 雲エフェクトの更新
			SingletonMonoBehaviour<ObjCloudMng>.instance.SetActiveAreaID(areaId, !discovery);
		}
	}

	/// <summary>
	/// 全てのobjmapを発見状態に変更
	/// </summary>
	public void DiscoveryAll()
	{
		// エフェクトオブジェクトは事前に消しておく（発見種別エフェクトの場合）
		effectObjects.Clear();
		effectObjectsBase.Clear();

		// Sets every objMap not yet at GET to GET and passes it to QuestMng.TargetIconObject.
		int count = SingletonMonoBehaviour<dbObjMap>.instance.Count();
		for( int i = 0 ; i < count ; i ++)
		{
			objMap map = SingletonMonoBehaviour<dbObjMap>.instance.Get(i);

			// 既に発見済みのオブジェクトはスルー
			if( map.discovery == (int)eDISCOVERY.GET )
			{
				continue;
			}

			// 発見状態そのものは当然上書きする
			map.discovery = (int)eDISCOVERY.GET;
			SingletonMonoBehaviour<QuestMng>.instance.TargetIconObject(map);

			// チェンジテーブルでオブジェクト切り替えのあるオブジェクトは再読み込みしておく
			if( SingletonMonoBehaviour<dbObjChange>.instance.Get(map.id) != null )
			{
				// 切り替え情報が存在する場合は作り直すためにフラグcleanを下す
				// リロードの衝撃を回避するために事前にさけておく
				map.SetFlag(eOBJ_FLAG.CHANGE, false);
				// With CHANGE cleared, the next CreateUnit for this map takes its kind directly
				// from kind instead of looking it up in dbObjChange.
				DeleteUnit(map);	
			}
		}

		// 地方を発見させる
		DebugDiscoveryArea(null);	// nullで全地方発見に設定して再更新
	}

	/// <summary>
	/// Suffix for the next PutItem id; ResetableUtil sets it back to 1 at scene start and end, so
	/// ids ITM1, ITM2, ... are unique only within a scene.
	/// </summary>
	static int m_putindex = 1;
	/// <summary>
	/// ランダム出現アイテム　引数構成はエージェント用に最適化中
	/// </summary>
	/// <returns>The item.</returns>
	/// <param name="parent">Parent.</param>
	/// <param name="nwh">Nwh.</param>
	/// <param name="itemid">Itemid.</param>
	/// <param name="itemnum">Itemnum.</param>
	/// <param name="wait">Wait.</param>
	/// <param name="angle">Angle.</param>
	/// <param name="radius">Radius.</param>
	/// <param name="questid">Questid.</param>
	/// <param name="ticket">Ticket.</param>
	public string PutItem(objMap parent
		,Vector3 nwh
		,string itemid
		,int itemnum
		,int wait
		,float angle
		,float radius
		,string questid
		,int ticket){
		// Adds an ITM-kind objMap at nwh on the current planet with readygo false and the drop
		// data in its generic fields: item id, quest id, count, wait, angle in radians and radius.
		// With a parent, the two are linked both ways through touchParent and touchChilds.
		string id = "ITM" + m_putindex;
		objMap map = SingletonMonoBehaviour<dbObjMap>.instance.Add(id,"ITM",SingletonMonoBehaviour<Scene>.instance.m_planetID,string.Empty,string.Empty, nwh , Vector3.zero );
		map.readygo = false;
		map.ticket = ticket;
		map.param_str1 = itemid;
		map.param_str2 = questid;
		map.param_i1 = itemnum;
		map.param_i2 = wait;
		map.param_f1 = angle;
		map.param_f2 = radius;
		m_putindex++;

		// 親アイテムと接続する
		if(parent != null){
			map.touchParent = parent.id;
			parent.touchChilds.Add(map.id);
		}
		return id;
    }
	public void PutItems(System.Collections.Generic.List<infoItem> items,objMap parent, float radius,float height){
		// A null parent ends the call here; the overload below accepts null and passes it on to
		// PutItem.
		if (parent == null) return;

		if( items.Count > 0)
		{
			ComparerPutItemsOrder comp = new ComparerPutItemsOrder();
			// Sorting happens in place with ComparerPutItemsOrder, so the caller's list is
			// reordered.
			items.Sort(comp);

			Vector3 nwh ;
			float splith = 22.5f;
			// Start angle of a fan with 22.5° steps; 180° is always one of the angles. Example: 3
			// items give ik 157.5 and angles 157.5, 180, 202.5; 4 items give ik 180 - 33.75 -
			// 11.25 = 135 and angles 135 to 202.5.
			float ik	= 180.0f - splith * (items.Count-1) / 2.0f - splith / 2.0f * ((items.Count-1)%2);
			for(int i = 0; i < items.Count; i ++)
			{
				nwh = parent.pos;
				// Every item in this overload starts at parent.pos raised by the same height.
				nwh.z += height;
				int wait = 0;
				if(i != 0)
				{
					// The first item drops with no wait; each other item waits a random whole
					// number from 0 to RANDOM_WAIT_MAX - 1, since the int overload of Random.Range
					// excludes its maximum.
					wait = UnityEngine.Random.Range(0,objUnit_ITM.RANDOM_WAIT_MAX);
				}
				SingletonMonoBehaviour<objMng>.instance.PutItem( parent,nwh,items[i].mItem.id,items[i].num,wait,(ik+splith * i) * Mathf.Deg2Rad,radius,items[i].param,items[i].ticket);
			}
		}
	}

	/// <summary>
	/// 金銀銅箱からドロップアップアイテムを生成する
	/// </summary>
	/// <param name="items">生成する予定のアイテム</param>
	/// <param name="parent"></param>
	/// <param name="nwh">出現位置</param>
	/// <param name="radius">半径</param>
	/// <param name="height">1つ分アイテムのドロップの高さ</param>
	public void PutItems(List<infoItem> items, objMap parent, Vector3 nwh, float radius, float height)
	{
		ComparerPutItemsOrder comp = new ComparerPutItemsOrder();
		items.Sort(comp);

		float splith = 22.5f;
		float ik = 180.0f - splith * (items.Count - 1) / 2.0f - splith / 2.0f * ((items.Count - 1) % 2);
		for (int i = 0; i < items.Count; i++)
		{
			// nwh is a local copy that keeps rising, so item i starts at the given position raised
			// by (i + 1) * height; with height 0.5 the items start 0.5, 1.0 and 1.5 up.
			nwh.z += height;
			int wait = 0;
			if (i != 0)
			{
				wait = UnityEngine.Random.Range(0, objUnit_ITM.RANDOM_WAIT_MAX);
			}
			SingletonMonoBehaviour<objMng>.instance.PutItem(parent, nwh, items[i].mItem.id, items[i].num, wait, (ik + splith * i) * Mathf.Deg2Rad, radius, items[i].param, items[i].ticket);
		}
	}


	/// <summary>
	/// Writes the position into the party record and into the party's objMap, where map.update is
	/// also set; GetObjectIDFromParty gives the same id for every num.
	/// </summary>
	public void SetPartyNwh(int num,Vector3 nwh)
	{
		entityParty party = SingletonMonoBehaviour<dbParty>.instance.GetUser(num);
		party.tx = nwh.x;
		party.ty = nwh.y;
		party.tz = nwh.z;
		
		objMap map = SingletonMonoBehaviour<dbObjMap>.instance.Get(SingletonMonoBehaviour<objMng>.instance.GetObjectIDFromParty(num));
		if(map != null){
			// 位置を書き換えて、即家探しを行う
			map.update = true;
			map.pos = nwh;
		}
    }


	/// <summary>
	/// Resetable hooks that restart the PutItem id counter at both scene start and scene end.
	/// </summary>
	public class ResetableUtil : Resetable
	{
		public override void OnStartScene_Impl()
		{
			m_putindex = 1;
		}
		
		public override void OnEndScene_Impl()
		{
			m_putindex = 1;
		}
	}
}
