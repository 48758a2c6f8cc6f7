/*
 * Builds pooled Bullet instances for four UI scatter behaviours, each driven by its own static
 * list of BulletDescParam entries. A SpawnBullet_* call takes num BulletObject values from
 * bulletObjectCache, or creates new ones when it is empty. Each bullet is initialized with a
 * freshly randomized Bullet.DESC array from GetDesc, one DESC per entry in the matching list.
 * Callers hand the objects back through Repayment, which returns them to the cache for later
 * spawns. ResetableUtil recreates the cache and the lists at scene start, fills the lists through
 * Initialize, and nulls everything at scene end, so the lists only hold entries between those two
 * calls.
 */
using System.Collections.Generic;

using UnityEngine;

public static class BulletGenerator
{
	public enum BehaviourType
	{
		Resources,
		Item,
		ItemHispeed,
		ProgressWindow_Item
	}

	public delegate void CallbackSpawn(euiScatterEffect.Desc desc);

	public delegate void CallbackFirstBullet(euiScatterEffect.Desc desc);

	public delegate void CallbackFinishBullet(euiScatterEffect.Desc desc);

	public delegate void CallbackChangeDesc(euiScatterEffect.Desc desc);

	public delegate void CallbackBullet(euiScatterEffect.Desc desc);

	public class ResetableUtil : Resetable
	{
		/// <summary>
		/// The lists are recreated before Initialize runs because Initialize appends with Add;
		/// refilling the old lists would duplicate every entry and double the DESC count per
		/// bullet.
		/// </summary>
		public override void OnStartScene_Impl()
		{
			BulletGenerator.bulletObjectCache = new List<BulletObject>();
			BulletGenerator.Params_Resources = new List<BulletDescParam>();
			BulletGenerator.Params_Item = new List<BulletDescParam>();
			BulletGenerator.Params_ItemHispeed = new List<BulletDescParam>();
			BulletGenerator.Params_ProgressWindow_Item = new List<BulletDescParam>();
			BulletGenerator.Initialize();
		}

		/// <summary>
		/// Once this runs the parameter lists are null, so any SpawnBullet_* call throws inside
		/// GetDesc until the next scene start. GetBulletObject copes with a null cache by creating
		/// a new object, but Repayment does not.
		/// </summary>
		public override void OnEndScene_Impl()
		{
			BulletGenerator.bulletObjectCache = null;
			BulletGenerator.Params_Resources = null;
			BulletGenerator.Params_Item = null;
			BulletGenerator.Params_ItemHispeed = null;
			BulletGenerator.Params_ProgressWindow_Item = null;
		}
	}

	/// <summary>
	/// Holds the random ranges for one Bullet.DESC. The setters for the init speed, add speed and
	/// init radian ranges also raise the matching is* flag. An entry that leaves them out of its
	/// initializer keeps that flag false, and GetDesc then leaves initSpeed or initRadian untouched
	/// on the DESC.
	/// </summary>
	public class BulletDescParam : ObjectBase
	{
		public Bullet.eKIND kind;

		public float maxSpeed;

		public float multiSpeed_RandomMin = 1f;

		public float multiSpeed_RandomMax = 1f;

		private float _initSpeed_RandomMin;

		private float _initSpeed_RandomMax;

		private float _addSpeed_RandomMin;

		private float _addSpeed_RandomMax;

		private float _initRadianRange;

		public float addRadian;

		public float addAddRadian;

		public float homingFactor;

		public float targetTime;

		public bool isInitSpeed { get; private set; }

		public bool isAddSpeed { get; private set; }

		public bool isInitRadian { get; private set; }

		public float GetMaxSpeed()
		{
			return maxSpeed;
		}

		/// <summary>
		/// Setting either bound raises the flag. Random.Range with min equal to max returns that
		/// value, so setting 0 and 0 still marks the flag and yields 0.
		/// </summary>
		public float initSpeed_RandomMin
		{
			get
			{
				return _initSpeed_RandomMin;
			}
			set
			{
				_initSpeed_RandomMin = value;
				isInitSpeed = true;
			}
		}

		public float initSpeed_RandomMax
		{
			get
			{
				return _initSpeed_RandomMax;
			}
			set
			{
				_initSpeed_RandomMax = value;
				isInitSpeed = true;
			}
		}

		public float GetInitSpeed()
		{
			return Random.Range(initSpeed_RandomMin, initSpeed_RandomMax);
		}

		public float addSpeed_RandomMin
		{
			get
			{
				return _addSpeed_RandomMin;
			}
			set
			{
				_addSpeed_RandomMin = value;
				isAddSpeed = true;
			}
		}

		public float addSpeed_RandomMax
		{
			get
			{
				return _addSpeed_RandomMax;
			}
			set
			{
				_addSpeed_RandomMax = value;
				isAddSpeed = true;
			}
		}

		/// <summary>
		/// GetDesc does not consult isAddSpeed. An entry that never set these bounds returns
		/// Random.Range(0, 0), which is 0.
		/// </summary>
		public float GetAddSpeed()
		{
			return Random.Range(addSpeed_RandomMin, addSpeed_RandomMax);
		}

		public float GetMultiSpeedRange()
		{
			return Random.Range(multiSpeed_RandomMin, multiSpeed_RandomMax);
		}

		public float initRadianRange
		{
			get
			{
				return _initRadianRange;
			}
			set
			{
				_initRadianRange = value;
				isInitRadian = true;
			}
		}

		/// <summary>
		/// Picks uniformly in [-range/2, range/2]. A range of 2π spreads the offset over -π..π, π
		/// spreads it over -π/2..π/2, and 0 gives exactly 0.
		/// </summary>
		public float GetInitRadianRange()
		{
			return Random.Range(0f, initRadianRange) - initRadianRange * 0.5f;
		}

		public float GetAddRadian()
		{
			return addRadian;
		}

		public float GetAddAddRadian()
		{
			return addAddRadian;
		}

		public float GetHomingFactor()
		{
			return homingFactor;
		}

		public float GetTargetTime()
		{
			return targetTime;
		}
	}

	/// <summary>
	/// This is a struct, so the cache, the returned arrays and Repayment all hold copies. The
	/// Bullet reference is shared between copies, but a change to index or del on one copy does not
	/// reach the others.
	/// </summary>
	public struct BulletObject
	{
		public Bullet bullet;

		public int index;

		public CallbackBullet del;
	}

	private static List<BulletObject> bulletObjectCache = new List<BulletObject>();

	public static List<BulletDescParam> Params_Resources = new List<BulletDescParam>();

	public static List<BulletDescParam> Params_Item = new List<BulletDescParam>();

	public static List<BulletDescParam> Params_ItemHispeed = new List<BulletDescParam>();

	public static List<BulletDescParam> Params_ProgressWindow_Item = new List<BulletDescParam>();

	public static float GetPtclParamFactor()
	{
		return uiUtil.GetUIRootScale().x;
	}

	/// <summary>
	/// Every one of the num bullets gets its own randomized DESC array, so the spread differs per
	/// bullet. A num of zero or less returns an empty array. The returned objects stay out of the
	/// cache until they are passed to Repayment.
	/// </summary>
	public static BulletObject[] SpawnBullet_Resources(Vector2 spawnPos, Vector2 targetPos, float ptclParamFactor, float hitRadius, int num)
	{
		List<BulletObject> list = new List<BulletObject>();
		for (int i = 0; i < num; i++)
		{
			BulletObject bulletObject = GetBulletObject();
			bulletObject.bullet.Initialize(spawnPos, targetPos, hitRadius, GetDesc_Resources(spawnPos, targetPos, ptclParamFactor));
			bulletObject.index = -1;
			list.Add(bulletObject);
		}
		return list.ToArray();
	}

	public static BulletObject[] SpawnBullet_Item(Vector2 spawnPos, Vector2 targetPos, float ptclParamFactor, float hitRadius, int num)
	{
		List<BulletObject> list = new List<BulletObject>();
		for (int i = 0; i < num; i++)
		{
			BulletObject bulletObject = GetBulletObject();
			bulletObject.bullet.Initialize(spawnPos, targetPos, hitRadius, GetDesc_Item(spawnPos, targetPos, ptclParamFactor));
			bulletObject.index = -1;
			list.Add(bulletObject);
		}
		return list.ToArray();
	}

	public static BulletObject[] SpawnBullet_ItemHispeed(Vector2 spawnPos, Vector2 targetPos, float ptclParamFactor, float hitRadius, int num)
	{
		List<BulletObject> list = new List<BulletObject>();
		for (int i = 0; i < num; i++)
		{
			BulletObject bulletObject = GetBulletObject();
			bulletObject.bullet.Initialize(spawnPos, targetPos, hitRadius, GetDesc_ItemHiSpeed(spawnPos, targetPos, ptclParamFactor));
			bulletObject.index = -1;
			list.Add(bulletObject);
		}
		return list.ToArray();
	}

	public static BulletObject[] SpawnBullet_ProgressWindow_Item(Vector2 spawnPos, Vector2 targetPos, float ptclParamFactor, float hitRadius, int num)
	{
		List<BulletObject> list = new List<BulletObject>();
		for (int i = 0; i < num; i++)
		{
			BulletObject bulletObject = GetBulletObject();
			bulletObject.bullet.Initialize(spawnPos, targetPos, hitRadius, GetDesc_ProgressWindow_Item(spawnPos, targetPos, ptclParamFactor));
			bulletObject.index = -1;
			list.Add(bulletObject);
		}
		return list.ToArray();
	}

	/// <summary>
	/// Writing through the array also resets index in the caller's elements; copies are then
	/// appended to the cache. The bullet and del fields keep their values.
	/// </summary>
	public static void Repayment(BulletObject[] bullets)
	{
		int bulletCount = bullets.Length;
		for (int i = 0; i < bulletCount; i++)
		{
			bullets[i].index = -1;
		}
		bulletObjectCache.AddRange(bullets);
	}

	/// <summary>
	/// The parameter is a copy, so the caller's own value keeps its index; only the cached copy
	/// gets -1.
	/// </summary>
	public static void Repayment(BulletObject bullet)
	{
		bullet.index = -1;
		bulletObjectCache.Add(bullet);
	}

	/// <summary>
	/// Resources, Item and ItemHispeed get two entries each; ProgressWindow_Item gets one. List
	/// order carries into the DESC array, so the first entry becomes element 0. Only the first
	/// entries set init speed and init radian ranges, so only element 0 of those arrays gets
	/// initSpeed and initRadian.
	/// </summary>
	private static void Initialize()
	{
		List<BulletDescParam> paramList = Params_Resources;
		paramList.Add(new BulletDescParam
		{
			kind = Bullet.eKIND.STRAIGHT,
			initSpeed_RandomMin = 80f,
			initSpeed_RandomMax = 500f,
			addSpeed_RandomMin = 0f,
			addSpeed_RandomMax = 0f,
			maxSpeed = 1000f,
			multiSpeed_RandomMin = -2.5f,
			multiSpeed_RandomMax = -2.5f,
			initRadianRange = Mathf.PI * 2f,
			addRadian = 0.62831855f,
			addAddRadian = 0f,
			homingFactor = 30f,
			targetTime = 1f
		});
		paramList.Add(new BulletDescParam
		{
			kind = Bullet.eKIND.STRAIGHT,
			addSpeed_RandomMin = 800f,
			addSpeed_RandomMax = 1200f,
			maxSpeed = 1000f,
			multiSpeed_RandomMin = 1f,
			multiSpeed_RandomMax = 1f,
			addRadian = Mathf.PI * 2f,
			addAddRadian = 0f,
			homingFactor = 5f,
			targetTime = 10f
		});
		List<BulletDescParam> paramList2 = Params_Item;
		paramList2.Add(new BulletDescParam
		{
			kind = Bullet.eKIND.STRAIGHT,
			initSpeed_RandomMin = 80f,
			initSpeed_RandomMax = 500f,
			addSpeed_RandomMin = 0f,
			addSpeed_RandomMax = 0f,
			maxSpeed = 1000f,
			multiSpeed_RandomMin = -2.5f,
			multiSpeed_RandomMax = -2.5f,
			initRadianRange = Mathf.PI * 2f,
			addRadian = 0.62831855f,
			addAddRadian = 0f,
			homingFactor = 30f,
			targetTime = 1f
		});
		paramList2.Add(new BulletDescParam
		{
			kind = Bullet.eKIND.STRAIGHT,
			addSpeed_RandomMin = 1200f,
			addSpeed_RandomMax = 1600f,
			maxSpeed = 1200f,
			multiSpeed_RandomMin = 1f,
			multiSpeed_RandomMax = 1f,
			addRadian = Mathf.PI * 2f,
			addAddRadian = 0f,
			homingFactor = 5f,
			targetTime = 10f
		});
		List<BulletDescParam> paramList3 = Params_ItemHispeed;
		paramList3.Add(new BulletDescParam
		{
			kind = Bullet.eKIND.STRAIGHT,
			initSpeed_RandomMin = 300f,
			initSpeed_RandomMax = 700f,
			addSpeed_RandomMin = 0f,
			addSpeed_RandomMax = 0f,
			maxSpeed = 1000f,
			multiSpeed_RandomMin = -1.5f,
			multiSpeed_RandomMax = -1.5f,
			initRadianRange = Mathf.PI,
			addRadian = 0.62831855f,
			addAddRadian = 0f,
			homingFactor = 30f,
			targetTime = 0.5f
		});
		paramList3.Add(new BulletDescParam
		{
			kind = Bullet.eKIND.STRAIGHT,
			addSpeed_RandomMin = 2200f,
			addSpeed_RandomMax = 2400f,
			maxSpeed = 1200f,
			multiSpeed_RandomMin = 1f,
			multiSpeed_RandomMax = 1f,
			addRadian = Mathf.PI * 2f,
			addAddRadian = 0f,
			homingFactor = 5f,
			targetTime = 10f
		});
		List<BulletDescParam> paramList4 = Params_ProgressWindow_Item;
		// The init speed and radian range are set to zero explicitly so both flags are raised. As
		// a result initSpeed becomes 0, and initRadian becomes exactly the angle pointing away
		// from the target, with no random spread.
		paramList4.Add(new BulletDescParam
		{
			kind = Bullet.eKIND.STRAIGHT,
			initSpeed_RandomMin = 0f,
			initSpeed_RandomMax = 0f,
			addSpeed_RandomMin = 400f,
			addSpeed_RandomMax = 400f,
			maxSpeed = 1200f,
			multiSpeed_RandomMin = 1f,
			multiSpeed_RandomMax = 1f,
			initRadianRange = 0f,
			addRadian = Mathf.PI * 2f,
			addAddRadian = 0f,
			homingFactor = 5f,
			targetTime = 10f
		});
	}

	private static Bullet.DESC[] GetDesc_Resources(Vector2 spawnPos, Vector2 targetPos, float sizeFactor)
	{
		return GetDesc(Params_Resources, spawnPos, targetPos, sizeFactor);
	}

	private static Bullet.DESC[] GetDesc_Item(Vector2 spawnPos, Vector2 targetPos, float sizeFactor)
	{
		return GetDesc(Params_Item, spawnPos, targetPos, sizeFactor);
	}

	private static Bullet.DESC[] GetDesc_ItemHiSpeed(Vector2 spawnPos, Vector2 targetPos, float sizeFactor)
	{
		return GetDesc(Params_ItemHispeed, spawnPos, targetPos, sizeFactor);
	}

	private static Bullet.DESC[] GetDesc_ProgressWindow_Item(Vector2 spawnPos, Vector2 targetPos, float sizeFactor)
	{
		return GetDesc(Params_ProgressWindow_Item, spawnPos, targetPos, sizeFactor);
	}

	/// <summary>
	/// Builds one DESC per entry and draws fresh random values on each call. maxSpeed, initSpeed
	/// and addSpeed are scaled by sizeFactor times uiUtil.GetScreenScaleFactor(); multiSpeed, the
	/// angles, homingFactor and targetTime are copied unscaled. For example, maxSpeed 1000 with
	/// sizeFactor 0.5 and a screen factor of 1.5 gives 750. An empty list yields an empty array.
	/// </summary>
	private static Bullet.DESC[] GetDesc(List<BulletDescParam> paramList, Vector2 spawnPos, Vector2 targetPos, float sizeFactor)
	{
		List<Bullet.DESC> list = new List<Bullet.DESC>();
		int count = paramList.Count;
		for (int i = 0; i < count; i++)
		{
			BulletDescParam bulletDescParam = paramList[i];
			Bullet.DESC desc = new Bullet.DESC
			{
				kind = bulletDescParam.kind,
				maxSpeed = bulletDescParam.GetMaxSpeed() * sizeFactor * uiUtil.GetScreenScaleFactor()
			};
			if (bulletDescParam.isInitSpeed)
			{
				desc.initSpeed = bulletDescParam.GetInitSpeed() * sizeFactor * uiUtil.GetScreenScaleFactor();
			}
			desc.addSpeed = bulletDescParam.GetAddSpeed() * sizeFactor * uiUtil.GetScreenScaleFactor();
			desc.multiSpeed = bulletDescParam.GetMultiSpeedRange();
			// Atan2 of the negated vector points from the target back toward the spawn point. For
			// a target straight to the right, Atan2(0, -dx) is π, so the base angle points left
			// before the random offset is added.
			Vector2 toTarget = targetPos - spawnPos;
			if (bulletDescParam.isInitRadian)
			{
				desc.initRadian = Mathf.Atan2(0f - toTarget.y, 0f - toTarget.x) + bulletDescParam.GetInitRadianRange();
			}
			desc.addRadian = bulletDescParam.GetAddRadian();
			desc.addAddRadian = bulletDescParam.GetAddAddRadian();
			desc.homingFactor = bulletDescParam.homingFactor;
			desc.targetTime = bulletDescParam.targetTime;
			list.Add(desc);
		}
		return list.ToArray();
	}

	private static BulletObject Spawn()
	{
		return new BulletObject
		{
			bullet = new Bullet()
		};
	}

	/// <summary>
	/// Takes the oldest cached object at index 0, so reuse is first in, first out. With a null or
	/// empty cache it creates a new object instead.
	/// </summary>
	private static BulletObject GetBulletObject()
	{
		if (bulletObjectCache != null && bulletObjectCache.Count > 0)
		{
			BulletObject result = bulletObjectCache[0];
			bulletObjectCache.RemoveAt(0);
			return result;
		}
		return Spawn();
	}
}
