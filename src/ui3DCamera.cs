/*
 * Before this camera renders, it fixes sub-lighting to the same diagonal sun used by captures.
 */
using UnityEngine;

public class ui3DCamera : MonoBehaviour
{
    public void OnPreRender()
    {
        Vector3 sunDir = (Vector3.up + Vector3.right + Vector3.forward).normalized;
        Scene.instance.UpdateSubLightingParameter(sunDir, sunDir, 12f, 0.8f);
    }
}
