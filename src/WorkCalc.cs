/*
 * Static wrappers that pass their int and float arguments unchanged, in the same order, to the
 * same-named methods of Earth.Asm.Method.Work and return the results. The class has a public
 * constructor but no instance members, so creating an instance gives the static calls nothing they
 * use.
 */
using Earth.Asm.Method;
using System;

public class WorkCalc
{
	public WorkCalc() {}

	//!戦闘後態勢設定（死亡・戦闘不能）
	public static int GetStatusDeath( int n, float f1, float f2 ){
		// Parameter names such as n, f1 and f2 carry no meaning here; position is the contract, so
		// swapping the two floats at a call site compiles silently.
		return Earth.Asm.Method.Work.GetStatusDeath( n, f1, f2 );
	}

	//!瀕死直前ゲージを取得
	public static Boolean GetIsHpWarrning( int n1, int n2, float f ){
		return Earth.Asm.Method.Work.GetIsHpWarrning( n1, n2, f );
	}

	//!個人加算補正値を乗算した値を取得
	public static int GetAddParam( int n, float f1, float f2 ){
		return Earth.Asm.Method.Work.GetAddParam( n, f1, f2 );
	}

	//!個人加算補正値を乗算した値を取得（エレメント）
	public static int GetAddElement( int n, float f1, float f2 ){
		return Earth.Asm.Method.Work.GetAddElement( n, f1, f2 );
	}

	//!HP最大値を乗算した値を取得
	public static int GetStatusHpDamage( int n, float f1, float f2 ){
		return Earth.Asm.Method.Work.GetStatusHpDamage( n, f1, f2 );
	}

	//!ステータスアップ補正比率を乗算した値を取得
	public static int GetPassive( int n1, int n2, int n3 ){
		// The only wrapper taking three ints; a float passed here needs an explicit cast, which
		// truncates toward zero.
		return Earth.Asm.Method.Work.GetPassive( n1, n2, n3 );
	}

	//★食い物によるステータス基本ステータスに対する強化率
	public static float GetFoodRateFinal( float f1, float f2, float f3, float f4 ){
		// These two food-rate wrappers take four floats and return a float, unlike the
		// int-returning wrappers around them.
		return Earth.Asm.Method.Work.GetFoodRateFinal( f1, f2, f3, f4 );
	}

	//★基本ステータスに対する食い物による追加ステータスの割合
	public static float GetFoodAddFinal( float f1, float f2, float f3, float f4 ){
		return Earth.Asm.Method.Work.GetFoodAddFinal( f1, f2, f3, f4 );
	}

	//★食い物による追加ステータス
	public static int GetFoodAddParam( int n, float f1, float f2 ){
		return Earth.Asm.Method.Work.GetFoodAddParam( n, f1, f2 );
	}

	//★確定フェノ取得
	public static int GetPheno( int n, float f ){
		return Earth.Asm.Method.Work.GetPheno( n, f );
	}

	//★確定フェノ追加量取得
	public static int GetPhenoAdd( int n, float f ){
		return Earth.Asm.Method.Work.GetPhenoAdd( n, f );
	}

	//!フェノ乗数
	public static int GetPassiveParam( int n, float f1, float f2 ){
		return Earth.Asm.Method.Work.GetPassiveParam( n, f1, f2 );
	}
}
