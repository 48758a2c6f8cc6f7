/// <summary>
/// entitySoundId.cs
/// </summary>
using MsgPack;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Maps a sound id to a sound filename. memo1 is the note used as the doc text of the generated
/// label constants.
/// </summary>
public class entitySoundId : ObjectBase {
	public string soundId;
	public bool play;
	public string memo1;
	public string filename;
	public float volume;

	/// <summary>
	/// Any non-zero play counts as true. memo1 is not set on this path, so it stays null, and
	/// volume is fixed at 1.0.
	/// </summary>
	public void SetFromRaw(cacheSoundId_raw raw)
	{
		soundId = raw.soundId;
		play = (raw.play != 0) ? true : false;
		filename = raw.filename;
		volume = 1.0f;	// 仕様にはないが使ってもらう.
	}
}
/// <summary>
///  dbSoundId.cs
/// </summary>
public class dbSoundId : SingletonMonoBehaviour<dbSoundId> {
	//////////////////////////////////////////////////////////
	//
	// キャッシュされた全アイテム一覧
	//
	//////////////////////////////////////////////////////////
	private Dictionary<string, entitySoundId> m_cache = new Dictionary<string, entitySoundId>();
	/// <summary>
	/// Exposes the live dictionary, so changes made by callers go straight into the cache.
	/// </summary>
	public Dictionary<string, entitySoundId> m_dict { get { return m_cache; } }
	
	// 初期化が行われたか?
	public bool isInitialized	{ get; private set; }


	//-----------------------------------------------------
	// ラベル列挙スクリプトを出力する機能

	[ContextMenu( "Output LabelScript" )]
	void test()
	{
		// Runs from the component's context menu in the Unity editor. It builds a header, then
		// appends one generated class each for the BGM, JINGLE and SE kinds.
		string result_script = 
			"//---------------------------------------------\n"+
			"//	以下のラベル列挙は機械的に出力されたスクリプトです。\n"+
			"//	出力はdbSoundId.csで行っています。\n"+
			"//---------------------------------------------\n"
			;

		result_script += CreateLabelScriptFromKind( eSOUNDKIND.BGM, "eBGM" );
		result_script += CreateLabelScriptFromKind( eSOUNDKIND.JINGLE, "eJINGLE" );
		result_script += CreateLabelScriptFromKind( eSOUNDKIND.SE, "eSE" );

	}

	/// <summary>
	/// Emits one const string per sound id whose filename resolves in dbSound to the given kind.
	/// dbSound must already be loaded, and ids whose file is unknown are skipped. The output
	/// follows the dictionary's enumeration order.
	/// </summary>
	private string CreateLabelScriptFromKind( eSOUNDKIND kind, string classname )
	{
		// The doubled braces are string.Format escapes for single literal braces. {0} takes the
		// class name and {1} takes the collected fields.
		string classtemplate =
			"public class {0}\n"+
			"{{\n"+
			"{1}\n" +
			"}}\n"
			;

		// {0} is the sound id, used as both the constant's name and its value, and {1} is memo1.
		// An id "A" with memo "b" yields a field named A with the value "A" and the summary text
		// b.
		string dattemplate = "\t///<summary><para>{1}</para></summary>\n\tpublic const string {0} = \"{0}\";\n"
			;

		string classresult = string.Empty;

		var soundIds = m_dict;
		if (soundIds != null)
		{
			foreach( var soundIdkv in soundIds )
			{
				entitySound entity = SingletonMonoBehaviour<dbSound>.instance.Get(soundIdkv.Value.filename);
				if (entity != null && entity.kind == kind)
				{
					// A null memo1, as left by the MessagePack path, formats as an empty summary.
					classresult += string.Format( dattemplate, soundIdkv.Key, soundIdkv.Value.memo1 );
				}
			}
		}

		classresult = string.Format( classtemplate, classname, classresult );

		return classresult;
	}	
	//-----------------------------------------------------

	public void Clear()
	{
		m_cache.Clear();
	}

	protected override void Awake()
	{
		base.Awake();
		Clear();
	}

	public void Add(entitySoundId entity)
	{
		// Keyed by soundId, and the first entry wins. Later duplicates are dropped.
		if (!m_cache.ContainsKey(entity.soundId)) {
			m_cache.Add(entity.soundId, entity);
		}
	}

	//データ(json)をAddする
	private void AddFromJson(string text)
	{
		IList json = (IList)MiniJSON.Json.Deserialize(text);

		int count = json.Count;

		for (int i = 0; i < count; i++)
		{
			Dictionary<string, object> dict = json[i] as Dictionary<string, object>;

			entitySoundId entity = new entitySoundId();
			
			entity.soundId	= dbUtil.GetString(dict, "soundId", string.Empty);
			// Only a value of exactly 1 counts as true here, while SetFromRaw treats any non-zero
			// as true. For example, play 2 gives false from JSON but true from MessagePack. A
			// missing key gives true.
			entity.play		= (dbUtil.GetInt(dict, "play", 1) == 1 ) ? true : false;
			entity.memo1	= dbUtil.GetString(dict, "memo1", string.Empty);
			entity.filename	= dbUtil.GetString(dict, "filename", string.Empty);
			entity.volume	= dbUtil.GetFloat(dict, "volume", 1f);

			Add(entity);
		}
	}

	//////////////////////////////////////////////////////
	//キャッシュからエンティティ情報の取り出し
	public bool LoadCache(string filename)
	{
		// Clears before checking the file, so a missing file empties the table and leaves
		// isInitialized unchanged.
		Clear();

		string filepath = ExternalUtil.CreateFullpath(filename, eLOAD_PATH.COMMON, false);

		TextReader file = new TextReader(filepath, filename);

		if (file.Exist())
		{
			AddFromJson(file.text);

			isInitialized	= true;
			return true;
		}

		return false;
	}

	////////////////////////////////////////////////////////
	private void AddFromMsgPack(byte[] bytes)
	{
		ObjectPacker packer = new ObjectPacker();
			
		cacheSoundId_raw[] items = packer.Unpack<cacheSoundId_raw[]>(bytes);

		int count = items.Length;

		for (int i = 0; i < count; i++)
		{
			entitySoundId entity= new entitySoundId();
			
			entity.SetFromRaw(items[i]);

			Add(entity);
		}
	}

	public bool LoadMessagePack(string filename)
	{
		CacheReader file = new CacheReader();
		file.Initialize(filename, eLOAD_PATH.COMMON, true);

		if (file.Exist())
		{
			//既存データを削除
			Clear();

			// This path clears only once the file is found, so a missing file keeps the previous
			// entries.
			AddFromMsgPack(file.GetAllBytes());

			file.Terminate();

			isInitialized	= true;
			return true;
		}
		file.Terminate();

		return false;
	}
	//--------------------------------------------------------------
	//	getArea

	//////////////////////////////////////////////////
	//idからエンティティの取得
	public entitySoundId Get(string soundId)
	{
		entitySoundId entity;
		// Returns null for an unknown soundId.
		if (m_cache.ContainsKey(soundId)) {
			entity = m_cache[soundId];
		}
		else {
			entity = null;
		}
		return entity;
	}
}
