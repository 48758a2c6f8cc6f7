/*
 * Shows or hides the map's summit moon and planetarium objects together. Awake applies the
 * inspector flag, and TogglePoleEnable flips the stored flag and applies it again.
 */
using UnityEngine;

/// <summary>
/// 環境コントローラー.
/// 山頂の月,天象儀等のマップ固有の情報を操作する
/// </summary>
public class EnvironmentController : MonoBehaviour
{

    [SerializeField]
    private bool enablePole = false;                            //! 山頂の月,天象儀を有効にするか.

    [SerializeField]
    private GameObject[] poles = new GameObject[2];             //! 山頂の月,天象儀.

    #region MonoBehaviour methods.

    void Awake()
    {
        SetPoleEnable(enablePole);
    }

    #endregion

    #region Public methods.

    /// <summary>
    /// 山頂の月,天象儀を有効にするか
    /// </summary>
    /// <param name="enable">true:表示 </param>
    public void SetPoleEnable(bool enable)
    {
        // A null array or null entries are skipped, so unassigned slots in the default two-element
        // array do nothing.
        if (poles == null)
        {
            return;
        }

        int Len = poles.Length;
        for (int i = 0; i < Len; ++i)
        {
            GameObject pole = poles[i];
            if (pole != null)
            {
                pole.SetActive(enable);
            }
        }
    }

    /// <summary>
    /// 山頂の月,天象儀を有効にするかをトグルする
    /// </summary>
    public void TogglePoleEnable()
    {
        enablePole = !enablePole;
        SetPoleEnable(enablePole);
    }
    #endregion
}
