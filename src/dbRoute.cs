/*
 * Holds route data (nodes, links and paths) in three dictionaries keyed by integer id, filled from
 * one binary cache file. Setup, or LoadCache directly, reads the file through CacheReader in a
 * fixed order: a version int, then a count and records for nodes, then for links, then for paths.
 * The single-item getters and the All-items views only return what the most recent successful load
 * put in. IsValid reports whether any load has succeeded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using MsgPack; 
using MsgPack.Serialization;

/// <summary>
/// CSV エントリ.
/// </summary>
public class dbRoute : SingletonMonoBehaviour<dbRoute>
{
    //	データバージョン
    const int version = 1;	 
    
    /// <summary>
    /// Becomes true after the first LoadCache that passes the version check. Nothing in this class
    /// sets it back to false.
    /// </summary>
    bool m_bValid = false;
	Coroutine m_coUpdate;

	/// <summary>
	/// Keyed by the id read from each record; the Add methods keep the first record for an id.
	/// </summary>
	Dictionary<int, _entityRouteNode> m_cacheRouteNode = new Dictionary<int, _entityRouteNode>();
	Dictionary<int, _entityRouteLink> m_cacheRouteLink = new Dictionary<int, _entityRouteLink>();
	Dictionary<int, _entityRoutePath> m_cacheRoutePath = new Dictionary<int, _entityRoutePath>();
	
	/// <summary>
	/// 読み込み済みか
	/// </summary>
	public bool IsValid()
	{
		return m_bValid;
	}

	/// <summary>
	/// データを取得
	/// </summary>
	/// <param name="id">ID</param>
	public _entityRouteNode GetNode(int id)
	{
		// Unknown ids return null rather than throwing.
		if (m_cacheRouteNode.ContainsKey(id)) return m_cacheRouteNode[id];
		return null;
	}
	
	/// <summary>
	/// データを取得
	/// </summary>
	/// <param name="id">ID</param>
	public _entityRouteLink GetLink(int id)
	{
		if (m_cacheRouteLink.ContainsKey(id)) return m_cacheRouteLink[id];
		return null;
	}
	
	/// <summary>
	/// データを取得
	/// </summary>
	/// <param name="id">ID</param>
	public _entityRoutePath GetPath(int id)
	{
		if (m_cacheRoutePath.ContainsKey(id)) return m_cacheRoutePath[id];
		return null;
	}

	/// <summary>
	/// Returns the dictionary's live value view, so a later LoadCache that clears and refills the
	/// cache also changes what a held reference enumerates.
	/// </summary>
	public Dictionary<int, _entityRouteNode>.ValueCollection GetNodeAllItems()
	{
		return m_cacheRouteNode.Values;
	}

	public Dictionary<int, _entityRouteLink>.ValueCollection GetLinkAllItems()
	{
		return m_cacheRouteLink.Values;
	}

	public Dictionary<int, _entityRoutePath>.ValueCollection GetPathAllItems()
	{
		return m_cacheRoutePath.Values;
	}
	
    /// <summary>
	/// エントリ処理
	/// </summary>
	void AddNode (_entityRouteNode entity)
	{
		// 配列に保存する
		int id = entity.id;
		// A duplicate id leaves the existing entry in place and drops the new one silently.
		if (m_cacheRouteNode.ContainsKey(id) == false) {
			m_cacheRouteNode.Add (id, entity);
		} else {
			//	重複登録
		}
	}

	void AddLink (_entityRouteLink entity)
	{
		// 配列に保存する
		int id = entity.id;
		if (m_cacheRouteLink.ContainsKey(id) == false) {
			m_cacheRouteLink.Add (id, entity);
		} else {
			//	重複登録
		}
	}

	void AddPath (_entityRoutePath entity)
	{
		// 配列に保存する
		int id = entity.id;
		if (m_cacheRoutePath.ContainsKey(id) == false) {
			m_cacheRoutePath.Add (id, entity);
		} else {
			//	重複登録
		}
	}

	/// <summary>
	/// CSVデータベースをキャッシュから読み出す.
	/// </summary>
	/// <returns><c>true</c>, if cache was loaded, <c>false</c> otherwise.</returns>
	/// <param name="filename">Filename.</param>
	public bool LoadCache (string filename)
	{
		SharedString ss = new SharedString();
        CacheReader reader = new CacheReader();
		reader.Initialize(filename, eLOAD_PATH.APPLICATION, true);
		// The first int must equal version (1). On a missing file or a version mismatch the caches
		// are not cleared, so earlier data stays.
		if (reader.Exist() == true && reader.Int() == version){
			m_cacheRouteNode.Clear();
			m_cacheRouteLink.Clear();
			m_cacheRoutePath.Clear();
            // Node record layout: int id, string continentid, then six floats in the order n, w,
            // h, offsetx, offsety, offsetz.
            int cache_num = reader.Int();
            for (int ii = 0; ii < cache_num; ii++){
				_entityRouteNode entity = new _entityRouteNode();
                reader.Int(ref entity.id);
				reader.String(ref entity.continentid);
                reader.Float(ref entity.n);
                reader.Float(ref entity.w);
                reader.Float(ref entity.h);
                reader.Float(ref entity.offsetx);
                reader.Float(ref entity.offsety);
                reader.Float(ref entity.offsetz);
				// The read string is replaced by whatever ss.Get returns for it.
				entity.continentid = ss.Get(entity.continentid);
                AddNode(entity);
            }

			// Link record: four ints, in the order id, srcid, dstid, material.
			cache_num = reader.Int();
			for (int ii = 0; ii < cache_num; ii++){
				_entityRouteLink entity = new _entityRouteLink();
                reader.Int(ref entity.id);
                reader.Int(ref entity.srcid);
                reader.Int(ref entity.dstid);
                reader.Int(ref entity.material);
                AddLink(entity);
			}
			
			cache_num = reader.Int();
			for (int ii = 0; ii < cache_num; ii++){
				_entityRoutePath entity = new _entityRoutePath();
                reader.Int(ref entity.id);
				reader.String(ref entity.viewName);
				reader.Bool(ref entity.useLink);
				// Path node ids are stored as ints in the file but kept as their decimal strings;
				// for example, 12 becomes "12".
				int list_num = reader.Int();
				entity.nodes = new List<string>();
				for (int jj = 0; jj < list_num; jj++) {
					int nodeid = 0;
					reader.Int(ref nodeid);
					entity.nodes.Add(nodeid.ToString());
				}
                AddPath(entity);
            }

            m_bValid = true;
			// The reader is terminated on both the success and the failure path.
			reader.Terminate();
			return true;
        }
		reader.Terminate();
        return false;
	}

    /// <summary>
    /// CSVデータベースをキャッシュから読み出す.
    /// </summary>
    /// <param name="filename">Filename.</param>
    public void Setup (string filename)
	{
        // The result of LoadCache is not acted on; returning here or falling through both end the
        // method.
        if (LoadCache(filename) == true)
            return;
    }
}
