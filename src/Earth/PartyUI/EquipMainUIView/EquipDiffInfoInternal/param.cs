/*
 * Drives one stat row of an equipment comparison panel: a name label, a base value and,
 * optionally, an arrow with a second value coloured by whether it rose or fell. Set with one value
 * hides the arrow part, Set with two values shows it, and Hide deactivates the row. Each of these
 * three reports the new visibility through the optional callback. Both Set overloads first swap
 * the row background by parameter type, using a SpriteUseHelper that the row owns and releases in
 * Dispose.
 */
using UnityEngine;
using System;
using Earth;
using Earth.SpriteUtil;
using Color = UnityEngine.Color;

namespace Earth.PartyUI.EquipMainUIView.EquipDiffInfoInternal
{
	public class Param : IDisposable {
		/// <summary>
		/// Finds the name, base value, arrow and diff value labels under root by fixed paths, then
		/// starts hidden. Hiding here does not invoke the visibility callback.
		/// </summary>
		public Param(Transform root, Action<bool> onVisibleChangeAction) {
			paramSprite = new SpriteUseHelper();
			rootTrans = root;
			nameTrans = uiUtil.FindTransform(root, "Head Label");
			baseValueTrans = uiUtil.FindTransform(root, "Head Label/Num Label");
			arrowTrans = uiUtil.FindTransform(root, "Head Label/Arrow1");
			diffValueTrans = uiUtil.FindTransform(root, "Head Label/Num Label2");
			this.onVisibleChangeAction = onVisibleChangeAction;
			uiUtil.SetActive(root, false);
		}
		/// <summary>
		/// Variant without a visibility callback; every place that calls the callback checks it for
		/// null first.
		/// </summary>
		public Param(Transform root) : this(root, null) {}
		
		// パラメータ番号なし（ParamType の 0～9 の外）
		public const byte NoneParamType = byte.MaxValue;
		
		// 背景画像管理
		private const string SpriteAttack = "yk_dtl_option_background3";
		private const string SpriteDeffence = "yk_dtl_option_background4";
		private const string SpriteOther = "yk_dtl_option_background1";
		
		// 色設定
		private static readonly UnityEngine.Color ColorSame = UnityEngine.Color.white;
		private static readonly UnityEngine.Color ColorUp = UnityEngine.Color.green;
		private static readonly UnityEngine.Color ColorDown = UnityEngine.Color.red;
		
		private Transform rootTrans;
		private Transform nameTrans;
		private Transform baseValueTrans;
		private Transform arrowTrans;
		private Transform diffValueTrans;
		private SpriteUseHelper paramSprite;
		private Action<bool> onVisibleChangeAction;
		
		// 表示セット
		public void Set(byte type, int baseValue) {
			// 種類によって背景を設定
			SetupTypeSprite(type);
			
			uiUtil.SetActive(rootTrans, true);
			uiUtil.SetActive(arrowTrans, false);
			uiUtil.SetActive(diffValueTrans, false);
			uiUtil.SetLabelMsg(nameTrans, ParamType.ToMsgid(type));
			uiUtil.SetLabelNum(baseValueTrans, baseValue);
			
			if(onVisibleChangeAction != null) onVisibleChangeAction(true);
		}
		public void Set(byte type, int baseValue, int diffValue) {
			// 種類によって背景を設定
			SetupTypeSprite(type);
			
			uiUtil.SetActive(rootTrans, true);
			uiUtil.SetActive(arrowTrans, true);
			uiUtil.SetActive(diffValueTrans, true);
			uiUtil.SetLabelMsg(nameTrans, ParamType.ToMsgid(type));
			uiUtil.SetLabelNum(baseValueTrans, baseValue);
			uiUtil.SetLabelNum(diffValueTrans, diffValue);
			// Equal values are white, a diff below base is red, and a diff above base is green;
			// for example, base 120 with diff 100 gives red.
			Color color = (baseValue == diffValue) ? ColorSame : (baseValue > diffValue) ? ColorDown : ColorUp;
			uiUtil.SetLabelColor(diffValueTrans, color);
			
			
			if(onVisibleChangeAction != null) onVisibleChangeAction(true);
		}
		
		// 非表示セット
		public void Hide()
		{
			uiUtil.SetActive(rootTrans, false);
			if(onVisibleChangeAction != null) onVisibleChangeAction(false);
		}
		
		// 種類によって背景を設定
		private void SetupTypeSprite(byte type) {
			string name = SpriteOther;
			// Type 8 takes the attack background and type 9 the defence background; any other
			// type, NoneParamType included, keeps the general one.
			if(type==8) {
				name = SpriteAttack;
			}
			if(type==9) {
				name = SpriteDeffence;
			}
			paramSprite.LoadAndSetup(rootTrans, name, 10);
		}
		
		/// <summary>
		/// After Dispose the sprite helper is null, so Set must not be called again; Hide only
		/// touches the root and the callback.
		/// </summary>
		public void Dispose() {
			paramSprite.Dispose();
			paramSprite = null;
		}
	}
}
