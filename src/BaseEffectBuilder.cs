/*
 * Builds a hidden copy of each configured effect prefab under its parent object and keeps the
 * copies in m_createList, so OnDestroy can destroy them along with this component. BuildEffect
 * keeps each prefab's own local position, rotation and world scale. BuildEffect2 instead places
 * each copy at its parent's origin. Either build runs only until one copy has been created.
 * SetPrentData retargets entries before a build, and SetupBillboard adds a BaseObjBillboard aimed
 * at a helper object it creates.
 */
using UnityEngine;
using System.Collections.Generic;

public class BaseEffectBuilder : MonoBehaviour
{
    /// <summary>
    /// Set once any copy is created, which blocks later builds; if every entry is skipped it stays
    /// false and a build can run again.
    /// </summary>
    private bool	isInit = false;

    public List<effectData>		m_effectDataList = null;
    public List<GameObject>		m_createList = new List<GameObject>();

    void OnDestroy()
    {
        if( m_effectDataList != null )
        {
            m_effectDataList.Clear();
            m_effectDataList = null;
        }

        if( m_createList != null )
        {
            foreach( GameObject obj in m_createList )
            {
                Destroy(obj);
            }

            m_createList.Clear();
            m_createList = null;
        }
    }

    public void BuildEffect()
    {
        if ( isInit ) return;
        m_createList.Clear();
        foreach( effectData data in m_effectDataList  )
        {
            // Entries that lack a parent or a prefab are skipped without error.
            if( data.parent != null && data.prefab != null )
            {
                GameObject create_obj = Instantiate( data.prefab ) as GameObject;
                if( create_obj != null )
                {
                    Vector3 pos = create_obj.transform.localPosition;
                    Quaternion rot = create_obj.transform.localRotation;

                    // The instance has no parent yet, so its lossy scale equals the prefab's root
                    // scale; it is read now so it can be restored after parenting.
                    Vector3 _baseScale = create_obj.transform.lossyScale;

                    uiUtil.SetParent( create_obj , data.parent );
                    GraphicsUtil.ReplaceShaders( create_obj , false, null , false,  float.NegativeInfinity );

                    Vector3 _scale = create_obj.transform.lossyScale;
                    Vector3 _localScale = create_obj.transform.localScale;
                    // Divides out the new parent's scale and reapplies the original, so world
                    // scale is unchanged: with a base scale of 1 and a parent scale of 0.5, the
                    // lossy scale becomes 0.5 and local 1 turns into 1 / 0.5 * 1 = 2.
                    create_obj.transform.localScale = new Vector3( _localScale.x / _scale.x * _baseScale.x , _localScale.y / _scale.y * _baseScale.y , _localScale.z / _scale.z * _baseScale.z );
                    create_obj.transform.localPosition = pos;
                    create_obj.transform.localRotation = rot;
                    create_obj.SetActive( false );
                    m_createList.Add( create_obj );

                    isInit = true;
                }
            }
        }

    }

    public void BuildEffect2()
    {
        if ( isInit ) return;
        m_createList.Clear();
        foreach( effectData data in m_effectDataList  )
        {
            if( data.parent != null && data.prefab != null )
            {
                GameObject create_obj = Instantiate( data.prefab ) as GameObject;
                if( create_obj != null )
                {
                    uiUtil.SetParent( create_obj , data.parent );
                    GraphicsUtil.ReplaceShaders( create_obj , false, null, false , float.NegativeInfinity );
                    // The prefab's own transform is discarded, so the copy sits at its parent's
                    // origin with unit local scale.
                    create_obj.transform.localScale = Vector3.one;
                    create_obj.transform.localPosition = Vector3.zero ;
                    create_obj.transform.localRotation = Quaternion.identity ;
                    create_obj.SetActive( false );
                    m_createList.Add( create_obj );

                    isInit = true;
                }
            }
        }
    }
    public void SetupBillboard( Transform parent_trans )
    {
        BaseObjBillboard bill = this.gameObject.AddComponent<BaseObjBillboard>();	
        GameObject ofs_obj = new GameObject( "billboard_target" );

        // The helper target goes under the grandparent of parent_trans, so parent_trans must have
        // at least two ancestors.
        Transform ui_trans = parent_trans.parent.parent;
        ofs_obj.transform.parent = ui_trans;

        Vector3 pos = ofs_obj.transform.localPosition;

        // Cancels the grandparent's own x offset in its local units: a local x of 200 at scale 2
        // gives -100, which scales back to -200 and lands the target at the x of the grandparent's
        // parent.
        pos.x = -ui_trans.localPosition.x / ui_trans.localScale.x;

        pos.y = 0.0f;
        pos.z = 0.0f;

        ofs_obj.transform.localPosition = pos;

        bill.SetOffsetTarget( ofs_obj.gameObject );		
    }

	public void	SetPrentData( Transform parent )
	{
		// Only entries that already have a parent are moved; null parents stay null and are still
		// skipped by the builds. Since the builds run once, this must be called before them.
		foreach( effectData data in m_effectDataList  ){
			if( data.parent != null ){
				data.parent = parent.gameObject;
			}
		}
	}
}
