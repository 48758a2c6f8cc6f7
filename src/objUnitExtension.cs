/*
 * Attaches an add-on to the objUnit on the same GameObject, keeping the unit, kind and map
 * references given to Initialize, plus enable and display flags. Disp creates or destroys one
 * child visual only when the requested display flag differs from the caller's stored previous
 * flag. Rotating visuals are also registered with the unit so it updates them. Dead marks the
 * add-on dead and removes it from the unit's objExtension collection, while Kill only clears the
 * two flags.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[RequireComponent(typeof(objUnit))]
public class objUnitExtension : MonoBehaviour
{
    private eEXTENSION_STATE	eState;
	protected objKind m_kind;
	protected objUnit m_unit;
	protected objMap m_map;
    private bool cmdEnable = true;
    private bool cmdDisp = true;


	//!< 死亡
	public bool IsDead() { return eState == eEXTENSION_STATE.DEAD; }

    //!< 描画フラグセット
    public bool isEnable() { return cmdEnable; }
    public bool isDisp() { return cmdDisp; }


    //!< 初期化
    public virtual void Initialize(objUnit p_unit, objKind p_kind, objMap p_map)
	{
        m_unit = p_unit;
		m_kind = p_kind;
		m_map = p_map;
	}

	//!< 初期化
	public virtual bool PreCache()
	{
		return true;
	}


    //!< 表示フラグセット
    public void setDisp(bool enable) { cmdDisp = enable; }

    /// <summary>
    /// Kill does not change eState, so IsDead stays false after it.
    /// </summary>
    public void Kill()
    {
        cmdEnable = false;
        cmdDisp = false;
    }


    //!< 表示
    public void Disp(ref GameObject obj, ref bool prevDisp, bool nextDisp, UnityEngine.Object asset, bool isRotateObject = false)
	{
        // Nothing happens unless the flag changes; for example, prevDisp false and nextDisp true
        // instantiates once and sets prevDisp true, so later calls with true do nothing.
        if (prevDisp != nextDisp)
        {
            if (nextDisp)
            {
                // With a null asset nothing is created, but prevDisp is still set below, so no
                // retry happens until the flag toggles.
                if (asset != null)
                {
                    obj = GameObject.Instantiate(asset) as GameObject;
                    // The prefab's local transform is saved and reapplied because assigning
                    // transform.parent keeps the world transform, which would change these local
                    // values.
                    Vector3 localScale = obj.transform.localScale;
                    Quaternion localRotation = obj.transform.localRotation;
                    Vector3 localPosition = obj.transform.localPosition;
                    obj.transform.parent = this.transform;
                    obj.transform.localScale = localScale;
                    obj.transform.localRotation = localRotation;
                    obj.transform.localPosition = localPosition;
                    if (isRotateObject && m_unit != null)
                    {
                        m_unit.AddExtendObject(obj);
                        m_unit.UpdateExtendObjects();
                    }
                    GraphicsUtil.ReplaceShaders(obj, false, null, false);
                    GraphicsUtil.SetZOffset(obj, 0.05f);
                }
            }
            else {
                if (isRotateObject && m_unit != null)
                {
                    m_unit.RemoveExtendObject(obj);
                }
                // The caller's reference is cleared through ref, so the next show creates a fresh
                // instance.
                SystemUtil.ReleaseGameObjectAsset(obj);
                SystemUtil.Destroy(obj);
                obj = null;
            }
            prevDisp = nextDisp;
        }
	}

	//!< リアクション
	public virtual void touchReaction() {}


	//!< 接地の影を作るかどうかの判定。
	public virtual bool IsPin() { return true; }

	//!< 死亡
	public void Dead()
	{
		eState = eEXTENSION_STATE.DEAD;

		// The unit is looked up again here rather than taken from m_unit.
		objUnit unit = GetComponent<objUnit>();
		if( unit != null )
		{
			unit.objExtension.Remove( this );
		}
	}

}
