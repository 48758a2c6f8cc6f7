/*
 * Wraps one avatar model on the party home screen. The constructor adds a child attach point, a
 * shadow parented to it, and a tap listener on the avatar's box collider. It then starts a
 * coroutine on the controller that waits for the avatar to be ready, looks for the collider again,
 * and hands over any tap action stored before the listener existed. Idle motions, fades and a
 * female-only bow angle are passed on to the avatar. Dispose stops the coroutine and destroys what
 * the class created.
 */
using System;
using System.Collections;
using UnityEngine;
using Earth.PartyUI.Extentions;

namespace Earth.PartyUI
{
	/// <summary>
	/// party top (home) modelの処理を行うクラス
	/// </summary>
	public class HomeChara : IDisposable
	{
		public enum IdleMotionType
		{
			None,
			Player,
			Sub1,
			Sub2,
		}

		/// <summary>
		/// CreateAttachPoint must run before CreateShadow, because the shadow is parented to
		/// baseOffset. The collider may still be null here, in which case the ready coroutine looks
		/// for it again.
		/// </summary>
		public HomeChara(PartyTopModelController controller, int order, string kindId, AvatarModel avatar, Camera homeCamera)
		{
			this.controller = controller;
			this.partyOrder = order;
			this.kindId = kindId;
			this.avatar = avatar;

			this.homeCamera = homeCamera;

			this.isMale = true;
			this.member = null;

			this.avatarObject = avatar.gameObject;
			this.rootTrans = avatar.transform;
			this.avatarCollider = avatar.GetComponentInChildren<BoxCollider>();

			AddEventListener();
			CreateAttachPoint();
			CreateShadow();

			CheckReady();
		}

		/// <summary>
		/// Runs the order-based constructor first, then replaces the default male flag with the
		/// member's sex, where 1 counts as male.
		/// </summary>
		public HomeChara(PartyTopModelController controller, entityMember member, string kindId, AvatarModel avatar, Camera homeCamera) : this(controller, member.partyorder, kindId, avatar, homeCamera)
		{
			this.isMale = (member.avatarDesc.sex == 1);
			this.member = member;
		}

		public int partyOrder { get; private set; }
		public GameObject avatarObject { get; private set; }
		public BoxCollider avatarCollider { get; private set; }
		public AvatarModel avatar { get; private set; }
		public Transform rootTrans { get; private set; }
		public Transform baseOffset { get; private set; }

		GameObject shadowModel;
		Camera homeCamera;

		PartyTopModelController controller;

		public string kindId { get; private set; }

		public HomeCharaEventListener listener { get; private set; }

		IdleMotionType currentMotion = IdleMotionType.None;

		public bool isMale { get; private set; }

		public entityMember member { get; private set; }

		/// <summary>
		/// With Conditional, calls to this method are removed at compile time unless
		/// TEST_MULTI_LOBBY_MODE is defined.
		/// </summary>
		[System.Diagnostics.Conditional("TEST_MULTI_LOBBY_MODE")]
		public void SetPartyOrder(int order)
		{
			this.partyOrder = order;
		}

		IEnumerator doSetupAvatarOnReady_;

		void CheckReady()
		{
			StartWaitAvatarOnReady();
		}

		void StartWaitAvatarOnReady()
		{
			// Only one wait coroutine runs at a time; the field is cleared when it ends or is
			// stopped.
			if (doSetupAvatarOnReady_ != null) { return; }
			doSetupAvatarOnReady_ = DoSetupAvatarOnReady();
			StartCoroutine(doSetupAvatarOnReady_);
		}

		void StopWaitAvatarOnReady()
		{
			if (doSetupAvatarOnReady_ == null) { return; }
			StopCoroutine(doSetupAvatarOnReady_);
			doSetupAvatarOnReady_ = null;
		}

		/// <summary>
		/// Each pass waits until the avatar is ready plus one more frame, then looks for the
		/// collider again. A missing collider counts as a retry, so 10 misses end the wait. Once
		/// the collider and listener exist, a stored tap action is moved to the listener and the
		/// loop stops.
		/// </summary>
		IEnumerator DoSetupAvatarOnReady()
		{
			int retryCount = 0;
			while (retryCount < 10)
			{
				while (!avatar.IsReady())
				{
					yield return null;
				}
				yield return 0;

				if (avatarCollider == null)
				{
					avatarCollider = avatar.GetComponentInChildren<BoxCollider>();
				}
				AddEventListener();
				if (avatarCollider == null)
				{
					retryCount++;
					yield return new WaitForEndOfFrame();
					continue;
				}

				avatarCollider.enabled = true;

				if (listener != null && failedRegisterOnTapCharaAction != null)
				{
					listener.OnTapAction = failedRegisterOnTapCharaAction;
					failedRegisterOnTapCharaAction = null;
					break;
				}
			}
			doSetupAvatarOnReady_ = null;
		}

		public void ChangeIdleMotion(IdleMotionType type)
		{
			if (this.avatar == null) { return; }
			// Skips the trigger when the motion is already current, so repeated calls do not fire
			// it again.
			if (currentMotion == type) { return; }

			avatar.AnimationTrigger(TypeToStateName(type));
			currentMotion = type;
		}

		public void SetClearColor()
		{
			if (this.avatar == null) { return; }
			avatar.SetFixedAlpha(0);
		}

		public void Fadein()
		{
			if (this.avatar == null) { return; }
			avatar.StartFadeIn();
		}

		/// <summary>
		/// Player, Sub1 and Sub2 map to Home_Wait1 to Home_Wait3; None or any other value falls
		/// back to Equip.
		/// </summary>
		string TypeToStateName(IdleMotionType type)
		{
			switch (type)
			{
				case IdleMotionType.Player:
					return "Home_Wait1";
				case IdleMotionType.Sub1:
					return "Home_Wait2";
				case IdleMotionType.Sub2:
					return "Home_Wait3";
			}
			return "Equip";
		}

		public void CreateAttachPoint()
		{
			if (baseOffset == null)
			{
				GameObject attachPoint = new GameObject("baseAttachPoint (script)");
				EarthUtil.SetGameObjectParent(attachPoint.transform, rootTrans);
				baseOffset = attachPoint.transform;
			}
		}

		public void CreateShadow()
		{
			SetShadow();
		}

		public void AddEventListener()
		{
			if (listener != null || avatarObject == null) { return; }

			if (avatarCollider == null) { return; }
			listener = HomeCharaEventListener.AddComponent(avatarCollider.gameObject, this);
		}

		Action<int> failedRegisterOnTapCharaAction = null;

		/// <summary>
		/// The action is always stored, and the ready coroutine assigns it to the listener once
		/// both the listener and the collider exist.
		/// </summary>
		public void SetTapAction(Action<int> onTapCharaAction)
		{
			if (listener != null)
			{
				listener.OnTapAction = onTapCharaAction;
			}
			this.failedRegisterOnTapCharaAction = onTapCharaAction;
		}

		public void SetupFemaleSpecialEquip()
		{
			if (this.avatar == null) { return; }
			if (this.isMale) { return; }
			avatar.RightHandEquipBowRotation(84, 96, 105);	//女子のみ、弓を外すので、その角度調整
		}

		public bool CheckDirty
		{
			get { return true; }
		}

		public void Dispose()
		{
			// The coroutine is stopped first so it does not run against the avatar fields nulled
			// below.
			StopWaitAvatarOnReady();

			destroyShadow();
			destroyEventListener();
			destroyAttachPoint();

			this.avatarObject = null;
			this.rootTrans = null;
			this.baseOffset = null;
			this.avatar = null;

			// The collider belongs to the avatar, so it is only disabled, not destroyed.
			if (this.avatarCollider != null)
			{
				avatarCollider.enabled = false;
			}
		}

		void StartCoroutine(IEnumerator coroutine)
		{
			controller.StartCoroutine(coroutine);
		}
		
		void StopCoroutine(IEnumerator coroutine)
		{
			controller.StopCoroutine(coroutine);
		}

		void SetShadow()
		{
			if (homeCamera == null) { return; }

			if (this.shadowModel != null) { return; }

			GameObject res = Resources.Load<GameObject>("Shadow/shadow_00");
			this.shadowModel = UnityEngine.Object.Instantiate(res) as GameObject;

			this.shadowModel.layer = this.avatarObject.layer;
			this.shadowModel.transform.parent = this.baseOffset;
			this.shadowModel.transform.localRotation = Quaternion.identity;

			SubShadow proc = this.shadowModel.AddComponent<SubShadow>();
			Transform followRenderCam = this.baseOffset;

			// The shadow's z scale comes from the kind table's shadowsize for kindId; an empty
			// kindId leaves it at 0.
			float sizey = 0.0f;
			if (!string.IsNullOrEmpty(kindId)) {
				sizey = SingletonMonoBehaviour<dbObjKind>.instance.Get(kindId).shadowsize;
			}
			Vector3 sc = new Vector3(1.0f, 1.0f, sizey);

			proc.Setup(followRenderCam, sc);
		}

		void destroyAttachPoint()
		{
			if (this.baseOffset != null)
			{
				UnityEngine.Object.Destroy(baseOffset.gameObject);
				baseOffset = null;
			}
		}

		void destroyEventListener()
		{
			if (this.listener != null)
			{
				UnityEngine.Object.Destroy(listener);
				listener = null;
			}
		}

		void destroyShadow()
		{
			if (this.shadowModel != null)
			{
				UnityEngine.Object.Destroy(shadowModel);
				shadowModel = null;
			}
		}

	}
}
