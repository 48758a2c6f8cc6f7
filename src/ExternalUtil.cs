/*
 * Builds file paths under the persistent data and temporary cache directories, letting
 * dbEncryptFileMap substitute stored names for requested ones, and checks whether a file exists
 * with content. Names matching either marker in IsEncryptFileMap denote the map file itself and
 * are not looked up through the map. FindChild searches a Transform hierarchy by name.
 */
using UnityEngine;
using System;
using System.IO;

public static class ExternalUtil
{
	// パス名定数
	static string RESOURCE_ROOT = string.Empty;
	
	/// <summary>
	/// 難読化管理ファイルのパスかどうかを判定.
	/// </summary>
	public static bool IsEncryptFileMap( string filename )
	{
		if (string.IsNullOrEmpty(filename))
		{
			return false;
		}

		return filename.Contains("ce703df0faa661b697da08a89803333b") || filename.Contains("cacheEncryptFileMap");
	}

	
	/// <summary>
	/// リソースまでのルートパスを取得
	/// </summary>
	public static string GetResourceRoot()
	{
		return RESOURCE_ROOT;
	}
	
	/// <summary>
	/// Lua用にパスを作る
	/// </summary>
	public static string CreateLuapath(string filename)
	{

		string path = ExternalUtil.CreateFullpath(string.Empty, eLOAD_PATH.COMMON);
		
		// Strips the common root and rebuilds the rest through CreateFullpath, so the relative
		// name is mapped again; paths without that root come back unchanged.
		if(filename.Contains(path))
		{
			filename = ExternalUtil.CreateFullpath(filename.Replace(path, string.Empty), eLOAD_PATH.AUTO);
		}
		return filename;
	}
	
	
	/// <summary>
	/// 実際にアクセスできるパスを作る.
	/// </summary>
	public static string CreateFullpath( string filename, eLOAD_PATH loadpath = eLOAD_PATH.AUTO, bool forceSkip = false )
	{
		string fullpath =  null;
		
		
		if( string.IsNullOrEmpty(filename) ==false ){
		
			if(forceSkip == false){
			
				if( IsEncryptFileMap( filename ) )
				{
		
					// The map file gets a fixed name built from URL_API constants instead of a
					// lookup.
					filename = URL_API.EFM_OBF_DIR_NAME + URL_API.EFM_OBF_FILE_NAME;
				}
				else
				{
					string efm = dbEncryptFileMap.instance.GetFullpath( filename );
		
					if( efm != null )
					{
						filename = efm;	
					}
				}
				
			}
		}
		
		
		// 外部効果対応のため、forceSkipをtempファイルに対しても適応.
		string dfm = null;
		// The name from the first step goes through GetFullpath again and a non-null answer
		// replaces it; forceSkip turns off both lookups, so the name is used as given.
		if (forceSkip == false) {
			dfm = dbEncryptFileMap.instance.GetFullpath (filename);
		}		
		fullpath = SystemUtil.cachePersistenrDataPath + "/" + (dfm ?? filename);	

		return fullpath;
	}

	/// <summary>
	/// リソースの名前から、バンドル参照情報があればキャッシュパスを取得する
	/// </summary>
	public static string CreateCacheFullpath( string filename, eLOAD_PATH loadpath = eLOAD_PATH.AUTO )
	{

		string fullpath = null;
		string dfm = null;


		if( IsEncryptFileMap( filename ) ) 
		{
	
			dfm = null;
		}
		else
		{
		
			dfm = dbEncryptFileMap.instance.GetCacheFullpath( filename );
		}
		
		fullpath = Application.temporaryCachePath + "/" + (dfm?? filename);
		return fullpath;
	
	}
	
	/// <summary>
	/// 与えられたfilenameのがロードパスにあるか.
	/// </summary>
	public static bool IsExist( string filename, eLOAD_PATH loadpath = eLOAD_PATH.AUTO )
	{
		
		return IsExistFullpath( CreateFullpath( filename, loadpath ) );
	}

	
	public static bool IsExistFullpath( string fullpath ) // 与えられたfullpathが存在しているか.
	{
		if( File.Exists( fullpath ) == false)
		{
			return false;
		}
		
		
		FileInfo fileInfo = new FileInfo( fullpath );
		// An empty file counts as missing.
		if( fileInfo.Length == 0 ){
			return false;
		}
		
		return true;
	}

	
	
	/// <summary>
	/// 指定した名前の子要素を検索（再帰）
	/// </summary>
	/// <param name="trans">Transform</param>
	/// <param name="name">オブジェクト名</param>
	/// <returns>Transform</returns>
	public static Transform FindChild( Transform trans, string name )
	{
		// At each level the direct children are checked before any deeper descendant; otherwise
		// each child's subtree is searched in order and the first match returned.
		Transform find = trans.FindChild( name );
		if ( find == null )
		{
			int count = trans.childCount;
			for ( int i = 0; i < count; i++ )
			{
				find = FindChild( trans.GetChild( i ), name );
				if ( find != null )
				{
					return find;
				}
			}
		}
		return find;
	}
}
