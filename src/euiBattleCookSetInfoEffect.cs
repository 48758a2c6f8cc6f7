/**
 *	CookInfo
 */
using UnityEngine;
using System.Collections;
using System;

// CookInfoEffect表示UIクラス
public class euiBattleCookSetInfoEffect : euiLayout {
	const string Path_BaloonLabel = "Offset/Baloon_Cook/Label";
	const string Path_IconLabel = "Offset/Btn_Item/Name_Label";
	const string Path_Icon = "Offset/Btn_Item/Icon_Item";

	nguiObject cookInfoUI;
	Transform rootTrans;

	string iconName;

	/// <summary>
	/// Fixed size applied to the icon sprite regardless of the sprite's own dimensions.
	/// </summary>
	static readonly Earth.Primitive.Point IconSize = new Earth.Primitive.Point(128, 64);

	/// <summary>
	/// The icon name is kept only from the first non-empty value, so each instance loads at most
	/// one sprite and ignores later names.
	/// </summary>
	void Load(string iconName)
	{
		if(cookInfoUI == null) {
			cookInfoUI = LoadObject("Battle_CookStart_Info_Sp");
		}
		if(string.IsNullOrEmpty(this.iconName) && !string.IsNullOrEmpty(iconName)) {
			this.iconName = iconName;
			LoadSprite(iconName);
		}
	}

	/// <summary>
	/// The icon name also serves as the message key for the name label. If the sprite is not
	/// loaded, a null sprite key is set. The layout ends inactive, and Disp shows it.
	/// </summary>
	void Init(string msgId, Vector3 position, Vector3 scale, int depth)
	{
		if(cookInfoUI != null) {
			if(cookInfoUI.gameObject == null) {
				rootTrans = cookInfoUI.Instantiate(m_transform).transform;
				// Any animation event from the prefab ends the effect through OnAnimEvent.
				uiUtil.RegisterAnimCallBack(rootTrans, OnAnimEvent);
				uiUtil.SetLabelMsg(rootTrans, Path_BaloonLabel, msgId);
				uiUtil.SetLabelMsg(rootTrans, Path_IconLabel, iconName);
				var labelKey = iconName;
				if(!IsLoadedSprite(labelKey)) {
					labelKey = null;
				}
				uiUtil.SetSprite(rootTrans, Path_Icon, labelKey);
				uiUtil.SetSpriteSize(rootTrans, Path_Icon, IconSize.x, IconSize.y);
			}
		}

		m_transform.localPosition = position;
		m_transform.localScale = scale;
		uiUtil.SetActive(m_transform, false);
	}

	/// <summary>
	/// The tag is ignored; every event destroys the effect.
	/// </summary>
	void OnAnimEvent(GameObject sender, string tag)
	{
		destroy();
	}

	/// <summary>
	/// Waits one frame per yield until both the prefab and the sprite are loaded. On error it
	/// destroys itself, which still invokes onDispEndAction, and stops.
	/// </summary>
	public IEnumerator StartEffect(
		string iconId,
		string msgId,
		Vector3 position,
		Vector3 scale,
		int depth)
	{
		Load(iconId);
		while(!isLoaded) {
			yield return 0;
		}
		if(isError) {
			destroy();
			yield break;
		}

		Init(msgId, position, scale, depth);
		Disp();
	}

	public Action onDispEndAction;

	/// <summary>
	/// Unloads first and then runs the callback, so the callback sees the resources already
	/// released.
	/// </summary>
	public void destroy()
	{
		Unload();
		if(onDispEndAction != null) {
			onDispEndAction();
		}
	}

	public override void Unload()
	{
		UnloadObject(ref cookInfoUI);
		if(!string.IsNullOrEmpty(this.iconName)) {
			UnloadSprite(this.iconName);
			this.iconName = null;
		}
		base.Unload();
	}

	/// <summary>
	/// Counts as loaded only when the remembered sprite and the prefab are both ready; an unset
	/// name or a null prefab counts as ready.
	/// </summary>
	public override bool isLoaded {
		get {
			if(!string.IsNullOrEmpty(this.iconName) && !IsLoadedSprite(this.iconName)) {
				return false;
			}
			if(cookInfoUI != null && !cookInfoUI.isLoaded) {
				return false;
			}
			return true;
		}
	}

	public override bool isError {
		get {
			if(!string.IsNullOrEmpty(this.iconName) && IsErrorSprite(this.iconName)) {
				return true;
			}
			if(cookInfoUI != null && cookInfoUI.isError) {
				return true;
			}
			return false;
		}
	}

	public override void ChangeLoadPriority(int pri)
	{
		if(!string.IsNullOrEmpty(iconName)) {
			euiLayoutBase.ChangeSpriteLoadPriority(iconName, pri);
		}
		if(cookInfoUI != null) {
			cookInfoUI.ChangeLoadPriority(pri);
		}
	}
}
