/// <summary>
/// 外部から呼び出されるダイアログ管理
/// </summary>
namespace Earth
{
    /// <summary>
    /// ダイアログ（ラベル表示だけ。パイプ選択不可）
    /// </summary>
    public  static class  DialogLabel
    {
        /// <summary>
        /// 開くタイミングかどうかのチェック
        /// </summary>
        public  static bool CheckTiming()
        {
            // Only another label dialog blocks this one. Neither the plain dialog nor isError is
            // checked, so a label can open over an ordinary or error dialog.
            if(IsDisp() == true)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// ダイアログ表示
        /// </summary>
        public  static void Disp( msgInfo    main
                                )
        {
            if(CheckTiming() == true)
            {
                // Same lookup-or-start path as Dialog.Disp; a null scene drops the request.
                euiDialogLabel    scene = SingletonMonoBehaviour< nguiMng >.instance.StartMissingScene< euiDialogLabel >();

                if(scene != null)
                {
                    scene.Disp( main );
                }
            }
        }

        /// <summary>
        /// ダイアログの表示のリクエスト
        /// </summary>
        public  static void DispOff()
        {
            // An active label is closed through the scene system and an inactive one is unloaded
            // directly; no callbacks are involved.
            euiDialogLabel    scene = SingletonMonoBehaviour< nguiMng >.instance.GetScene< euiDialogLabel >();

            if(scene != null)
            {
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
        /// ダイアログ中かどうか
        /// </summary>
        public  static bool IsDisp()
        {
            if(SingletonMonoBehaviour< nguiMng >.IsInstance())
            {
                euiDialogLabel    scene = SingletonMonoBehaviour< nguiMng >.instance.GetScene< euiDialogLabel >();

                //< ダイアログが表示中
                if(scene != null && scene.IsActive())
                {
                    return true;
                }
            }

            return false;
        }

        //-----------------------------------------------

        /// <summary>
        /// 開始。表示のロックできるなら、cantouchをfalseに、パイプは無効に
        /// </summary>
        public  static void OnStart()
        {
            // Label dialogs share Dialog's counter, so input stays locked until dialogs of both
            // kinds are closed.
            Dialog.OnStart();
        }

        /// <summary>
        /// 終了。表示のロックできるなら、cantouchをtrueに、パイプは有効に
        /// </summary>
        public  static void OnEnd()
        {
            Dialog.OnEnd();
        }
    }
}
