/*
 * Arranges up to eight stamp panels in a 4-by-2 grid spaced by a Bounds size, and gives the table
 * a box collider matching the bounds. SetPos also adds euiScrollDrag to every box collider at or
 * below this object.
 */
using UnityEngine;

public class euiStampTable : MonoBehaviour {
    public GameObject[] stampPanel = new GameObject[8];

    public void SetCollider(Bounds bounds)
    {
        BoxCollider coll = gameObject.AddMissingComponent<BoxCollider>();
        if (coll != null)
        {
            coll.center = bounds.center;
            coll.size = bounds.size;
        }
    }

    public void SetPos(Bounds bounds)
    {
        // The y step is negated so the second row sits below the first.
        Vector2 size = new Vector2(bounds.size.x, -bounds.size.y);
        // Column x starts at -1.5 widths so the four columns centre on zero. With 120 by 120
        // bounds, columns fall at -180, -60, 60 and 180, and rows at 60 and -60.
        Vector2 anchor = new Vector2(- bounds.size.x * 2.0f + bounds.size.x * 0.5f, bounds.size.y * 0.5f);
        for (int y = 0; y < 2; y++)
        {
            for (int x = 0; x < 4; x++)
            {
                int index = x + (y*4);
                // Empty slots are skipped but keep their grid position.
                if (stampPanel[index] != null)
                {
                    float xp = anchor.x + x * size.x;
                    float yp = anchor.y + y * size.y;
                    stampPanel[index].transform.localPosition = new Vector3(xp, yp);
                }
            }
        }

        // This also returns the collider SetCollider added to this object itself, so it gets
        // euiScrollDrag too.
        BoxCollider[] colliders = GetComponentsInChildren<BoxCollider>();
        for(int i = 0; i < colliders.Length; i++)
        {
            colliders[i].gameObject.AddMissingComponent<euiScrollDrag>();
        }
    }
}
