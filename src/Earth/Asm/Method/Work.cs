/*
 * Forwards status, HP, food, passive and pheno calculations to same-named methods in the
 * dynamically loaded WORK assembly through DynamicScriptMng.InvokeMethod. Each wrapper packs its
 * parameters into an object array in declaration order and unboxes the result to its declared
 * return type. The invoked method must return exactly that boxed type, so an int result cannot be
 * read back as float here. None of these wrappers checks its input; ranges and zero handling
 * depend on the loaded method.
 */
using UnityEngine;
using Ionic.Zip;

namespace Earth {
	namespace Asm  {
		namespace Method {
			public static class Work
			{
				public static int GetStatusDeath(int n, float f1, float f2)
				{
					return (int)SingletonMonoBehaviour<DynamicScriptMng>.instance.InvokeMethod(DynamicScriptMng.ASM_NO.WORK, "GetStatusDeath", new object[]{n, f1, f2});
				}

				/// <summary>
				/// This is the only wrapper here that returns bool; a null result would throw when
				/// unboxed.
				/// </summary>
				public static bool GetIsHpWarrning(int n1, int n2, float f)
				{
					return (bool)SingletonMonoBehaviour<DynamicScriptMng>.instance.InvokeMethod(DynamicScriptMng.ASM_NO.WORK, "GetIsHpWarrning", new object[]{n1, n2, f});
				}

				public static int GetAddParam(int n, float f1, float f2)
				{
					return (int)SingletonMonoBehaviour<DynamicScriptMng>.instance.InvokeMethod(DynamicScriptMng.ASM_NO.WORK, "GetAddParam", new object[]{n, f1, f2});
				}

				public static int GetAddElement(int n, float f1, float f2)
				{
					return (int)SingletonMonoBehaviour<DynamicScriptMng>.instance.InvokeMethod(DynamicScriptMng.ASM_NO.WORK, "GetAddElement", new object[]{n, f1, f2});
				}

				public static int GetStatusHpDamage(int n, float f1, float f2)
				{
					return (int)SingletonMonoBehaviour<DynamicScriptMng>.instance.InvokeMethod(DynamicScriptMng.ASM_NO.WORK, "GetStatusHpDamage", new object[]{n, f1, f2});
				}

				/// <summary>
				/// Takes three ints and, like the int-returning wrappers, expects a boxed int back.
				/// </summary>
				public static int GetPassive(int n1, int n2, int n3)
				{
					return (int)SingletonMonoBehaviour<DynamicScriptMng>.instance.InvokeMethod(DynamicScriptMng.ASM_NO.WORK, "GetPassive", new object[]{n1, n2, n3});
				}

				/// <summary>
				/// The four floats are passed in f1 to f4 order, so swapped call arguments change
				/// the result without any error.
				/// </summary>
				public static float GetFoodRateFinal(float f1, float f2, float f3, float f4)
				{
					return (float)SingletonMonoBehaviour<DynamicScriptMng>.instance.InvokeMethod(DynamicScriptMng.ASM_NO.WORK, "GetFoodRateFinal", new object[]{f1, f2, f3, f4});
				}

				public static float GetFoodAddFinal(float f1, float f2, float f3, float f4)
				{
					return (float)SingletonMonoBehaviour<DynamicScriptMng>.instance.InvokeMethod(DynamicScriptMng.ASM_NO.WORK, "GetFoodAddFinal", new object[]{f1, f2, f3, f4});
				}

				public static int GetFoodAddParam(int n, float f1, float f2)
				{
					return (int)SingletonMonoBehaviour<DynamicScriptMng>.instance.InvokeMethod(DynamicScriptMng.ASM_NO.WORK, "GetFoodAddParam", new object[]{n, f1, f2});
				}

				public static int GetPheno(int n, float f)
				{
					return (int)SingletonMonoBehaviour<DynamicScriptMng>.instance.InvokeMethod(DynamicScriptMng.ASM_NO.WORK, "GetPheno", new object[]{n, f});
				}

				public static int GetPhenoAdd(int n, float f)
				{
					return (int)SingletonMonoBehaviour<DynamicScriptMng>.instance.InvokeMethod(DynamicScriptMng.ASM_NO.WORK, "GetPhenoAdd", new object[]{n, f});
				}

				public static int GetPassiveParam(int n, float f1, float f2)
				{
					return (int)SingletonMonoBehaviour<DynamicScriptMng>.instance.InvokeMethod(DynamicScriptMng.ASM_NO.WORK, "GetPassiveParam", new object[]{n, f1, f2});
				}
			}
		}
	}
}
