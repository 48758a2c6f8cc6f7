/*
 * Turns a stream of finger speeds into a decaying flick value. Update feeds samples to a
 * PredictedValue, Check decides whether a flick started and takes its starting value, and each
 * GetUpdateValue call then multiplies that value by the attenuation until it falls below
 * stopThreshold.
 */
using UnityEngine;

/// <summary>
/// フリック中の指の速度を算出する為のクラス
/// </summary>
public class FlickValue {
  
  //減衰係数
  private float attenuation;
  //停止しきい値
  private float stopThreshold;
  
  //現在の値
  private float nowValue;
  
  //フリック判定を行うインスタンス
  private PredictedValue predValue;
  //フリック判定フラグ
  private bool enable;

  // コンストラクタ
  public FlickValue(float attenuation, float stopThreshold, float startThreshold)
  {
  
    //値の減衰率
    this.attenuation = attenuation;
    //値の停止しきい値
    this.stopThreshold = stopThreshold;
    //フリック判定をリセット
    enable = false;
    //フリック判定を行うインスタンス
    predValue = new PredictedValue(startThreshold);
  }

  public void Reset()
  {
    nowValue = 0.0f;
    enable = false;
    predValue.Reset();
  }
  
  public void Update(float val)
  {
    predValue.Update(val);
  }
  

  /// <summary>慣性をかけたフリック値取得</summary>
  public bool GetUpdateValue(out float val)
  {
    // 慣性をかける
    return GetUpdateValue(attenuation, out val);
  }

  /// <summary>慣性をかけたフリック値取得</summary>
  public bool GetUpdateValue(float attenuation, out float val)
  {
    // 慣性をかける
    nowValue *= attenuation;

    // しきい値以下ならフリックを行わない
    if (nowValue < stopThreshold) {
      // Example: start 10, attenuation 0.9, threshold 1 gives 1.09 on the 21st call and 0 on the
      // 22nd; nowValue keeps decaying rather than being reset.
      val = 0;
      enable = false;
    } else {
      val = nowValue;
    }

    // val can be non-zero even when enable is false, so callers must test the return value.
    return enable;
  }
  
  // アップデートを行わないフリック値の取得
  public bool GetValue(float attenuation, out float val)
  {
    // 慣性をかけた値を計算
    float _value = nowValue * attenuation;

    // しきい値以下ならフリックを行わない
    if (_value < stopThreshold) {
      // Same test as GetUpdateValue, but nowValue is left unchanged; enable still drops when the
      // value is below the threshold.
      val = 0;
      enable = false;
    } else {
      val = _value;
    }

    return enable;
  }
  
  // フリック判定を行う
  public bool Check(float startThreshold)
  {
    predValue.SetThreshold(startThreshold);
    return Check();
  }
  
  // フリック判定を行う
  public bool Check()
  {
    // フリックの方向を確定させる
    enable = predValue.CheckEnable(out nowValue);
    return enable;
  }
}
