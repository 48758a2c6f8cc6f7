/*
 * Builds the web page addresses from one host. Host reads an environment variable, falls back to a
 * built-in default and strips trailing slashes, and each page property appends its own path to it.
 * The two inherit builders add an escaped uuid and the device number as query parameters. The
 * support and Q&A flags come from the variable master through GetDispType.
 */
using System;

namespace Earth {
	/// <summary>
	/// Webページ（規約、著作権、ヘルプ、データ引き継ぎ、サポート・Q&amp;A）のURL。
	/// ページを置くWebサーバーは環境変数 EARTH_WEB_URL で指定する（既定はこのマシンの http://localhost:8080）。
	/// サポート・Q&amp;A を表示するかは variable の DALTALOR_WEB_DISP_* で決まる。
	/// </summary>
	public static class URL
	{
		public enum DALTALOR_DISP_TYPE
		{
			OFF = 0,
			ON = 1,
		}

		private const string WEB_URL_ENV = "EARTH_WEB_URL";
		private const string WEB_URL_DEFAULT = "http://localhost:8080";

		/// <summary>WebサーバーのURL（末尾の "/" 無し）</summary>
		public static string Host
		{
			get
			{
				// The variable is read on every access, so each property reflects the current
				// process environment.
				string host = System.Environment.GetEnvironmentVariable(WEB_URL_ENV);
				if (string.IsNullOrEmpty(host))
				{
					host = WEB_URL_DEFAULT;
				}
				// Trailing slashes are all removed, so a host ending in "/" or "//" still gives
				// exactly one slash before a path such as "/legal/".
				return host.TrimEnd('/');
			}
		}

		public static string Legal { get { return Host + "/legal/"; } }			// 利用規約
		public static string Privacy { get { return Host + "/privacy/"; } }		// プライバシーポリシー
		public static string CopyRight { get { return Host + "/copyright/"; } }	// 著作権
		public static string Credits { get { return Host + "/credits/"; } }		// クレジット
		public static string Help { get { return Host + "/help/"; } }			// お問い合わせ
		public static string HowToPlayDir { get { return Host + "/howtoplay"; } }	// 遊び方のページの置き場所
		public static string HowToPlay { get { return HowToPlayDir + "/index.html"; } }	// 遊び方
		public static string ShopLegal1 { get { return Host + "/shop/legal1/"; } }	// 資金決済法に基づく表示
		public static string ShopLegal2 { get { return Host + "/shop/legal2/"; } }	// 特定商取引法に基づく表示

		/// <summary>サポートページを表示するか（DALTALOR_DISP_TYPE）</summary>
		public static int DALTALOR_WEB_DISP_SUPPORT { get { return GetDispType("DALTALOR_WEB_DISP_SUPPORT"); } }
		/// <summary>Q&amp;Aページを表示するか（DALTALOR_DISP_TYPE）</summary>
		public static int DALTALOR_WEB_DISP_QA { get { return GetDispType("DALTALOR_WEB_DISP_QA"); } }

		/// <summary>
		/// 別の端末からデータを引き継ぐページ。端末の uuid と端末種別を渡す。
		/// </summary>
		public static string CreateDataInheritURI(string uuid, int deviceType)
		{
			// A null uuid becomes an empty value, and EscapeDataString percent-encodes characters
			// such as & or = so they cannot split the query.
			return Host + "/inherit/?uuid=" + Uri.EscapeDataString(uuid ?? string.Empty) + "&device=" + deviceType;
		}

		/// <summary>
		/// 引き継ぎのためにこの端末のデータを登録するページ。
		/// </summary>
		public static string CreateRegisterDataInheritURI(string uuid, int deviceType)
		{
			return Host + "/inherit/regist/?uuid=" + Uri.EscapeDataString(uuid ?? string.Empty) + "&device=" + deviceType;
		}

		private static int GetDispType(string id)
		{
			// Without a dbVariableMast instance both display flags read as OFF.
			if (!SingletonMonoBehaviour<dbVariableMast>.IsInstance())
			{
				return (int)DALTALOR_DISP_TYPE.OFF;
			}
			// OFF is passed as GetInt's fallback value.
			return SingletonMonoBehaviour<dbVariableMast>.instance.GetInt(id, (int)DALTALOR_DISP_TYPE.OFF);
		}
	}
}
