/*
 * Jitters every direct child of the "Offset" child each frame. Start wraps each child Transform in
 * a ShakeElement bound to -5 and 5, and Update has each element move its target to a fresh random
 * offset around the local position captured at setup.
 */
using System.Collections.Generic;
using UnityEngine;
using Earth;

public class BattleUIEffectGogogo : MonoBehaviour 
{
    List<ShakeElement> shakeElementList;

    void Start() 
    {
        shakeElementList = new List<ShakeElement>();
        Transform ofs = transform.FindChild("Offset");
        foreach (var child in ofs)
        {
            if (child is Transform)
            {
                shakeElementList.Add(new ShakeElement(child as Transform, -5, 5));
            }
        }
    }
	
	// Update is called once per frame
	void Update () 
    {
        foreach (var shakeElement in shakeElementList)
        {
            shakeElement.Shake();
        }
    }

    class ShakeElement
    {
        Transform target;
        Vector3 defaultPos;
        int shakeMin;
        int shakeMax;

        public ShakeElement(Transform target, int shakeMin, int shakeMax)
        {
            this.target = target;
            this.defaultPos = target.localPosition;
            this.shakeMin = shakeMin;
            this.shakeMax = shakeMax;
        }

        public void Shake() 
        {
            Vector3 rndVec = Vector3.zero;
            rndVec.x = SingletonMonoBehaviour<RandomMaker>.instance.MakeRandom(shakeMin, shakeMax);
            rndVec.y = SingletonMonoBehaviour<RandomMaker>.instance.MakeRandom(shakeMin, shakeMax);
            // Offsets are added to the captured defaultPos rather than to the current position, so
            // the jitter never drifts; z keeps its default because rndVec.z stays zero.
            target.localPosition = rndVec + defaultPos;
        }
    }

}
