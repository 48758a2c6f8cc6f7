/*
 * Static entry points that open the gem shop UI on a chosen window. Each method looks up the
 * existing scene through the nguiMng singleton and adds one only when none is found. It then sets
 * the window selector and close callback and calls StartScene and then Disp. OpenMenu does the
 * same with euiMenu, choosing its GEMSHOP entry and setting m_onlyOneMenu.
 */
using UnityEngine;
using System;

namespace Earth
{
	/*---------------------------------------------------------------------*/
	//	ジェムショップ
	/*---------------------------------------------------------------------*/
	public static class GemShop
	{
		/// <summary>
		/// 宝石操作画面の表示
		/// </summary>
		/// <param name="compCB"></param>
		public static void Finalize( Action compCB = null )
		{
			// An open euiGemShop is reused, so calling this while the shop is showing switches its
			// window rather than adding a second scene.
			euiGemShop pNowScene	= nguiMng.instance.GetScene<euiGemShop>();

			if (pNowScene == null){
				pNowScene			= nguiMng.instance.AddScene<euiGemShop>(-1);
			}

			// If AddScene also returns null, nothing is shown and compCB is never stored, so the
			// caller's callback is dropped.
			if( pNowScene != null ){
				// FINALIZE_ONLY is the only difference from Open, OpenExpand and OpenStamina,
				// which pick LIST, EXPAND and STAMINA the same way.
				pNowScene.nowWindow	= euiGemShop.eWIN.FINALIZE_ONLY;
				pNowScene.m_closeCB	= compCB;
				pNowScene.StartScene();
				pNowScene.Disp();
			}
		}



		/*---------------------------------------------------------------------*/
		//	メニュー画面を表示する
		/*---------------------------------------------------------------------*/
		public static void OpenMenu( Action closeCB = null )
		{
			// Unlike the other entry points, this drives the menu scene rather than euiGemShop, so
			// its callback goes to euiMenu.
			euiMenu pNowScene = nguiMng.instance.GetScene<euiMenu>();
			if (pNowScene == null)
			{
				pNowScene = nguiMng.instance.AddScene<euiMenu>( -1 );
			}

			if (pNowScene != null)
			{
				// nowWindow, m_closeCB and m_onlyOneMenu are all assigned before StartScene and
				// Disp run.
				pNowScene.nowWindow = euiMenu.eMENU.GEMSHOP;
				pNowScene.m_closeCB = closeCB;
				pNowScene.m_onlyOneMenu = true;
				pNowScene.StartScene();
				pNowScene.Disp();
			}
		}
		
		/*---------------------------------------------------------------------*/
		//	宝石ショップを表示する
		/*---------------------------------------------------------------------*/
		public static void Open( Action closeCB = null )
		{
			euiGemShop pNowScene = nguiMng.instance.GetScene<euiGemShop>();
			if (pNowScene == null)
			{
				pNowScene = nguiMng.instance.AddScene<euiGemShop>( -1 );
			}

			if (pNowScene != null)
			{
				pNowScene.nowWindow = euiGemShop.eWIN.LIST;
				pNowScene.m_closeCB = closeCB;

				pNowScene.StartScene();
				pNowScene.Disp();
			}
		}

		/// <summary>
		/// 宝石拡張ショップを開く
		/// </summary>
		/// <param name="closeCB"></param>
		public static void OpenExpand( Action closeCB = null )
		{
			euiGemShop pNowScene = nguiMng.instance.GetScene<euiGemShop>();
			if( pNowScene == null )
			{
				pNowScene = nguiMng.instance.AddScene<euiGemShop>( -1 );
			}

			if( pNowScene != null )
			{
				pNowScene.nowWindow = euiGemShop.eWIN.EXPAND;
				pNowScene.m_closeCB = closeCB;

				pNowScene.StartScene();
				pNowScene.Disp();
			}
		}

		
		/// <summary>
		/// 宝石ショップ、むりょうが開く
		/// </summary>
		/// <param name="closeCB"></param>
		public static void OpenStamina( Action closeCB = null )
		{
			euiGemShop pNowScene = nguiMng.instance.GetScene<euiGemShop>();
			if (pNowScene == null)
			{
				pNowScene = nguiMng.instance.AddScene<euiGemShop>( -1 );
			}

			if (pNowScene != null)
			{
				pNowScene.nowWindow = euiGemShop.eWIN.STAMINA;
				pNowScene.m_closeCB = closeCB;

				pNowScene.StartScene();
				pNowScene.Disp();
			}
		}
	}
}
