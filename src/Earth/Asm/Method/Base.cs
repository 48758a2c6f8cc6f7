/*
 * Forwards equipment and skill build-up calculations to same-named methods in the dynamically
 * loaded BASE assembly through DynamicScriptMng.InvokeMethod. Each wrapper boxes its arguments
 * into an object array in declared order and unboxes the result. The formulas themselves live in
 * that assembly; this class fixes only the method names, argument order and return types.
 */
using UnityEngine;
using Ionic.Zip;

namespace Earth {
	namespace Asm  {
		namespace Method {
			public static class Base
			{
				/// <summary>
				/// Arguments are boxed as int, int, int, float in this order. The invoked method
				/// must return a boxed int, or the cast throws.
				/// </summary>
				public static int GetBuildupEquipCost(int b, int n, int f1, float f2)
				{
					return (int)SingletonMonoBehaviour<DynamicScriptMng>.instance.InvokeMethod(DynamicScriptMng.ASM_NO.BASE, "GetBuildupEquipCost", new object[]{b, n, f1, f2});
				}

				public static float GetBuildupEquipExp(int e, int b, float f1, float f2, int c1, int c2)
				{
					return (float)SingletonMonoBehaviour<DynamicScriptMng>.instance.InvokeMethod(DynamicScriptMng.ASM_NO.BASE, "GetBuildupEquipExp", new object[]{e, b,f1, f2, c1, c2});
				}

				public static int GetBuildupEquipExp2(float c, float f)
				{
					return (int)SingletonMonoBehaviour<DynamicScriptMng>.instance.InvokeMethod(DynamicScriptMng.ASM_NO.BASE, "GetBuildupEquipExp2", new object[]{c, f});
				}

				public static int GetBuildupSkillCost(int b, int n, int f1, float f2)
				{
					return (int)SingletonMonoBehaviour<DynamicScriptMng>.instance.InvokeMethod(DynamicScriptMng.ASM_NO.BASE, "GetBuildupSkillCost", new object[]{b, n, f1, f2});
				}

				public static float GetBuildupSkillExp(int e, int b, float f1)
				{
					return (float)SingletonMonoBehaviour<DynamicScriptMng>.instance.InvokeMethod(DynamicScriptMng.ASM_NO.BASE, "GetBuildupSkillExp", new object[]{e, b, f1});
				}

				public static int GetBuildupSkillExp2(float c, float f)
				{
					return (int)SingletonMonoBehaviour<DynamicScriptMng>.instance.InvokeMethod(DynamicScriptMng.ASM_NO.BASE, "GetBuildupSkillExp2", new object[]{c, f});
				}
			}
		}
	}
}
