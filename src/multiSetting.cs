/*
 * Unity component that exposes one public integer index, defaulting to zero.
 */
using UnityEngine;

public class multiSetting : MonoBehaviour {
    public int index = 0;
}
