/*
 * Every frame, after the Update calls, sets this object's world rotation back to zero.
 */
using UnityEngine;

public class euiBuildupEquipRotate : MonoBehaviour
{
    private void LateUpdate()
    {
        transform.eulerAngles = Vector3.zero;
    }
}
