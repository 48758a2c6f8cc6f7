/*
 * Flies reward particles from a source point to a target such as a top-bar icon, and hands the
 * reward over when they arrive. Callers build a Desc, usually with GenerateDesc.Item, and pass it
 * to Create, CreateFromUI or CreateFrom3D. CreateCoroutine counts the request in playingCount and
 * starts Cor_CreateWrap and then Cor_Create, which waits for isInit, finds or creates a
 * ParticleSystemInfo under the GetEntryName key, spawns bullets through BulletGenerator and
 * registers a ParticleBundle. SceneMain loads the particle systems and then, every frame, moves
 * the bullets, writes their positions into each system's particle cache and pushes it back.
 * Finished bundles return their slots and lower playingCount, and IsActive reports whether any
 * request is still running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class euiScatterEffect : euiScene
{
	/// <summary>
	/// Outstanding create requests. CreateCoroutine adds one per call; it goes back down in
	/// PostRepayment when a bundle is destroyed, or in Cor_CreateWrap when nothing was spawned.
	/// IsActive only turns false when this returns to zero.
	/// </summary>
	public int playingCount = 0;
	public bool isPlayingEffect { get { return playingCount != 0; } }
	/// <summary>
	/// Called once per bundle by ParticleBundle.Destroy, after all of that bundle's slots have been
	/// returned.
	/// </summary>
	private void PostRepayment()
	{
		playingCount--;
	}

	/*==================================================
	 * 演出の種類
	----------------------------------------------------*/
	public enum eTYPE
	{
		GOLD,        // GOLD
		GEM,         // GEM
		OVERFLOW_GEM,// GEM Overflow
		RANK,        // Rank
		ITEM,        // Item
		QUEST,       // Quest item
		OTHER,       // Other
	}
	/// <summary>
	/// Indexed by (int)eTYPE, so the enum order matters. SceneMain stops at the array's end and
	/// skips null entries, so only GOLD and RANK get resident systems loaded from their own prefab.
	/// Other keys are cloned from the template per sprite.
	/// </summary>
	private string[] resourceNames =
	{
		"ef_fly_coin",					// GOLD
		null,							// GEM
		null,							// GEM Overflow
		"ef_fly_star"					// RANK
	};

	/// <summary>
	/// Loaded in SceneMain and kept inactive. GetParticleSystemInfo clones it for every key that
	/// has no system yet.
	/// </summary>
	private ParticleSystem particleSystemTemplate = null;

	/// <summary>
	/// Wraps one particle system that is driven entirely by script. pCache holds cacheSize
	/// particles that the scene edits and writes back each frame, and usingIdxList records which
	/// slots are claimed by bullets. Resident systems live until the scene ends, while non-resident
	/// ones are destroyed when their last bundle finishes.
	/// </summary>
	public class ParticleSystemInfo
	{
		public ParticleSystem ps;
		private ParticleSystem spawnPS;
		public ParticleSystem.Particle[] pCache;
		private ParticleSystem.Particle[] pSpawnCache;
		public int cacheSize;
		public bool isResident { get; private set; }
		public List<int> usingIdxList;
		public ParticleSystemInfo(ParticleSystem ps, bool isResident)
		{
			this.isResident = isResident;

			this.ps = ps;
			// Bullets of one key can hold at most maxParticles slots at a time. Once every slot is
			// claimed, GetEffectInstance hands out -1.
			cacheSize = ps.maxParticles;
			pCache = new ParticleSystem.Particle[cacheSize];
			usingIdxList = new List<int>();
			for(int i = 0; i < cacheSize; ++i)
			{
				// Every slot is seeded with the system's start lifetime and a startLifetime of -1,
				// the same startLifetime value ParticleBundle writes when a bullet finishes.
				pCache[i].lifetime = ps.startLifetime;
				pCache[i].startLifetime = -1;
			}

			// A hidden child copy limited to one particle acts as a factory. SpawnOneParticle
			// emits there and copies the result, so new particles get the prefab's start settings
			// without emitting into the main system.
			ParticleSystem tempPS = GameObject.Instantiate(this.ps) as ParticleSystem;
			tempPS.name = "(Script)" + tempPS.name;
			uiUtil.SetParent(tempPS.gameObject, this.ps.gameObject);
			spawnPS = tempPS;
			spawnPS.maxParticles = 1;
			pSpawnCache = new ParticleSystem.Particle[1];

			// Both systems start inactive. Cor_Create activates the main one when the first bundle
			// for its key is registered.
			tempPS.gameObject.SetActive(false);
			this.ps.gameObject.SetActive(false);
		}
		public void GetParticles()
		{
			ps.GetParticles(pCache);
		}
		public void SetParticles()
		{
			// All cacheSize entries are written, including free and finished slots, so the cache
			// is the whole state of the system each frame.
			ps.SetParticles(pCache, cacheSize);
		}
		/// <summary>
		/// Moves the helper system to the position, clears it, emits exactly one particle and reads
		/// it back into the one-element buffer.
		/// </summary>
		public ParticleSystem.Particle SpawnOneParticle(Vector3 position)
		{
			spawnPS.transform.position = position;
			spawnPS.Clear();
			spawnPS.Emit(1);
			spawnPS.GetParticles(pSpawnCache);
			return pSpawnCache[0];
		}
		/// <summary>
		/// Destroys the shared material as well as both game objects. DestroyParticleSystemInfo
		/// calls this only after removing the dictionary entry.
		/// </summary>
		public void Unload()
		{
			SystemUtil.Destroy(ps.renderer.sharedMaterial, true);
			SystemUtil.Destroy(spawnPS.gameObject, false);
			SystemUtil.Destroy(ps.gameObject, false);
		}
	}

	/// <summary>
	/// Maps each GetEntryName key to the system that draws every bullet of that key.
	/// m_dictEnableBundle uses the same keys for the bundles in flight, and SceneMain looks up one
	/// from the other.
	/// </summary>
	private Dictionary<string, ParticleSystemInfo> m_dictParticleSystem = new Dictionary<string, ParticleSystemInfo>();
	private Dictionary<string, List<ParticleBundle>> m_dictEnableBundle = new Dictionary<string, List<ParticleBundle>>();

	/// <summary>
	/// GOLD, GEM and RANK get one key per type and ignore itemId; every other type appends it. For
	/// example, ITEM with "icon_a" gives "ITEMicon_a", and OTHER with null gives "OTHER".
	/// Cor_Create and ParticleBundle.Destroy pass the sprite name here, so per-item systems are
	/// keyed by icon.
	/// </summary>
	private string GetEntryName(eTYPE type, string itemId = null)
	{
		string key = null;
		switch(type)
		{
			case eTYPE.GOLD		 :
			case eTYPE.GEM		 :
			case eTYPE.RANK		 :
				key = type.ToString();
				break;
			default:
				key = type.ToString() + itemId;
				break;
		}
		return key;
	}
	/// <summary>
	/// Sums the bullet counts of every bundle under the type's key. Returns 0 for an empty list and
	/// -1 when no list exists for the key.
	/// </summary>
	public int GetEnableObjCount(eTYPE type)
	{
		string key = GetEntryName(type);
		if(m_dictEnableBundle.ContainsKey(key))
		{
			List<ParticleBundle> pbList = m_dictEnableBundle[key];
			int pbCount = m_dictEnableBundle[key].Count;
			int count = 0;
			for(int i = 0; i < pbCount; ++i)
			{
				count += pbList[i].arrCount;
			}
			return count;
		}
		return -1;
	}
	/// <summary>
	/// Returns -1 when no list exists for the key. Cor_Create compares the result with 1 to detect
	/// the first bundle.
	/// </summary>
	private int GetBundleCount(string key)
	{
		List<ParticleBundle> pbList = GetDictEnableBundle(key);
		if(pbList != null)
			return pbList.Count;
		return -1;
	}
	/// <summary>
	/// Maps an item sub-category to an effect type. Any category not listed here becomes ITEM.
	/// </summary>
	public static eTYPE GetItemType(string itemId)
	{
		var category = SingletonMonoBehaviour<dbItem>.instance.GetItemCategorySub(itemId);
		switch(category)
		{
			case eITEMCATEGORY_SUB.MONEY:
				return eTYPE.GOLD;
			case eITEMCATEGORY_SUB.GEM:
				return eTYPE.GEM;
			case eITEMCATEGORY_SUB.QUEST_ITEM:
				return eTYPE.QUEST;
			case eITEMCATEGORY_SUB.HONOR_POINT:
				return eTYPE.RANK;
			default:
				return eTYPE.ITEM;
		}
	}
	/// <summary>
	/// Returns the point the bullets fly toward. QUEST and OTHER get Vector3.zero here;
	/// GenerateOther does not call this and takes its target as an argument.
	/// </summary>
	public static Vector3 GetTargerPos(eTYPE type)
	{
		Vector3 pos;
		switch(type)
		{
			case eTYPE.GOLD        :
				pos = Earth.TopUI.Status.GetGoldIconPos();
				break;
			case eTYPE.GEM         :
				pos = Earth.TopUI.Status.GetGemIconPos();
				break;
			case eTYPE.OVERFLOW_GEM:
				pos = Earth.TopUI.Status.GetRankIconPos();
				break;
			case eTYPE.RANK        :
				pos = Earth.TopUI.Status.GetRankIconPos();
				break;
			case eTYPE.ITEM        :
				pos = Earth.ScatterEffectItem.GetPos();
				break;
			default                :
				pos = Vector3.zero;
				break;
		}
		return pos;
	}
	/// <summary>
	/// ITEM and QUEST use Item behaviour. GOLD, RANK and every other type, including GEM,
	/// OVERFLOW_GEM and OTHER, use Resources.
	/// </summary>
	public static BulletGenerator.BehaviourType GetBehaviourType(eTYPE type)
	{
		var behaviourType = BulletGenerator.BehaviourType.Item;
		switch(type)
		{
			case eTYPE.GOLD        : behaviourType = BulletGenerator.BehaviourType.Resources; break;
			case eTYPE.RANK        : behaviourType = BulletGenerator.BehaviourType.Resources; break;
			case eTYPE.ITEM        : behaviourType = BulletGenerator.BehaviourType.Item;      break;
			case eTYPE.QUEST       : behaviourType = BulletGenerator.BehaviourType.Item;      break;
			default                : behaviourType = BulletGenerator.BehaviourType.Resources; break;
		}
		return behaviourType;
	}
	/// <summary>
	/// Describes one scatter request. Because it is a struct, each call and coroutine gets its own
	/// copy, so Cor_CreateWrap's changes to num or spriteName only reach the bundle built from that
	/// copy.
	/// </summary>
	public struct Desc
	{
		public bool                                isUniqueItem;
		public commUniqueItem                      uniqueItem;
		public eTYPE                               type;
		public BulletGenerator.BehaviourType       behaviourType;
		public Vector3                             srcPos;
		public Vector3                             targetScreenPos;
		public GameObject                          obj;
		public string                              itemID;
		public string                              spriteName;
		public int                                 num;
		public BulletGenerator.CallbackSpawn       callbackSpawn;
		public BulletGenerator.CallbackBullet      callbackBullet;
		public BulletGenerator.CallbackFirstBullet callbackFirstBullet;
		public BulletGenerator.CallbackFinishBullet callbackFinishBullet;
		public BulletGenerator.CallbackChangeDesc[] callbackChangeDesc;
		public int                                 offsetRenderQueue;

		public Desc(eTYPE type,
					BulletGenerator.BehaviourType behaviourType,
					Vector3 srcPos,
					Vector3 targetScreenPos,
					GameObject obj,
					string itemID,
					int num,
					int offsetRenderQueue,
					BulletGenerator.CallbackSpawn       callbackSpawn       = null,
					BulletGenerator.CallbackBullet      callbackBullet      = null,
					BulletGenerator.CallbackFirstBullet callbackFirstBullet = null,
					BulletGenerator.CallbackFinishBullet callbackFinishBullet = null,
					BulletGenerator.CallbackChangeDesc[] callbackChangeDesc = null)
		{
			this.isUniqueItem = false;
			this.uniqueItem = new commUniqueItem();

			this.type            = type;
			this.behaviourType   = behaviourType;
			this.srcPos          = srcPos;
			this.targetScreenPos = targetScreenPos;
			this.obj             = obj;
			this.itemID          = itemID;
			// The icon filename of the looked-up item becomes spriteName. That value is both the
			// key suffix and the sprite that Cor_Create loads; it stays null when the item is not
			// found.
			var userItem = SingletonMonoBehaviour<dbItem>.instance.Get(Earth.Item.GetItemId(itemID));
			if(userItem != null)
				this.spriteName      = userItem.iconFilename;
			else
				this.spriteName      = null;
			this.num             = num;

			this.callbackSpawn       = callbackSpawn;
			this.callbackBullet      = callbackBullet;
			this.callbackFirstBullet = callbackFirstBullet;
			this.callbackFinishBullet = callbackFinishBullet;
			this.callbackChangeDesc  = callbackChangeDesc;
			this.offsetRenderQueue = offsetRenderQueue;
		}
		/// <summary>
		/// Once this is set, Callback_FinishBullet adds the unique item instead of itemID and num.
		/// </summary>
		public void SetUnique(commUniqueItem uniqueItem)
		{
			this.isUniqueItem = true;
			this.uniqueItem = uniqueItem;
		}
	}
	public static class GenerateDesc
	{
		public static class Item
		{
			/// <summary>
			/// Each null callback is replaced by its default, and then the sound and UI handlers
			/// are chained with += onto the resulting delegates, so caller-supplied callbacks get
			/// them too. Multicast delegates run in the order added: the handler first, then sound,
			/// then UI (UI before sound for finish). Behaviour and target are derived from the
			/// type, and the render queue offset is 0.
			/// </summary>
			public static Desc Generate(eTYPE type,
										Vector3 srcPos,
										GameObject obj,
										string itemID,
										int num,
										BulletGenerator.CallbackSpawn       callbackSpawn       = null,
										BulletGenerator.CallbackBullet      callbackBullet      = null,
										BulletGenerator.CallbackFirstBullet callbackFirstBullet = null,
										BulletGenerator.CallbackFinishBullet callbackFinishBullet = null,
										BulletGenerator.CallbackChangeDesc[] callbackChangeDesc = null)
			{
				var callbackSpawnTemp       = (callbackSpawn       != null) ? callbackSpawn       : Callback_Spawn;
				var callbackBulletTemp      = (callbackBullet      != null) ? callbackBullet      : Callback_Bullet;
				var callbackFirstBulletTemp = (callbackFirstBullet != null) ? callbackFirstBullet : Callback_FirstBullet;
				var callbackFinishBulletTemp = (callbackFinishBullet != null) ? callbackFinishBullet : Callback_FinishBullet;
				var callbackChangeDescTemp = (callbackChangeDesc != null) ? callbackChangeDesc : new BulletGenerator.CallbackChangeDesc[] { Callback_BulletHoming };
				callbackSpawnTemp       += SoundCallback_Spawn;
				callbackSpawnTemp       += UICallback_Spawn;
				callbackFirstBulletTemp += SoundCallback_FirstBullet;
				callbackFinishBulletTemp+= UICallback_FinishBullet;
				callbackFinishBulletTemp+= SoundCallback_FinishBullet;
				var desc = new Desc(type,
									euiScatterEffect.GetBehaviourType(type),
									srcPos,
									euiScatterEffect.GetTargerPos(type),
									obj,
									itemID,
									num,
									0,
									callbackSpawnTemp, callbackBulletTemp, callbackFirstBulletTemp, callbackFinishBulletTemp, callbackChangeDescTemp);
				return desc;
			}
			/// <summary>
			/// Uses type OTHER and passes every callback through unchanged, nulls included. No
			/// defaults, sound or UI handlers are added; ParticleBundle and Cor_Create check each
			/// callback for null before calling it.
			/// </summary>
			public static Desc GenerateOther(Vector3 srcPos,
											 Vector3 targetScreenPos,
											 GameObject obj,
											 string itemID,
											 int num,
											 int offsetRenderQueue,
											 BulletGenerator.CallbackSpawn       callbackSpawn       = null,
											 BulletGenerator.CallbackBullet      callbackBullet      = null,
											 BulletGenerator.CallbackFirstBullet callbackFirstBullet = null,
											 BulletGenerator.CallbackFinishBullet callbackFinishBullet = null,
											 BulletGenerator.CallbackChangeDesc[] callbackChangeDesc = null)
			{
				var desc = new Desc(euiScatterEffect.eTYPE.OTHER,
									euiScatterEffect.GetBehaviourType(euiScatterEffect.eTYPE.OTHER),
									srcPos,
									targetScreenPos,
									obj,
									itemID,
									num,
									offsetRenderQueue,
									callbackSpawn, callbackBullet, callbackFirstBullet, callbackFinishBullet, callbackChangeDesc);
				return desc;
			}

			//////////////////////////////////////////////////
			// Callbacks
			//////////////////////////////////////////////////
			private static void Callback_Spawn(Desc desc)
			{
			}
			/// <summary>
			/// Runs once per bundle, when its first bullet ends, and starts the top-bar counter
			/// with the full desc.num rather than the bullet count.
			/// </summary>
			private static void Callback_FirstBullet(Desc desc)
			{
				switch(desc.type)
				{
					case eTYPE.GOLD:
					case eTYPE.GEM :
					case eTYPE.RANK:
						Earth.TopUI.Status.PlayCount(desc.type, desc.num);
						break;
				}
			}
			/// <summary>
			/// Stored as each bullet's del, so it runs once for every bullet that ends.
			/// </summary>
			private static void Callback_Bullet(Desc desc)
			{
				switch(desc.type)
				{
					case eTYPE.ITEM:
						Earth.ScatterEffectItem.PlayAnimGet();
						break;
					case eTYPE.GOLD:
					case eTYPE.GEM :
					case eTYPE.RANK:
						Earth.TopUI.Status.PlayAnim(desc.type);
						break;
				}
			}
			private static void Callback_BulletHoming(Desc desc)
			{
			}
			/// <summary>
			/// Grants the reward once the bundle finishes. A unique item with a null itemId first
			/// makes a text file with the item's and the session's output, and is then still added.
			/// A plain desc adds num of itemID unless the id is null or empty.
			/// </summary>
			public static void Callback_FinishBullet(Desc desc)
			{
				if(desc.isUniqueItem)
				{
					if(desc.uniqueItem.itemId == null)
					{
						var createFullpath = ExternalUtil.CreateFullpath("scatterEffectErr", eLOAD_PATH.LOCAL, false);
						string errorText = desc.uniqueItem.GetOutputString();
						errorText = errorText + "//---------------------------------------------\n";
						errorText = errorText + SingletonMonoBehaviour<SessionMng>.instance.GetOutputText();
						SystemUtil.CreateTextFile(createFullpath, errorText);
					}
					SessionAPI.Util.AddLocalItemFromCommUniqueItemAny(desc.uniqueItem);
				}else
				{
					if(!String.IsNullOrEmpty(desc.itemID))
						Earth.Item.Add(desc.itemID, desc.num);
				}
			}
			/// <summary>
			/// Because Generate only replaces null callbacks, passing this no-op keeps the default
			/// behaviour for that slot out.
			/// </summary>
			public static void Callback_EMPTY(Desc desc)
			{
			}

			/// <summary>
			/// Opens the item panel or starts the status icon effect. UICallback_FinishBullet
			/// closes or ends the same one.
			/// </summary>
			private static void UICallback_Spawn(Desc desc)
			{
				switch(desc.type)
				{
					case eTYPE.ITEM:
						Earth.ScatterEffectItem.PlayAnimOpen();
						break;
					case eTYPE.GOLD        :
					case eTYPE.GEM         :
					case eTYPE.RANK        :
						Earth.TopUI.Status.StartEffect(desc.type);
						break;
				}
			}
			private static void UICallback_FinishBullet(Desc desc)
			{
				switch(desc.type)
				{
					case eTYPE.ITEM:
						Earth.ScatterEffectItem.PlayAnimClose();
						break;
					case eTYPE.GOLD        :
					case eTYPE.GEM         :
					case eTYPE.RANK        :
						Earth.TopUI.Status.EndEffect(desc.type);
						break;
				}
			}
			private static void SoundCallback_Spawn(Desc desc)
			{
				switch(desc.type)
				{
					case eTYPE.GOLD        : SingletonMonoBehaviour<SoundMng>.instance.PlaySE("seGETGOLD", -1, -1);        break;
					case eTYPE.RANK        : SingletonMonoBehaviour<SoundMng>.instance.PlaySE("seGETRANKPOINT", -1, -1);   break;
				}
			}
			/// <summary>
			/// Plays the count-up sound for GEM and GOLD. GEM has no sound at spawn, so this is its
			/// only sound.
			/// </summary>
			private static void SoundCallback_FirstBullet(Desc desc)
			{
				switch(desc.type)
				{
					case eTYPE.GEM         : SingletonMonoBehaviour<SoundMng>.instance.PlaySEOneShotBySec("seCOUNTUPGEM",  0.5f,500); break;
					case eTYPE.GOLD        : SingletonMonoBehaviour<SoundMng>.instance.PlaySEOneShotBySec("seCOUNTUPGOLD", 0.5f,500); break;
				}
			}
			private static void SoundCallback_FinishBullet(Desc desc)
			{
			}
		}
	}

	public float debugDeltaTime = 0.016f;

	/// <summary>
	/// Holds one request's bullets. Entries with index &gt;= 0 own one cache slot, and finishCount
	/// counts the bullets that have ended. After SAFETY_LIFE_TIME seconds of real time since
	/// construction, the bundle is forced to finish.
	/// </summary>
	private class ParticleBundle
	{
		private const float SAFETY_LIFE_TIME = 10f;
		public BulletGenerator.BulletObject[] boArr;
		public int arrCount;
		public Desc desc;
		private float initTime;
		public int finishCount;
		public ParticleBundle(Desc desc, BulletGenerator.BulletObject[] boArr)
		{
			this.desc             = desc;
			this.boArr            = boArr;
			this.arrCount         = boArr.Length;
			this.initTime         = Time.realtimeSinceStartup;
		}
		/// <summary>
		/// Returns true once the bundle is done. Each pass skips bullets without a slot or already
		/// disabled, advances the rest and copies their positions into the shared cache. When a
		/// bullet becomes disabled, its slot gets a lifetime of -1, the first-bullet callback fires
		/// on the first one, and the per-bullet del runs.
		/// </summary>
		public bool Update(euiScatterEffect ese, float deltaTime, ref ParticleSystem.Particle[] particles)
		{
			// After 10 s of real time, every still-enabled bullet with a slot is ended at once.
			// The finish callback then runs unconditionally, and the bundle reports done whatever
			// finishCount is.
			bool isSafety = (Time.realtimeSinceStartup - initTime) >= SAFETY_LIFE_TIME;
			if(isSafety)
			{
				for(int i = arrCount-1; i >= 0; --i)
				{
					if(boArr[i].index >= 0 && boArr[i].bullet != null)
					{
						var bulletObj = boArr[i];
						if(!bulletObj.bullet.IsEnable()) continue;

						particles[bulletObj.index].lifetime = -1;
						particles[bulletObj.index].startLifetime = -1;
						if(desc.callbackFirstBullet != null && finishCount == 0) desc.callbackFirstBullet(desc);
						if(bulletObj.del != null)
							bulletObj.del(desc);
						++finishCount;
					}
				}
				if(desc.callbackFinishBullet != null) desc.callbackFinishBullet(desc);
				return true;
			}

			int n = 0;
			for(int i = arrCount-1; i >= 0; --i)
			{
				if(boArr[i].index >= 0 && boArr[i].bullet != null)
				{
					var bulletObj = boArr[i];
					if(!bulletObj.bullet.IsEnable()) continue;

					bulletObj.bullet.Update(deltaTime);
					particles[bulletObj.index].position = bulletObj.bullet.position;

					particles[bulletObj.index].lifetime -= deltaTime;

					// CheckChangeDesc writes a phase index into n by ref. The callback at that
					// index runs only when the array is long enough; Generate's default array has
					// just Callback_BulletHoming at index 0.
					if(bulletObj.bullet.CheckChangeDesc(ref n)
						&& desc.callbackChangeDesc != null && n < desc.callbackChangeDesc.Length)
					{
						desc.callbackChangeDesc[n](desc);
					}

					if(!bulletObj.bullet.IsEnable())
					{
						particles[bulletObj.index].lifetime = -1;
						particles[bulletObj.index].startLifetime = -1;
						if(desc.callbackFirstBullet != null && finishCount == 0) desc.callbackFirstBullet(desc);
						if(bulletObj.del != null)
							bulletObj.del(desc);
						// Checked before the increment, so the finish callback fires on the last
						// bullet. For example, with arrCount 3 it fires when finishCount is 2.
						if(desc.callbackFinishBullet != null && finishCount >= arrCount-1) desc.callbackFinishBullet(desc);
						++finishCount;
					}
				}
			}
			return finishCount >= arrCount;
		}
		/// <summary>
		/// Returns every claimed slot through Repayment, keyed by the same type and spriteName used
		/// at creation, then lowers playingCount exactly once. No bullet or finish callbacks run
		/// here.
		/// </summary>
		public void Destroy(euiScatterEffect ese)
		{
			for(int i = arrCount-1; i >= 0; --i)
			{
				if(boArr[i].index >= 0 && boArr[i].bullet != null)
				{
					var bulletObj = boArr[i];
					ese.Repayment(bulletObj, desc.type, desc.spriteName);
				}
			}
			ese.PostRepayment();
		}
	}

	/// <summary>
	/// Destroys every bundle in flight, which returns its slots and lowers playingCount, then
	/// clears the dictionary and sets it to null.
	/// </summary>
	protected override void FinalizeScene()
	{
		var itr = m_dictEnableBundle;
		foreach(string key in itr.Keys)
		{
			var list = itr[key];
			int length = list.Count;
			for(int i = 0; i < length; ++i)
				list[i].Destroy(this);
			list.Clear();
		}
		itr.Clear();
		m_dictEnableBundle = null;
	}

	/// <summary>
	/// Starts every load at once, then waits for them in turn. Once all have succeeded or failed,
	/// it sets isInit and enters the endless per-frame update loop.
	/// </summary>
	protected override IEnumerator SceneMain()
	{
		string filePath = "object_system/effect/ef_fly_template.unity3d";
		ExternalRequest req_template = SingletonMonoBehaviour<ExternalMng>.instance.LoadAsset(filePath, "ef_fly_template", typeof(ParticleSystem), eLOAD_PRIORITY.DEFAULT, eLOAD_PATH.SYSTEM_FOLDER);
		Dictionary<eTYPE, ExternalRequest> dictRequest = new Dictionary<eTYPE, ExternalRequest>();

		foreach(eTYPE type in Enum.GetValues(typeof(eTYPE)))
		{
			// Enum values from the array's length onward never get a resident system.
			if((int)type >= resourceNames.Length)
				break;
			string filename = resourceNames[(int)type];
			if(string.IsNullOrEmpty(filename))
				continue;

			filePath = "object_system/effect/" + filename + ".unity3d";
			var req = SingletonMonoBehaviour<ExternalMng>.instance.LoadAsset(filePath, filename, typeof(ParticleSystem), eLOAD_PRIORITY.DEFAULT, eLOAD_PATH.SYSTEM_FOLDER);
			dictRequest.Add(type, req);
		}

		var thisRenderQueue = SingletonMonoBehaviour<nguiMng>.instance.GetRenderQueue<euiScatterEffect>();
		foreach(var kv in dictRequest)
		{
			while(kv.Value.IsLoading()) yield return null;
			if(kv.Value.IsSuccess())
			{
				ParticleSystem temp = (ParticleSystem)GameObject.Instantiate(kv.Value.asset);
				GraphicsUtil.ReplaceShaders(temp.gameObject, false);
				// Emission is off, so particles exist only through SpawnOneParticle and
				// SetParticles. The render queue comes from nguiMng so the particles draw in this
				// scene's UI order.
				temp.enableEmission = false;
				temp.renderer.sharedMaterial.renderQueue = thisRenderQueue;
				temp.renderer.castShadows    = false;
				temp.renderer.receiveShadows = false;
				uiUtil.SetParent(temp.gameObject, gameObject);
				m_dictParticleSystem.Add(GetEntryName(kv.Key), new ParticleSystemInfo(temp, true));
				SingletonMonoBehaviour<ExternalMng>.instance.Unload(kv.Value);
			}
		}

		while(req_template.IsLoading()) yield return null;
		if(req_template.IsSuccess())
		{
			ParticleSystem temp = (ParticleSystem)GameObject.Instantiate(req_template.asset);
			// The template gets no material or render queue here. Cor_Create assigns both to each
			// clone when it is first created.
			temp.enableEmission = false;
			uiUtil.SetParent(temp.gameObject, gameObject);
			particleSystemTemplate = temp;
			particleSystemTemplate.gameObject.SetActive(false);
			SingletonMonoBehaviour<ExternalMng>.instance.Unload(req_template);
		}

		// Cor_Create waits on this flag, so no bundle can be registered before the loads above
		// have finished.
		isInit = true;

		while(true)
		{
			float deltaTime = Time.deltaTime;
			// Clamped so a long frame advances bullets by at most 0.08 s.
			deltaTime = Mathf.Min(deltaTime, 0.08f);
			var itr = m_dictEnableBundle.Keys;
			// There is no yield inside this loop, so Cor_Create cannot add keys while it
			// enumerates. Only the lists and m_dictParticleSystem change here.
			foreach(string key in itr)
			{
				if(m_dictEnableBundle.ContainsKey(key))
				{
					List<ParticleBundle> list = m_dictEnableBundle[key];
					int maxCount = list.Count;
					if(maxCount > 0)
					{
						ParticleSystemInfo ppsInfo = m_dictParticleSystem[key];
						var particles = ppsInfo.pCache;
						// Walks backwards so RemoveAt(i) does not shift the bundles not yet
						// visited.
						for(int i = maxCount-1; i >= 0; --i)
						{
							var bundle = list[i];
							if(bundle != null)
							{
								if(bundle.Update(this, deltaTime, ref particles))
								{
									// Kept before Destroy so the sprite can still be unloaded
									// afterwards.
									string spriteName = bundle.desc.spriteName;
									list.RemoveAt(i);
									bundle.Destroy(this);
									// When the last bundle of a key ends, a non-resident system is
									// destroyed and its sprite unloaded, and ppsInfo is nulled so
									// SetParticles is skipped. The empty list stays in the
									// dictionary, so the next Cor_Create for this key sees a count
									// of 1 again.
									if(list.Count == 0)
									{
										if(!ppsInfo.isResident)
										{
											DestroyParticleSystemInfo(key);
											SingletonMonoBehaviour<nguiSpriteMng>.instance.Unload(Earth.Item.GetItemId(spriteName));
											ppsInfo = null;
										}
										break;
									}
								}
							}
						}
						if(ppsInfo != null)
						{
							// Pushed once per key per frame, after every bundle of that key has
							// updated the shared cache.
							ppsInfo.SetParticles();
						}
					}
				}
			}
			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// Claims the first slot not in usingIdxList, or outputs -1 when all cacheSize slots are taken.
	/// For example, with cacheSize 3 and {0, 2} in use, slot 1 is claimed.
	/// </summary>
	private void GetEffectInstance(ReturnValue<int> returnValue, string key)
	{
		ParticleSystemInfo ppsInfo = m_dictParticleSystem[key];
		int instance = -1;
		for(int i = 0; i < ppsInfo.cacheSize; ++i)
		{
			if(ppsInfo.usingIdxList.Contains(i))
				continue;
			ppsInfo.usingIdxList.Add(i);
			instance = i;
			break;
		}
		returnValue.output = instance;
	}
	/// <summary>
	/// Frees the bullet's slot and hands the bullet back to BulletGenerator. When no system exists
	/// for the key, it returns without doing either. Destroy passes the sprite name as itemId.
	/// </summary>
	public void Repayment(BulletGenerator.BulletObject bo, eTYPE type, string itemId)
	{
		ParticleSystemInfo ppsInfo = GetCacheParticleSystemInfo(GetEntryName(type, itemId));
		if(ppsInfo == null) return;
		ppsInfo.usingIdxList.Remove(bo.index);
		BulletGenerator.Repayment(bo);
	}

	private ParticleSystemInfo GetCacheParticleSystemInfo(string key)
	{
		if(m_dictParticleSystem.ContainsKey(key))
		{
			return m_dictParticleSystem[key];
		}
		return null;
	}
	private ParticleSystemInfo GetCacheParticleSystemInfo(eTYPE type, string itemId)
	{
		string key = GetEntryName(type, itemId);
		return GetCacheParticleSystemInfo(key);
	}
	/// <summary>
	/// Gets the system for the key, or clones the template as a non-resident system named "eff_"
	/// plus the id and registers it.
	/// </summary>
	private ParticleSystemInfo GetParticleSystemInfo(eTYPE type, string itemId)
	{
		ParticleSystemInfo ppsInfo = GetCacheParticleSystemInfo(type, itemId);
		if(ppsInfo == null)
		{
			ParticleSystem temp = (ParticleSystem)(GameObject.Instantiate(particleSystemTemplate));
			temp.name = "eff_" + itemId;
			uiUtil.SetParent(temp.gameObject, gameObject);
			ppsInfo = new ParticleSystemInfo(temp, false);
			m_dictParticleSystem.Add(GetEntryName(type, itemId), ppsInfo);
		}
		return ppsInfo;
	}
	/// <summary>
	/// Does nothing for a missing key or a null entry. Otherwise it deactivates the system, removes
	/// the entry and unloads it.
	/// </summary>
	private void DestroyParticleSystemInfo(string key)
	{
		if(!m_dictParticleSystem.ContainsKey(key))
			return;
		var ppsInfo = m_dictParticleSystem[key];
		if(ppsInfo == null)
			return;
		ppsInfo.ps.gameObject.SetActive(false);
		m_dictParticleSystem.Remove(key);
		ppsInfo.Unload();
		ppsInfo = null;
	}
	private bool IsExistParticleSystemInfo(eTYPE type, string itemId)
	{
		ParticleSystemInfo ppsInfo = GetCacheParticleSystemInfo(type, itemId);
		return ppsInfo != null;
	}
	private List<ParticleBundle> GetDictEnableBundle(string key)
	{
		if(m_dictEnableBundle.ContainsKey(key))
		{
			return m_dictEnableBundle[key];
		}
		return null;
	}

	/// <summary>
	/// Caps the bullet count, not the reward: 50 gives 30 bullets and 5 gives 5, while desc.num
	/// keeps the full amount.
	/// </summary>
	public int CalcItemNum(int num)
	{
		int maxNum = 30;
		return Mathf.Min(num, maxNum);
	}

	/// <summary>
	/// Scales srcPos by the UI root's x scale. CreateFromUI uses srcPos as given, and CreateFrom3D
	/// first converts it from world to UI space.
	/// </summary>
	public int Create(Desc desc)
	{
		var factor = uiUtil.GetUIRootScale().x;
		desc.srcPos *= factor;
		return CreateCoroutine(desc);
	}
	public int CreateFromUI(Desc desc)
	{
		return CreateCoroutine(desc);
	}
	public int CreateFrom3D(Desc desc)
	{
		var factor = uiUtil.GetUIRootScale().x;
		desc.srcPos = SingletonMonoBehaviour<nguiMng>.instance.PositionW2U(desc.srcPos);
		desc.srcPos *= factor;
		return CreateCoroutine(desc);
	}

	/// <summary>
	/// Returns 1 when an item id is set and desc.num is at most NumberThatCanHaveItem, otherwise
	/// -1. For example, with room for 5, num 3 gives 1 and num 7 gives -1. playingCount is raised
	/// before the coroutine starts and is balanced later.
	/// </summary>
	private int CreateCoroutine(Desc desc)
	{
		int isGetOver = -1;
		if(!String.IsNullOrEmpty(desc.itemID))
		{
			int hasNum = SingletonMonoBehaviour<dbUser>.instance.NumberThatCanHaveItem(desc.itemID);
			if(desc.num <= hasNum)
				isGetOver = 1;
		}

		playingCount++;
		CoroutineMng.Start(Cor_CreateWrap(desc, CalcItemNum(desc.num)));
		return isGetOver;
	}

	/// <summary>
	/// For the item id compared first, it waits while the gem box is moving, then calls SubGemBox
	/// and launches an effect only for the bridge part, with num replaced by it. When that part is
	/// 0 nothing spawns and playingCount is lowered here. For other items of the compared category
	/// that have no icon, spriteName is taken from the skill icon instead.
	/// </summary>
	private IEnumerator Cor_CreateWrap(Desc desc, int num, int createPerSeconds = 60)
	{
		bool isSpawn = false;
		if(desc.itemID == "ITMG0002")
		{
			while(SingletonMonoBehaviour<SessionMng>.instance.IsMovingGemBox())
			{
				yield return 0;
			}
			int spawnNum = desc.num;
			var data = SingletonMonoBehaviour<SessionMng>.instance.SubGemBox(spawnNum);
			int regularNum = data.bridge;
			int nonregularNum = data.present;

			if(regularNum > 0)
			{
				Desc tempDesc = desc;
				tempDesc.num = regularNum;
				CoroutineMng.Start(Cor_Create(tempDesc, CalcItemNum(tempDesc.num)));
				isSpawn = true;
			}
		}
		else
		{
			var item = SingletonMonoBehaviour<dbItem>.instance.Get(Earth.Item.GetItemId(desc.itemID));
			if(item != null && item.iconFilename == null && item.category == 6)
			{
				if(SingletonMonoBehaviour<dbTriggerSkill>.instance.Is(desc.itemID))
				{
					var skill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(desc.itemID);
					desc.spriteName = uiUtil.GetSkillIconFilename(skill.skillCategory, false);
				}else if(SingletonMonoBehaviour<dbPassiveSkill>.instance.Is(desc.itemID))
				{
					desc.spriteName = uiUtil.GetSkillIconFilename(eSKILL_CATEGORY.COMMON_SPEC, false);
				}
			}
			CoroutineMng.Start(Cor_Create(desc, CalcItemNum(desc.num)));
			isSpawn = true;
		}
		if(!isSpawn)
			playingCount--;
		yield break;
	}

	/// <summary>
	/// Emits at createPerSeconds against real time: permissionCount is ceil(60 * elapsed), so after
	/// 0.05 s three bullets are allowed and after 0.51 s thirty-one, which is then capped at num.
	/// callbackSpawn runs once, just before the first bullet is emitted.
	/// </summary>
	private IEnumerator Cor_Create(Desc desc, int num, int createPerSeconds = 60)
	{
		while(!isInit)
		{
			yield return null;
		}

		if(desc.type == eTYPE.ITEM)
			Earth.ScatterEffectItem.Load();

		float factor = uiUtil.GetUIRootScale().x;
		//描画位置調整
		Vector2 targetPos = desc.targetScreenPos;
		// Checked before GetParticleSystemInfo creates the entry, so only newly created systems
		// load a sprite material.
		bool isNewPS = !IsExistParticleSystemInfo(desc.type, desc.spriteName);
		ParticleSystemInfo targetPS = GetParticleSystemInfo(desc.type, desc.spriteName);
		{
			targetPos = targetPos * factor;
			if(isNewPS)
			{
				ReturnValue<Material> returnMat = new ReturnValue<Material>();
				yield return CoroutineMng.Start(uiUtil.LoadSpriteMaterial(returnMat, Earth.Item.GetItemId(desc.spriteName),
																   20,
																   EarthUIWidget.eRenderType.Add));
				if(returnMat.output != null)
				{
					var spr = uiUtil.GetSprite(Earth.Item.GetItemId(desc.spriteName));
					if(spr != null)
					{
						// Works out to startSize * 2 * offset / size. For example, with startSize
						// 1, width 64 and x offset 8, 1 - 48/64 gives 0.25.
						returnMat.output.SetFloat("_ScaleX", targetPS.ps.startSize - targetPS.ps.startSize*(spr.rect.width - spr.textureRectOffset.x*2)/spr.rect.width);
						returnMat.output.SetFloat("_ScaleY", targetPS.ps.startSize - targetPS.ps.startSize*(spr.rect.height - spr.textureRectOffset.y*2)/spr.rect.height);
					}
					targetPS.ps.renderer.material = returnMat.output;
					var thisRenderQueue = SingletonMonoBehaviour<nguiMng>.instance.GetRenderQueue<euiScatterEffect>();
					// The per-desc offset is added to this scene's render queue. Generate passes
					// 0, and GenerateOther passes the caller's value.
					targetPS.ps.renderer.sharedMaterial.renderQueue = thisRenderQueue + desc.offsetRenderQueue;
				}
			}
		}

		//アイテムアイコンがロードできたら射出開始
		if(desc.type == eTYPE.ITEM)
		{
			// Item bullets wait until the item panel has loaded.
			while(!Earth.ScatterEffectItem.IsLoaded())
			{
				yield return null;
			}
		}

		BulletGenerator.BulletObject[] bullets = null;
		switch(desc.behaviourType)
		{
			case BulletGenerator.BehaviourType.Item:
				bullets = BulletGenerator.SpawnBullet_Item(desc.srcPos, targetPos, factor, 10 * factor * uiUtil.GetScreenScaleFactor(), num);
				break;
			case BulletGenerator.BehaviourType.ItemHispeed:
				bullets = BulletGenerator.SpawnBullet_ItemHispeed(desc.srcPos, targetPos, factor, 10 * factor * uiUtil.GetScreenScaleFactor(), num);
				break;
			case BulletGenerator.BehaviourType.Resources:
				bullets = BulletGenerator.SpawnBullet_Resources(desc.srcPos, targetPos, factor, 10 * factor * uiUtil.GetScreenScaleFactor(), num);
				break;
			case BulletGenerator.BehaviourType.ProgressWindow_Item:
				bullets = BulletGenerator.SpawnBullet_ProgressWindow_Item(desc.srcPos, targetPos, factor, 10 * factor * uiUtil.GetScreenScaleFactor(), num);
				break;
			default:
				bullets = BulletGenerator.SpawnBullet_Resources(desc.srcPos, targetPos, factor, 10 * factor * uiUtil.GetScreenScaleFactor(), num);
				break;
		}
		float startTime = Time.realtimeSinceStartup;

		var rp = new ParticleBundle(desc, bullets);
		string key = GetEntryName(desc.type, desc.spriteName);
		if(!String.IsNullOrEmpty(key))
		{
			if(!m_dictEnableBundle.ContainsKey(key))
			{
				m_dictEnableBundle.Add(key, new List<ParticleBundle>());
			}
			m_dictEnableBundle[key].Add(rp);
		}

		// The key's system is activated when this bundle is the only one in its list.
		if(GetBundleCount(key) == 1)
		{
			targetPS.ps.gameObject.SetActive(true);
		}


		int nowCount = 0;
		bool isLoop = true;
		while(isLoop)
		{
			float nowTime = Time.realtimeSinceStartup;
			int permissionCount = Mathf.CeilToInt(createPerSeconds * (nowTime - startTime));
			if(nowCount == 0 && permissionCount > 0 && desc.callbackSpawn != null)
			{
				desc.callbackSpawn(desc);
			}

			while(nowCount < permissionCount)
			{
				ReturnValue<int> index = new ReturnValue<int>();
				GetEffectInstance(index, key);
				// Each emitted bullet gets its slot, which may be -1, and the per-bullet callback
				// that ParticleBundle calls when it ends.
				rp.boArr[nowCount].index = index.output;
				rp.boArr[nowCount].del   = desc.callbackBullet;

				// The particle is built by the one-particle helper system and copied into the
				// shared cache at the claimed slot, so each bullet with a slot owns exactly one cache entry.
				if(index.output >= 0)
					targetPS.pCache[rp.boArr[nowCount].index] = targetPS.SpawnOneParticle(desc.srcPos);
				++nowCount;
				// The loop ends after num bullets, which is the capped count passed in, not
				// desc.num.
				if(nowCount >= num)
				{
					isLoop = false;
					break;
				}
			}
			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// True while any create request is outstanding.
	/// </summary>
	public override bool IsActive()
	{
		return isPlayingEffect;
	}
}
