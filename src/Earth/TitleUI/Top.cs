/*
 * Asks the shared UI manager to start the title scene and returns that scene instance to the
 * caller.
 */
using Earth.Primitive;

namespace Earth.TitleUI
{
    /// <summary>
    /// タイトル画面
    /// </summary>
    public static class Top
    {
        /// <summary>
        /// ロード
        /// </summary>
        public static euiTitleTop Load()
        {
            return SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiTitleTop>();
        }
    }
}
