/*
 * On Start, instantiates the fbxFile asset as a child of this object and puts it on this object's
 * layer. It then attaches the optional animator controller, resets the local transform with an X
 * tilt of ofsRotX, and replaces its shaders. OnDestroy hands this object to SystemUtil for
 * release.
 */
using UnityEngine;

public class BaseFbxBuilder : MonoBehaviour {

    public Object fbxFile = null;
    public RuntimeAnimatorController animatorController = null;

    public float ofsRotX;

    void OnDestroy()
    {
        SystemUtil.ReleaseGameObjectAsset(this.gameObject, true);
        animatorController = null;
        fbxFile = null;
    }

	/// <summary>
	/// Recurses into the children before setting the node itself, so the whole subtree ends on the
	/// given layer.
	/// </summary>
	public static void SetLayer( Transform obj , int layer )
	{
		foreach (Transform child in obj.transform) {
            SetLayer(child.transform, layer);
        }

        obj.gameObject.layer = layer;
	}



	#region Base
	// Use this for initialization
	void Start () {

        // fbx
        
        if ( fbxFile != null ) 
        {
            GameObject create_obj = Instantiate( fbxFile ) as GameObject;
            // An asset that is not a GameObject yields null here, and nothing is built.
            if( create_obj == null  ) return;

            create_obj.transform.parent = transform;
            create_obj.name = fbxFile.name;

    	    SetLayer( create_obj.transform , this.gameObject.layer );

            // Animator
            if ( animatorController != null ) 
            {
                Animator animator = create_obj.GetComponent<Animator>();
                if ( animator != null ) 
                {
                    animator.runtimeAnimatorController = animatorController;
                    // AlwaysAnimate keeps the animation running even when the model is off screen.
                    animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
                }
            }

           // setup
            create_obj.transform.localPosition = Vector3.zero;
            create_obj.transform.localScale = Vector3.one;
            create_obj.transform.localRotation = Quaternion.Euler( ofsRotX ,0 , 0 );

            
            GraphicsUtil.ReplaceShaders( create_obj , false, null , false,  float.NegativeInfinity );


            // The name was copied from the asset above, so this compares the asset's name.
            if ( create_obj.name == "base_s_Tbox00" )
            {
                create_obj.gameObject.AddComponent<BasePlayEffectObj>();
            }

        }
	}	

	#endregion Base
}
