/// <summary>
/// Keeps a reference-counted cache of avatar face sprites, with a singleton manager that owns one
/// cache. Add first looks for an entry whose stored desc matches on type, colours, hair, face, sex
/// and capture equipment slots. On a match it raises the entry's count; otherwise it renders a face
/// texture into a new dynamic sprite. Each Remove releases one reference, and the sprite is
/// destroyed once the count reaches zero. An empty list is reset to null, and the manager drops its
/// cache the same way whenever Count is zero.
/// </summary>
public class euiAvatarSpriteList
{
	class AvatarSprite
	{
		public AvatarBase.DESC desc;
		public UnityEngine.Sprite sprite;
		public int count;

		public bool EqualsFaceImage(AvatarBase.DESC _desc)
		{
			// The stored desc is a copy of the caller's, so an entry added with initialCapture set
			// never matches. Every Add of such a desc creates a new entry, and Remove(desc) cannot
			// find it.
			if (desc.initialCapture) return false;
			if (_desc.type      != desc.type)      return false;
			if (_desc.skinColor != desc.skinColor) return false;
			if (_desc.hairColor != desc.hairColor) return false;
			if (_desc.eyeColor  != desc.eyeColor)  return false;
			if (_desc._ihair    != desc._ihair)    return false;
			if (_desc._iface    != desc._iface)    return false;
			if (_desc.sex       != desc.sex)       return false;
			// Only slots 6 down to 0 that IsCaptureEquipment accepts are compared. Avatars
			// differing only in other equipment share one sprite.
			for (var i = 6; i >= 0; i--)
			{
				var slot = (eEQUIPMENT_SLOT)i;
				if (entityMember.IsCaptureEquipment(slot))
				{
					if (_desc.GetEquipmentItemId(slot) != desc.GetEquipmentItemId(slot)) return false;
				}
			}

			return true;
		}

		public void CopyDesc(AvatarBase.DESC _desc)
		{
			desc = _desc.Duplicate();
			// Non-capture slots in the stored desc are set to the none item id, so only equipment
			// that appears in the face image stays in the key.
			for (var i = 6; i >= 0; i--)
			{
				var slot = (eEQUIPMENT_SLOT)i;
				if (!entityMember.IsCaptureEquipment(slot))
				{
					desc.SetEquipmentItemId(slot, Earth.Equip.GetNoneId(slot));
				}
			}
		}
	};

	System.Collections.Generic.List<AvatarSprite> m_list = null;

	public euiAvatarSpriteList()
	{
	}

	public UnityEngine.Sprite Get(AvatarBase.DESC desc)
	{
		AvatarSprite avaSpr = GetAvatarSprite(desc);
		return avaSpr != null ? avaSpr.sprite : null;
	}

	AvatarSprite GetAvatarSprite(AvatarBase.DESC desc)
	{
		if (m_list != null)
		{
			// The search runs from the end, so the newest matching entry wins.
			for (var i = m_list.Count - 1; i >= 0; i--)
			{
				var avaSpr = m_list[i];
				if (avaSpr.EqualsFaceImage(desc))
				{
					return avaSpr;
				}
			}
		}
		return null;
	}

	public UnityEngine.Sprite Add(AvatarBase.DESC desc)
	{
		AvatarSprite avaSpr = GetAvatarSprite(desc);
		if (avaSpr == null)
		{
			avaSpr = new AvatarSprite();
			avaSpr.CopyDesc(desc);
			// Create is given the caller's full desc, not the trimmed copy.
			avaSpr.sprite = Create(desc);
			avaSpr.count = 1;

			if (m_list == null)
			{
				m_list = new System.Collections.Generic.List<AvatarSprite>();
			}
			m_list.Add(avaSpr);
		}
		else
		{
			avaSpr.count++;
		}

		// A null sprite means Create failed. RemoveAt drops any entry whose sprite is null,
		// whatever its count, so the new entry is gone at once.
		if (avaSpr.sprite == null)
		{
			// 作れないので取り除いとく（無駄なリトライは行わない）
			Remove(avaSpr.desc);
			return null;
		}

		return avaSpr.sprite;
	}

	public void Remove(AvatarBase.DESC desc)
	{
		if (m_list != null)
		{
			for (var i = m_list.Count - 1; i >= 0; i--)
			{
				AvatarSprite avaSpr = m_list[i];
				if (avaSpr.EqualsFaceImage(desc))
				{
					RemoveAt(i, avaSpr);
					// Only one matching entry gives up one reference per call.
					break;
				}
			}
		}
	}

	public void Remove(UnityEngine.Sprite spr)
	{
		if (m_list != null && spr != null)
		{
			for (var i = m_list.Count - 1; i >= 0; i--)
			{
				AvatarSprite avaSpr = m_list[i];
				if (avaSpr.sprite == spr)
				{
					RemoveAt(i, avaSpr);
					break;
				}
			}
		}
	}

	/// <summary>
	/// When avaSpr is not passed it is read from index i. An out-of-range index changes nothing,
	/// but the empty-list reset below still runs.
	/// </summary>
	void RemoveAt(int i, AvatarSprite avaSpr = null)
	{
		if (m_list != null)
		{
			if (0 <= i && i < m_list.Count)
			{
				if (avaSpr == null)
				{
					avaSpr = m_list[i];
				}
				if (avaSpr != null)
				{
					avaSpr.count--;
					// Example: a desc added twice has count 2. The first Remove leaves count 1 and
					// keeps the sprite; the second destroys the sprite and removes the entry.
					if (avaSpr.count <= 0 || avaSpr.sprite == null)
					{
						Destroy(avaSpr);
						m_list.RemoveAt(i);
					}
				}
			}

			if (m_list.Count == 0)
			{
				m_list = null;
			}
		}
	}

	public void Clear()
	{
		if (m_list != null)
		{
			// Clear destroys every sprite whatever its count.
			for (var i = m_list.Count - 1; i >= 0; i--)
			{
				Destroy(m_list[i]);
			}
			m_list.Clear();
			m_list = null;
		}
	}

	public int Count { get { return m_list != null ? m_list.Count : 0; } }

	public void UpdateSprite()
	{
		if (m_list != null)
		{
			for (var i = m_list.Count - 1; i >= 0; i--)
			{
				AvatarSprite avaSpr = m_list[i];
				// Each live entry is recaptured from its stored desc into its existing texture, so
				// the sprite objects themselves stay the same.
				if (avaSpr.sprite != null)
				{
					if (AvatarUtil.CanCreateAvatarInfo(avaSpr.desc))
					{
						AvatarBase.AvatarInfo ava = AvatarUtil.CreateAvatarInfo(avaSpr.desc);
						SingletonMonoBehaviour<uiCameraMng>.instance.StartCaptureAvatar(avaSpr.sprite.texture, ava);
					}
				}
			}
		}
	}

	UnityEngine.Sprite Create(AvatarBase.DESC desc)
	{
		if (AvatarUtil.CanCreateAvatarInfo(desc))
		{
			var ava = AvatarUtil.CreateAvatarInfo(desc);
			var tex = SingletonMonoBehaviour<AvatarMng>.instance.CreateFaceTexture(ava);
			var resPath = "[a]AvatarSprite";
			return SingletonMonoBehaviour<nguiSpriteMng>.instance.CreateDynamicSprite(tex, resPath);
		}
		return null;
	}

	void Destroy(AvatarSprite avaSpr)
	{
		// A missing camera or sprite manager singleton skips just that step. Setting sprite to
		// null afterwards lets RemoveAt treat the entry as dead.
		if (avaSpr != null && avaSpr.sprite != null)
		{
			if (SingletonMonoBehaviour<uiCameraMng>.IsInstance())
			{
				// Dynamic Avatarの描画をOFFにする
				SingletonMonoBehaviour<uiCameraMng>.instance.StopCaptureAvatar(avaSpr.sprite.texture);
			}
			if (SingletonMonoBehaviour<nguiSpriteMng>.IsInstance())
			{
				SingletonMonoBehaviour<nguiSpriteMng>.instance.DestroyDynamicSprite(avaSpr.sprite);
			}
			avaSpr.sprite = null;
		}
	}
}

public class euiAvatarSpriteMng : SingletonMonoBehaviour<euiAvatarSpriteMng>
{
	euiAvatarSpriteList m_avatarSprites = null;

	public override void OnDestroy()
	{
		// Sprites are destroyed here even if callers still hold references to them.
		UnloadAll();
		base.OnDestroy();
	}

	public UnityEngine.Sprite Get(AvatarBase.DESC desc)
	{
		return m_avatarSprites != null ? m_avatarSprites.Get(desc) : null;
	}

	public UnityEngine.Sprite Load(AvatarBase.DESC desc)
	{
		if (m_avatarSprites == null)
		{
			m_avatarSprites = new euiAvatarSpriteList();
		}
		var spr = m_avatarSprites.Add(desc);
		// Add removes a failed entry, so a cache created just above can already be empty.
		if (m_avatarSprites.Count == 0)
		{
			m_avatarSprites = null;
		}
		return spr;
	}

	public void Unload(AvatarBase.DESC desc)
	{
		if (m_avatarSprites != null)
		{
			m_avatarSprites.Remove(desc);
			if (m_avatarSprites.Count == 0)
			{
				m_avatarSprites = null;
			}
		}
	}

	public void Unload(UnityEngine.Sprite spr)
	{
		if (m_avatarSprites != null && spr != null)
		{
			m_avatarSprites.Remove(spr);
			if (m_avatarSprites.Count == 0)
			{
				m_avatarSprites = null;
			}
		}
	}

	public void UnloadAll()
	{
		if (m_avatarSprites != null)
		{
			m_avatarSprites.Clear();
			m_avatarSprites = null;
		}
	}
}
