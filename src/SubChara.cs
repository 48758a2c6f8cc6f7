/*
 * Represents one character in a battle slot: either a monster built from a prefab and monster
 * data, or an avatar that wraps an AvatarModel from AvatarMng. Both constructors work out a
 * default placement through SubPartyData.GetParam and then call Init, which starts a per-character
 * coroutine that runs the chained per-frame steps in excecProc. CreateModel first makes the anchor
 * transforms in m_TransList and then builds either the avatar or the monster model, moving the
 * anchors by the dbObjKind offsets. Death flows from PlayAnim with the Dead tag, through a timed
 * coroutine, into OnDead, which plays the fade, the effects and the sound. Status effects are kept
 * in effectDict, and only the one with the highest priority is shown.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// サブチャラ
/// </summary>
public class SubChara : SubModel
{
	/// <summary>
	/// Signature of the per-frame steps that are chained into excecProc and run by CoroutineExcec.
	/// </summary>
	private	delegate	void	ExecProc();
	/// <summary>
	/// Callback type that Invoke runs once its delay has passed; OnDead is passed as one.
	/// </summary>
	private	delegate	void	Handler();

	/// <summary>
	/// Indexes m_TransList, and NUM is the array length. CreateEffectPosition creates BASE through
	/// HPBAR only; it does not create the CENTER slot.
	/// </summary>
	public enum eTransList{
		BASE	=0,
		HIT		,
		DAMAGE	,
		HPBAR	,
		CENTER	,
		NUM		,
	}

	/// <summary>
	/// Passed to SubPartyData.GetParam to choose the default placement; the constructors default it
	/// to 1.
	/// </summary>
	public	int				partyCount;
	
	/// <summary>
	/// A non-empty value marks the character as an avatar (see isAvatar); the monster constructor
	/// sets it to null.
	/// </summary>
	string m_AvaterKindId;				//!< アバターキングid
	AvatarModel m_avatarModel;			//!< アバターモデル
	UnityEngine.Transform m_parent;		//!< 親
	SubModel.eType		m_modelType;
	/// <summary>
	/// Holds the running CoroutineInit so that SetCasket(false) never starts a second one;
	/// CoroutineInit sets it back to null when it ends.
	/// </summary>
	UnityEngine.Coroutine m_initCor;
	
	/// <summary>
	/// The battle slot. It drives order, isEnemy and the work object lookup, so it must be set
	/// before any of those are read.
	/// </summary>
	public eBATTLE_INDEX index { get; set; }
	/// <summary>
	/// For monsters this is looked up from the monster id; for avatars it is null.
	/// </summary>
	public string kindId { get; protected set; }
	public string uniqueId { get; protected set; }
	public string avaterKindId	{ get { return m_AvaterKindId; } }

	public Battle.SubLoopEffectMng	skillOrderEffect	{ get; private set; }
	/// <summary>
	/// Maps the slot to a position number from 1 to 4. For example, FORE_2 and ENE_1 both give 2.
	/// Any other index gives 1.
	/// </summary>
	public int order{
		get{
			switch(index){
				case	eBATTLE_INDEX.FORE_1:
				case	eBATTLE_INDEX.ENE_0:	return	1;
				case	eBATTLE_INDEX.FORE_2:
				case	eBATTLE_INDEX.ENE_1:	return	2;
				case	eBATTLE_INDEX.FORE_3:
				case	eBATTLE_INDEX.ENE_2:	return	3;
				case	eBATTLE_INDEX.FORE_4:
				case	eBATTLE_INDEX.ENE_3:	return	4;
			}
			return	1;
		}
	}
	/// <summary>
	/// Returns null for non-enemies. Otherwise it returns the message text keyed by uniqueId, with
	/// a mark from NAME_KIND_MARK appended when a work object exists, indexed by that object's
	/// nameKind.
	/// </summary>
	public	string	GetMonsterName()
	{
		if(!isEnemy)	return	null;

		string	str	= SingletonMonoBehaviour<msgMng>.instance.GetMsg(uniqueId);
		if(GetWorkObject() != null)
			str	+= GAMEDEFINE.NAME_KIND_MARK[GetWorkObject().nameKind];

		return	str;
	}
	/// <summary>
	/// Returns null for allies, so IsLarge and IsNoKnockback call it only after checking isEnemy.
	/// </summary>
	public	entityMonster	GetMonsterEntity()
	{
		if(isEnemy)		return	SingletonMonoBehaviour<dbMonster>.instance.Get(uniqueId);
		return	null;
	}
	/// <summary>
	/// Fetched again by slot on every call; callers check the result for null.
	/// </summary>
	public	workObject	GetWorkObject()	{ return	SingletonMonoBehaviour<svBattleMng>.instance.GetWorkObject(index);	}
	/// <summary>
	/// アバターか
	/// </summary>
	public bool isAvatar {
		get {
			return string.IsNullOrEmpty(m_AvaterKindId) ? false : true;
		}
	}

	public	bool			isEnemy{
		get{
			switch(index){
				case eBATTLE_INDEX.ENE_0:
				case eBATTLE_INDEX.ENE_1:
				case eBATTLE_INDEX.ENE_2:
				case eBATTLE_INDEX.ENE_3:	return true;
			}
			return false;
		}
	}
	/// <summary>
	/// Large means the second cameraSize entry is at least 3. For example, 3 gives true and 2 gives
	/// false.
	/// </summary>
	public bool IsLarge()
	{
		if(isEnemy)	return	GetMonsterEntity().cameraSize[1] >= 3;
		return	false;
	}
	public bool IsNoKnockback()
	{
		if(isEnemy)	return	GetMonsterEntity().noKnockback;
		return	false;
	}
	/// <summary>
	/// Set only in Init, and only when a monster entity exists. It is true if any spSkills entry is
	/// non-null, so it can be true while specialSkillList is empty, because that list also drops
	/// entries with an empty skillId.
	/// </summary>
	public	bool							hasSpecialSkill		{ get; private set; }
	public	System.Collections.Generic.List<SpecialSkill>	specialSkillList
	{
		get
		{
			// Builds a new list on every access: a copy of spSkills without null entries or
			// entries that have an empty skillId. Allies get an empty list.
			entityMonster	entity	= GetMonsterEntity();
			if(entity == null)	return	new System.Collections.Generic.List<SpecialSkill>();

			System.Collections.Generic.List<SpecialSkill>	spsList	= new System.Collections.Generic.List<SpecialSkill>(entity.spSkills);
			spsList.RemoveAll((SpecialSkill target) =>
				{
					if(target == null)	return true;
					if(string.IsNullOrEmpty(target.skillId))	return true;
					return false;
				}
			);

			return	spsList;
		}
	}
	
	/// <summary>
	/// These anchors stay null until CreateModel has run CreateEffectPosition.
	/// </summary>
	public Transform offsetHit	{ get { return m_TransList[(int)eTransList.HIT]; } }
	public Transform offsetHpBar	{ get { return m_TransList[(int)eTransList.HPBAR]; } }

	/// <summary>
	/// モンスター用のコンストラクタ
	/// </summary>
	public SubChara(SubModel.eType modelType, string path, string prefabname, eBATTLE_INDEX index, string uniqueId, int partyCount = 1)
		: base(modelType, path, prefabname)
	{
		// Index and uniqueId must be set before GetParam, because order and GetMonsterEntity read
		// them.
		this.index		= index;
		kindId			= SingletonMonoBehaviour<dbMonster>.instance.GetKindIdFromMonsterId(uniqueId);
		this.uniqueId	= uniqueId;
		m_AvaterKindId	= null;
		m_modelType		= modelType;
		this.partyCount	= partyCount;
		effectDict		= new Dictionary<string, StatusEffect>();
		SubPartyData.GetParam(modelType, order, out defaultPos, out defaultRot
								, out defaultScale, kindId, partyCount, 0, GetMonsterEntity());
		Init();
	}

	/// <summary>
	/// アバター用のコンストラクタ
	/// </summary>
	public SubChara(SubModel.eType modelType, string kindId, Transform parent, eBATTLE_INDEX index, int partyCount = 1)
		: base(modelType, null, null)
	{
		// For avatars the identity lives only in m_AvaterKindId. kindId and uniqueId stay null,
		// and the base gets no path or prefab name.
		this.index		= index;
		this.kindId		= null;
		uniqueId		= null;
		m_AvaterKindId	= kindId;
		m_parent		= parent;
		m_modelType		= modelType;
		this.partyCount	= partyCount;
		effectDict		= new Dictionary<string, StatusEffect>();
		SubPartyData.GetParam(modelType, order, out defaultPos, out defaultRot
								, out defaultScale, null, partyCount, 0, null);
		Init();
	}

	/// <summary>
	/// 共通のコンストラクタ
	/// </summary>
	void Init()
	{
		// Shared by both constructors and by CopyParam. Each call creates a new SubLoopEffectMng,
		// appends MoveToTarget to excecList and starts a new execution coroutine.
		skillOrderEffect	= new Battle.SubLoopEffectMng();

		InitExcecList();

		entityMonster entity = GetMonsterEntity();
		if(entity != null) {
			// When no monster entity exists, hasSpecialSkill is left as it was.
			hasSpecialSkill = false;
			for(int i = 0; i < entity.spSkills.Length; i++) {
				if(entity.spSkills[i] != null)
				{
					hasSpecialSkill = true;
					break;
				}
			}
		}

		// Clears the dead flag so that a character filled in again through CopyParam starts out
		// alive.
		SetDeadFlag(false);
	}

	/// <summary>
	/// パラメータの更新
	/// </summary>
	public void UpdateParam()
	{
		// Does nothing before a model exists or for the Enemy model type. Otherwise it works out
		// the placement again from the current order and partyCount and applies the scale and
		// position.
		if(transform == null)	return;
		if(m_modelType == eType.Enemy)	return;
		SubPartyData.GetParam(m_modelType, order, out defaultPos, out defaultRot
								, out defaultScale, kindId, partyCount, -1, null);
		transform.localScale = defaultScale;
		localPosition = defaultPos;
	}

	/// <summary>
	/// アバターのセットアップ
	/// </summary>
	public	void	SetupWithAvatar(bool changeDisp)
	{
		// Must run before CreateModel for avatars, because InitAvatar uses
		// m_avatarModel.gameObject and IsLoaded waits on this model. With changeDisp set, the
		// avatar is reparented under m_parent and AvatarMng switches to SubWindow display.
		m_avatarModel = SingletonMonoBehaviour<AvatarMng>.instance.GetAvatar(m_AvaterKindId);
		if(changeDisp)
		{
			if(m_avatarModel!= null)
			{
				m_avatarModel.SetSubParent(m_parent);
				m_avatarModel.SetParent(m_parent);
			}
			SingletonMonoBehaviour<AvatarMng>.instance.ChangeDispMode(AvatarModel.DispMode.SubWindow);
		}
	}
	public override	void	Load()
	{
		base.Load();
	}
	public override	bool IsLoaded()
	{
		// An avatar counts as loaded only after SetupWithAvatar has found a model and that model
		// reports ready.
		if(isAvatar)
			return	m_avatarModel==null ? false : m_avatarModel.IsReady();
		return	base.IsLoaded();
	}

	/// <summary>
	/// Remembers the last requested visibility so that a shadow created later by SetShadow starts
	/// with the same state.
	/// </summary>
	bool shadowVisibleFlagStack = true;
	public void SetShadowVisible(bool flag) {
		shadowVisibleFlagStack = flag;
		if(m_shadow != null) {
			m_shadow.GetComponent<SubShadow>().SetVisible(flag);
		}
	}

	/// <summary>
	/// 影
	/// </summary>
	public void SetShadow() {
		// The model must already exist, because ShadowLoadWait parents the instantiated shadow
		// under transform and reads colliders from gameObject.
		GameObject load = Resources.Load<GameObject>("Shadow/shadow_00");
		m_shadow = GameObject.Instantiate(load) as GameObject;
		ShadowLoadWait();
	}
	public void StopShadowCoroutine() {
	}
	private void ShadowLoadWait() {
		m_shadow.layer = gameObject.layer;
		m_shadow.transform.parent = transform;
		m_shadow.transform.localRotation = Quaternion.identity;

		var script = m_shadow.gameObject.AddComponent<SubShadow>();
		var box = gameObject.GetComponent<BoxCollider>();
		var sphere = gameObject.GetComponent<SphereCollider>();
		// A child named Shadow is used as the target when present; otherwise the root transform is
		// used.
		var shadorTarget = transform.FindChild("Shadow");
		if(shadorTarget == null)
			shadorTarget	= transform;

		// The shadow size comes from the box collider size, then from the sphere radius on all
		// three axes, and otherwise from the dbObjKind shadowsize (default 1) with y kept at 1.
		// For example, a shadowsize of 2 gives (2, 1, 2).
		if(box != null) {
			script.Setup(shadorTarget, box.size);
		} else if(sphere != null) {
			Vector3 scale = new Vector3(sphere.radius, sphere.radius, sphere.radius);
			script.Setup(shadorTarget, scale);
		} else {
			float val = 1.0f;
			if(!string.IsNullOrEmpty(kindId)) {
				val = SingletonMonoBehaviour<dbObjKind>.instance.Get(kindId).shadowsize;
			} else if(isAvatar) {
				objKind kind = SingletonMonoBehaviour<dbObjKind>.instance.Get(m_AvaterKindId);
				if(kind != null) val = kind.shadowsize;
			}
			Vector3 scale = new Vector3(val, 1.0f, val);
			script.Setup(shadorTarget, scale);
		}

		// Applies the remembered visibility now that the SubShadow component exists.
		SetShadowVisible(shadowVisibleFlagStack);
	}

	private	void	CreateEffectPosition()
	{
		// Creates only the anchors that are missing, so repeated calls reuse the existing ones.
		// BASE, HIT and DAMAGE are then reset to a zero local position, while HPBAR keeps its
		// position.
		if(m_TransList[(int)eTransList.BASE]==null)
		{
			GameObject	g	= new GameObject("baseTrans(script)");
			m_TransList[(int)eTransList.BASE]	= g.transform;
		}

		if(m_TransList[(int)eTransList.HIT]==null)
		{
			GameObject	g	= new GameObject("effectTrans(script)");
			m_TransList[(int)eTransList.HIT]	= g.transform;
		}

		if(m_TransList[(int)eTransList.DAMAGE]==null)
		{
			GameObject	g	= new GameObject("damageMsgTrans(script)");
			m_TransList[(int)eTransList.DAMAGE]	= g.transform;
		}

		if(m_TransList[(int)eTransList.HPBAR]==null)
		{
			GameObject	g		= new GameObject("hpBarTrans(script)");
			m_TransList[(int)eTransList.HPBAR]	= g.transform;
		}

		m_TransList[(int)eTransList.BASE  ].localPosition	= Vector3.zero;
		m_TransList[(int)eTransList.HIT   ].localPosition	= Vector3.zero;
		m_TransList[(int)eTransList.DAMAGE].localPosition	= Vector3.zero;
	}
	/// <summary>
	/// On a field mission an empty placeholder object stands in for the avatar and is kept in
	/// dummy_avatar for ChangeForeDummy; otherwise the avatar model itself becomes the instance.
	/// </summary>
	public GameObject CreateModelWithAvatar(int layer, Transform root, Transform cam) {
		camera = cam.GetComponent<Camera>();
		if(SingletonMonoBehaviour<EarthViewSwitch>.instance.isMissionTypeField) {
			GameObject dummy = new GameObject("Dummy_Avatar");
			dummy_avatar = dummy;
			SetInstance(dummy);
			if(m_parent) transform.parent = m_parent;
			transform.localScale = defaultScale;
			localPosition = defaultPos;
		} else {
			InitAvatar();
		}
		for(int i=0;i<(int)eTransList.NUM;i++)
		{
			EarthUtil.SetGameObjectParent(m_TransList[i], transform);
		}
		// Only x and y of the DAMAGE, HIT and HPBAR anchors are replaced by the kind offsets; z
		// keeps its current value.
		if(!string.IsNullOrEmpty(m_AvaterKindId)) {
			objKind kind = SingletonMonoBehaviour<dbObjKind>.instance.Get(m_AvaterKindId);
			if(kind != null) {
				Vector3 localPosition	= m_TransList[(int)eTransList.DAMAGE].localPosition;
				localPosition.x	= kind.damageLabelOffsetX;
				localPosition.y	= kind.damageLabelOffsetY;
				m_TransList[(int)eTransList.DAMAGE].localPosition	= localPosition;

				localPosition	= m_TransList[(int)eTransList.HIT].localPosition;
				localPosition.x	= kind.hitOffsetX;
				localPosition.y	= kind.hitOffsetY;
				m_TransList[(int)eTransList.HIT].localPosition	= localPosition;
				localPosition	= m_TransList[(int)eTransList.HPBAR].localPosition;
				localPosition.x	= kind.hpBarOffsetX;
				localPosition.y	= kind.hpBarOffsetY;

				m_TransList[(int)eTransList.HPBAR].localPosition	= localPosition;
			}
		}
		return	gameObject;
	}

	/// <summary>
	/// モデル生成
	/// </summary>
	/// <param name="layer">レイヤー</param>
	/// <param name="root">親</param>
	/// <param name="cam">カメラ</param>
	/// <returns>生成されたモデル</returns>
	public	GameObject	CreateModelData(int layer, Transform root, Transform cam)
	{
		// A null result from the base model returns at once, leaving the anchors unparented.
		GameObject go = base.CreateModel(layer, root, cam);
		if(go == null)
			return	null;

		// Replaces the constructor's default position with the enemy position for this order.
		defaultPos	= SubPartyData.GetEnemyPosition(order);

		for(int i=0;i<(int)eTransList.NUM;i++)
		{
			EarthUtil.SetGameObjectParent(m_TransList[i], go.transform);
		}

		if(!string.IsNullOrEmpty(kindId)) {
			objKind kind = SingletonMonoBehaviour<dbObjKind>.instance.Get(kindId);
			if(kind != null) {
				Vector3 localPosition = m_TransList[(int)eTransList.DAMAGE].localPosition;
				localPosition.x = kind.damageLabelOffsetX;
				localPosition.y = kind.damageLabelOffsetY;
				m_TransList[(int)eTransList.DAMAGE].localPosition = localPosition;

				localPosition = m_TransList[(int)eTransList.HIT].localPosition;
				localPosition.x = kind.hitOffsetX;
				localPosition.y = kind.hitOffsetY;
				m_TransList[(int)eTransList.HIT].localPosition = localPosition;

				localPosition = m_TransList[(int)eTransList.HPBAR].localPosition;
				localPosition.x = kind.hpBarOffsetX;
				localPosition.y = kind.hpBarOffsetY;
				m_TransList[(int)eTransList.HPBAR].localPosition = localPosition;
			}
		}

		 var animator = go.GetComponent<Animator>();
		 // AlwaysAnimate keeps the Animator updating even while the model is off-screen.
		 if(animator != null) animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;

		return	go;
	}
	public override	GameObject	CreateModel(int layer, Transform root, Transform cam)
	{
		// The anchors must exist before either path parents them under the new model.
		CreateEffectPosition();
		if(isAvatar)
			return	CreateModelWithAvatar(layer, root, cam);

		return	CreateModelData(layer, root, cam);
	}
	void	InitAvatar()
	{
		// Requires m_avatarModel to be non-null; the avatar's own object becomes this character's
		// instance and takes the default scale and position.
		SetInstance(m_avatarModel.gameObject);
		if(m_parent) transform.parent = m_parent;
		transform.localScale	= defaultScale;
		localPosition			= defaultPos;
	}
	/// <summary>
	/// パラメータをコピー
	/// </summary>
	public void CopyParam(SubChara info) {
		// A null source is ignored. The identity and avatar references are copied, and Init runs
		// again. partyCount and the model type are not copied.
		if(info != null) {
			base.CopyParam(info as SubModel);
			uniqueId = info.uniqueId;
			kindId = info.kindId;
			index = info.index;
			m_AvaterKindId = info.m_AvaterKindId;
			m_avatarModel = info.m_avatarModel;
			m_parent = info.m_parent;
			Init();
		}
	}

	/// <summary>
	/// クリア
	/// </summary>
	public override void Clear()
	{
		// For avatars the shield scale is reset, the events are cleared and the transport is
		// restored from the vehicle of nav user 0. SetTransporter needs m_avatarModel, so these
		// steps come before the reference is dropped.
		excecList.Clear();
		StopShadowCoroutine();
		StopCharaCoroutine();
		if(m_avatarModel)
		{
			m_avatarModel.SetShieldScale(1.0f);
			objEvent	evt	= GetObjEvent();
			if(evt != null
			)
				evt.ClearEvent();

			nav.navRouteUser	user	= SingletonMonoBehaviour<navMng>.instance.GetUser(0);
			SetTransporter(user.vehicleDBId);

			m_avatarModel	= null;
		}
		base.Clear();
	}

	protected override void Destroy()
	{
		// For avatars only the shadow is destroyed and the references are dropped; the avatar
		// object itself is left alive. A monster's object is destroyed. Both kinds then destroy
		// the anchors and clear their status effects.
		if(isAvatar)
		{
			if(m_shadow != null) {
				GameObject.Destroy(m_shadow); m_shadow = null;
			}
			gameObject	= null;
			transform	= null;
		}
		else
		if(gameObject!=null)
		{
			GameObject.Destroy(gameObject);
			gameObject	= null;
			transform	= null;
		}

		for(int i=0;i<(int)eTransList.NUM;i++)
		{
			if(m_TransList[i]!=null)
			{
				GameObject.Destroy(m_TransList[i].gameObject);
				m_TransList[i]	= null;
			}
		}
		ClearStatusEffect();
	}

	/// <summary>
	/// 棺桶姿勢にする
	/// </summary>
	public void SetCasket(bool dead)
	{
		// Has an effect only for avatars that have a model. Reviving starts CoroutineInit once, on
		// the avatar model's component.
		if(isAvatar)
		{
			if(m_avatarModel != null)
			{
				if(dead)
				{
					m_avatarModel.OnDead();
				}
				else
				{
					m_avatarModel.OnRevive();
					if(m_initCor == null)
					{
						m_initCor	= m_avatarModel.StartCoroutine(CoroutineInit());
					}
				}
			}
		}
	}
	private void SetTransporter(eTRANSPORT transporter)
	{
		if(isAvatar
		&& m_avatarModel != null
		)
		{
			m_avatarModel.ChangeTransporter((eTRANSPORT)transporter);
		}
	}
	/// <summary>
	/// Looks up the vehicle by its DB id; an id that is not found changes nothing.
	/// </summary>
	public void SetTransporter(string vehicleDBId)
	{
		entityVehicle	vehicle	= SingletonMonoBehaviour<dbVehicle>.instance.Get(vehicleDBId);
		if(vehicle != null)
		{
			SetTransporter(vehicle.transport);
		}
	}

	/// <summary>
	/// 準備完了するまで待機
	/// </summary>
	System.Collections.IEnumerator CoroutineInit()
	{
		// Checks at the end of each frame until the avatar is ready or gone. A ready avatar is
		// attached again unless this is a field mission, and m_initCor is always cleared
		// afterwards.
		while(true)
		{
			if(m_avatarModel == null)
				break;
			if(m_avatarModel.IsReady())
			{
				if(SingletonMonoBehaviour<EarthViewSwitch>.instance.isMissionTypeField==false)
				{
					InitAvatar();
				}
				break;
			}
			yield return new WaitForEndOfFrame();
		}
		m_initCor	= null;
	}

	#region Anim script
	public void SetVisible(bool visible) {
		anim.SetVisible(visible);
	}

	public void SetAlpha(float set) {
		// Ignored until setup has finished or when there is no animator.
		if(anim !=null && isEndSetup) {
			anim.alpha = set;
		}
	}

	/// <summary>
	/// キャラをアルファアニメさせる
	/// </summary>
	/// <param name="end">アルファ値</param>
	/// <param name="speed">スピード</param>
	public void PlayAlphaAnim(float end, float speed = 0.5f) {
		if(anim != null && isEndSetup) {
			anim.PlayAlphaAnim(end, speed);
		}
	}
	/// <summary>
	/// 現フレーム時のアルファ値でキャラアニメを停止する。
	/// </summary>
	public void StopAlphaAnim() {
		anim.StopUpdateState();
	}
	/// <summary>
	/// 待機アニメを再度操作できるようにする
	/// </summary>
	public void ResetIdleAnim() {
		if(anim == null || !isEndSetup) return;
		anim.ResetIdleAnim();
	}
	/// <summary>
	/// Registered as the Show event callback after a motion without a weapon, so the weapon becomes
	/// visible again.
	/// </summary>
	public	void	ShowWeaponCb(object obj)
	{
		if(m_avatarModel != null)
			m_avatarModel.SetWeaponVisible(true);
	}
	public	void	PlayAnim(SubModelAnimator.eTag tag, bool randFrame = false, bool finished = false)
	{
		if(anim == null || !isEndSetup)
			return;

		// Motions without a weapon hide the weapon and register a Show event to bring it back.
		// Deleting the event first keeps only one such callback registered.
		if(m_avatarModel != null && anim.IsNoWeaponMotion(tag))
		{
			m_avatarModel.SetWeaponVisible(false);
			var evt	= GetObjEvent();
			if(evt != null)
			{
				evt.DeleteEvent(objEvent.EventKind.Show);
				evt.AddEvent(objEvent.EventKind.Show, ShowWeaponCb, 1);
			}
		}
		// The delay starts as the length of the first clip whose name ends in damage and is
		// replaced by the first clip ending in death or dead. For example, damage 0.6 with no
		// death clip gives 0.6. Without finished, the delay is raised to at least 1 second before
		// OnDead. Without an AnimationClipList nothing is scheduled.
		if(tag == SubModelAnimator.eTag.Dead) {
			AnimationClipList anList = gameObject.GetComponent<AnimationClipList>();
			if (anList != null) {
				float dlay = 0.0f;
				foreach (var d in anList.animationLengthList) {
					if (d.name.EndsWith("damage")) {
						dlay = d.length;
						break;
					}
				}
				foreach (var d in anList.animationLengthList) {
					if (d.name.EndsWith("death") || d.name.EndsWith("dead")) {
						dlay = d.length;
						break;
					}
				}
				if(finished) {
					anim.StartCoroutine(OnFinish(dlay, 1.0f));
				} else {
					if(dlay < 1.0f) dlay = 1.0f;
					anim.StartCoroutine(Invoke(OnDead, dlay));
				}
			}
		}
		// Walk always starts at a random normalized time; other tags start at a random frame only
		// when randFrame is set.
		if(tag != SubModelAnimator.eTag.Walk) {
			anim.PlayAnim(tag);
			if(randFrame) {
				anim.SetFrame(UnityEngine.Random.Range(0.0f, 1.0f));
			}
		} else {
			anim.PlayWalkAnim(UnityEngine.Random.Range(0.0f, 1.0f));
		}
		AnimationUtil.SetSpeed(gameObject);
	}
	/// <summary>
	/// Counts battle delta time rather than real time. A null handler ends the coroutine at once.
	/// </summary>
	IEnumerator<YieldInstruction> Invoke(Handler handler, float delay) {
		if(handler == null) yield break;
		float time = 0.0f;
		while(time < delay) {
			time += EarthUtil.GetBattleDeltaTime();
			yield return null;
		}
		handler();
	}
	/// <summary>
	/// The party is looked up before the wait. The gauges are stopped unless over kill is set, and
	/// OnDead follows.
	/// </summary>
	IEnumerator<YieldInstruction> OnFinish(float delay, float wait) {
		var party = SingletonMonoBehaviour<SubPartyMng>.instance.Get(partyNum);
		float time = 0.0f;
		while(time < delay) {
			time += EarthUtil.GetBattleDeltaTime();
			yield return null;
		}
		if(!isOverKill)
			party.StopAllGauge();
		OnDead();
	}
	/// <summary>
	/// Set from outside this class. When true, OnDead returns early for enemies and OnFinish leaves
	/// the gauges running.
	/// </summary>
	public bool isOverKill = false;
	public bool isFinish = false;
	public int gaugeKind;
	public bool isBoss;
	/// <summary>
	/// 死亡アクション
	/// </summary>
	public void OnDead() {
		if(isEnemy) {
			if(isOverKill) return;
			if(GetWorkObject() != null && GetWorkObject().isLast) {
				SingletonMonoBehaviour<svBattleMng>.instance.inputSkillRush = false;
				if(SingletonMonoBehaviour<SubPartyMng>.instance.IsMultiParent()) {
					SingletonMonoBehaviour<SubPartyMng>.instance.connect.MultiSendOverKill(0);
				}
			}
			if(anim != null) {
				isFadeOut	= true;
				anim.PlayAlphaAnim(0.0f, 1.0f);
			}
			SetShadowVisible(false);
			Earth.BattleUI.EnemyStatusUI.FlashGauge(partyNum, index, false);
			ClearStatusEffect();

			if(SingletonMonoBehaviour<svBattleMng>.instance.battle.IsBossEvent() && GetWorkObject().isLast) {
				entityMonster entity = GetMonsterEntity();
				if(entity != null) {
					// The second cameraSize entry chooses the effect and the sound. A size not
					// listed leaves the name empty, so nothing plays, but the boss timer is still
					// set to 5.
					eMONSTER_SIZE size = (eMONSTER_SIZE)entity.cameraSize[1];
					var party = SingletonMonoBehaviour<SubPartyMng>.instance.Get(partyNum);
					string name = string.Empty;
					string se = string.Empty;
					switch(size) {
					case eMONSTER_SIZE.LARGE2:
						name = "ef_Boss_dead03";
						se = "MISSION_BOSS_DEFEAT_LL";
						break;
					case eMONSTER_SIZE.LARGE:
						name = "ef_Boss_dead03";
						se = "MISSION_BOSS_DEFEAT_L";
						break;
					case eMONSTER_SIZE.MIDDLE:
						name = "ef_Boss_dead02";
						se = "MISSION_BOSS_DEFEAT_M";
						break;
					case eMONSTER_SIZE.SMALL:
						name = "ef_Boss_dead01";
						se = "MISSION_BOSS_DEFEAT_S";
						break;
					}
					if(!string.IsNullOrEmpty(name)) {
						entityEffect effect = SingletonMonoBehaviour<dbEffect>.instance.Get(name);
						if(effect != null) {
							Vector3 pos = GetEffectPosition(name);
							// Only x is replaced, with the base anchor's world x plus the effect
							// offset; y and z come from GetEffectPosition.
							pos.x = m_TransList[(int)eTransList.BASE].position.x + effect.offset.x;
							party.PlayEffect(name, pos);
							SingletonMonoBehaviour<SoundMng>.instance.PlaySE(se);
						}
					}
					SingletonMonoBehaviour<svBattleMng>.instance.battle.bossDeadEffectTime = 5.0f;
				}
			} else {
				PlayDeadEffectCb();
			}
			// Only the enemy path sets the dead flag here.
			isDead = true;
		}
		else
		if(isAvatar)
		{
			SetCasket(true);
		}
	}
	#endregion

	#region Move script
	Vector3	targetPosition;
	public bool isEndSetup;

	private UnityEngine.GameObject m_shadow;

	public Vector3 GetTargetPosition() {
		return targetPosition;
	}
	/// <summary>
	/// Speed is distance divided by time. For example, a distance of 4 over 2 seconds gives 2 per
	/// second. A time of 0 or less snaps to the target, and MoveToTarget then ends on its next
	/// step.
	/// </summary>
	public void GotoTargetPointTime(Vector3 position, float time) {
		targetPosition	= position;
		procTime=time;
		Vector3 move = targetPosition - gameObject.transform.position;

		float speed;
		if(time <= 0.0f) {
			speed = move.magnitude;
			gameObject.transform.position = position;
		} else {
			speed = move.magnitude / time;
		}
		dAdd = move.normalized * speed;

		StartExcec(0);
	}
	Vector3	dAdd;
	float	procTime;
	/// <summary>
	/// Each frame procTime is reduced and the position advanced by dAdd. Once procTime reaches 0
	/// the position is set exactly to the target and the step unregisters itself. It also
	/// unregisters if the object is gone.
	/// </summary>
	void	MoveToTarget()
	{
		procTime-=EarthUtil.GetBattleDeltaTime();
		if(gameObject == null) {
			excecProc -= MoveToTarget;
			return;
		}

		gameObject.transform.position	+= dAdd*EarthUtil.GetBattleDeltaTime();

		if(procTime<=0)
		{
			gameObject.transform.position	= targetPosition;
			excecProc	-= MoveToTarget;
		}
	}
	#endregion

	#region Proc work
	System.Collections.Generic.List<ExecProc>	excecList	= new System.Collections.Generic.List<ExecProc>();
	/// <summary>
	/// Entry 0 is MoveToTarget, which is the index GotoTargetPointTime passes to StartExcec. The
	/// coroutine is run through CoroutineMng so that StopCharaCoroutine can stop it.
	/// </summary>
	void	InitExcecList()
	{
		excecProc	= null;

		excecList.Add(MoveToTarget);
		m_charaCoroutin	= CoroutineExcec();
		CoroutineMng.Start(m_charaCoroutin);
	}
	void	StopCharaCoroutine()
	{
		if(m_charaCoroutin!= null)
		{
			CoroutineMng.Stop(m_charaCoroutin);
			m_charaCoroutin	= null;
		}
	}
	/// <summary>
	/// Runs the whole excecProc chain once per frame, at the end of the frame, until
	/// StopCharaCoroutine stops it.
	/// </summary>
	System.Collections.IEnumerator	CoroutineExcec()
	{
		while(true)
		{
			if(excecProc != null)
			{
				excecProc();
			}
			yield return new WaitForEndOfFrame();
		}
	}
	void	StartExcec(int kind)
	{
		// Removing the step before adding it keeps it in the chain at most once, so calling
		// GotoTargetPointTime again does not double the movement.
		excecProc	-= excecList[kind];
		excecProc	+= excecList[kind];
	}
	ExecProc		excecProc;
	System.Collections.IEnumerator	m_charaCoroutin;
	#endregion

	#region dead
	public System.Action OnOneShotPlayDeadEffectCb;
	public bool isFadeOut;
	/// <summary>
	/// The dead effect plays only when the party and its effect manager exist; the sound always
	/// plays. The one-shot callback is cleared before it is called, so it runs once and may
	/// register a new callback.
	/// </summary>
	private void PlayDeadEffectCb() {
		SubParty party = SingletonMonoBehaviour<SubPartyMng>.instance.Get(partyNum);
		if(party != null && party.effectManager != null) {
			party.PlayEffect("ef_dead01", transform.position);
		}
		SingletonMonoBehaviour<SoundMng>.instance.PlaySE("seSYOUMETU");

		if(OnOneShotPlayDeadEffectCb != null){
			var callback	= OnOneShotPlayDeadEffectCb;
			OnOneShotPlayDeadEffectCb	= null;

			callback();
		}
	}
	bool isDead = false;
	public void SetDeadFlag(bool flag) {
		isDead = flag;
	}
	public bool IsDead() {
		return isDead;
	}
	#endregion

	#region StatusEffect
	/// <summary>
	/// priority chooses which effect is visible; entries with a priority of -1 or lower are also
	/// shown while active.
	/// </summary>
	public class StatusEffect
	{
		public int priority = 0;
		public ParticleController effect;
		public int rank;
	}
	public Dictionary<string, StatusEffect> effectDict;
	/// <summary>
	/// The first nonzero motionPattern is taken, and a later different pattern replaces it unless
	/// the current one is 1. For example, statuses with 2, 1 and 3 give 2, then 1, and it stays 1.
	/// Pattern 1 also scales the shield to 1.5.
	/// </summary>
	public void ChangeIdleMotion() {
		if(anim == null) return;
		workObject work = GetWorkObject();
		if(work == null) return;
		
		int pattern = 0;
		foreach(string key in work.statusMng.status.Keys)
		{
			StatusAddition add = work.statusMng.status[key];
			if(add.entity.motionPattern != 0
			&& pattern != add.entity.motionPattern
			&& pattern != 1
			)
			{
				pattern = add.entity.motionPattern;
			}
		}

		if(pattern != (int)anim.GetIdleAnim()) {
			if(m_avatarModel != null) {
				if(pattern == 1) {
					m_avatarModel.SetShieldScale(1.5f);
				} else {
					m_avatarModel.SetShieldScale(1.0f);
				}
			}
			anim.SetIdleAnim((SubModelAnimator.eIdle)pattern);
		}
	}

	/// <summary>
	/// effectDictを常時参照して、存在しなくなったエフェクトはEffectDictから除く
	/// </summary>
	public void ChangeStatusEffect(bool active = true) {
		// Stops and removes effects whose status key is gone. Entries with a null effect are kept.
		// Nothing happens without a work object.
		workObject work = GetWorkObject();
		if(work != null) {
			var status = work.statusMng.status;
			Dictionary<string, StatusAddition> dictionary = new Dictionary<string, StatusAddition>(status);
			List<string> taisyou = new List<string>();
			foreach(var key in effectDict.Keys) {
				if(!dictionary.ContainsKey(key))
					taisyou.Add(key);
			}
			
			foreach(var id in taisyou) {
				if(effectDict[id].effect != null) {
					effectDict[id].effect.Stop();
					effectDict[id].effect.MyDestroy();
					effectDict.Remove(id);
				}
			}
			
			SetActiveStatusEffect(active);
		}
	}
	public void ClearStatusEffect() {
		foreach(var id in effectDict) {
			if(id.Value.effect != null) {
				id.Value.effect.Stop();
				id.Value.effect.MyDestroy();
			}
		}
		effectDict.Clear();
	}
	public void SetActiveStatusEffect(bool active) {
		SetActiveStatusEffect(effectDict, active);
	}
	/// <summary>
	/// Chooses the highest priority, and with &gt;= a tie goes to the later entry. Because the
	/// search starts at 0, negative priorities are never chosen. When active but nothing is chosen,
	/// no entry changes.
	/// </summary>
	public static void SetActiveStatusEffect(Dictionary<string, StatusEffect> effectDict, bool active) {
		int priority = 0;
		ParticleController select = null;
		foreach(var id in effectDict) {
			if(id.Value.priority >= priority) {
				priority = id.Value.priority;
				select = id.Value.effect;
			}
		}
		if(active && select != null) {
			foreach(var id in effectDict) {
				if(id.Value.effect != null) {
					id.Value.effect.gameObject.SetActive(select == id.Value.effect);
					if(id.Value.priority <= -1) id.Value.effect.gameObject.SetActive(true);
				}
			}
		} else if(!active) {
			foreach(var id in effectDict) {
				if(id.Value.effect != null) {
					id.Value.effect.gameObject.SetActive(false);
				}
			}
		}
	}
	#endregion


	#region アバター関連
	GameObject dummy_avatar;

	/// <summary>
	/// Requires a shadow from SetShadow. The real avatar becomes the instance again, and the shadow
	/// and anchors follow it.
	/// </summary>
	public void ChangeForeAvatar() {
		SetupWithAvatar(true);
		InitAvatar();
		SubShadow script = m_shadow.gameObject.GetComponent<SubShadow>();
		script.SetTarget(gameObject.transform);
		for(int i = 0; i < (int)eTransList.NUM; i++) {
			EarthUtil.SetGameObjectParent(m_TransList[i], transform);
		}
	}

	/// <summary>
	/// Switches to the placeholder kept by CreateModelWithAvatar and moves the shadow and the
	/// anchors onto it.
	/// </summary>
	public void ChangeForeDummy() {
		m_avatarModel = null;
		SetInstance(dummy_avatar);
		if(m_parent) transform.parent = m_parent;
		SubShadow script = m_shadow.gameObject.GetComponent<SubShadow>();
		script.SetTarget(gameObject.transform);
		for(int i = 0; i < (int)eTransList.NUM; i++) {
			EarthUtil.SetGameObjectParent(m_TransList[i], transform);
		}
	}
	#endregion


	#region Status effect
	/// <summary>
	/// An empty name gives the BASE anchor's world position. A basePos of 4 zeroes x and y and
	/// takes z from party position data 1 (m1Pos for enemies, p1Pos for others). A basePos of 5
	/// gives the origin. Any other value indexes m_TransList, so it must be below NUM. Non-empty
	/// names must exist in dbEffect.
	/// </summary>
	public Vector3 GetEffectPosition(string effectName) {
		if(string.IsNullOrEmpty(effectName))
			return	m_TransList[(int)eTransList.BASE].position;

		entityEffect	effect	= SingletonMonoBehaviour<dbEffect>.instance.Get(effectName);
		if(effect.basePos == 4) {
			Vector3 center = m_TransList[(int)eTransList.BASE].position;
			center.x = 0.0f;
			center.y = 0.0f;
			if(isEnemy) {
				center.z = SingletonMonoBehaviour<SubPartyMng>.instance.GetPosData(1).m1Pos.z;
			} else {
				center.z = SingletonMonoBehaviour<SubPartyMng>.instance.GetPosData(1).p1Pos.z;
			}
			return center + effect.offset;
		} else if(effect.basePos == 5) {
			return Vector3.zero;
		}
		return	m_TransList[effect.basePos].position + effect.offset;
	}

	/// <summary>
	/// Follows the same rules but is built from defaultPos and the anchor local positions. For
	/// example, an anchor at (0,1.5,0), defaultPos (2,0,5) and offset (0,0.5,0) give (2,2,5).
	/// </summary>
	public Vector3 GetDefaultEffectPosition(string effectName) {
		if(string.IsNullOrEmpty(effectName)) return defaultPos;
		if(SingletonMonoBehaviour<dbEffect>.instance.Get(effectName).basePos == 4) {
			var center = defaultPos;
			center.x = 0.0f;
			center.y = 0.0f;
			return center + SingletonMonoBehaviour<dbEffect>.instance.Get(effectName).offset;
		} else if(SingletonMonoBehaviour<dbEffect>.instance.Get(effectName).basePos == 5) {
			return Vector3.zero;
		}
		return m_TransList[SingletonMonoBehaviour<dbEffect>.instance.Get(effectName).basePos].localPosition + defaultPos + SingletonMonoBehaviour<dbEffect>.instance.Get(effectName).offset;
	}

	/// <summary>
	/// Gives the position relative to the character, without defaultPos, except that basePos 4
	/// still takes z from defaultPos; an empty name gives zero.
	/// </summary>
	public Vector3 GetOffsetEffectPosition(string effectName) {
		if(string.IsNullOrEmpty(effectName)) return Vector3.zero;
		if(SingletonMonoBehaviour<dbEffect>.instance.Get(effectName).basePos == 4) {
			var center = defaultPos;
			center.x = 0.0f;
			center.y = 0.0f;
			return center + SingletonMonoBehaviour<dbEffect>.instance.Get(effectName).offset;
		} else if(SingletonMonoBehaviour<dbEffect>.instance.Get(effectName).basePos == 5) {
			return Vector3.zero;
		}
		return m_TransList[SingletonMonoBehaviour<dbEffect>.instance.Get(effectName).basePos].localPosition + SingletonMonoBehaviour<dbEffect>.instance.Get(effectName).offset;
	}
	#endregion


	#region Trans
	/// <summary>
	/// Returns null before CreateModel or after Destroy.
	/// </summary>
	public	Transform		GetTransData(eTransList tl)
	{
		return	m_TransList[(int)tl];
	}
	public Transform[]		m_TransList	= new Transform[(int)eTransList.NUM];
	#endregion

	#region 使用オーブ取得

	public infoSkillOrb	m_useOrb;

	public	void	SetUseOrb(infoSkillOrb orbId)
	{
		m_useOrb		= orbId;
	}

	public void ClearUseOrb()
	{
		m_useOrb	= null;
	}
	#endregion

	/// <summary>
	/// イベントオブジェクトの取得
	/// アバターと、データで取得先をオーバーライドしています
	/// </summary>
	public objEvent GetObjEvent()
	{
		// For avatars the event component sits on the avatar body, and the result is null when
		// there is no model or no body; monsters read it from their own root object.
		if (isAvatar)
		{
			var avatar = m_avatarModel;
			if (avatar != null)
			{
				GameObject body = avatar.GetBodyObject();
				if (body != null)
					return body.GetComponent<objEvent>();
			}
		}
		else
		{
			return gameObject.GetComponent<objEvent>();
		}

		return null;
	}

	public bool isDeadCommand = false;
	public int	hitCount		= 0;

	/// <summary>
	/// Selects the party for effects, gauges and PlayEffect, and this class never changes it.
	/// </summary>
	int partyNum = 1;
}
