/*
 * Static gate for the app's modal dialogs. Each Disp overload and the two error calls first ask
 * CheckTiming, which refuses while any dialog is showing (this one, the title download
 * confirmation or the maintenance dialog) and refuses plain dialogs once isError is set. They then
 * get the euiDialog scene from nguiMng and hand it the messages. isError is shared state: Error
 * and ErrorRetry set it, DispOff clears it, and euiDialog and OnEnd read it. OnStart and OnEnd
 * keep m_dialogCount, so hiding the web view, locking touch and pausing title BGM happen at the
 * first dialog and are undone after the last.
 */
using System; //Action

namespace Earth
{
    /// <summary>
    /// 外部から呼び出されるダイアログ管理
    /// </summary>
    public  static class  Dialog
    {
        /// <summary>
        /// Set by Error and ErrorRetry, cleared by DispOff and Clear. While true,
        /// CheckTiming(false) rejects every plain Disp, OnStart stops counting nested dialogs,
        /// OnEnd skips restoring input, and euiDialog makes OK the back button.
        /// </summary>
        public  static bool       isError     = false;    //< エラーフラグ
        /// <summary>
        /// Read by euiDialog when it wires its buttons and when one is pressed. True makes each
        /// button fire once and close the dialog. False keeps the dialog open and only runs the
        /// callback, so the caller must close it with DispOff. An instance that is already built
        /// keeps the wiring it got.
        /// </summary>
        public  static bool       isCloseAuto = true;     //< 自動で終了するか

        /// <summary>
        /// Open dialog count kept by OnStart and OnEnd; it never drops below zero.
        /// </summary>
        private static int        m_dialogCount = 0;      //< ダイアログが表示されている数

        //-----------------------------------------------

        /// <summary>
        /// クリア
        /// </summary>
        public  static void  Clear()
        {
            // Only resets the fields; no scene is closed, and the web view, touch and BGM changes
            // made by OnStart are not undone here.
            isError       = false;
            isCloseAuto   = true;

            m_dialogCount = 0;
        }

        /// <summary>
        /// 開くタイミングかどうかのチェック
        /// </summary>
        public  static bool CheckTiming( bool  error )
        {
            // Any dialog on screen blocks a new one; the request is dropped, not queued.
            if(IsDisp() == true)
            {
                return false;
            }

            // While an error is pending only error requests pass, so an error dialog can't be
            // replaced by an ordinary one. Example: after Error, Disp("X") shows nothing until
            // DispOff clears the flag.
            if(isError == true && error == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// ダイアログ表示
        /// </summary>
        public  static void Disp( msgInfo    main
                                , msgInfo    ok
                                , euiDialog.CallBack callback = null )
        {
            // Forwards with no Cancel message, so only OK is shown.
            Disp( main, ok, null, callback );
        }

        /// <summary>
        /// ダイアログ表示
        /// </summary>
        public  static void Disp( msgInfo    main
                                , msgInfo    ok
                                , msgInfo    cancel
                                , euiDialog.CallBack callback = null )
        {
            // Every Disp overload follows the same path: check timing, get the euiDialog scene
            // from nguiMng, and pass the arguments through; a null scene silently skips the
            // request.
            if(CheckTiming( false ) == true)
            {
                euiDialog    scene = SingletonMonoBehaviour< nguiMng >.instance.StartMissingScene< euiDialog >();

                if(scene != null)
                {
                    scene.Disp( main, ok, cancel, callback );
                }
            }
        }

        /// <summary>
        /// Each string overload below matches an euiDialog.Disp overload of the same shape, which
        /// fills in default button texts and message kinds.
        /// </summary>
        public static  void Disp( string    msg      //< 表示するメッセージ
                                , eMsgKind  msgKind  //< 表示するメッセージのメッセージ種別
                                , string    ok       //< OKボタンのメッセージ
                                , eMsgKind  okKind   //< OKボタンのメッセージのメッセージ種別
                                , string    cancel   //< CancelボタンのメッセージCancelは使わないならnullを入れる
                                , eMsgKind  cancelKind //< Cancelボタンのメッセージ種別
                                , euiDialog.CallBack callback = null )
        {
            if(CheckTiming( false ) == true)
            {
                euiDialog    scene = SingletonMonoBehaviour< nguiMng >.instance.StartMissingScene< euiDialog >();

                if(scene != null)
                {
                    scene.Disp( msg, msgKind, ok, okKind, cancel, cancelKind, callback );
                }
            }
        }
        public static  void Disp( string    msg      //< 表示するメッセージ
                                , eMsgKind  msgKind  //< 表示するメッセージ種別
                                , string    ok       //< OKボタンのメッセージ
                                , eMsgKind  okKind   //< OKボタンのメッセージ種別
                                , euiDialog.CallBack callback = null )
        {
            if(CheckTiming( false ) == true)
            {
                euiDialog    scene = SingletonMonoBehaviour< nguiMng >.instance.StartMissingScene< euiDialog >();

                if(scene != null)
                {
                    scene.Disp( msg, msgKind, ok, okKind, callback );
                }
            }
        }
        public static  void Disp( string    msg      //< 表示するメッセージ
                                , eMsgKind  msgKind  //< 表示するメッセージのメッセージ種別
                                , euiDialog.CallBack callback = null )
        {
            if(CheckTiming( false ) == true)
            {
                euiDialog    scene = SingletonMonoBehaviour< nguiMng >.instance.StartMissingScene< euiDialog >();

                if(scene != null)
                {
                    scene.Disp( msg, msgKind, callback );
                }
            }
        }
        public static  void Disp( string    msg         //< 表示するメッセージ
                                , string    ok          //< OKボタンのメッセージ
                                , string    cancel      //< Cancelボタンのメッセージ
                                , euiDialog.CallBack callback = null )
        {
            if(CheckTiming( false ) == true)
            {
                euiDialog    scene = SingletonMonoBehaviour< nguiMng >.instance.StartMissingScene< euiDialog >();

                if(scene != null)
                {
                    scene.Disp( msg, ok, cancel, callback );
                }
            }
        }
        public static  void Disp( string    msg         //< 表示するメッセージ
                                , string    ok     //< OKボタンのメッセージ
                                , euiDialog.CallBack callback = null )
        {
            if(CheckTiming( false ) == true)
            {
                euiDialog    scene = SingletonMonoBehaviour< nguiMng >.instance.StartMissingScene< euiDialog >();

                if(scene != null)
                {
                    scene.Disp( msg, ok, callback );
                }
            }
        }
        public static  void Disp( string    msg         //< 表示するメッセージ
                                , euiDialog.CallBack callback = null )
        {
            if(CheckTiming( false ) == true)
            {
                euiDialog    scene = SingletonMonoBehaviour< nguiMng >.instance.StartMissingScene< euiDialog >();

                if(scene != null)
                {
                    scene.Disp( msg, callback );
                }
            }
        }

        /// <summary>
        /// エラーダイアログ表示
        /// </summary>
        public  static void Error( string    msg         //< 表示するメッセージ
                                 , eMsgKind  msgKind     //< 表示するメッセージ種別
                                 , euiDialog.CallBack callback = null )
        {
            // Set before the timing check, so it stays set even when another dialog blocks this
            // one and nothing is shown; later plain Disp calls are then refused until DispOff.
            isError = true;

            // Passing true lets this through an existing error state, but it is still refused
            // while any dialog is on screen.
            if(CheckTiming( true ) == true)
            {
                euiDialog    scene = SingletonMonoBehaviour< nguiMng >.instance.StartMissingScene< euiDialog >();

                if(scene != null)
                {
                    scene.Disp( msg, msgKind, callback );
                }
            }
        }

        /// <summary>
        /// やり直しエラーダイアログ表示
        /// </summary>
        public  static void ErrorRetry( string    msg         //< 表示するメッセージ
                                       , eMsgKind  msgKind     //< 表示するメッセージ種別
                                       , euiDialog.CallBack callback = null )
        {
            isError = true;

            if(CheckTiming( true ) == true)
            {
                euiDialog    scene = SingletonMonoBehaviour< nguiMng >.instance.StartMissingScene< euiDialog >();

                if(scene != null)
                {
                    // Fixed button keys of APP kind: OK carries the retry text and Cancel the
                    // back-to-title text, so the callback gets true for retry and false for back
                    // to title.
                    scene.Disp( msg, msgKind, "APP_RETRY", eMsgKind.APP, "APP_BACK_TITLE", eMsgKind.APP, callback );
                }
            }
        }

        /// <summary>
        /// ダイアログの表示のリクエスト
        /// </summary>
        public  static void DispOff( Action callback = null )
        {
            // Cleared first so that euiDialog.Unload, which checks this flag, runs its fade-in and
            // the OnEnd count decrement on this path.
            isError = false;
            // Uses GetScene rather than StartMissingScene; with no scene the call only clears
            // isError.
            euiDialog    scene = SingletonMonoBehaviour< nguiMng >.instance.GetScene< euiDialog >();

            if(scene != null)
            {
                //< コールバックはクリアしておく
                scene.ClearCallBack();

                // The button callback was dropped just above, so closing from here reports no
                // button result; only this callback runs when the dialog is unloaded.
                scene.SetCallBackDispOff( callback );   //< 戻った時に呼ばれるコールバックを設定

                // An active scene is closed through the scene system. A scene with no loaded
                // object is unloaded directly, which still runs the disp-off callback.
                if(scene.IsActive() == true)
                {
                    scene.DispOff();
                }
                else
                {
                    scene.Unload();
                }
            }
        }

        /// <summary>
        /// エラーが発生中で、ダイアログ閉じる
        /// </summary>
        public static void DispOffError()
        {
            // Lets callers close error dialogs and leave ordinary ones alone.
            if(isError == true)
            {
                DispOff();
            }
        }

        /// <summary>
        /// ダイアログ中かどうか
        /// </summary>
        public  static bool IsDisp()
        {
            // Without the nguiMng singleton no dialog scene can be looked up, so this reports
            // false.
            if(SingletonMonoBehaviour< nguiMng >.IsInstance())
            {
                euiDialog    scene = SingletonMonoBehaviour< nguiMng >.instance.GetScene< euiDialog >();

                //< ダイアログが表示中
                if(scene != null && scene.IsActive())
                {
                    // A scene counts as displayed as soon as its object is loaded, including while
                    // it is still loading or animating.
                    return true;
                }

                // The title download confirmation and the maintenance dialog also block new
                // dialogs.
                if(TitleUI.ConfirmDownload.IsDisp())
                {
                    return true;
                }

                if(MaintenanceDialog.IsDisp() == true)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// エラーダイアログかどうか
        /// </summary>
        public  static bool IsDispError()
        {
            // True only while an error is flagged and some dialog is shown.
            return (isError == true) ? IsDisp() : false;
        }

        /// <summary>
        /// ダイアログ開くことができるかどうか
        /// </summary>
        public static bool CanDisp()
        {
            return (IsDisp() == false && isError == false);
        }

        //-----------------------------------------------

        /// <summary>
        /// 開始。表示のロックできるなら、cantouchをfalseに、パイプは無効に
        /// </summary>
        public  static void OnStart()
        {
            // Only the first dialog takes the lock. It hides the web view, refreshes touch state
            // and button callbacks, and pauses title BGM unless a full-screen web view scene
            // exists.
            if(m_dialogCount == 0)
            {
                //< Web表示を非表示
                SingletonMonoBehaviour< StaticComponentMng >.instance.DispOffWebView();

                SingletonMonoBehaviour< nguiMng >.instance.UpdateCanTouch();

                euiButtonMng.instance.UpdateCallbackEnabled();  //< オブジェクトのTouchフラグを更新

                //ダイアログをひらいたときに、TitleのBGMをとめてほしい
                if (SingletonMonoBehaviour<SoundMng>.IsInstance() && (SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiFullScreenWebView>() == null))
                {
                    SingletonMonoBehaviour<SoundMng>.instance.PauseTitleBGM();
                }

                m_dialogCount++;
            }
            else if(isError == false)
            {
                //< 一番最初だけエラーでないと入らないように
                m_dialogCount++;
            }
        }

        /// <summary>
        /// 終了。表示のロックできるなら、cantouchをtrueに、パイプは有効に
        /// </summary>
        public  static void OnEnd()
        {
            // Clamped so an unmatched OnEnd leaves the count at zero. Example: two open dialogs
            // give 2; the first OnEnd gives 1 and restores nothing, the second gives 0 and
            // restores.
            m_dialogCount = UnityEngine.Mathf.Max( m_dialogCount-1, 0 );

            // While isError is set the restore is skipped even at zero, so input, web view and BGM
            // stay locked until a later OnEnd runs with the flag cleared.
            if(m_dialogCount == 0 && isError == false)
            {
                //< Web表示を表示
                SingletonMonoBehaviour< StaticComponentMng >.instance.DispWebView();

                SingletonMonoBehaviour< nguiMng >.instance.UpdateCanTouch();

                euiButtonMng.instance.UpdateCallbackEnabled();  //< オブジェクトのTouchフラグを更新

                //TitleのBGMをとめてたので、動かしてほしい
                if (SingletonMonoBehaviour<SoundMng>.IsInstance() && (SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiFullScreenWebView>() == null))
                {
                    SingletonMonoBehaviour<SoundMng>.instance.ResumeTitleBGM();
                }
            }
        }
    }
}
