/*
 * Holds bundle loaders whose users have all let go, so they can be reused, and tracks a memory
 * total from file information entries against a limit read at Init. The total counts each distinct
 * file path once, with a share count for repeats, and AddInfo unloads cached loaders from the
 * front of the list while the total exceeds the limit. Until Init runs, and whenever the limit is
 * zero or memory caching is unavailable, the cache is invalid: Add unloads loaders at once, and
 * Remove, AddInfo and RemoveInfo do nothing.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

///////////////////////////////////////////////////////////////////////////////
/// <summary>
/// NGUIのリソースキャッシュ管理
/// </summary>
public class nguiResourceCache
{
    /////////////////////////////////////////////////
    /// クラスメンバ
    bool m_valid;
    /// <summary>
    /// Sum of the size of each distinct file path in m_cacheInfo; only AddInfo, RemoveInfo and
    /// Clear change it, not loaders entering or leaving m_cache.
    /// </summary>
    long m_memorySize;
    long m_memorySizeMax;
    List<nguiLoader> m_cache = new List<nguiLoader>();
    Dictionary<string, CacheInfo> m_cacheInfo = new Dictionary<string, CacheInfo>();


    /////////////////////////////////////////////////
    /// インナークラス
    class CacheInfo
    {
        public entityEncryptFileMap fileInfo;
        /// <summary>
        /// Number of AddInfo calls for the same path beyond the first, so the first registration
        /// leaves it at 0.
        /// </summary>
        public int sharedCount;

        public CacheInfo(entityEncryptFileMap info)
        {
            this.fileInfo = info;
            this.sharedCount = 0;
        }
    }


    /////////////////////////////////////////////////
    /// メソッド
    /// 

    /// <summary>
    /// 初期化する
    /// </summary>
    public void Init()
    {
        this.m_memorySize = 0;

        SystemUtil.GetCacheSizeUI(out this.m_memorySizeMax);
        this.m_valid = (this.m_memorySizeMax == 0) ? false : SystemUtil.CanUseCacheOnMemory();

        return;
    }

    /// <summary>
    /// 有効か
    /// </summary>
    public bool valid
    {
        get
        {
            return this.m_valid;
        }
    }
    /// <summary>
    /// キャッシュサイズ
    /// </summary>
    public long memorySize
    {
        get
        {
            return this.m_memorySize;
        }
    }
    /// <summary>
    /// 最大キャッシュ容量
    /// </summary>
    public long memorySizeMax
    {
        get
        {
            return this.m_memorySizeMax;
        }
    }
    /// <summary>
    /// キャッシュ数
    /// </summary>
    public int cacheCount
    {
        get
        {
            return this.m_cache.Count;
        }
    }

    /// <summary>
    /// クリアする
    /// </summary>
    public void Clear()
    {
        this.m_cache.Clear();
        this.m_cacheInfo.Clear();
        this.m_memorySize = 0;
        return;
    }

    /// <summary>
    /// ローダーを追加する
    /// </summary>
    public void Add(nguiLoader loader)
    {
        if (loader != null)
        {
			// 無効なら終了
			// エフェクトはキャッシュしない様にする
			if( (this.m_valid == false)
					|| ((string.IsNullOrEmpty( loader.filename ) == false) && (loader.filename.Contains("ef_")))
				)
			{
				// Contains matches "ef_" anywhere in the name, not only as a prefix, so any such
				// loader is unloaded rather than kept.
				loader.Unload();
			}
			else
			{
				// The Contains check keeps each loader in the list at most once.
				if (!this.m_cache.Contains(loader)) this.m_cache.Add(loader);
        	}
        }

        return;
    }

    /// <summary>
    /// ローダーを削除する
    /// </summary>
    public void Remove(nguiLoader loader)
    {
        if (loader == null) return;

        if (!this.m_valid) return;

        if (!this.m_cache.Contains(loader)) return;

        this.m_cache.Remove(loader);
        return;
    }

    /// <summary>
    /// 全てアンロードする
    /// </summary>
    public void Unload()
    {
        // Walks from the end so the loop still reaches every index if an Unload call removes its
        // loader from m_cache.
        for (int i = this.m_cache.Count - 1; 0 <= i; i--)
        {
            this.m_cache[i].Unload();
        }
        return;
    }

    /// <summary>
    /// ファイル情報を追加する
    /// </summary>
    public void AddInfo(entityEncryptFileMap fileInfo)
    {
        if ( (fileInfo != null) && (this.m_valid) )
        {
            CacheInfo info;
            if (this.m_cacheInfo.TryGetValue(fileInfo.fullpath, out info))
            {
                info.sharedCount++;
            }
            else
            {
                info = new CacheInfo(fileInfo);
                this.m_cacheInfo.Add(fileInfo.fullpath, info);

                this.m_memorySize += fileInfo.size;

                if (this.m_valid)
                {
                    while (this.m_memorySizeMax < this.m_memorySize)
                    {
                        if (this.m_cache.Count == 0) break;
                        // Evicts from index 0, the earliest added of the loaders still in the
                        // list, until the total fits the limit or the list is empty.
                        this.m_cache[0].Unload();
                    }
                }
            }
        }

        return;
    }

    /// <summary>
    /// ファイル情報を削除する
    /// </summary>
    public void RemoveInfo(entityEncryptFileMap fileInfo)
    {
        if ((fileInfo != null) && (this.m_valid))
        {
            CacheInfo info;
            if (!this.m_cacheInfo.TryGetValue(fileInfo.fullpath, out info)) return;

            // Example: two AddInfo calls for one path leave sharedCount at 1; the first RemoveInfo
            // drops it to 0 and the second removes the entry and subtracts the size.
            if (0 < info.sharedCount)
            {
                info.sharedCount--;
            }
            else
            {
                this.m_cacheInfo.Remove(fileInfo.fullpath);
                this.m_memorySize -= fileInfo.size;
            }
        }

        return;
    }
}
