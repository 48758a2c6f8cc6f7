// Stand-in for SM_Base, the base component of the "Shuriken Magic" effect pack: a component that
// does nothing.
using UnityEngine;

public class SM_Base : MonoBehaviour
{
}
