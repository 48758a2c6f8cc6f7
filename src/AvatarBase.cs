/*
 * Base for avatar components: it holds the ready and processing flags and a load priority, and
 * gets a separate loader object from AvatarMng on first use to run load coroutines, returning it
 * on destroy. DESC records an avatar's look and equipment IDs per slot, and AvatarInfo holds the
 * bundle name, material index and visibility per part. The texture helpers make writable RGBA32
 * copies of equipment textures and merge head, upper and lower into one.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// アバターモデルの基底クラス
/// AvatarModel(パーティのアバター)とAvatarEquipmentPart(装備単体の表示)が共有する、
/// 読み込み状態(準備完了/処理中)、読み込み優先度、読み込み用コルーチンの実行オブジェクトを持つ。
/// </summary>
public class AvatarBase : MonoBehaviour
{
	/// <summary>
	/// アバター再生に必要なデータ(サーバー、マスターから作られる見た目の記述)
	/// 装備は eEQUIPMENT_SLOT の順(メイン、サブ、頭、上、下、飾り1、飾り2)に並ぶアイテムID。
	/// </summary>
	public class DESC
	{
		public string	type;				// 素体(plb_0000 / plg_0000)
		public int		sex;				// 性別(1:男性)
		public int		skinColor;			// 肌の色
		public int		hairColor;			// 髪の色
		public int		eyeColor;			// 目の色
		public int		_ihair;				// 髪型番号
		public int		_iface;				// 顔番号
		public bool		initialCapture;		// 初期キャプチャ用(顔画像を共有しない)
		private string[] m_equipments;		// 装備アイテムID

		public DESC(string type, int sex, int skinColor, int hairColor, int eyeColor, int hair, int face, string[] equipments, bool initialCapture)
		{
			this.type			= type;
			this.sex			= sex;
			this.skinColor		= skinColor;
			this.hairColor		= hairColor;
			this.eyeColor		= eyeColor;
			this._ihair			= hair;
			this._iface			= face;
			// The array is cloned, so SetEquipmentItemId on this DESC never changes the caller's
			// array. Null becomes empty, giving equipCount 0 and null for every slot.
			this.m_equipments	= (equipments != null) ? (string[])equipments.Clone() : new string[0];
			this.initialCapture	= initialCapture;
		}

		/// <summary>
		/// These alias _ihair and _iface, so setting hair also changes the _hair model name.
		/// </summary>
		public int hair { get { return _ihair; } set { _ihair = value; } }
		public int face { get { return _iface; } set { _iface = value; } }

		/// <summary>
		/// 髪のモデル名。素体名と髪型番号から作る(例: plb_0000 の 3 番 → plb_0000_03)
		/// </summary>
		public string _hair { get { return type + "_" + _ihair.ToString("00"); } }

		/// <summary>
		/// 顔のモデル名。素体名と顔番号から作る(例: plg_0000 の 1 番 → plg_0000_01)
		/// </summary>
		public string _face { get { return type + "_" + _iface.ToString("00"); } }

		public int equipCount { get { return m_equipments.Length; } }

		/// <summary>
		/// スロットの装備アイテムID。範囲外のスロットは null
		/// </summary>
		public string GetEquipmentItemId(eEQUIPMENT_SLOT slot)
		{
			int i = (int)slot;
			// Guards the slot index; with five IDs, any slot index from 5 up returns null.
			if (i < 0 || m_equipments.Length <= i)
			{
				return null;
			}
			return m_equipments[i];
		}

		/// <summary>
		/// スロットの装備アイテムIDを差し替える。範囲外のスロットは無視
		/// </summary>
		public void SetEquipmentItemId(eEQUIPMENT_SLOT slot, string itemId)
		{
			int i = (int)slot;
			if (i < 0 || m_equipments.Length <= i)
			{
				return;
			}
			m_equipments[i] = itemId;
		}

		public DESC Duplicate()
		{
			// Going through the constructor gives the copy its own clone of the equipment array.
			return new DESC(type, sex, skinColor, hairColor, eyeColor, _ihair, _iface, m_equipments, initialCapture);
		}
	}

	/// <summary>
	/// モデルを組み立てるための情報(各部位のアセットバンドル名)
	/// AvatarUtil.CreateAvatarInfo が DESC と装備マスターから作る。
	/// </summary>
	public struct AvatarInfo
	{
		/// <summary>
		/// 部位ひとつ分のモデル情報
		/// </summary>
		public struct ModelInfo
		{
			public string	type;		// モデル名(アセットバンドル名)
			public int		matIdx;		// マテリアル(色)番号
			public bool		visible;	// 結合メッシュに含めるか

			public ModelInfo(string type, int matIdx, bool visible)
			{
				this.type		= type;
				this.matIdx		= matIdx;
				this.visible	= visible;
			}
		}

		public bool			initialCapture;
		public string		type;			// 素体(plb_0000 / plg_0000)
		public int			sex;
		public int			skinColor;
		public int			hairColor;
		public int			eyeColor;
		public ModelInfo	hair;
		public ModelInfo	face;
		public ModelInfo	head;
		public ModelInfo	upper;
		public ModelInfo	lower;
		public ModelInfo	weapon;
		public ModelInfo	shield;
		public ModelInfo[]	accessory;		// 飾り1、飾り2

		public AvatarInfo(bool initialCapture, string type, int sex, int skinColor, int hairColor, int eyeColor,
			ModelInfo hair, ModelInfo face, ModelInfo head, ModelInfo upper, ModelInfo lower,
			ModelInfo weapon, ModelInfo shield, ModelInfo accessory1, ModelInfo accessory2)
		{
			this.initialCapture	= initialCapture;
			this.type			= type;
			this.sex			= sex;
			this.skinColor		= skinColor;
			this.hairColor		= hairColor;
			this.eyeColor		= eyeColor;
			this.hair			= hair;
			this.face			= face;
			this.head			= head;
			this.upper			= upper;
			this.lower			= lower;
			this.weapon			= weapon;
			this.shield			= shield;
			// Always two accessories; GetAccessoryBundleName with n outside 0 and 1 throws
			// IndexOutOfRangeException.
			this.accessory		= new ModelInfo[2] { accessory1, accessory2 };
		}

		public string GetHairBundleName()				{ return hair.type; }
		public string GetFaceBundleName()				{ return face.type; }
		public string GetHeadBundleName()				{ return head.type; }
		public string GetUpperBundleName()				{ return upper.type; }
		public string GetLowerBundleName()				{ return lower.type; }
		public string GetWeaponBundleName()				{ return weapon.type; }
		public string GetShieldBundleName()				{ return shield.type; }
		public string GetAccessoryBundleName(int n)		{ return accessory[n].type; }
	}

	protected bool	m_ready;			// 準備完了
	protected bool	m_processing;		// 生成処理中
	/// <summary>
	/// Lower loads first; 40 is the default until SetLoadPriority.
	/// </summary>
	protected int	m_priority = 40;	// 読み込み優先度(小さいほど先)

	private AvatarLoadObj m_loadObj;

	/// <summary>
	/// 読み込みコルーチンを動かすオブジェクト
	/// アバター本体が非アクティブでも読み込みが止まらないよう、AvatarMng が作る別オブジェクトで動かす。
	/// StopAllCoroutines で読み込みだけを止められる。
	/// </summary>
	protected AvatarLoadObj LoadObj
	{
		get
		{
			// Created on first access, which needs an AvatarMng instance. An AvatarLoadObj already
			// on the created object is reused, otherwise one is added.
			if (m_loadObj == null)
			{
				GameObject loadGameObject = SingletonMonoBehaviour<AvatarMng>.instance.CreateLoadObj();
				m_loadObj = loadGameObject.GetComponent<AvatarLoadObj>();
				if (m_loadObj == null)
				{
					m_loadObj = loadGameObject.AddComponent<AvatarLoadObj>();
				}
			}
			return m_loadObj;
		}
	}

	public bool IsReady()
	{
		return m_ready;
	}

	public bool IsProcessing()
	{
		return m_processing;
	}

	public void SetLoadPriority(int priority)
	{
		m_priority = priority;
	}

	public Transform GetTransform()
	{
		return transform;
	}

	/// <summary>
	/// 読み込み失敗。処理中を解除し、準備完了にはしない
	/// </summary>
	protected void OnError()
	{
		Debug.LogWarning("AvatarBase: load error " + name);
		m_processing = false;
		m_ready = false;
	}

	protected virtual void OnDestroy()
	{
		// Coroutines stop first; the object goes back to AvatarMng only if the manager still
		// exists, and the reference is dropped either way.
		if (m_loadObj != null)
		{
			m_loadObj.StopAllCoroutines();
			if (SingletonMonoBehaviour<AvatarMng>.IsInstance())
			{
				SingletonMonoBehaviour<AvatarMng>.instance.DeleteLoadObj(m_loadObj.gameObject);
			}
			m_loadObj = null;
		}
	}

	/// <summary>
	/// 装備テクスチャの複製。元のテクスチャは共有アセットなので、書き換え用に別のテクスチャを作る
	/// </summary>
	protected Texture2D EquipmentTextureCopy(Texture2D src)
	{
		if (src == null)
		{
			return null;
		}
		// The copy is RGBA32 without mipmaps; wrap mode is forced to Repeat while the name and
		// filter mode come from the source.
		Texture2D t = new Texture2D(src.width, src.height, TextureFormat.RGBA32, false);
		t.SetPixels32(src.GetPixels32());
		t.Apply(false, false);
		t.name = src.name;
		t.wrapMode = TextureWrapMode.Repeat;
		t.filterMode = src.filterMode;
		return t;
	}

	/// <summary>
	/// 頭、上、下の装備テクスチャを1枚に合成する
	/// 各部位は同じ配置のテクスチャの別々の領域を使うので、透明でない画素を重ねれば1枚で全部位を描ける。
	/// 大きさは最初にある部位のテクスチャに合わせる。どれも無ければ null。
	/// </summary>
	protected Texture2D EquipmentTextureComposit(string id, Texture2D head, Texture2D upper, Texture2D lower)
	{
		Texture2D[] parts = new Texture2D[3] { head, upper, lower };
		Texture2D first = null;
		for (int i = 0; i < parts.Length; ++i)
		{
			// Size comes from the first non-null texture in head, upper, lower order.
			if (parts[i] != null) { first = parts[i]; break; }
		}
		if (first == null)
		{
			return null;
		}

		int w = first.width;
		int h = first.height;
		Color32[] dest = new Color32[w * h];
		for (int i = 0; i < parts.Length; ++i)
		{
			Texture2D src = parts[i];
			if (src == null) { continue; }
			// Same-size parts are copied pixel for pixel; others are sampled bilinearly at pixel
			// centres, so with w = 256, x = 0 samples u = 0.5/256.
			bool sameSize = (src.width == w && src.height == h);
			Color32[] pixels = sameSize ? src.GetPixels32() : null;
			for (int y = 0; y < h; ++y)
			{
				for (int x = 0; x < w; ++x)
				{
					Color32 c = sameSize ? pixels[y * w + x] : (Color32)src.GetPixelBilinear((x + 0.5f) / w, (y + 0.5f) / h);
					// Later parts overwrite earlier ones wherever alpha is non-zero, so lower wins
					// over upper over head; pixels no part covers stay transparent black.
					if (c.a != 0)
					{
						dest[y * w + x] = c;
					}
				}
			}
		}

		Texture2D t = new Texture2D(w, h, TextureFormat.RGBA32, false);
		t.SetPixels32(dest);
		t.Apply(false, false);
		t.name = id;
		return t;
	}
}
