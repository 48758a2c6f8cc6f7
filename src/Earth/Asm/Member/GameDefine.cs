/*
 * Typed accessors that fetch a named member from the dynamically loaded GAMEDEFINE assembly
 * through DynamicScriptMng.GetMember and cast the returned object. Each cast is direct, so a
 * member of another type throws InvalidCastException. Unboxing a null result into int, float or
 * long throws NullReferenceException, while the string and array getters pass null through.
 */
using UnityEngine;
using Ionic.Zip;

namespace Earth {
	namespace Asm  {
		namespace Member {
			public static class GameDefine
			{
				public static string GetStr(string memberName)
				{
					return (string)SingletonMonoBehaviour<DynamicScriptMng>.instance.GetMember(DynamicScriptMng.ASM_NO.GAMEDEFINE, memberName);
				}
				
				/// <summary>
				/// Unboxing needs the exact boxed type, so a member stored as long or short fails
				/// here even when its value would fit in an int.
				/// </summary>
				public static int GetInt(string memberName)
				{
					return (int)SingletonMonoBehaviour<DynamicScriptMng>.instance.GetMember(DynamicScriptMng.ASM_NO.GAMEDEFINE, memberName);
				}
				
				public static float GetFloat(string memberName)
				{
					return (float)SingletonMonoBehaviour<DynamicScriptMng>.instance.GetMember(DynamicScriptMng.ASM_NO.GAMEDEFINE, memberName);
				}
				
				public static long GetLong(string memberName)
				{
					return (long)SingletonMonoBehaviour<DynamicScriptMng>.instance.GetMember(DynamicScriptMng.ASM_NO.GAMEDEFINE, memberName);
				}

				public static string[] GetStrArry(string memberName)
				{
					return (string[])SingletonMonoBehaviour<DynamicScriptMng>.instance.GetMember(DynamicScriptMng.ASM_NO.GAMEDEFINE, memberName);
				}

				public static float[] GetFloatArry(string memberName)
				{
					return (float[])SingletonMonoBehaviour<DynamicScriptMng>.instance.GetMember(DynamicScriptMng.ASM_NO.GAMEDEFINE, memberName);
				}
			}
		}
	}
}
