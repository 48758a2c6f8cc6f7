/*
 * Tracks one sprite requested from nguiSpriteMng and applies it to a transform once it has loaded.
 * LoadAndSetup runs DoLoadAndSetup through CoroutineMng, which calls Load, polls isLoaded once per
 * frame and then calls Setup. While that coroutine runs, doLoadAndSetup is non-null and further
 * LoadAndSetup calls are ignored. Load releases any earlier request before making a new one, and
 * Dispose stops the coroutine and releases the sprite, so each Load is paired with one Unload.
 */
using System.Collections;
using System;


namespace Earth.SpriteUtil {

	public class SpriteUseHelper : IDisposable {
	string spriteName = null;
	/// <summary>
	/// True only while nguiSpriteMng holds a Load for spriteName; every path that clears it also
	/// calls Unload.
	/// </summary>
	bool isLoad = false;
	IEnumerator doLoadAndSetup = null;

	bool autoActiveAfterSetup;

	public SpriteUseHelper() : this(false) { }
	public SpriteUseHelper(bool autoActiveAfterSetup) {
	this.autoActiveAfterSetup = autoActiveAfterSetup;
	}

	public SpriteUseHelper(UnityEngine.Transform trans, string spriteName, int loadPriority) : this() {
	LoadAndSetup(trans, spriteName, loadPriority);
	}

	public SpriteUseHelper(UnityEngine.Transform trans, string spriteName, int loadPriority, bool autoActiveAfterSetup) : this(autoActiveAfterSetup) {
	LoadAndSetup(trans, spriteName, loadPriority);
	}


	public SpriteUseHelper(UnityEngine.Transform trans, string path, string spriteName, int loadPriority) : this(trans, path, spriteName, loadPriority, false) {}
	/// <summary>
	/// If the child path is not found, nothing is loaded, whereas the path overload of LoadAndSetup
	/// falls back to trans itself.
	/// </summary>
	public SpriteUseHelper(UnityEngine.Transform trans, string path, string spriteName, int loadPriority, bool autoActiveAfterSetup) : this(autoActiveAfterSetup)
	{
		UnityEngine.Transform target = trans.FindChild(path);
		if( target == null ) { return; }
		
		LoadAndSetup( target, spriteName, loadPriority );
	}
	
	
	public void Load(string spriteName, int loadPriority) {
	if( isLoad ) {
	    nguiSpriteMng.instance.Unload(this.spriteName);
	    isLoad = false;
	}
	
	
	// A null or empty name releases the old sprite and requests nothing.
	if(!string.IsNullOrEmpty(spriteName)) {
	    this.isLoad = true;
	    this.spriteName = spriteName;
	    nguiSpriteMng.instance.Load(spriteName, loadPriority);
	} else {
	    this.spriteName = null;
	}
	}

	public bool isLoaded {
	get {
	    // Reports true when nothing was requested, so the wait loop in DoLoadAndSetup ends at
	    // once.
	    if( isLoad ) {
		if (!nguiSpriteMng.instance.IsLoaded(spriteName)) {
		    return false;
		}
	
	    }
	    return true;
	}
	}

	public bool isError {
	get {
	    if( isLoad ) {
		if (nguiSpriteMng.instance.IsError(spriteName)) {
		    return true;
		}
	    }
	    return false;
	}
	}
	
	public void ChangeLoadPriority(int priority) {
	if(isLoad) {
	    nguiSpriteMng.instance.ChangePriority(spriteName, priority);
	}
	}

	public void Setup(UnityEngine.Transform trans) {
	if(!isLoaded) {
	    return;
	}


	// A failed load shows the dummy sprite, and autoActiveAfterSetup is not applied.
	if(isError) {
	    uiUtil.SetSpriteDummy(trans);
	    return;
	} 
	
	
	uiUtil.SetSprite(trans, spriteName);
	if(autoActiveAfterSetup) {
	    uiUtil.SetActive(trans, true);
	}
	}
	
	public void LoadAndSetup(UnityEngine.Transform trans, string path, string spriteName, int loadPriority) {
	if( doLoadAndSetup != null ) {
	    return;
	}
	

	UnityEngine.Transform target = null;
	if( !string.IsNullOrEmpty( path ) ) {
		target = trans.FindChild(path);
	}

	if( target == null ) { target = trans; }
	

	LoadAndSetup( target, spriteName, loadPriority );
	}
	
	
	public void LoadAndSetup(UnityEngine.Transform trans, string spriteName, int loadPriority) {
	if( doLoadAndSetup != null ) {
	    return;
	}
	
	doLoadAndSetup = DoLoadAndSetup( trans, spriteName, loadPriority );
	CoroutineMng.Start(doLoadAndSetup);
	}
	
	
	
	private IEnumerator DoLoadAndSetup(UnityEngine.Transform trans, string spriteName, int loadPriority) {
	Load(spriteName, loadPriority);
	
	while(!isLoaded) { yield return 0; }

	Setup(trans);

	// Cleared on completion so a later LoadAndSetup call can start a new load.
	doLoadAndSetup = null;
	yield break;
	}



	public void Dispose() {
	
	if(doLoadAndSetup != null) {
	    CoroutineMng.Stop(doLoadAndSetup);
	    doLoadAndSetup = null;
	}

	if(isLoad) {
	    nguiSpriteMng.instance.Unload(spriteName);
	    spriteName = null;
	    isLoad = false;
	}
	}
	}
}
