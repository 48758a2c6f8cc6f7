/*
 * Loads the Battle_Window_Arrow_UI asset, instantiates it under this layout's transform and places
 * it horizontally, either at one of four fixed slots or at a given x. Setup starts a coroutine
 * through CoroutineMng and stores it in doSetupWait_, which doubles as a busy flag. While that
 * flag is set, further Setup calls are dropped, and the coroutine clears it when done. Unload
 * stops any running setup before releasing the asset, and isLoaded, isError and ChangeLoadPriority
 * defer to the loaded object once it exists.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// 戦闘中報酬の矢印
/// </summary>
public class euiBattleBaloonArrow : euiLayout
{
  #region Definition of constant.

  /// <summary>
  /// 配置インデックスの数
  /// </summary>
  private const int IndexLimit = 4;

  #endregion

  #region Private members.

  /// <summary>
  /// Battle_Window_Arrow_UIのuiセル
  /// </summary>
  private nguiObject battleWindowArrowUI;

  /// <summary>
  /// UIのルートのトランスフォーム
  /// </summary>
  private Transform uiRootTrans;

  /// <summary>
  /// セットアップ処理のコールバック待ち用コルーチンメソッド
  /// </summary>
  private IEnumerator doSetupWait_ = null;

  #endregion

  /// <summary>
  /// 配置変更対象の四列目四行目までのX座標リスト
  /// </summary>
  private static readonly float[] DispXPositions = new float[4] { -192.0f, -64.0f, 64.0f, 192.0f };

  #region Public methods.

  /// <summary>
  /// 戦闘中報酬のUIを読みこます
  /// </summary>
  public void Load()
  {
    // Requests the asset only once; a later Setup then reuses it and skips its own load and scale
    // step.
    if (this.battleWindowArrowUI == null)
    {
      this.battleWindowArrowUI = this.LoadObject("Battle_Window_Arrow_UI");
    }
  }

  /// <summary>
  /// セットアップ
  /// </summary>
  /// <param name="index">戦闘中報酬の配置インデックス</param>
  public void Setup(int index)
  {
    //セットアップ処理中の場合
    if (this.doSetupWait_ != null)
    {
      // The new index is discarded, not queued, while a setup is still pending.
      return;
    }

    //セットアップ
    this.doSetupWait_ = this.DoSetupWait(index);
    CoroutineMng.Start(this.doSetupWait_);
  }

  /// <summary>
  /// セットアップ
  /// </summary>
  /// <param name="posX">表示位置</param>
  public void Setup(float posX)
  {
    //セットアップ処理中の場合
    if (this.doSetupWait_ != null)
    {
      return;
    }

    //セットアップ
    this.doSetupWait_ = this.DoSetupWait(posX);
    CoroutineMng.Start(this.doSetupWait_);
  }

  /// <summary>
  /// セットアップからの非同期ロード待ち
  /// </summary>
  /// <param name="index">戦闘中報酬の配置インデックス</param>
  private IEnumerator DoSetupWait(int index)
  {
    if (this.battleWindowArrowUI == null)
    {
      // The layout scale is set only when this coroutine starts the load itself.
      this.m_transform.localScale = Vector3.one * screenScale;
      this.battleWindowArrowUI = this.LoadObject("Battle_Window_Arrow_UI");
      // Polls once per frame until the asset reports loaded. On error, Unload stops this
      // coroutine, clears doSetupWait_ and releases the asset, so a later Setup can try again.
      while (true)
      {
        if (this.isLoaded)
          break;
        if (isError)
        {
          Unload();
          yield break;
        }
        yield return 0;
      }
    }
    // A null gameObject means no instance exists yet, so repeated setups move the existing
    // instance instead of creating another one.
    if (this.battleWindowArrowUI != null && this.battleWindowArrowUI.gameObject == null)
    {
      this.uiRootTrans = this.battleWindowArrowUI.Instantiate(this.m_transform).transform;
    }
    if (this.uiRootTrans != null)
    {
      Vector3 pos = this.uiRootTrans.localPosition;
      // Clamped to the four slots, so index 5 becomes 3 (x = 192) and -1 becomes 0 (x = -192);
      // only x changes, while y and z are kept.
      index = Mathf.Clamp(index, 0, IndexLimit - 1);
      pos.x = DispXPositions[index];
      this.uiRootTrans.localPosition = pos;
    }

    // Clearing the handle lets the next Setup call run.
    this.doSetupWait_ = null;
  }

  /// <summary>
  /// セットアップからの非同期ロード待ち
  /// </summary>
  /// <param name="posX">表示位置</param>

  private IEnumerator DoSetupWait(float posX)
  {
    if (this.battleWindowArrowUI == null)
    {
      this.m_transform.localScale = Vector3.one * screenScale;
      this.battleWindowArrowUI = this.LoadObject("Battle_Window_Arrow_UI");
      while (true)
      {
        if (this.isLoaded)
          break;
        if (isError)
        {
          Unload();
          yield break;
        }
        yield return 0;
      }
    }
    if (this.battleWindowArrowUI != null && this.battleWindowArrowUI.gameObject == null)
    {
      this.uiRootTrans = this.battleWindowArrowUI.Instantiate(this.m_transform).transform;
    }
    if (this.uiRootTrans != null)
    {
      Vector3 pos = this.uiRootTrans.localPosition;
      // Unlike the index overload, posX is applied without clamping.
      pos.x = posX;
      this.uiRootTrans.localPosition = pos;
    }

    this.doSetupWait_ = null;
  }

  /// <summary>
  /// アンロード
  /// </summary>
  public override void Unload()
  {
    if (this.doSetupWait_ != null)
    {
      // Stopped first so a pending setup does not resume against a released asset.
      CoroutineMng.Stop(this.doSetupWait_);
      this.doSetupWait_ = null;
    }

    if (this.battleWindowArrowUI != null)
    {
      this.UnloadObject(ref this.battleWindowArrowUI);
    }

    base.Unload();
  }

  /// <summary>
  /// ロードが完了したかどうか
  /// </summary>
  public override bool isLoaded
  {
    get
    {
      // Also reports loaded when nothing has been requested yet, so only a pending request returns
      // false.
      if (this.battleWindowArrowUI != null && !this.battleWindowArrowUI.isLoaded)
      {
        return false;
      }

      return true;
    }
  }

  /// <summary>
  /// 失敗したかどうか
  /// </summary>
  public override bool isError
  {
    // Only a requested asset can fail; with none, this returns false.
    get
    {
      // アセットバンドルの取得に失敗したかどうか
      if (this.battleWindowArrowUI != null && this.battleWindowArrowUI.isError)
      {
        return true;
      }

      return false;
    }
  }

  /// <summary>
  /// ロードの優先度を変更する
  /// </summary>
  /// <param name="pri"></param>
  public override void ChangeLoadPriority(int pri)
  {
    // The priority change is ignored until Load or Setup has requested the asset.
    if (this.battleWindowArrowUI != null)
    {
      this.battleWindowArrowUI.ChangeLoadPriority(pri);
    }
  }

  #endregion

}
