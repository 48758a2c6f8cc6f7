//
// デフォルトで有効になります。
// 機能を無効化したくなったらコメントアウトしてください
//
#define		USE_DYNAMIC_FONT_TEXT_CACHE

using System.Diagnostics;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Earth.Util.DynamicFontTextCacheInternal
{
	/// <summary>
	/// Holds one hidden TextMesh whose text is the set of distinct characters collected so far.
	/// rawText is the authoritative copy, and isDirty marks that the mesh lags behind it.
	/// </summary>
	public class Cache : System.IDisposable
	{
		public	TextMesh	tmpMesh;
		public	StringBuilder	rawText;
		public	bool		isDirty;

		public Cache(GameObject target, Font font, int size, string text)
		{
			tmpMesh = NGUITools.AddMissingComponent<TextMesh>(target);
			tmpMesh.renderer.enabled = false;	// メッシュ描画の更新は行いたくないのでfalse
			tmpMesh.font = font;
			tmpMesh.fontSize = size;
			tmpMesh.richText = false;
			tmpMesh.text = text;

			// 生文字列を取得したいので別途管理
			rawText = new StringBuilder(text);
			isDirty = false;
		}

		public void Append(string baseText)
		{
			// nullは考えない。呼び出し側で正しく処理する

			string current = rawText.ToString();

			// 半分だけチェックすればあとは検索で済む
			int half = baseText.Length;
			// Characters are checked in pairs from both ends toward the middle. For length 5, half
			// is 2+1=3, pairing indexes 0/4, 1/3 and 2/2.
			half = (int)(half / 2) + (half % 2);

			// LastIndexOf用変数
			int last = baseText.Length - 1;

			// An empty string appends nothing but still marks the cache dirty.
			for (int i=0; i<half; i++) {
				if (current.IndexOf(baseText[i]) < 0) {	// Append
					rawText.Append(baseText[i]);
				}

				// Comparing the characters skips the back one when it equals the front one, which
				// also keeps the middle character of an odd length from being tested twice.
				if ((int)baseText[i] != (int)baseText[last] &&
				    current.LastIndexOf(baseText[last]) < 0) {	// Append
					rawText.Append(baseText[last]);
				}

				--last;
			}

			// 表示更新が必要になった
			isDirty = true;
		}

		public void Dispose()
		{
			if (tmpMesh != null) {
				tmpMesh.text = null;
				tmpMesh.font = null;
				tmpMesh = null;
			}

			if (rawText != null) {
				rawText.Length = 0;
				rawText = null;
			}

			isDirty = false;
		}

		public void UpdateText()
		{
			tmpMesh.text = rawText.ToString();
			isDirty = false;
		}
	}
}

public class DynamicFontTextCache : SingletonMonoBehaviour<DynamicFontTextCache>
{
	/// <summary>
	/// Keyed by MakeTableKey. updateTextCacheList holds the same Cache objects in creation order
	/// for the periodic flush.
	/// </summary>
	Dictionary<string, Earth.Util.DynamicFontTextCacheInternal.Cache>	textCacheTable;
	List<Earth.Util.DynamicFontTextCacheInternal.Cache>			updateTextCacheList;
	/// <summary>
	/// Frame of the last flush. Because it starts at 0, the first flush happens no earlier than
	/// frame 100.
	/// </summary>
	int updateFrameCount;

	void Start()
	{
		CreateCacheTable();
	}

	public override void OnDestroy()
	{
		ClearTextCache();

		base.OnDestroy();
	}

	// Update is called once per frame
	void Update ()
	{
		onUpdate();
	}

	/// <summary>
	/// ConditionalAttribute drops calls to these methods unless USE_DYNAMIC_FONT_TEXT_CACHE is
	/// defined where each call is compiled, so the #define above covers only calls inside this
	/// file.
	/// </summary>
	[Conditional("USE_DYNAMIC_FONT_TEXT_CACHE")]
	public void CacheText(Font font, int size, string text)
	{
		if(font == null)	return;

		// Re-enables the component and rebuilds the tables in case ClearTextCache set them to
		// null.
		CheckEnable();
		CreateCacheTable();

		Earth.Util.DynamicFontTextCacheInternal.Cache cache;
		string key = MakeTableKey(font, size);
		if(textCacheTable.TryGetValue(key, out cache))
		{
			// 既存のものを更新
			cache.Append(text);
		}
		else
		{
			// 新規作成
			GameObject target = new GameObject(key);
			// Layer 2 is Unity's built-in Ignore Raycast layer.
			target.layer = 2;
			uiUtil.SetParent(target.transform, this.transform);
			cache = new Earth.Util.DynamicFontTextCacheInternal.Cache(target, font, size, text);
			textCacheTable.Add(key, cache);
			updateTextCacheList.Add(cache);
		}
	}

	[Conditional("USE_DYNAMIC_FONT_TEXT_CACHE")]
	public void ClearTextCache()
	{
		if(updateTextCacheList != null)
		{
			for(int i=0; i<updateTextCacheList.Count; i++)
			{
				updateTextCacheList[i].Dispose();
			}
			updateTextCacheList.Clear();
		}

		foreach(Transform transform in this.transform)
		{
			// Unity defers Destroy to the end of the frame, so these children still exist until
			// then.
			GameObject.Destroy(transform.gameObject);
		}

		updateTextCacheList = null;
		textCacheTable = null;
	}

	[Conditional("USE_DYNAMIC_FONT_TEXT_CACHE")]
	public void CheckFontRebuildCall(Font font)
	{
	}

	[Conditional("USE_DYNAMIC_FONT_TEXT_CACHE")]
	private void CheckEnable()
	{
		enabled = true;
	}

	[Conditional("USE_DYNAMIC_FONT_TEXT_CACHE")]
	private void CreateCacheTable()
	{
		if(textCacheTable == null)
		{
			textCacheTable = new System.Collections.Generic.Dictionary<string, Earth.Util.DynamicFontTextCacheInternal.Cache>();
		}

		if(updateTextCacheList == null)
		{
			updateTextCacheList = new System.Collections.Generic.List<Earth.Util.DynamicFontTextCacheInternal.Cache>();
		}
	}

	private string MakeTableKey(Font font, int size)
	{
		// For example, a font named Arial at size 24 gives "Arial_24". Two fonts with the same
		// name share one entry.
		return new StringBuilder().Append(font.name).Append("_").Append(size).ToString();
	}

	[Conditional("USE_DYNAMIC_FONT_TEXT_CACHE")]
	private void onUpdate()
	{
		if(updateTextCacheList == null)	return;
		// Dirty caches are flushed at most once every 100 frames, so new characters reach the
		// TextMesh with up to that delay.
		if(Time.frameCount < (updateFrameCount + 100))	return;

		updateFrameCount = Time.frameCount;
		for(int i=0; i<updateTextCacheList.Count; i++)
		{
			if(updateTextCacheList[i].isDirty)
			{
				updateTextCacheList[i].UpdateText();
			}
		}
	}
}
