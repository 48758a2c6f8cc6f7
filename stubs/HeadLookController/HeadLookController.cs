// Stand-in for HeadLookController (Unity's head-look sample script): holds its blend weight and
// turns no bones.
using UnityEngine;

public class HeadLookController : MonoBehaviour
{
	public float effect = 1;
}
