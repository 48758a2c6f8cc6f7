/*
 * On Start, turns each entry in bgObjectList into a child GameObject with a BaseFbxBuilder,
 * copying the entry's model, animator controller and X rotation offset onto it. Created children
 * are tracked in addObjectList, and OnDestroy drops the entries' asset references and clears both
 * lists.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class BaseBgObjectBuilder : MonoBehaviour
{
    [System.Serializable]
    public class BgObject
    {
        public string			name;
        public Object			fbxFile;
        public RuntimeAnimatorController	animatorController;
        public Vector3			position = new Vector3();
        public Vector3			scale = Vector3.one;
        public float			ofsRotX;

        public void DestroyData()
        {
            fbxFile = null;
            animatorController = null;
        }
    }

    /// <summary>
    /// Read only once, in Start, so entries added later create no objects.
    /// </summary>
    public List<BgObject>		bgObjectList =  new List<BgObject>();
    private List<GameObject>	addObjectList = new List<GameObject>();

    void OnDestroy()
    {
        if (bgObjectList != null)
        {
            foreach (BgObject bg in bgObjectList)
            {
                bg.DestroyData();
            }
            bgObjectList.Clear();
            bgObjectList = null;
        }
        if (addObjectList != null)
        {
            // Clearing removes only the references; the child GameObjects themselves are not
            // destroyed here.
            addObjectList.Clear();
            addObjectList = null;
        }
    }

    // Use this for initialization
    void Start()
    {
        foreach (BgObject bg in bgObjectList)
        {
            AddBaseFbxBuilder( bg );
        }
    }

    private void AddBaseFbxBuilder( BgObject bg_obj )
    {
        //念のためのエラーチェック
        if (bg_obj == null)
        {
            return;
        }
        // An entry without a name or fbxFile is skipped silently and produces no child.
        if (string.IsNullOrEmpty( bg_obj.name ) == true)
        {
            return;
        }
        if (bg_obj.fbxFile == null)
        {
            return;
        }

        //オブジェクトのGenerate
        GameObject bgGameObject = new GameObject(bg_obj.name);
        // Parented first so the local values below are relative to this object; position (0,1,0)
        // puts the child one unit up in its local space.
        bgGameObject.transform.parent = this.transform;

        //情報を入れ込む
        bgGameObject.transform.localPosition	= bg_obj.position;
        bgGameObject.transform.localScale	= bg_obj.scale;
        bgGameObject.transform.localRotation	= Quaternion.identity;
        // The child takes this object's layer.
        bgGameObject.layer = this.gameObject.layer;

        //表示物を作る
        BaseFbxBuilder fbx = bgGameObject.AddComponent<BaseFbxBuilder>();
        fbx.fbxFile	= bg_obj.fbxFile;
        fbx.animatorController = bg_obj.animatorController;
        fbx.ofsRotX = bg_obj.ofsRotX;

        addObjectList.Add(bgGameObject);
    }
}
