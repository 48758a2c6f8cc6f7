/*
 * Shows the skill buildup result popup through one euiSkillBuildup.buildupSkillInfo. Building an
 * Info records the mode, popup objects, cache transforms and button callbacks, and it starts the
 * euiSkillBuildupPopup scene. Disp then runs a coroutine that calls Info.Setup, waits for isInit,
 * and opens the popup with the stored callbacks. DispOff closes the scene, Finalize calls Remove
 * on the build info, and IsFinished reports its finished flag, returning false for a null Info.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Earth.BaseUI
{
	public static class SkillBuildupPopup
	{
		public class Info
		{
			/// <summary>
			/// This becomes true only at the end of Setup, and it stays false if Setup returned
			/// early.
			/// </summary>
			private bool m_isInit;

			//Setup設定データ
			public euiSkillBuildup.buildupSkillInfo m_info;
			public euiSkillBuildupPopup.SetupPrefab m_cbSetup;
			public EarthUIButton.TouchAction m_cbCompChangeBaseEquip;
			public EarthUIButton.TouchAction m_cbCompSelectMat;
			public EarthUIButton.TouchAction m_cbCompReturnBase;
			public EarthUIButton.TouchAction m_cbBack;
			public EarthUIButton.TouchAction m_cbWarningBuildup;
			public EarthUIButton.TouchAction m_cbWarningBuildup2;
			public EarthUIButton.TouchAction m_cbNext;

			public GameObject m_popupComp;
			public GameObject m_popupSuccess;
			public euiBaseCommon m_common;
			public euiSkillBuildup.buildupSkillInfo.BUILDUP_MODE m_mode;
			public List<euiBaseCommon.cacheTransform> m_cacheTransformList;

			public Info(euiSkillBuildup.buildupSkillInfo.BUILDUP_MODE mode, euiBaseCommon _common, GameObject popupComp, GameObject popupSuccess, List<euiBaseCommon.cacheTransform> _cacheTransformList,
				            euiSkillBuildupPopup.SetupPrefab _cbSetup,
				            EarthUIButton.TouchAction _cbCompChangeBaseEquip,
				            EarthUIButton.TouchAction _cbCompSelectMat,
				            EarthUIButton.TouchAction _cbCompReturnBase,
				            EarthUIButton.TouchAction _cbBack,
				            EarthUIButton.TouchAction _cbWarningBuildup,
							EarthUIButton.TouchAction _cbNext
				            )
			{
				m_isInit			= false;

				m_info				= new euiSkillBuildup.buildupSkillInfo();
				m_info.m_mode 		= mode;
				m_common 			= _common;
				m_popupComp 		= popupComp;
				m_popupSuccess 		= popupSuccess;
				// A null list is replaced by an empty one, so SetupCacheTransform and the later
				// m_info.Setup always get a list.
				m_cacheTransformList = _cacheTransformList == null ? new List<euiBaseCommon.cacheTransform>() : _cacheTransformList;
				
				euiSkillBuildup.SetupCacheTransform( m_cacheTransformList );
				// With no setup callback given, the default binds to m_info.SetupPopup.
				m_cbSetup 			= _cbSetup == null ? new euiSkillBuildupPopup.SetupPrefab( m_info.SetupPopup ) : _cbSetup;
				m_cbCompChangeBaseEquip = _cbCompChangeBaseEquip;
				m_cbCompSelectMat	= _cbCompSelectMat;
				m_cbCompReturnBase	= _cbCompReturnBase;
				m_cbBack			= _cbBack;
				m_cbWarningBuildup	= _cbWarningBuildup;
				// No constructor argument feeds this slot, so it is passed to PopupUIOpen as null
				// unless the field is assigned after construction.
				m_cbWarningBuildup2	= null;
				m_cbNext			= _cbNext;
				
				SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiSkillBuildupPopup>( -1 );
			}

			public bool isInit{ get{ return m_isInit; } }

			/// <summary>
			/// If either skill is null, Setup returns without touching m_info and leaves isInit
			/// false. _baseEquip is not checked here. The build data is set up before the popup,
			/// because SetupPopupBuildupSkill works on what m_info.Setup stored.
			/// </summary>
			public void Setup( infoSkillOrb _beforeSkill,
				               infoEquipmentUnique _baseEquip,
				               infoSkillOrb _baseSkill,
			                   eBUILD_RESULT _buildupResult,
			                   bool isEnd
			                 )
			{
				if( _beforeSkill == null || _baseSkill == null )
				{
					return;
				}

				//スキルビルドデータ
				m_info.Setup( m_common, m_popupComp, m_popupSuccess, _beforeSkill, _baseEquip, _baseSkill, _buildupResult, m_cacheTransformList, isEnd );
				
				//ポップアップ
				m_info.SetupPopupBuildupSkill();

				m_isInit = true;
			}
		}

		/// <summary>
		/// The call returns at once. The popup opens later, inside a coroutine run by the
		/// CoroutineMng singleton.
		/// </summary>
		public static void Disp( SkillBuildupPopup.Info info,
	                             infoSkillOrb _beforeSkill,
	                             infoEquipmentUnique _baseEquip,
	                             infoSkillOrb _baseSkill,
	                             bool isEnd,
	                             eBUILD_RESULT _buildupResult = eBUILD_RESULT.BUILDUP_NEW,
			                     bool isCompRes = true
		                       )
		{
			SingletonMonoBehaviour<CoroutineMng>.instance.StartCoroutine(
				DispStart( info, _beforeSkill, _baseEquip, _baseSkill, isEnd, _buildupResult, isCompRes ) );
		}

		static IEnumerator	DispStart( SkillBuildupPopup.Info info,
	                                   infoSkillOrb _beforeSkill,
	                                   infoEquipmentUnique _baseEquip,
	                                   infoSkillOrb _baseSkill,
	                                   bool isEnd,
	                                   eBUILD_RESULT _buildupResult = eBUILD_RESULT.BUILDUP_NEW,
			                           bool isCompRes = true
		                             )
		{
			info.Setup( _beforeSkill, _baseEquip, _baseSkill, _buildupResult, isEnd );

			// Setup runs synchronously, so this loop only waits when Setup returned early. In that
			// case it yields every frame and the popup is never opened.
			while( info.isInit == false )
			{
				yield return new WaitForEndOfFrame();
			}

			info.m_info.PopupUIOpen( isCompRes,
				info.m_cbSetup,
		        info.m_cbCompChangeBaseEquip,
		        info.m_cbCompSelectMat,
		        info.m_cbCompReturnBase,	//突き放し→はい
		        info.m_cbBack,
		        info.m_cbWarningBuildup,
		        info.m_cbWarningBuildup2,	//やめる→はい
		        info.m_cbNext
			);
		}

		/// <summary>
		/// info is not used. The open popup scene is looked up through nguiMng, and nothing happens
		/// if that scene is not present.
		/// </summary>
		public static void DispOff( SkillBuildupPopup.Info info )
		{
			euiSkillBuildupPopup uiScene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiSkillBuildupPopup>();
			if( uiScene != null )
			{
				uiScene.UICloseStart( false );
			}
		}

		/// <summary>
		/// A null info is ignored.
		/// </summary>
		public static void Finalize( SkillBuildupPopup.Info info )
		{
			if( info != null )
			{
				info.m_info.Remove();
			}
		}

		public static bool IsFinished( SkillBuildupPopup.Info info )
		{
			if( info != null )
			{
				return info.m_info.isFinished;
			}
			return false;
		}
	}
}
