/*
 * Stores a stamp ID on a list item. GetID reads it from a GameObject or Transform and returns null
 * when either the object or the component is missing. Disabling resets the item's animator tag to
 * "idle".
 */
using UnityEngine;

public class euiStampListItem : MonoBehaviour {
    public string stampId;

    static public string GetID(GameObject go)
    {
        euiStampListItem item = go == null ? null : go.GetComponent<euiStampListItem>();
        return item == null ? null : item.stampId;
    }

    static public string GetID(Transform t)
    {
        return t == null ? null : GetID(t.gameObject);
    }

    void OnDisable()
    {
		EarthUIAnimator anim = gameObject.GetComponent<EarthUIAnimator>();
        if (anim != null)
        {
            anim.tagNow = "idle";
        }
    }
}
