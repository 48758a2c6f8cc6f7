/*
 * Keeps the images a talk script asks for and shows one of them at a time on a single sprite. Load
 * records each name once and starts its sprite load. isLoaded reports whether every recorded name
 * has finished loading. Disp loads the image if needed, swaps the sprite and places it from the
 * stored SpriteSRT. Unload hides the sprite and frees every recorded name.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 会話中の画像表示フレーム
/// Lua(Glue.LoadImage/DispImage/UnloadImages/CloseImage)から使う。画像は先に Load で読み込んでおき、
/// Disp で表示する。表示位置は SpriteSRT(画面のどのポイントに合わせるかと、そこからの移動量)で決める。
/// </summary>
public class euiMsgImage : euiScene
{
	/// <summary>
	/// 画像の配置(拡大・回転・移動)
	/// </summary>
	public class SpriteSRT
	{
		public uiUtil.Point	point = uiUtil.Point.Center;	// 画像と画面の合わせるポイント
		public Vector3		scale = Vector3.one;
		public float		rotate;							// Z軸回転(度)
		public Vector3		translate;						// ポイントからの移動量

		public SpriteSRT Duplicate()
		{
			SpriteSRT srt = new SpriteSRT();
			srt.point = point;
			srt.scale = scale;
			srt.rotate = rotate;
			srt.translate = translate;
			return srt;
		}
	}

	// 読み込んだ画像
	List<string> m_images = new List<string>();

	// 表示用スプライト
	EarthUISprite m_sprite;

	// 現在の配置
	SpriteSRT m_spriteSRT = new SpriteSRT();

	public override int loadPriority { get { return 20; } }

	/// <summary>
	/// 現在の配置の複製(書き換えて Disp に渡す)
	/// </summary>
	public SpriteSRT spriteSRT { get { return m_spriteSRT.Duplicate(); } }

	/// <summary>
	/// 読み込んだ画像がすべて読み込み完了しているかどうか
	/// </summary>
	public bool isLoaded
	{
		get
		{
			// An empty image list counts as loaded.
			for (int i = 0; i < m_images.Count; ++i)
			{
				if (!IsLoadedSprite(m_images[i]))
				{
					return false;
				}
			}
			return true;
		}
	}

	protected override IEnumerator SceneMain()
	{
		isInit = true;
		yield break;
	}

	protected override void FinalizeScene()
	{
		Unload();
		if (m_sprite != null)
		{
			Object.Destroy(m_sprite.gameObject);
			m_sprite = null;
		}
	}

	/// <summary>
	/// 画像の読み込み(同じ画像は一度だけ)
	/// </summary>
	public void Load(string imageName)
	{
		// Names already in m_images are skipped, so LoadSprite runs once per name until Unload
		// clears the list.
		if (string.IsNullOrEmpty(imageName) || m_images.Contains(imageName))
		{
			return;
		}
		LoadSprite(imageName);
		m_images.Add(imageName);
	}

	/// <summary>
	/// 読み込んだ画像をすべて解放する。表示中の画像も消える
	/// </summary>
	public void Unload()
	{
		if (m_sprite != null)
		{
			uiUtil.SetActive(m_sprite.gameObject, false);
		}
		for (int i = m_images.Count - 1; 0 <= i; --i)
		{
			UnloadSprite(m_images[i]);
		}
		m_images.Clear();
	}

	/// <summary>
	/// 画像の表示。srt が null なら前回の配置のまま
	/// 読み込まれていない画像はここで読み込む。
	/// </summary>
	public void Disp(string imageName, SpriteSRT srt)
	{
		Load(imageName);

		if (srt != null)
		{
			// The given placement is copied, so later changes by the caller do not move the shown
			// image; a null srt keeps the last placement.
			m_spriteSRT = srt.Duplicate();
		}

		if (m_sprite == null)
		{
			// The sprite object is made on the first Disp and reused after that. If creation
			// fails, nothing is shown.
			m_sprite = CreateSpriteUI(gameObject, imageName);
		}
		else
		{
			SetSprite(m_sprite, imageName);
		}
		if (m_sprite == null)
		{
			return;
		}
		uiUtil.SetActive(m_sprite.gameObject, true);

		Transform t = m_sprite.transform;
		t.localScale = m_spriteSRT.scale;
		t.localRotation = Quaternion.Euler(0f, 0f, m_spriteSRT.rotate);
		// The image's chosen point is placed on the same screen point plus translate. For example,
		// Center with a translate of (0, 100, 0) puts the image centre 100 units from the screen
		// centre along y.
		uiUtil.FitToScreenPos(t, m_spriteSRT.point, uiUtil.GetScreenPos(m_spriteSRT.point) + m_spriteSRT.translate);

		Disp();
	}
}
