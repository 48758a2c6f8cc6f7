/*
 * Creates repeated instances of one prefab through a scene. Initialize starts loading a dummy
 * object that only tracks whether the prefab loaded and succeeded. Once it has, each New call
 * loads another copy, instantiates it under the given parent, records it and runs the optional
 * callback. Delete unloads a single tracked object, and Finalizee unloads every tracked object and
 * the dummy, then clears the settings. Initialize must run first with a non-null scene, or New
 * returns null.
 */
using UnityEngine;
using System.Collections.Generic;

//===========================================================
/// <summary>NguiObject生成タスク</summary>
public class nguiObjectTask
{
	/// <summary>Prefab名</summary>
	private string					prefabName;

	/// <summary>生成したオブジェクトの親をセットするシーン</summary>
	private euiLayoutBase			scene;

	/// <summary>読込みプライオリティ</summary>
	private int						priority;

	/// <summary>読込み用(使用しない)</summary>
	private nguiObject				loadDummy;

	/// <summary>生成したオブジェクトリスト</summary>
	private List<nguiObject>		taskList = new List<nguiObject>();

	// 生成時のコールバック
	public delegate void OnNew( nguiObject newTask, GameObject parent );
	private OnNew onNewDelegate;

	//-------------------------------------------------------
	/// <summary>初期化</summary>
	public virtual void Initialize( euiLayoutBase scene, string prefabName, int priority, OnNew onNewDelegate=null )
	{
		this.prefabName = prefabName;
		this.scene = scene;
		this.priority = priority;
		this.onNewDelegate = onNewDelegate;

		if( scene != null ) {
			// With a null scene, loadDummy stays null, so IsLoaded and IsSuccess return false and
			// New returns null.
			loadDummy = scene.LoadObject( prefabName, priority );
		}
	}

	/// <summary>終了</summary>
	public void Finalizee()
	{
		int totalNum = taskList.Count;
		for( int i = 0; i < totalNum; i++ ) {
			nguiObject it = taskList[i];
			if( it != null ) {
				it.Unload();
			}
		}
		taskList.Clear();

		// 読込み用ダミー破棄
		if( loadDummy != null ) {
			loadDummy.Unload();
		}

		// 各種値をクリア
		prefabName		= null;
		scene			= null;
		priority		= 0;
		onNewDelegate	= null;
	}

	//-------------------------------------------------------
	/// <summary>Prefabのロードが完了しているか</summary>
	public bool IsLoaded()
	{
		if( loadDummy == null ) {
			return false;
		}

		return loadDummy.isLoaded;
	}

	/// <summary>ロードに成功しているか</summary>
	public bool IsSuccess()
	{
		if( loadDummy == null ) {
			return false;
		}

		// isEnable is only consulted once loading has finished.
		if( IsLoaded() ) {
			return loadDummy.isEnable;
		}

		return false;
	}

	/// <summary>生成</summary>
	public nguiObject New( GameObject parent=null )
	{
		// 読込み完了したか
		if( !IsLoaded() ) {
			return null;
		}

		// 有効か
		if( !IsSuccess() ) {
			return null;
		}

		// 新規に読込み
		nguiObject newTask = scene.LoadObject( prefabName, priority );
		taskList.Add( newTask );

		// 新規タスク生成
		newTask.Instantiate( parent );

		// 新規生成時のコールバック
		if( onNewDelegate != null ) {
			// Runs after Instantiate, so the callback receives an already instantiated object.
			onNewDelegate( newTask, parent );
		}

		return newTask;
	}

	/// <summary>削除</summary>
	public void Delete( nguiObject obj )
	{
		if( obj != null ) {
			// Objects not in taskList are ignored and not unloaded.
			if( taskList.Contains( obj ) ) {
				taskList.Remove( obj );
				obj.Unload();
			}
		}
	}
}
