/*
 * Opens the notice scenes through the nguiMng singleton and loads a notice's image into a texture.
 * NoticeTop.Disp starts the top notice scene and hands it the pickup flag and end callback before
 * showing it. IsActive reports whether any one of the top, detail or list notice scenes is active.
 * NoticeDetail.Disp adds the detail scene and sets its id, mode and callback before StartScene and
 * Disp. NoticePanel.DownLoadImage is a coroutine that fills a texture from a cached file under the
 * temporary cache path, or else from a download, and then shows the list frame.
 */
namespace Earth.NoticeUI
{
	using System;
    using System.IO;
    using System.Collections;
    using UnityEngine;

    /// <summary>
    /// メニューからのお知らせ表示
    /// </summary>
	public static class NoticeTop
	{
		/// <summary>
		/// Disp the specified onNoticeEndAction.
		/// </summary>
		/// <param name="onNoticeEndAction">On notice end action.</param>
		public static void Disp(bool pickupchk, Action onNoticeEndAction = null)
		{
            euiNotice noticeScene = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiNotice>();
            // When no scene comes back, nothing is shown and the callback is never stored, so it
            // will not run.
            if (noticeScene != null) {
                noticeScene.OnNoticeEndAction = onNoticeEndAction;
                noticeScene.IsPickupCheck     = pickupchk;
                noticeScene.Disp();
            }
		}
		
		/// <summary>
		/// Determines whether this instance is active.
		/// </summary>
		/// <returns><c>true</c> if this instance is active; otherwise, <c>false</c>.</returns>
		public static bool IsActive()
		{
			// The scenes are checked one by one and the first active one returns true; a scene
			// that is not found counts as inactive.
			euiScene scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiNotice>();
			if (scene != null && scene.IsActive()) {
				return true;
			}
			
			scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiNoticeDetail>();
			if (scene != null && scene.IsActive()) {
				return true;
			}
			
			scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiNoticeList>();
			if (scene != null && scene.IsActive()) {
				return true;
			}
			return false;
		}
    }

    /// <summary>
    /// お知らせ詳細表示
    /// </summary>
    public static class NoticeDetail
    {
        /// <summary>
        /// Disp the specified noticeId and onNoticeEndAction.
        /// </summary>
        /// <param name="noticeId">Notice identifier.</param>
        /// <param name="onNoticeEndAction">On notice end action.</param>
        public static void Disp(int noticeId, euiNoticeDetail.eDispMode mode, Action onNoticeEndAction = null)
        {
            euiNoticeDetail noticeScene = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiNoticeDetail>();
            if (noticeScene != null) {
                noticeScene.NoticeID         = noticeId;
				noticeScene.OnNoticeEndAction= onNoticeEndAction;
                noticeScene.DispMode         = mode;
                noticeScene.StartScene();
                noticeScene.Disp();
            }
        }
    }

    /// <summary>
    /// 情報パネル部分の処理
    /// </summary>
    public static class NoticePanel
    {
        /// <summary>
        /// comm must not be null. An empty infoImg skips the image but still shows listFrame.
        /// </summary>
        public static IEnumerator DownLoadImage(Transform listFrame, commNoticeInfo comm, UITexture tex)
        {
            // 画像
            if (!string.IsNullOrEmpty(comm.infoImg))
            {
                string path = string.Format("{0}/{1}", Application.temporaryCachePath, comm.infoImg);
                // infoImg may hold separators or "..", so the joined path can fall outside the
                // cache folder; for example "a/b.png" stays inside, while "../x.png" resolves
                // outside and is then always downloaded and never written.
                bool cacheable = IsInsideFolder(Application.temporaryCachePath, path);
                if (!cacheable || !File.Exists(path))
                {
                    using(WWW www = new WWW(GAMEDEFINE.SQUARE_ZENVIVEL_BRIDGE_URL + comm.infoImg)) {
                        yield return www;
                        // A failed download leaves the texture as it was, and listFrame is still
                        // activated below.
                        if (www.error == null && tex != null) {
                            tex.mainTexture	= www.texture;
                            if (cacheable) {
                                // The directory is created first because infoImg can name
                                // subfolders.
                                Directory.CreateDirectory(Path.GetDirectoryName(path));
                                File.WriteAllBytes(path, www.bytes);
                            }
                        }
                    }
                }
                else
                {
                    byte[] imageBytes = File.ReadAllBytes(path);
                    // LoadImage resizes the texture to the image's own size, so 512x128 is only a
                    // starting size.
                    Texture2D tex2D = new Texture2D(512, 128);
                    if (tex2D.LoadImage(imageBytes) && tex != null) {
                        tex.mainTexture = tex2D;
                    }
                }
            }

            uiUtil.SetActive(listFrame, true);
        }

        private static bool IsInsideFolder(string baseDir, string path)
        {
            try {
                // The root gets exactly one trailing separator, so a sibling folder such as
                // "cache2/x" does not match the prefix "cache". Any exception, such as an invalid
                // path, returns false and turns off caching for that file.
                string root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                return Path.GetFullPath(path).StartsWith(root, StringComparison.Ordinal);
            }
            catch (Exception) {
                return false;
            }
        }
    }

}
