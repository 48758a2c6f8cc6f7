/*
 * Loads one UI resource through BaseMng and instantiates it, keeping the last created object in
 * m_go for SetActive and SetDepth. Init must run first. IsLoad is polled until the resource is
 * loaded, and both create methods return null before that.
 */
using UnityEngine;

public class BaseSimpleUI
{
    public nguiObject m_res = null;
    public GameObject m_go = null;
    private BaseMng base_mng = null;

    public void Init(BaseMng _base_mng)
    {
        base_mng = _base_mng;
    }

    public bool IsLoad(string name, int priority = 10)
    {
        // The load is requested only on the first call. Later calls ignore name and only report
        // the existing resource's state.
        if (m_res == null && base_mng != null)
        {
            m_res = base_mng.LoadObject(name, priority);
        }

        if (m_res != null)
        {
            return m_res.isLoaded;
        }
        return false;
    }

    public void Unload()
    {
        if (m_res != null)
        {
            m_res.Unload();
        }
    }

    public GameObject Create(Transform parent)
    {
        if (m_res == null || base_mng == null)
        {
            return null;
        }

        if (!m_res.isLoaded)
        {
            return null;
        }

        m_go = m_res.Instantiate(parent);

        return m_go;
    }

    public void SetActive(bool flag)
    {

        if (m_go != null)
        {
            m_go.SetActive(flag);
        }
    }

    public void SetDepth(int depth)
    {

        if (m_go == null)
        {
            return;
        }
        uiUtil.SetDepth(m_go, depth);
    }

    public GameObject CreateUIObject(Vector3 local_pos, float _scale, Transform parent, string offset_obj_name)
    {
        if (m_res == null || base_mng == null)
        {
            return null;
        }

        if (!m_res.isLoaded)
        {
            return null;
        }

        GameObject ans = null;

        // An empty anchor is placed under parent at local_pos. The UI object itself is
        // instantiated under BaseMng's object and follows the anchor through
        // BaseUISpritePosAdjust.
        GameObject temp_offset_obj  = new GameObject(offset_obj_name);
        temp_offset_obj.transform.parent = parent;
        temp_offset_obj.transform.localPosition = local_pos;
        temp_offset_obj.transform.localScale = Vector3.one;
        temp_offset_obj.transform.localRotation = Quaternion.identity;
        // オブジェクトの初期化
        ans = m_res.Instantiate(base_mng.gameObject);
        
        
        // ポジション調整
        BaseUISpritePosAdjust adjust = ans.AddComponent<BaseUISpritePosAdjust>();
        adjust.SetTargetTransform(temp_offset_obj.transform);
        adjust.offset_pos = new Vector3(0f, 0f, 0f);
        float temp_scale = _scale;
        // The scale is multiplied by the screen scale: for example, 1.5 at screenScale 2 gives a
        // uniform scale of 3.
        temp_scale *= uiUtil.screenScale;
        adjust.transform.localScale = new Vector3(temp_scale, temp_scale, temp_scale);
        
        m_go = ans;
        return ans;
    }
}
