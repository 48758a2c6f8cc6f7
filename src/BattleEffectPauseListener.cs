/*
 * Forwards battle-effect pause, resume and speed messages to AnimationUtil for this GameObject:
 * true pauses playback and false resumes it.
 */
using UnityEngine;

public class BattleEffectPauseListener : MonoBehaviour
{
	[System.Reflection.Obfuscation(Exclude=true)]
	public void OnBattleEffectPause(bool setPause)
	{
		if (setPause)
		{
			AnimationUtil.Pause(gameObject);
		}
		else
		{
			AnimationUtil.Play(gameObject);
		}
	}

	[System.Reflection.Obfuscation(Exclude=true)]
	public void OnBattleEffectSetSpeed(float speed)
	{
		AnimationUtil.SetSpeed(gameObject, speed);
	}
}
