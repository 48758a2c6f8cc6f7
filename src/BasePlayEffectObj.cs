/*
 * Plays the chest-shake sound only when BaseMng.IsBasePlay(false, true, true) allows base
 * playback.
 */
using UnityEngine;
using System.Reflection;

public class BasePlayEffectObj : MonoBehaviour
{
	//チェストの振動
	[Obfuscation(Exclude = true)]
	public void PlaySETboxShake()
	{
		if( BaseMng.IsBasePlay(false, true, true) == false )
			return;

		SingletonMonoBehaviour<SoundMng>.instance.PlaySE("HOME_BOX_SHAKE");
	}
}
