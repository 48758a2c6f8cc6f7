/*
 * Keeps the player's quest progress in memory and sorts the quests they have reached into display
 * lists for the quest screens. CoroutineSync builds entityQuestUser objects from server records,
 * and Add creates new ones locally. Both pass through iAdd, which stores each quest id once in
 * m_cache and then hands the quest to AddDisp. AddDisp routes quests at ACHIEVE or later into
 * lists keyed by story chapter, map area or event chapter, and SubDisp takes event quests out
 * again. The GetDisp methods return those lists sorted, and Get returns null until a sync has
 * finished.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class dbQuestUser : SingletonMonoBehaviour<dbQuestUser>
{
	//----------------------------------------------------------
	bool m_valid;
	/// <summary>
	/// Keyed by quest id. The first quest stored for an id stays, because iAdd ignores later
	/// duplicates.
	/// </summary>
	Dictionary<string, entityQuestUser> m_cache;
	/// <summary>
	/// Story chapters that have at least one displayed scenario quest. GetDispChapter reorders this
	/// list by order.
	/// </summary>
	List<entityChapterMast> m_dispChapter;
	/// <summary>
	/// Scenario quests keyed by chapter number. Only chapters above zero get a list.
	/// </summary>
	Dictionary<int, List<entityQuestUser>> m_dispStory;
	/// <summary>
	/// Sub quests keyed by the area id of the map object their dungeon points to.
	/// </summary>
	Dictionary<string, List<entityQuestUser>> m_dispSub;
	Dictionary<int, List<entityQuestUser>> m_dispEvent;
	Dictionary<string, List<entityQuestUser>> m_dispMultiBasic;
	Dictionary<int, List<entityQuestUser>> m_dispMultiEvent;


	//----------------------------------------------------------
	protected override void Awake()
	{
		// Every container is created here, so the other methods must not run before Awake.
		base.Awake();

		m_valid = false;

		m_cache = new Dictionary<string, entityQuestUser>();
		m_dispChapter = new List<entityChapterMast>();
		m_dispStory = new Dictionary<int, List<entityQuestUser>>();
		m_dispSub = new Dictionary<string, List<entityQuestUser>>();
		m_dispEvent = new Dictionary<int, List<entityQuestUser>>();

		m_dispMultiBasic = new Dictionary<string, List<entityQuestUser>>();
		m_dispMultiEvent = new Dictionary<int, List<entityQuestUser>>();
	}

	public bool IsValid()
	{
		return m_valid;
	}

	/// <summary>
	/// With no list, nothing is loaded and the store stays invalid.
	/// </summary>
	public void RequestSync(IList listQuest = null)
	{
		StartCoroutine(CoroutineSync(listQuest));
	}
	
	/// <summary>
	/// The body never yields a value, so Unity runs the whole loop to its end inside the
	/// StartCoroutine call.
	/// </summary>
	IEnumerator CoroutineSync(IList listQuest)
	{
		if (listQuest == null) {
			yield break;
		}

		foreach (IDictionary dic in listQuest) {
		
			entityQuestUser uQuest = new entityQuestUser();
			
			// Records whose questId matches no master quest are skipped, so they never enter the
			// cache.
			uQuest.mQuest = SingletonMonoBehaviour<dbQuest>.instance.Get(dbUtil.GetString(dic, "questId"));
			if (uQuest.mQuest == null) {
				continue;
			}

			// A missing status reads as "ERROR", and that value or any other unknown text is
			// treated as COMPLETE.
			switch (dbUtil.GetString(dic, "status", "ERROR")) {
			case "RECEIVE":
				uQuest.progress = eQUEST_PROGRESS.RECEIVE;
				break;
			case "ACHIEVE":
				uQuest.progress = eQUEST_PROGRESS.ACHIEVE;
				break;
			case "COMPLETE":
				uQuest.progress = eQUEST_PROGRESS.COMPLETE;
				break;
			default:
				uQuest.progress = eQUEST_PROGRESS.COMPLETE;
				break;
			}

			// The "generic" number is cast straight to the notice flags that DelNotice clears bit
			// by bit.
			uQuest.notice = (eQUEST_NOTICE)dbUtil.GetInt(dic, "generic", 0);
			
			// Reads one counter per clear condition. With two clear_num entries, for example, it
			// reads "num1" and "num2", and a missing key counts as 0.
			int maxCount = uQuest.mQuest.clear_num.Count;
			for (int i = 0; i < maxCount; i++) {
				uQuest.num.Add(dbUtil.GetInt(dic, "num" + (1+i), 0));
			}

			iAdd(uQuest);
		}
		
		m_valid = true;
	}
	
	/// <summary>
	/// Creates a quest with all counters at zero. If the id is already cached, iAdd drops this
	/// object, so the one returned is not the one stored.
	/// </summary>
	public entityQuestUser Add(entityQuest mQuest, eQUEST_PROGRESS progress, eQUEST_NOTICE notice)
	{
		entityQuestUser uQuest = new entityQuestUser();
		
		uQuest.mQuest = mQuest;
		uQuest.progress = progress;
		uQuest.notice = notice;

		int maxCount = mQuest.clear_num.Count;
		for (int i = 0; i < maxCount; i++) {
			uQuest.num.Add(0);
		}

		iAdd(uQuest);
		
		return uQuest;
	}

	/// <summary>
	/// The shared path into the cache, which also puts the quest on the display lists.
	/// </summary>
	void iAdd(entityQuestUser uQuest)
	{
		if (m_cache.ContainsKey(uQuest.mQuest.id)) {
			return;
		}

		m_cache.Add(uQuest.mQuest.id, uQuest);

		AddDisp(uQuest);
	}

	public bool Is(string id)
	{
		return m_cache.ContainsKey(id);
	}

	/// <summary>
	/// Returns null before a sync has finished, for an empty id, or when the id is unknown.
	/// </summary>
	public entityQuestUser Get(string id)
	{
		entityQuestUser ret = null;

		if (m_valid) {
			if (string.IsNullOrEmpty(id)) {
				return null;
			}
			m_cache.TryGetValue(id, out ret);
		}
		
		return ret;
	}

	/// <summary>
	/// Returns the live cache rather than a copy, so callers can see and change its contents.
	/// </summary>
	public Dictionary<string, entityQuestUser> Get()
	{
		if (!m_valid) {
			return null;
		}
		
		return m_cache;
	}
	

	/// <summary>
	/// Relies on the enum's order: only ACHIEVE and the values after it reach the display lists.
	/// </summary>
	public void AddDisp(entityQuestUser uQuest)
	{
		if (uQuest.progress < eQUEST_PROGRESS.ACHIEVE) {
			return;
		}

		// Quests with no display limit pass through. Limited quests must also fall inside their
		// display period.
		if (!SingletonMonoBehaviour<dbQuestDispMast>.instance.IsLimited(uQuest.mQuest.id)) {

		} else {
			if (!SingletonMonoBehaviour<dbQuestDispMast>.instance.IsWithinThePeriod(uQuest.mQuest.id)) {
				return;
			}
		}

		switch ((eQUEST_CATEGORY)uQuest.mQuest.category) {
		case eQUEST_CATEGORY.SCENARIO:
			// Each scenario quest also registers its story chapter, even when its chapter number
			// is 0 and no story list is made for it.
			AddDispChapter(uQuest);
			int chapter = uQuest.mQuest.chapter;
			if (chapter > 0) {
				List<entityQuestUser> list;
				if (!m_dispStory.TryGetValue(chapter, out list)) {
					list = new List<entityQuestUser>();
					m_dispStory.Add(chapter, list);
				}
				iAddDisp(list, uQuest);
			}
			break;

		case eQUEST_CATEGORY.SUB:
			if (uQuest.mQuest.clear == (int)eQUEST_CLEAR.DUNGEON) {
				// Only the first clear target decides which dungeon is used, and so which area the
				// quest appears in.
				entityDungeon mDungeon = SingletonMonoBehaviour<dbDungeon>.instance.Get(uQuest.mQuest.clear_id[0], uQuest.mQuest.clear_num[0]);
				if (mDungeon != null) {
					objMap mapMark;
					// Route dungeons are placed by their routeObjectIdE map object, and other
					// dungeons by objectId.
					if (mDungeon.type == eMISSION_TYPE.ROUTE) {
						mapMark = SingletonMonoBehaviour<dbObjMap>.instance.Get(mDungeon.routeObjectIdE);
					} else {
						mapMark = SingletonMonoBehaviour<dbObjMap>.instance.Get(mDungeon.objectId);
					}
					if (mapMark != null) {
						string areaId = mapMark.areaid;
						List<entityQuestUser> list;
						if (!m_dispSub.TryGetValue(areaId, out list)) {
							list = new List<entityQuestUser>();
							m_dispSub.Add(areaId, list);
						}
						iAddDisp(list, uQuest);
					}
				}
			}
			break;

		case eQUEST_CATEGORY.EVENT:
			chapter = uQuest.mQuest.chapter;
			if (chapter > 0) {
				List<entityQuestUser> list;
				// The first quest of an event chapter creates its list, adds the event button and
				// shows the label of the chapter's look object. Later quests only join the list.
				if (!m_dispEvent.TryGetValue(chapter, out list))
				{
					list = new List<entityQuestUser>();
					m_dispEvent.Add(chapter, list);
					entityChapterMast mChapterMast = SingletonMonoBehaviour<dbChapterMast>.instance.Get((int)eCHAPTER.EVENT, chapter);
					SingletonMonoBehaviour<objMng>.instance.AddEventButton(mChapterMast);

					if (mChapterMast != null && !string.IsNullOrEmpty(mChapterMast.lookObjectId))
					{
						objUnit unit = SingletonMonoBehaviour<objMng>.instance.GetUnit(mChapterMast.lookObjectId);
						if (unit != null)
						{
							unit.SetupLabel((eDISCOVERY)unit.GetMap().discovery);
							unit.m_label.Disp();
						}
					}
				}
				iAddDisp(list, uQuest);
			}
			break;

		case eQUEST_CATEGORY.MULTI_BASIC:
			// Uses the same dungeon-to-area lookup as sub quests, but fills the multi basic lists.
			if (uQuest.mQuest.clear == (int)eQUEST_CLEAR.DUNGEON) {
				entityDungeon mDungeon = SingletonMonoBehaviour<dbDungeon>.instance.Get(uQuest.mQuest.clear_id[0], uQuest.mQuest.clear_num[0]);
				if (mDungeon != null) {
					objMap mapMark;
					if (mDungeon.type == eMISSION_TYPE.ROUTE) {
						mapMark = SingletonMonoBehaviour<dbObjMap>.instance.Get(mDungeon.routeObjectIdE);
					} else {
						mapMark = SingletonMonoBehaviour<dbObjMap>.instance.Get(mDungeon.objectId);
					}
					if (mapMark != null) {
						string areaId = mapMark.areaid;
						List<entityQuestUser> list;
						if (!m_dispMultiBasic.TryGetValue(areaId, out list)) {
							list = new List<entityQuestUser>();
							m_dispMultiBasic.Add(areaId, list);
						}
						iAddDisp(list, uQuest);
					}
				}
			}
			break;

		case eQUEST_CATEGORY.MULTI_EVENT:
			chapter = uQuest.mQuest.chapter;
			if (chapter > 0) {
				List<entityQuestUser> list;
				if (!m_dispMultiEvent.TryGetValue(chapter, out list))
				{
					list = new List<entityQuestUser>();
					m_dispMultiEvent.Add(chapter, list);
				}
				iAddDisp(list, uQuest);
			}
			break;
		}
	}
	
	/// <summary>
	/// Keeps each list free of duplicates. Progress values outside the four named cases are never
	/// added.
	/// </summary>
	void iAddDisp(List<entityQuestUser> list, entityQuestUser uQuest)
	{
		if (list.Contains(uQuest)) {
			return;
		}
		switch (uQuest.progress) {
		case eQUEST_PROGRESS.DISP:
		case eQUEST_PROGRESS.RECEIVE:
		case eQUEST_PROGRESS.ACHIEVE:
		case eQUEST_PROGRESS.COMPLETE:
			list.Add(uQuest);
			break;
		}
	}
	
	/// <summary>
	/// Only event quests are removed. For the other categories the quest stays where it was.
	/// </summary>
	public void SubDisp(entityQuestUser uQuest)
	{
		if (uQuest.progress < eQUEST_PROGRESS.ACHIEVE) {
			return;
		}

		switch ((eQUEST_CATEGORY)uQuest.mQuest.category) {
		case eQUEST_CATEGORY.SCENARIO:
			break;

		case eQUEST_CATEGORY.SUB:
			break;

		case eQUEST_CATEGORY.EVENT:
			int chapter = uQuest.mQuest.chapter;
			if (chapter > 0) {
				List<entityQuestUser> list;
				if (m_dispEvent.TryGetValue(chapter, out list)) {
					list.Remove(uQuest);
					// When the last quest of a chapter goes, the chapter key and its event button
					// go too, so AddDisp will set them up again for the next quest.
					if (list.Count <= 0) {
						m_dispEvent.Remove(chapter);
						SingletonMonoBehaviour<objMng>.instance.SubEventButton(
							SingletonMonoBehaviour<dbChapterMast>.instance.Get((int)eCHAPTER.EVENT, chapter));
					}
				}
			}
			break;

		case eQUEST_CATEGORY.MULTI_BASIC:
			break;

		case eQUEST_CATEGORY.MULTI_EVENT:
			break;
		}
	}

	public List<entityQuestUser> GetDispStory(int chapter)
	{
		List<entityQuestUser> list = null;
		if (!m_dispStory.TryGetValue(chapter, out list)) {
			return null;
		}

		// Sorts the stored list in place by quest id and returns that same list.
		list.Sort((a, b) => { return string.Compare(a.mQuest.id, b.mQuest.id); });

		return list;
	}


	public void AddDispChapter(entityQuestUser uQuest)
	{
		if (uQuest.progress < eQUEST_PROGRESS.ACHIEVE) {
			return;
		}

		entityChapterMast mChapter = SingletonMonoBehaviour<dbChapterMast>.instance.Get((int)eCHAPTER.STORY, uQuest.mQuest.chapter);
		if (mChapter != null) {
			if (!m_dispChapter.Contains(mChapter)) {
				m_dispChapter.Add(mChapter);
			}
		}
	}
	
	public List<entityChapterMast> GetDispChapter()
	{
		m_dispChapter.Sort((a, b) => { return a.order - b.order; });
		return m_dispChapter;
	}

	/// <summary>
	/// Area ids are ordered by their area's order value. If either area is not found, the two count
	/// as equal.
	/// </summary>
	public List<string> GetDispSub()
	{
		List<string> ret = new List<string>();
		foreach(string areaId in m_dispSub.Keys) {
			ret.Add(areaId);
		}
		ret.Sort((a, b) => {
			entityArea eA = SingletonMonoBehaviour<dbArea>.instance.Get(a);
			entityArea eB = SingletonMonoBehaviour<dbArea>.instance.Get(b);
			if (eA != null && eB != null) {
				return eA.order - eB.order;
			}
			
			return 0;
		});
		
		return ret;
	}

	/// <summary>
	/// The count covers every sub master quest whose dungeon lies in the area, whether or not it is
	/// shown. Only the shown quests at COMPLETE or later count as done.
	/// </summary>
	public int GetPercentCompleteSub(string areaId)
	{
		int completeCount = 0;
		int subQuestCount = 0;
		foreach (entityQuest mQuest in SingletonMonoBehaviour<dbQuest>.instance.Get().Values) {
			if (mQuest.category != (int)eQUEST_CATEGORY.SUB) {
				continue;
			}
			if (mQuest.clear == (int)eQUEST_CLEAR.DUNGEON) {
				entityDungeon mDungeon = SingletonMonoBehaviour<dbDungeon>.instance.Get(mQuest.clear_id[0], mQuest.clear_num[0]);
				if (mDungeon != null) {
					objMap mapMark;
					if (mDungeon.type == eMISSION_TYPE.ROUTE) {
						mapMark = SingletonMonoBehaviour<dbObjMap>.instance.Get(mDungeon.routeObjectIdE);
					} else {
						mapMark = SingletonMonoBehaviour<dbObjMap>.instance.Get(mDungeon.objectId);
					}
					if (mapMark != null) {
						if (mapMark.areaid == areaId) {
							subQuestCount++;
						}
					}
				}
			}
		}

		if (subQuestCount > 0) {
			List<entityQuestUser> dispSubList = GetDispSub(areaId);
			if (dispSubList != null) {
				foreach (entityQuestUser uQuest in dispSubList) {
					if (uQuest.progress >= eQUEST_PROGRESS.COMPLETE) {
						completeCount++;
					}
				}
			}

			// Integer division rounds down. For example, 3 completed out of 7 gives 300 / 7 = 42.
			return 100 * completeCount / subQuestCount;
		}

		return 0;
	}

	public List<entityQuestUser> GetDispSub(string areaId)
	{
		List<entityQuestUser> list = null;
		if (!m_dispSub.TryGetValue(areaId, out list)) {
			return null;
		}

		list.Sort((a, b) => { return string.Compare(a.mQuest.id, b.mQuest.id); });
		
		return list;
	}

	public List<entityQuestUser> GetDispEvent(int chapter)
	{
		List<entityQuestUser> list = null;
		if (!m_dispEvent.TryGetValue(chapter, out list)) {
			return null;
		}

		list.Sort((a, b) => { return string.Compare(a.mQuest.id, b.mQuest.id); });

		return list;
	}

	/// <summary>
	/// Chapter numbers come back in dictionary order, without sorting.
	/// </summary>
	public List<int> GetDispEvent()
	{
		List<int> ret = new List<int>();
		foreach (int chapter in m_dispEvent.Keys) {
			ret.Add(chapter);
		}

		return ret;
	}





	public List<string> GetDispMultiBasic()
	{
		List<string> ret = new List<string>();
		foreach(string areaId in m_dispMultiBasic.Keys) {
			ret.Add(areaId);
		}
		ret.Sort((a, b) => {
			entityArea eA = SingletonMonoBehaviour<dbArea>.instance.Get(a);
			entityArea eB = SingletonMonoBehaviour<dbArea>.instance.Get(b);
			if (eA != null && eB != null) {
				return eA.order - eB.order;
			}
			
			return 0;
		});
		
		return ret;
	}

	public List<entityQuestUser> GetDispMultiBasic(string areaId)
	{
		List<entityQuestUser> list = null;
		if (!m_dispMultiBasic.TryGetValue(areaId, out list)) {
			return null;
		}

		list.Sort((a, b) => { return string.Compare(a.mQuest.id, b.mQuest.id); });
		
		return list;
	}


	public List<entityQuestUser> GetDispMultiEvent(int chapter)
	{
		List<entityQuestUser> list = null;
		if (!m_dispMultiEvent.TryGetValue(chapter, out list)) {
			return null;
		}
		
		list.Sort((a, b) => { return string.Compare(a.mQuest.id, b.mQuest.id); });
		
		return list;
	}

	public List<int> GetDispMultiEvent()
	{
		List<int> ret = new List<int>();
		foreach (int chapter in m_dispMultiEvent.Keys) {
			ret.Add(chapter);
		}
		
		return ret;
	}



	/// <summary>
	/// Clears only the given bits, and tells the session only when something changed. For example,
	/// notice 0110 with 0010 cleared becomes 0100, which is then sent.
	/// </summary>
	public void DelNotice(entityQuestUser uQuest, eQUEST_NOTICE notice)
	{
		if (uQuest == null) {
			return;
		}

		eQUEST_NOTICE oldNotice = uQuest.notice;
		uQuest.notice &= ~notice;
		if (uQuest.notice != oldNotice) {
			SingletonMonoBehaviour<SessionMng>.instance.QuestUpdateGeneric(null, uQuest.mQuest.id, uQuest.notice);
		}
	}
	
	public bool IsClearedQuest(string questId)
	{
		if (string.IsNullOrEmpty(questId)) {
			return false;
		}

		// Goes through Get, so the result is false before a sync has finished.
		return IsClearedQuest(Get(questId));
	}

	public bool IsClearedQuest(entityQuestUser entity)
	{
		if (entity == null) {
			return false;
		}

		// Any progress at COMPLETE or later counts as cleared.
		return entity.progress >= eQUEST_PROGRESS.COMPLETE;
	}
}
