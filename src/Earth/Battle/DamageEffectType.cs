namespace Earth.Battle
{
	/// <summary>
	/// ダメージ数字の演出の種類 (euiBattleEffect.StartDamageEffect2 の type)
	/// </summary>
	public enum DamageEffectType
	{
		NORMAL = 0,		// 通常
		WEAK = 1,		// 弱点
		CRITICAL = 2,	// クリティカル(ギザ付き)
		GUARD = 3,		// 防御
	}
}
