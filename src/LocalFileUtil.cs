/*
 * Reads, writes, appends and deletes local files and computes MD5 hex digests of their contents.
 * Overloads that take eLOAD_PATH resolve the name through ExternalUtil.CreateFullpath and then
 * call the full-path versions, and string bodies are UTF-8 encoded first. Writing creates the
 * target directory when needed, while LoadFile and the bool StoreFile turn failures into null and
 * false.
 */
using UnityEngine;

using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;


public static class LocalFileUtil
{

	/// <summary>
	/// One MD5 instance shared by every GetFileHash call.
	/// </summary>
	private static MD5 md5 = MD5.Create();
	
	/// <summary>
	/// fullpathーファイルを保存する.
	/// </summary>
	static public bool StoreFile( string fileName, byte[] fileBody )
	{
		
		string path = fileName;
		string dir = Path.GetDirectoryName( path );
		bool flg = false;
		try
		{
			if ( ! Directory.Exists( dir ) )
			{
				Directory.CreateDirectory( dir );
			}
			File.WriteAllBytes( path, fileBody );
			// flg stays false if creating the directory or writing throws, so the caller gets
			// false instead of an exception.
			flg = true;
		}
		catch
		{}
		
		return flg;
	}
	
	/// <summary>
	/// ファイルを保存する.
	/// </summary>
	static public void StoreFile( string fileName, eLOAD_PATH path, byte[] fileBody )
	{
		string fullpath = ExternalUtil.CreateFullpath( fileName, path );
		// The bool result is dropped, so these overloads give callers no sign of a failed write.
		StoreFile( fullpath, fileBody );

	}
	static public void StoreFile( string fileName, eLOAD_PATH path, string fileBody )
	{
		StoreFile( fileName, path, System.Text.Encoding.UTF8.GetBytes(fileBody) );
	}
	
	
	/// <summary>
	/// 日付入りのファイル名を作ってからファイルを書く
	/// </summary>
	static public void StoreFileWithDateTime( string fileName, eLOAD_PATH path, string ext, byte[] fileBody )
	{
	
		// The date-stamped name from SystemUtil.GetFileNameWithDateTime is resolved like any other
		// name, so CreateFullpath may map it too.
		string fullpath = ExternalUtil.CreateFullpath( SystemUtil.GetFileNameWithDateTime( fileName, ext ), path );

		StoreFile( fullpath, fileBody );
	}
	
	
	static public void StoreFileWithDateTime( string fileName, eLOAD_PATH path, string ext, string fileBody )
	{
		StoreFileWithDateTime( fileName, path, ext, System.Text.Encoding.UTF8.GetBytes(fileBody) );
	}	
	
	/// <summary>
	/// ファイルに追記する.
	/// </summary>
	static public void AppendToFile( string filePath, byte[] fileBody )
	{
	
		// An existing file is opened in Append mode; a missing one is written whole through
		// StoreFile, which also creates its directory.
		if( File.Exists( filePath )) 
		{

			using (FileStream stream = new FileStream( filePath, System.IO.FileMode.Append, FileAccess.Write))
			{
		        stream.Write(fileBody, 0, fileBody.Length);
		        stream.Close();
			}
		}
		else
		{
			//ファイルがなければ新規作成.
			StoreFile( filePath, fileBody );
		}
	}
	
	
	static public void AppendToFile( string filePath, string fileBody )
	{
		AppendToFile( filePath, System.Text.Encoding.UTF8.GetBytes(fileBody) );
	}	
	
	/// <summary>
	/// ファイルに追記する.
	/// </summary>
	static public void AppendToFile( string fileName, eLOAD_PATH path, byte[] fileBody, bool forceSkip = false )
	{
		// forceSkip passes through to CreateFullpath, where it turns off the name mapping.
		string fullpath = ExternalUtil.CreateFullpath( fileName, path , forceSkip );		
		AppendToFile( fullpath, fileBody );
	}
	
	
	static public void AppendToFile( string fileName, eLOAD_PATH path, string fileBody, bool forceSkip = false )
	{
		AppendToFile( fileName, path, System.Text.Encoding.UTF8.GetBytes(fileBody), forceSkip);
	}		
	
	
	
	/// <summary>
	/// ファイルを読み込んで返す.
	/// </summary>
	static public byte[] LoadFile( string fileName )
	{

		string path = fileName;

		byte[] fileBody = null;
		// Returns null both when the file is missing and when reading throws.
		if( File.Exists( path ) )
		{
			try
			{
				var result = File.ReadAllBytes( path );
				fileBody = result;
			}
			catch
			{
				fileBody = null;
			}
		}
		
		return fileBody;
	}
	
	
	
	/// <summary>
	///ファイルを削除す.
	/// </summary>
	static public void Delete( string fileName )
	{

		string filePath = fileName;

		// Deleting a missing file does nothing.
		if( File.Exists( filePath ) ) {
			File.Delete( filePath );
		} else {
		}	
	}
	
	
	
	/// <summary>
	///ファイルのハッシュ値を得る
	/// </summary>
	static public string GetFileHash( byte[] fileBody )
	{

		byte[] bs = md5.ComputeHash( fileBody );
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		
		for (int i = 0; i < bs.Length; i++) {
		    // "x2" writes each digest byte as two lowercase hex digits, so the result is always 32
		    // characters.
		    sb.Append(bs[i].ToString("x2"));
		}
		
		return sb.ToString();

	}
	
	static public void makeDir(string newDir){
		
		string path = newDir;
		Directory.CreateDirectory (path);
	}
	
	static public string GetLocalFileHash(string fileName)
	{
	
		byte[] filebody = LoadFile( fileName );
		
		string md5 = String.Empty;
		
		// A missing or unreadable file gives an empty string instead of a hash.
		if( filebody != null )
		{
			md5 = GetFileHash( filebody );
		}
		
		return md5;
		
	}
	
}
