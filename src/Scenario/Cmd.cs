/*
 * Scenario commands keep their arguments in a private name-to-object dictionary, read through
 * typed getters that fall back to a default when the name is absent. Start, Run and End take the
 * scene command and a MonoBehaviour, and touches on objects are forwarded to an overridable hook.
 * ImmediateCmd has a Run that ends at once, so its subclasses do their work in Start. CmdBuilder
 * appends concrete commands in call order and returns them as an array.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using Scenario;

namespace Scenario
{
    /// <summary>
    /// This attribute is allowed on classes and structs and carries a name string and a description
    /// string.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Class| System.AttributeTargets.Struct )]    
    public class DescriptionAttribute : System.Attribute
    {
        public string author;	// 編集者名
        public string desc;		// 説明文
    }

    /// <summary>
    /// コマンド単体 GroupCmd内の最小単位 エディタでは選択できない
    /// </summary>
    public abstract class Cmd{	//最小単位

////////////ここから下で情報を記述する

	public bool isImmediate{get;protected set;}	//そのままメソッドをコールして終了する場合にTRUE(同期処理)、

	///コールされるメソッド
	public abstract IEnumerator Run( SceneCmd sceneCmd, MonoBehaviour mono );

	///コールされるメソッド
	public virtual void Start (SceneCmd sceneCmd, MonoBehaviour mono){}

	///コールされるメソッド
	public virtual void End(SceneCmd sceneCmd, MonoBehaviour mono){}


////////コマンド用引数変数を記述////////
	private Dictionary<string,object> dict = new Dictionary<string, object>();


	/// <summary>
	/// Removing the key before Add lets a name be set twice without the ArgumentException that
	/// Dictionary.Add throws on duplicate keys.
	/// </summary>
	protected void SetValue(string valueName , object val){
		if(dict.ContainsKey(valueName) == true){
			dict.Remove(valueName);
		}
		dict.Add(valueName, val);
	}
	/// <summary>
	/// The getters return the default when the name is null, empty or missing. A stored value of
	/// another type throws InvalidCastException. For example, an int stored under "x" read with
	/// GetFloat("x") fails, because a boxed int cannot be unboxed as float.
	/// </summary>
	protected string GetString(string valueName,string defaultValue = null){
		return CheckValue(valueName) ? GetValue<string>(valueName) : defaultValue;
	}
	protected int GetInt(string valueName,int defaultValue = -1){
		return CheckValue(valueName) ? GetValue<int>(valueName) : defaultValue;	
	}
	protected float GetFloat(string valueName , float defaultValue = -1){
		return CheckValue(valueName) ? GetValue<float>(valueName) : defaultValue;
	}
	protected bool GetBool(string valueName, bool defaultValue = false){
		return CheckValue(valueName) ? GetValue<bool>(valueName) : defaultValue;
	}

	protected Vector3 GetVector3(string valueName, Vector3 defaultValue){
		return CheckValue(valueName) ? GetValue<Vector3>(valueName) : defaultValue;
	}

	protected eUnlock GetEUnlock(string valueName, eUnlock defaultValue=eUnlock.MAX){
		return CheckValue(valueName) ? GetValue<eUnlock>(valueName) : defaultValue;
	}

	[System.Reflection.Obfuscation(Exclude = true)]   // Beltすると、ジェネリクスの型が ! になってしまうので強制的にではジェネリクスメソッドを処理対象外化する
	private T GetValue<T>(string valueName){
		// This indexes directly and is only called after CheckValue has confirmed that the key
		// exists.
		return (T)dict[valueName];
	}
	[System.Reflection.Obfuscation(Exclude = true)]
	public T GetValue<T>(string valueName,T defaultValue){
		// This is the public variant, and it also accepts a null default for reference types.
		return CheckValue(valueName) ? (T)dict[valueName] : defaultValue;
	}




	private bool CheckValue(string valueName){
		// Rejecting null here also avoids the ArgumentNullException that ContainsKey(null) would
		// throw.
		if(string.IsNullOrEmpty(valueName) == true) return false;
		return dict.ContainsKey(valueName);
	}


////////オブジェクト監視タッチ用関数////////
	public void TouchObject(string objectId){
		// Because null and empty ids are filtered out here, an override of OnTouchObject never
		// receives them.
		if(string.IsNullOrEmpty(objectId) == true) return;
		OnTouchObject(objectId);
	}
	protected virtual void OnTouchObject(string objectId){
	}


    }

    /// <summary>
    /// 指定したメソッドをコール後ただちに終了するコマンド
    /// </summary>
    public class ImmediateCmd : Cmd{
    
	public ImmediateCmd(){
		// Base constructors run first, so subclasses such as StartTutorial also start out as
		// immediate.
		isImmediate = true;
	}

	public override IEnumerator Run(SceneCmd sceneCmd, MonoBehaviour mono){
		yield break;
	}

    }

    /// <summary>
    /// コマンドビルダー
    /// </summary>
    public class CmdBuilder{

	List<Cmd> list = new List<Cmd>();

	public CmdBuilder(){
	}
	public Cmd[] Get(){
		// This returns a copy, so commands added later do not appear in arrays that were already
		// returned.
		return list.ToArray();
	}

	public void Add(Cmd[] cmdArr){
		list.AddRange(cmdArr);
	}

	public void Init(){
	}

	public void ExecCmd(string cmdId, ScenarioArgs args = null){
		var cmd = new Command.ExecCmd(cmdId, args);
		list.Add(cmd);
	}

	public void WaitForSecond(float sec){
		var cmd = new Command.WaitForSecond(sec);
		list.Add(cmd);
	}

	public void WaitForCamera(){
		var cmd = new Command.WaitForCamera();
		list.Add(cmd);
	}

	public void CameraMoveParabolaToAvatar(int dollyIdx, bool lookDown, bool warp = false){
		var cmd = new Command.CameraMoveParabolaToAvatar(dollyIdx, lookDown, warp);
		list.Add(cmd);
	}

	public void CameraMoveToNorth(){
		var cmd = new Command.CameraMoveToNorth();
		list.Add(cmd);
	}

	public void CameraMoveToObj(string objId, float dolly=100, float elevation=0){
		var cmd = new Command.CameraMoveToObj(objId, dolly, elevation);
		list.Add(cmd);
	}

	public void CameraMoveToAvatar(){
		var cmd = new Command.CameraMoveToAvatar();
		list.Add(cmd);
	}

	public void CameraMoveToAvatarLookDown(){
		var cmd = new Command.CameraMoveToAvatarLookDown();
		list.Add(cmd);
	}

	public void EarthSlideCtrlOn(){
		var cmd = new Command.EarthSlideCtrlOn();
		list.Add(cmd);
	}

	public void EarthSlideCtrlOff(){
		var cmd = new Command.EarthSlideCtrlOff();
		list.Add(cmd);
	}

	public void EarthObjCtrlOn(){
		var cmd = new Command.EarthObjCtrlOn();
		list.Add(cmd);
	}

	public void EarthObjCtrlOff(){
		var cmd = new Command.EarthObjCtrlOff();
		list.Add(cmd);
	}

	public void EarthCtrlOn(){
		var cmd = new Command.EarthCtrlOn();
		list.Add(cmd);
	}

	public void EarthCtrlOff(){
		var cmd = new Command.EarthCtrlOff();
		list.Add(cmd);
	}

	public void EarthTouchableObjectOff(){
		var cmd = new Command.EarthTouchableObjectOff();
		list.Add(cmd);
	}

	public void UITouchEnable(){
		// Enabling and disabling UI touch use the same command class, with true or false as its
		// argument.
		var cmd = new Command.UITouchEnable(true);
		list.Add(cmd);
	}

	public void UITouchDisable(){
		var cmd = new Command.UITouchEnable(false);
		list.Add(cmd);
	}


    }
}
