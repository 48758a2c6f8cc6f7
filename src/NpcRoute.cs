/*
 * Holds the route and character assets, scales and rotations for an NPC route. DestroyData
 * destroys each referenced asset and clears the references.
 */
using UnityEngine;

[System.Serializable]
public class NpcRoute {
	public Object prefabRoute;
	public RuntimeAnimatorController animCtlrRoute;
	public Object[] prefabChar;
    public RuntimeAnimatorController animCtlrChar;
    public Object prefabShadow;
    public Vector3 rotChar = new Vector3(0.0f, 0.0f, 0.0f);
    public float scaleChar = 0.0f;
    public float scaleRoute = 500.0f;
    public Vector3 offsetRotBillboard = new Vector3(-90.0f, 0.0f, 0.0f);
    public string prefabCharFileName;
    public Transform ChangePosition;

    public void DestroyData()
    {
        if (prefabRoute != null)
        {
            Object.Destroy(prefabRoute);
            prefabRoute = null;
        }
        if (animCtlrRoute != null)
        {
            Object.Destroy(animCtlrRoute);
            animCtlrRoute = null;
        }
        // prefabChar must be non-null; it is nulled below, so DestroyData can run only once per
        // instance. Its entries go through SystemUtil.Destroy rather than Object.Destroy.
        for (int i = 0; i < prefabChar.Length; ++i)
        {
            SystemUtil.Destroy(prefabChar[i], true);
            prefabChar[i] = null;
        }
        prefabChar = null;
        if (animCtlrChar != null)
        {
            Object.Destroy(animCtlrChar);
            animCtlrChar = null;
        }
        if (prefabShadow != null)
        {
            Object.Destroy(prefabShadow);
            prefabShadow = null;
        }
    }
}
