/*
 * Holds pending names and appearance descriptions for the player party slots and applies them.
 * SetInfo and GetInfo take one-based party orders, which GetIndex maps to array indices; the array
 * is allocated on the first store. Apply starts a coroutine that shows the loading view and writes
 * each stored member into the dbMember entity for that order. It then sends a character-change
 * request and waits for each reply. The loading view stays up for at least three seconds, then the
 * screen fades back and the object clears itself.
 */
using System;
using System.Collections;
using UnityEngine;

public class euiCharaMakeInfo
{
	public class Member
	{
		public string name;

		public AvatarBase.DESC desc;

		public Member(string name, AvatarBase.DESC desc)
		{
			this.name = name;
			this.desc = desc;
		}

		/// <summary>
		/// Only the name is cleared; desc keeps its value.
		/// </summary>
		public void Clear()
		{
			name = null;
		}
	}

	/// <summary>
	/// Minimum number of seconds the loading view stays on screen.
	/// </summary>
	private const float LoadingViewTimeMin = 3f;

	private Member[] m_members;

	private IEnumerator m_update;

	/// <summary>
	/// For example, order 1 gives index 0, while order 0 or any order above the maximum returns
	/// false with index -1.
	/// </summary>
	private bool GetIndex(int partyOrder, out int index)
	{
		if (1 <= partyOrder && partyOrder <= GAMEDEFINE.PARTY_PLAYER_MEMBER_MAX)
		{
			index = partyOrder - 1;
			return true;
		}
		index = -1;
		return false;
	}

	/// <summary>
	/// Out-of-range orders are ignored. A second call for the same order replaces the earlier
	/// member.
	/// </summary>
	public void SetInfo(int partyOrder, string name, AvatarBase.DESC desc)
	{
		int index;
		if (GetIndex(partyOrder, out index))
		{
			if (m_members == null)
			{
				m_members = new Member[GAMEDEFINE.PARTY_PLAYER_MEMBER_MAX];
			}
			m_members[index] = new Member(name, desc);
		}
	}

	public Member GetInfo(int partyOrder)
	{
		int index;
		return (m_members != null && GetIndex(partyOrder, out index)) ? m_members[index] : null;
	}

	public void Clear()
	{
		StopUpdate();
		if (m_members != null)
		{
			for (int i = 0; i < GAMEDEFINE.PARTY_PLAYER_MEMBER_MAX; i++)
			{
				if (m_members[i] != null)
				{
					m_members[i].Clear();
				}
				m_members[i] = null;
			}
		}
		m_members = null;
	}

	/// <summary>
	/// Any running apply is stopped first, so at most one runs at a time.
	/// </summary>
	public void Apply()
	{
		StopUpdate();
		m_update = Update();
		CoroutineMng.Start(m_update);
	}

	public void StopUpdate()
	{
		if (m_update != null)
		{
			CoroutineMng.Stop(m_update);
			m_update = null;
		}
	}

	public bool IsUpdate()
	{
		return m_update != null;
	}

	private IEnumerator Update()
	{
		yield return null;
		int prevRenderQueue = -1;
		// If the screen is already faded to black, its fade render queue is remembered so the fade
		// can be restored to it at the end.
		if (SingletonMonoBehaviour<nguiMng>.instance.IsFadeBlack())
		{
			SingletonMonoBehaviour<nguiMng>.instance.GetFadeRenderQueue(false, out prevRenderQueue);
		}
		// One less than the loading view's default render queue.
		int renderQueue = euiSceneRenderQueue.GetDefault<euiLoadingView>() - 1;
		SingletonMonoBehaviour<nguiMng>.instance.FadeTo(false, renderQueue, 0.75f, 0.375f);
		Earth.LoadingView.Disp(true);
		while (!Earth.LoadingView.IsLoaded())
		{
			yield return null;
		}
		DateTime startTime = DateTime.UtcNow;
		for (int order = 1; order <= GAMEDEFINE.PARTY_PLAYER_MEMBER_MAX; order++)
		{
			Member member = GetInfo(order);
			// Missing slots and slots without a database entity are skipped, and no request is
			// sent for them.
			if (member == null)
			{
				continue;
			}
			entityMember entity = SingletonMonoBehaviour<dbMember>.instance.GetMember(1, order);
			if (entity == null)
			{
				continue;
			}
			entity.avatarDesc = member.desc;
			entity.name = member.name;
			entity.UpdateFaceImage();
			CommData data = SingletonMonoBehaviour<SessionMng>.instance.ChangeCharacter(null, entity.characterId, (eSEX)member.desc.sex, member.desc.hair, member.desc.hairColor, member.desc.face, member.desc.skinColor, member.desc.eyeColor, member.name);
			// Requests run one after another: the next member waits until the previous request
			// stops connecting. The result of each request is not checked.
			while (data.IsConnecting())
			{
				yield return null;
			}
		}
		// For example, if the requests took 1.2 seconds, the coroutine waits 1.8 seconds more.
		float sec = (float)(DateTime.UtcNow - startTime).TotalSeconds;
		if (sec < 3f)
		{
			yield return new WaitForSeconds(3f - sec);
		}
		Earth.LoadingView.DispOff(true);
		if (0 <= prevRenderQueue)
		{
			SingletonMonoBehaviour<nguiMng>.instance.FadeTo(false, prevRenderQueue, 0.75f, 0.375f);
		}
		else
		{
			SingletonMonoBehaviour<nguiMng>.instance.FadeTo(false, renderQueue, 0f, 0.375f);
		}
		// Set to null before Clear, so Clear's StopUpdate does not stop this coroutine while it is
		// running. The members are then dropped, so each apply runs only once.
		m_update = null;
		Clear();
	}
}
