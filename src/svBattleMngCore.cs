using System;

/// <summary>
/// Forwards calculations by method name to code behind the DynamicScriptMng singleton, chosen by
/// ASM_NO.BATTLEMNG_CORE, and unboxes the returned object to int or float. Random numbers, hit,
/// evade and critical rates and damage values all come from the invoked code; this class adds no
/// arithmetic. Delegates such as RoundToInt and the level-based value getters are passed through,
/// so rounding and level lookups stay under the caller's control. calcSurprise emulates ref
/// parameters by letting the invoked code overwrite slots of its argument array.
/// </summary>
public class svBattleMngCore {
	public svBattleMngCore()
	{
	}

	/// <summary>
	/// Same dispatch shape as SubConnectExchange.Call but bound to the BATTLEMNG_CORE slot; the
	/// singleton is looked up anew on each call.
	/// </summary>
	private static object Call(string methodName, params object[] args) {
		return SingletonMonoBehaviour<DynamicScriptMng>.instance.InvokeMethod(DynamicScriptMng.ASM_NO.BATTLEMNG_CORE, methodName, args);
	}

	//=========================================
	//! 疑似乱数取得
	//=========================================
	public static int RandSeed( int seed )
	{
		// The cast unboxes, so a returned null or boxed long throws instead of converting.
		return (int)Call("RandSeed", seed);
	}

	//=========================================
	//! 乱数を取得.
	//=========================================
	public static int Rand( int min, int max )
	{
		// min and max are forwarded as given; whether max is inclusive and what happens when min
		// exceeds max are decided by the invoked Rand.
		return (int)Call("Rand", min, max);
	}

	//=========================================
	//! 乱数を取得(float版).
	//=========================================
	public static float RandF( float min, float max )
	{
		// Needs a boxed float back; a boxed double would throw on the cast rather than narrow.
		return (float)Call("RandF", min, max);
	}

	//=========================================
	//! 物理攻撃の会心確率の計算
	//=========================================
	public static float calc_criProbability( int dex, int cri_prat, bool skill, int actionNo, int skillLv, Func<int, int, float> GetValueRateWithLevel, Func<int, int, float> GetValueAddWithLevel, bool ok )
	{
		// Both Func delegates are passed uncalled; the invoked code decides whether and with what
		// arguments to call them.
		return (float)Call("calc_criProbability", dex, cri_prat, skill, actionNo, skillLv, GetValueRateWithLevel, GetValueAddWithLevel, ok);
	}

	//=========================================
	//! 魔法攻撃の会心確率の計算
	//=========================================
	public static float calc_McriProbability( int dex, int cri_prat )
	{
		return (float)Call("calc_McriProbability", dex, cri_prat);
	}

	//=========================================
	//! 物理攻撃の命中確率を求める
	//=========================================
	public static float calc_physicsHit( int dex, int sup_hit, float hitRate, bool sf )
	{
		return (float)Call("calc_physicsHit", dex, sup_hit, hitRate, sf);
	}

	//=========================================
	//! 回避確率を求める
	//=========================================
	public static float calc_hitEva( int avoid, bool sf )
	{
		return (float)Call("calc_hitEva", avoid, sf);
	}

	//==========================================
	//! 幅を考慮した攻撃力を求める
	//==========================================
	public static float calc_skillWidth( int patk_base, float w )
	{
		return (float)Call("calc_skillWidth", patk_base, w);
	}

	//==========================================
	//! 会心ダメージを計算
	//==========================================
	public static int calc_damage_critical( Func<float, int> RoundToInt, int patk_base, float width, float patk_wcor, float comboRate )
	{
		// Because RoundToInt comes from the caller, the rounding rule applied to the critical
		// damage is whatever that delegate does, not something fixed here.
		return (int)Call("calc_damage_critical", RoundToInt, patk_base, width, patk_wcor, comboRate);
	}

	//=========================================
	//! 物理攻撃の基礎値を求める
	//=========================================
	public static int calc_patk_base( int atk, int supAtk, int def, int supDef )
	{
		return (int)Call("calc_patk_base", atk, supAtk, def, supDef);
	}

	//==========================================
	//! 最終ダメージを求める
	//==========================================
	public static int calc_damage( Func<float, int> RoundToInt, int patk_base, float width, float patk_wcor, float patk_elem, float comboRate, int addPoint )
	{
		// Three of the seven arguments are consecutive floats, so swapping patk_wcor, patk_elem or
		// comboRate at a call site compiles unnoticed.
		return (int)Call("calc_damage", RoundToInt, patk_base, width, patk_wcor, patk_elem, comboRate, addPoint);
	}

	//==========================================
	//! 魔法攻撃での最終ダメージを求める
	//==========================================
	public static int calc_damage_magic( float pmgc_base, int patk_widt, float pmgc_weak, float Mdef, float comboRate )
	{
		// patk_widt is an int here though calc_skillWidth returns float, so feeding that result in
		// needs an explicit conversion.
		return (int)Call("calc_damage_magic", pmgc_base, patk_widt, pmgc_weak, Mdef, comboRate);
	}

	//=========================================
	//! 魔法攻撃ダメージに加算する値(会心時の変動加算)の計算
	//=========================================
	public static int calc_damage_magic_critical( int damage )
	{
		return (int)Call("calc_damage_magic_critical", damage);
	}

	//==========================================
	//! 吐息攻撃での最終ダメージを求める
	//==========================================
	public static int calc_damage_breath( float pmgc_base, int patk_widt, float pmgc_weak, float Mdef, float comboRate )
	{
		return (int)Call("calc_damage_breath", pmgc_base, patk_widt, pmgc_weak, Mdef, comboRate);
	}

	//=========================================
	//! 牧師系魔法の効果値
	//=========================================
	public static float calc_hitMagicSupport( int matk, int mheal, int tolerance, bool myself, float hitRate, int minValue, int maxValue )
	{
		// minValue and maxValue are forwarded untouched; any clamping between them happens in the
		// invoked code.
		return (float)Call("calc_hitMagicSupport", matk, mheal, tolerance, myself, hitRate, minValue, maxValue);
	}

	//==========================================
	//! 永続的な効果を持つ攻撃での最終ダメージを求める
	//==========================================
	public static int calc_damage_fix( int actValueSum, float pmgc_rate, float pmgc_add )
	{
		return (int)Call("calc_damage_fix", actValueSum, pmgc_rate, pmgc_add);
	}

	//=========================================
	//! サプライズを取得.
	//=========================================
	public static void calcSurprise( ref int pdex, ref int mdex, object[] friends, object[] enemies )
	{
		// Boxing copies pdex and mdex into the array, so the invoked method can change only these
		// copies, not the caller's variables.
		object[] args = new object[] { pdex, mdex, friends, enemies };
		// args is already an object[], so C# passes it to the params parameter as the same array
		// instead of wrapping it, which lets writes to args[0] and args[1] reach this method.
		Call("calcSurprise", args);
		// Reading the slots back copies any values the invoked code wrote into the ref parameters;
		// untouched slots return the original values, and a non-int in a slot throws on the cast.
		pdex = (int)args[0];
		mdex = (int)args[1];
	}
}
