/*
 * Tracks one load request: the file and asset it targets, its priority and request order, the
 * completion callback, its loading and error flags and its result. The text and bytes views read
 * through to the shared file.
 */
using System;
using UnityEngine;

/// <summary>
/// ExternalMng.LoadAsset* が返す読み込みリクエスト。読み込みの状態と結果を持ち、Unloadに渡して解放する。
/// </summary>
public class ExternalRequest
{
	/// <summary>読み込むファイル</summary>
	public ExternalFile unit;
	/// <summary>読み込むアセット</summary>
	public ExternalAsset exAsset;
	/// <summary>アセットの型</summary>
	public Type type;
	/// <summary>優先度（小さい方が先）</summary>
	public int priority;
	/// <summary>リクエスト順（同じ優先度の並び）</summary>
	public int requestno;

	/// <summary>読み込み完了時に呼ばれる</summary>
	public callbackLoaded cb;
	/// <summary>読み込み中</summary>
	public bool loading;
	/// <summary>読み込み失敗、または解放済み</summary>
	public bool error;
	/// <summary>読み込んだアセット</summary>
	public UnityEngine.Object asset;
	/// <summary>AssetBundleの参照カウンタを持っているか</summary>
	public bool abRefer;

	/// <summary>テキスト（テキストファイルならその内容、WWWで読んだファイルならその文字列）</summary>
	public string text
	{
		get
		{
			// Text-file content takes precedence over WWW text; the result is null when neither is
			// present.
			if (unit == null) return null;
			if (unit.text != null) return unit.text;
			if (unit.www != null) return unit.www.text;
			return null;
		}
	}

	/// <summary>WWWで読んだファイルのバイト列</summary>
	public byte[] bytes
	{
		get
		{
			if (unit == null || unit.www == null) return null;
			return unit.www.bytes;
		}
	}

	public bool IsLoading()
	{
		return loading;
	}

	/// <summary>読み込みが終わったか（成功・失敗を問わない）</summary>
	public bool IsLoaded()
	{
		// Also true after a failure; IsSuccess is the check that also requires no error.
		return !loading;
	}

	public bool IsError()
	{
		return error;
	}

	/// <summary>読み込みが終わり、失敗していない</summary>
	public bool IsSuccess()
	{
		return !loading && !error;
	}
}
