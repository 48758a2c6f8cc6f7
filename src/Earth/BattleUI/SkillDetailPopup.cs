using System;

using UnityEngine;
using Earth.PartyUI.ClassParam;

/// <summary>
/// バトルシーン, スキル詳細ポップアップ操作.
/// </summary>
namespace Earth.BattleUI
{
	/// <summary>
	/// スキル詳細ポップアップ.
	/// </summary>
	public static class SkillDetailPopup
	{
		/// <summary>
		/// Open the specified info, index, position and OnUICloseAction.
		/// </summary>
		/// <param name="info">Info.</param>
		/// <param name="index">Index.</param>
		/// <param name="position">Position.</param>
		/// <param name="OnUICloseAction">On UI close action.</param>
		public static void Open(infoSkillOrb info, int index, Vector3 position, Action OnUICloseAction)
		{
			// Only one popup can exist; a second Open while one is present is ignored, and the
			// earlier info and callback are kept.
			euiBattleSkillDetailPopup script = nguiMng.instance.GetScene<euiBattleSkillDetailPopup>();
			if(script != null)
			{
				return ;
			}
			
			// Scene is set up fully before StartScene, so it starts with info, callback and
			// position already in place.
			script = nguiMng.instance.AddScene<euiBattleSkillDetailPopup>(
				-1
			);

			script.info = info;
			script.OnUICloseAction = OnUICloseAction;
			script.deployIndex = index;
			
			// The orb version always centers horizontally and uses only the y of the given
			// position.
			script.deployPositionX = 0;
			script.deployPositionY = position.y;
			
			script.StartScene();
		}
		
		/// <summary>
		/// Open the specified info and OnUICloseAction.
		/// </summary>
		/// <param name="info">Info.</param>
		/// <param name="OnUICloseAction">On UI close action.</param>
		public static void Open(infoSkillOrb info, Action OnUICloseAction)
		{
			// Uses index 0 and position zero, so the popup appears at x 0, y 0.
			Open(info, 0, Vector3.zero, OnUICloseAction);
		}

		/// <summary>
		/// Open the specified data, position and OnUICloseAction.
		/// </summary>
		/// <param name="data">Data.</param>
		/// <param name="position">Position.</param>
		/// <param name="OnUICloseAction">On UI close action.</param>
		public static void Open(SkillData data, Vector3 position, Action OnUICloseAction)
		{
			euiBattleSkillDetailPopup script = nguiMng.instance.GetScene<euiBattleSkillDetailPopup>();
			if(script != null)
			{
				return ;
			}
			
			script = nguiMng.instance.AddScene<euiBattleSkillDetailPopup>(
				-1
			);

			script.data = data;
			script.OnUICloseAction = OnUICloseAction;
			// An index of -1 marks a popup opened from skill data rather than from a deployed orb
			// slot.
			script.deployIndex = -1;
			script.deployPositionX = position.x;
			script.deployPositionY = position.y;
			
			script.StartScene();
		}

		/// <summary>
		/// スキル詳細ポップアップを削除します..
		/// </summary>
		public static void Close()
		{
			euiBattleSkillDetailPopup script = nguiMng.instance.GetScene<euiBattleSkillDetailPopup>();
			if(script != null)
			{
				SoundMng.instance.PlaySE("MISSION_SKILL_CLOSE_WINDOW");
				// A scene that has not finished init is ended directly; an initialized one is
				// asked to hide with DispOff.
				if(!script.isInit)
				{
					script.EndScene();
				}
				else
				{
					script.DispOff();
				}
			}
		}
	}
}
