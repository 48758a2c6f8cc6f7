/*
 * Abstract base for UI resource loaders that holds the file name, resource type, file info and a
 * shared reference count. Subclasses supply the asset, load state, unloading and callback
 * registration.
 */
using System;
using UnityEngine;

public abstract class nguiLoaderBase
{
    //-----------------------------------
    public string filename { get { return m_filename; } }
    public eUIResType resType { get { return m_resType; } }
    public entityEncryptFileMap fileInfo { get { return m_fileInfo; } }
    public int sharedCount { get { return m_sharedCount; } }
    //-----------------------------------
    public void AddSharedCount() { m_sharedCount++; }
    public void SubSharedCount() { m_sharedCount--; }
    /// <summary>
    /// Sets the count to 1, which both subclass constructors use as their starting value.
    /// </summary>
    public void ResetSharedCount() { m_sharedCount = 1; }
    //============================================================
    public abstract void Unload();
    public abstract UnityEngine.Object asset { get; }
    public abstract bool isLoaded { get; }
    public abstract bool isSuccess { get; }
    public abstract bool isError { get; }
    public abstract void RegisterCallBackOnLoaded(System.Action<nguiLoaderBase> cb);
	//===========================================================
	protected string m_filename;
	protected int m_sharedCount;
	protected entityEncryptFileMap m_fileInfo;

	/// <summary>
	/// Unknown is also the value both subclasses restore when cleared or unloaded.
	/// </summary>
	protected eUIResType m_resType = eUIResType.Unknown;
}
