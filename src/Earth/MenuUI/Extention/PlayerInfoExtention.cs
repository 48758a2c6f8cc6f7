/*
 * Extension methods that run the load, init, readiness, error and unload steps over every gauge of
 * a jagged per-member gauge array, skipping null slots, plus thin wrappers that forward HP and exp
 * values, sprite setting and touch events to existing utilities.
 */
using UnityEngine;

namespace Earth.MenuUI.Extention
{
	/// <summary>
	/// メニュー(プレイヤー情報)用の拡張メソッド：メンバー毎のゲージ配列([メンバー][種類])をまとめて扱う
	/// </summary>
	public static class GaugeExtention
	{
		// 全ゲージのロード完了
		public static bool gaugeIsLoaded(this euiGauge[][] gauges)
		{
			// Null slots count as loaded, so an empty array or one holding only nulls gives true.
			foreach(euiGauge[] list in gauges)
			{
				foreach(euiGauge gauge in list)
				{
					if(gauge != null && !gauge.isLoaded)
					{
						return false;
					}
				}
			}
			return true;
		}

		// 全ゲージの初期化（プレハブの生成）
		public static void gaugeInitialize(this euiGauge[][] gauges)
		{
			foreach(euiGauge[] list in gauges)
			{
				foreach(euiGauge gauge in list)
				{
					if(gauge != null)
					{
						gauge.Init();
					}
				}
			}
		}

		// 全ゲージが表示できる状態か
		public static bool gaugeIsReady(this euiGauge[][] gauges)
		{
			foreach(euiGauge[] list in gauges)
			{
				foreach(euiGauge gauge in list)
				{
					if(gauge != null && !gauge.isInstantiate())
					{
						return false;
					}
				}
			}
			return true;
		}

		// どれかのゲージがエラー
		public static bool gaugeIsError(this euiGauge[][] gauges)
		{
			foreach(euiGauge[] list in gauges)
			{
				foreach(euiGauge gauge in list)
				{
					// A single failing gauge is enough for true; null slots are ignored.
					if(gauge != null && gauge.isError)
					{
						return true;
					}
				}
			}
			return false;
		}

		// 全ゲージの解放
		public static void gaugeDispose(this euiGauge[][] gauges)
		{
			foreach(euiGauge[] list in gauges)
			{
				for(int i = 0; i < list.Length; ++i)
				{
					if(list[i] != null)
					{
						// Each gauge is unloaded and its slot cleared, so a repeated dispose or a
						// later check treats the slot as empty instead of touching the unloaded
						// gauge.
						list[i].Unload();
						list[i] = null;
					}
				}
			}
		}

		public static void SetValueHP(this euiGauge gauge, entityMember member)
		{
			euiGaugeUtil.SetValueHP(gauge, member);
		}

		public static void SetValueExp(this euiGauge gauge, entityMember member)
		{
			euiGaugeUtil.SetValueExp(gauge, member);
		}
	}

	public static class WidgetExtention
	{
		public static void SetSprite(this EarthUISprite spriteUI, string spriteName)
		{
			uiUtil.SetSprite(spriteUI, spriteName);
		}

		public static EarthUIButton AddTouchEvent(this Transform trans, string path, EarthUIButton.TouchAction action)
		{
			return euiButton.AddTouchEvent(trans, path, action);
		}
	}
}
