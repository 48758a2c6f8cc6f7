using UnityEngine;

/*====================================================================*/
public class GarbageCollector : ExMonoBehaviour
{
}
