/*
 * Keeps up to four avatar models matched to one party's members. Setup, SetDirty and the scene
 * hooks of ResetableUtil mark slots dirty, and Update rebuilds each dirty slot from its member's
 * avatar description.
 */
using UnityEngine;


/// <summary>
/// `アバター` をフィールド内と同等に表示するクラス.
/// </summary>
public class dispAvatar : SingletonMonoBehaviour<dispAvatar>
{
	// パーティの番号.
	private int m_partynum;

	/// <summary>
	/// `アバター` をフィールド内と同等に表示するための情報設定.
	/// </summary>
	/// <param name="partynum"></param>
	public void Setup(int partynum)
	{
		m_partynum = partynum;

		m_dirty[0] = m_dirty[1] = m_dirty[2] = m_dirty[3] = true;
	}

	/// <summary>
	/// One flag per avatar slot 0-3, static so SetDirty and ResetableUtil can raise them without an
	/// instance.
	/// </summary>
	static bool[] m_dirty = new bool[] { true, true, true, true };
	public static void SetDirty()
	{
		m_dirty[0] = m_dirty[1] = m_dirty[2] = m_dirty[3] = true;
	}

	public static void SetDirty(int i)
	{
		// Indices outside 0-3 are ignored rather than throwing.
		if(i < 0 || m_dirty.Length-1 < i) {
			return;
		}
		m_dirty[i] = true;
	}

	public void Update()
	{
		if(!SingletonMonoBehaviour<AvatarMng>.instance.m_isLoadedResourceCore) {
			return;
		}
		if(SingletonMonoBehaviour<nguiMng>.instance.IsActiveScene<euiCharaMake>()) {
			return;
        }

		for(int i=0;i<4;++i) {
			if(m_dirty[i]) {
				// Slot i maps to member index i+1, so slot 0 reads member 1.
				int memberindex		= i+1;
				int partynum		= m_partynum;

				AvatarModel modelAvatar = SingletonMonoBehaviour<AvatarMng>.instance.GetAvatar(i);
				// A slot whose model is busy or not ready, or whose member is missing, keeps its
				// flag and is retried next frame.
				if(modelAvatar.IsReady() && !modelAvatar.IsProcessing()) {
					entityMember member = SingletonMonoBehaviour<dbMember>.instance.GetMember(partynum, memberindex);
					if(null == member) {
						continue;
					}
					AvatarBase.AvatarInfo info = AvatarUtil.CreateAvatarInfo(member.avatarDesc);

					// Rebuilds only when the description differs, so repeated dirty marks start no
					// new build.
					if(!modelAvatar.IsSameAvatarInfo(info)) {
						modelAvatar.SetAvatarInfo(info);
						modelAvatar.StartCreate();
					}
					m_dirty[i] = false;
				}
			}
		}
	}

	/// <summary>
	/// シーンの開始・終了時に `アバター` の再設定を要求するユーティリティ.
	/// </summary>
	public class ResetableUtil : Resetable
	{
		public override void OnStartScene_Impl()
		{
			dispAvatar.m_dirty[0] = dispAvatar.m_dirty[1] = dispAvatar.m_dirty[2] = dispAvatar.m_dirty[3] = true;
		}

		public override void OnEndScene_Impl()
		{
			dispAvatar.m_dirty[0] = dispAvatar.m_dirty[1] = dispAvatar.m_dirty[2] = dispAvatar.m_dirty[3] = true;
		}
	}
}
