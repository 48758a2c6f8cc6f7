/*
 * Runs the login-bonus check as a coroutine: it sends a login request through SessionMng, waits
 * for it, turns each result into an ApiInfo and hands the list to an euiLoginBonus scene. It then
 * keeps running until that scene reports it closed. The static isOpened flag links the two.
 * DoCheckAndOpen sets it before opening, and OnCloseLoginBonus, passed to the scene as its close
 * callback, clears it. checkAndOpen_ holds the running enumerator, so the timed entry point
 * refuses to start a second run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Earth.Login;

namespace Earth.LoginUI
{
    public static class LoginBonus
    {
        private static bool isOpened;
        private static IEnumerator checkAndOpen_ = null;

        /// <summary>
        /// While an earlier run is still tracked in checkAndOpen_, nothing starts and null is
        /// returned.
        /// </summary>
        public static YieldInstruction CheckAndOpen(long time)
        {
            if (checkAndOpen_ == null)
            {
                checkAndOpen_ = DoCheckAndOpen(time);
                return CoroutineMng.Start(checkAndOpen_);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Starts a run with time 0 without checking or setting checkAndOpen_.
        /// </summary>
        public static YieldInstruction CheckAndOpen()
        {
            return CoroutineMng.Start(DoCheckAndOpen(0));
        }

        static IEnumerator DoCheckAndOpen(long time)
        {
            var commData = SingletonMonoBehaviour<SessionMng>.instance.LoginDoExec((CBCommData)null, time);

            // Polls once per frame until the request stops connecting. A session error ends the
            // wait early, and IsSuccess then decides whether a list is built.
            while (commData.IsConnecting())
            {
                if (SingletonMonoBehaviour<SessionMng>.instance.IsError())
                {
                    // 失敗
                    break;
                }

                yield return 0;
            }
            List<ApiInfo> apiInfoList = null;

            if (commData.IsSuccess())
            {
                var resultList = SessionUtil.JsonToLoginDoExec(commData);
                apiInfoList = new List<ApiInfo>();
                foreach (var result in resultList)
                {
                    apiInfoList.Add(new ApiInfo(result));
                }
            }

            // Touch is re-enabled whether the request succeeded or not.
            SingletonMonoBehaviour<nguiMng>.instance.canTouch = true;

            // A failed request leaves apiInfoList null, so no scene opens and the run ends here.
            if (apiInfoList == null)
            {
                checkAndOpen_ = null;
                yield break;
            }

            isOpened = true;
            // When an euiLoginBonus scene already exists, Open calls this callback at once, which
            // clears isOpened again.
            Open(apiInfoList, OnCloseLoginBonus);
            while (isOpened)
            {
                yield return 0;
            }
            checkAndOpen_ = null;
        }

        private static void OnCloseLoginBonus()
        {
            isOpened = false;
        }

        /// <summary>
        /// Reuses an existing euiLoginBonus scene or adds one. When one exists, the given callback
        /// is invoked before being attached. The scene then gets the list and callback and is
        /// started.
        /// </summary>
        public static void  Open(List<ApiInfo> apiInfoList, System.Action OnCloseLoginBonus)
        {
            euiLoginBonus scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiLoginBonus>();
            if (scene == null)
            {
                scene = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiLoginBonus>(-1);
            }
            else
            {
                // 前のオブジェクトからコールバック貰わなかったので嫌々だけど呼んで掃除する
                if (OnCloseLoginBonus != null) OnCloseLoginBonus();
            }

            scene.apiInfoList = apiInfoList;
            scene.OnCloseLoginBonus = OnCloseLoginBonus;
            scene.StartScene();
        }

		/// <summary>
		/// Same lookup as the list overload, but sets no apiInfoList and never invokes the callback
		/// early. An overrideScreenScale of 0 keeps the default screen scale.
		/// </summary>
		public static void  Open(System.Action OnCloseLoginBonus, float overrideScreenScale = 0)
        {
            euiLoginBonus scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiLoginBonus>();
            if (scene == null)
            {
                scene = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiLoginBonus>(-1);
            }
			scene.overrideScreenScale = overrideScreenScale;
            scene.OnCloseLoginBonus = OnCloseLoginBonus;
            scene.StartScene();
        }
    }
}
