/*
 * Keeps a registry of UI resource loaders keyed by resource type plus file name, so a loader
 * already made for a pair can be found and shared instead of rebuilt. Every public method turns
 * the pair into one string key through GenerateKey, so lookups, adds and removals agree as long as
 * a loader's filename and resType stay unchanged while it is registered.
 */
using UnityEngine;
using System.Collections.Generic;

///////////////////////////////////////////////////////////////////////////////
/// <summary>
/// NGUI読み込みクラス
/// </summary>
public class nguiLoaderMng
{
    /////////////////////////////////////////////////
    /// クラスメンバ
    Dictionary<string, nguiLoaderBase> m_dict = new Dictionary<string, nguiLoaderBase>();


    /////////////////////////////////////////////////
	/// メソッド
	///

    /// <summary>
    /// クリアする
    /// </summary>
    public void Clear()
    {
        this.m_dict.Clear();
        return;
    }

    /// <summary>
    /// ローダーを探す
    /// </summary>
    public bool TryGet(string filename, eUIResType resType, out nguiLoaderBase loader)
    {
        string key = this.GenerateKey(filename, resType);

        if (this.m_dict.TryGetValue(key, out loader)) return true;
        
        loader = null;
        return false;
    }

    /// <summary>
    /// ロードリストを取得する
    /// </summary>
    public nguiLoaderBase[] GetList()
    {
        // Copies the values into a new array, a snapshot that later additions to or removals from
        // the dictionary do not change; an empty registry yields an empty array.
        nguiLoaderBase[] list = new nguiLoaderBase[this.m_dict.Count];

        Dictionary<string, nguiLoaderBase>.ValueCollection vals = this.m_dict.Values;
        int cnt = 0;
        foreach(nguiLoaderBase val in vals)
        {
            list[cnt++] = val;
        }

        vals = null;
        return list;
    }

    /// <summary>
    /// 追加する
    /// </summary>
    public void Add(nguiLoaderBase loader)
    {
        if (loader == null) return;

        string key = this.GenerateKey(loader.filename, loader.resType);
        // A loader whose key is already present is ignored, so the first loader registered for a
        // pair stays and Dictionary.Add never sees a duplicate key.
        if (this.IsContained(key)) return;

        this.m_dict.Add(key, loader);
        return;
    }

    /// <summary>
    /// 削除する
    /// </summary>
    public void Remove(nguiLoaderBase loader)
    {
        if (loader == null) return;

        string key = this.GenerateKey(loader.filename, loader.resType);

        if (!this.IsContained(key)) return;

        this.m_dict.Remove(key);
        return;
    }

    /// <summary>
    /// ローダーを保持しているか
    /// </summary>
    public bool IsContained(nguiLoaderBase loader)
    {
        if (loader == null) return false;

        return this.IsContained(this.GenerateKey(loader.filename, loader.resType));
    }

    /// <summary>
    /// キーを保持しているか
    /// </summary>
    bool IsContained(string key)
    {
        return this.m_dict.ContainsKey(key);
    }

    /// <summary>
    /// キーを作成する
    /// </summary>
    string GenerateKey(string filename, eUIResType resType)
    {
        // The type's integer value and the file name joined by a dash; for example, a type whose
        // value is 3 with file "icon" gives "3-icon", so one name under two types gets two keys.
        return ((int)resType) + "-" + filename;
    }
}
