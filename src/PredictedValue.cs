/*
 * Keeps the last ten samples, newest first, and judges from them whether a movement ended fast
 * enough to count.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 正の値だけで向き判定する為のクラス
/// スティックなどの-1~+1で機能しない
/// </summary>
public class PredictedValue {
  
  //格納数
  private int MAX_COUNT = 10;
  //格納リスト
  private List<float> list = new List<float>();
  //調べ始める数
  private int IGNORE_COUNT = 2; 
  
  //しきい値
  private float threshold;
  
  // コンストラクタ 
  public PredictedValue(float threshold)
  {
    list.Capacity = MAX_COUNT;
    this.threshold = threshold;
  }

  public void Reset() {
    list.Clear();
  }
  
  public void Update(float val) {
    //最大値まできていたら、後ろから1つ消す
    if(list.Count>=MAX_COUNT){
      list.RemoveAt(list.Count-1);
    }
    // Index 0 always holds the newest sample; the oldest is dropped once ten are held.
    list.Insert(0,val);
  }
  public void SetThreshold(float threshold)
  {
    this.threshold = threshold;
  }
  
  public bool CheckEnable(out float val)
  {
    int _sum = list.Count;
    if (_sum <= 0) { val = 0; return false; }

    float _val = 0;
    bool isPre = false;

    for (int i = 0; i < _sum; ++i)
    {
      _val += list[i];
      // With at least two samples, a newest or second-newest value at or below the threshold
      // rejects the flick.
      if (_sum >= IGNORE_COUNT && i < IGNORE_COUNT && list[i] <= threshold)
      {
        isPre = true;
      }
    }

    if (isPre) { val = 0; return false; }

    _val /= _sum;

    // Example: samples 8, 6, 4 (newest first) with threshold 5 average 6, which beats the oldest
    // value 4, so val is 6 and passes.
    if (_val < list[_sum - 1]) val = list[_sum - 1];
    else val = _val;


    if (Mathf.Abs(val) < threshold) { val = 0; return false; }

    return true;
  }
}
