/*
 * Looks up named URL strings in the dynamically loaded assemblies: Get reads from URL_API and
 * GetLobby from URL_LOBBY. Each result is cast to string, so a non-string member throws.
 */
using UnityEngine;
using Ionic.Zip;

namespace Earth {
	namespace Asm  {
		namespace Member {
			public static class URL
			{
				public static string Get(string memberName)
				{
					return (string)SingletonMonoBehaviour<DynamicScriptMng>.instance.GetMember(DynamicScriptMng.ASM_NO.URL_API, memberName);
				}

				public static string GetLobby(string memberName)
				{
					return (string)SingletonMonoBehaviour<DynamicScriptMng>.instance.GetMember(DynamicScriptMng.ASM_NO.URL_LOBBY, memberName);
				}
			}
		}
	}
}
