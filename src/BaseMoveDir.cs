/*
 * After animation runs each frame, takes over the local rotation of the Move_Ch02_Rotate child
 * while the animator's base layer is in state A, B or C. Outside those states the animated
 * rotation is recorded. Entering those states holds that rotation. Leaving them blends from it
 * either to a fixed Z angle for the AD to CI targets or to the animated rotation. The
 * Move_Ch02_Point child's local y is also quartered.
 */
using UnityEngine;
using System.Collections.Generic;

public class BaseMoveDir : MonoBehaviour 
{
	private Animator anim = null;

	private Transform posTrans = null;
	private Transform rotTrans = null;
	
	private Quaternion lastRot;
	/// <summary>
	/// Keyed by the hash of each full state path and matched against the next state's hash; the
	/// values are Euler angles.
	/// </summary>
	private Dictionary<int, Vector3> overrideRotation = new Dictionary<int, Vector3>();

    void OnDestroy()
    {
        anim = null;
        if (overrideRotation != null)
        {
            overrideRotation.Clear();
            overrideRotation = null;
        }
    }

	// Use this for initialization
	void Start () {
		anim = GetComponent<Animator>();
		posTrans = this.transform.FindChild( "Move_Ch02_Point");
		rotTrans = this.transform.FindChild( "Move_Ch02_Point/Move_Ch02_Rotate");
		overrideRotation.Add(Animator.StringToHash("Base Layer.AD"), new Vector3(0.0f, 0.0f, 180.0f));
		overrideRotation.Add(Animator.StringToHash("Base Layer.AG"), new Vector3(0.0f, 0.0f, 0.0f));
		overrideRotation.Add(Animator.StringToHash("Base Layer.BE"), new Vector3(0.0f, 0.0f, 180.0f));
		overrideRotation.Add(Animator.StringToHash("Base Layer.BH"), new Vector3(0.0f, 0.0f, 0.0f));
		overrideRotation.Add(Animator.StringToHash("Base Layer.CF"), new Vector3(0.0f, 0.0f, 180.0f));
		overrideRotation.Add(Animator.StringToHash("Base Layer.CI"), new Vector3(0.0f, 0.0f, 0.0f));
	}
	
	// Update is called once per frame
	void LateUpdate () {
		bool isCurNode = false;


		bool isNextNode = false;
		bool isTransition = false;

		// Both children are looked up again each frame until they exist; until then nothing is
		// changed.
		if( rotTrans == null) { 
			rotTrans = this.transform.FindChild( "Move_Ch02_Point/Move_Ch02_Rotate");
			if( rotTrans == null ) return;
		}
		if( posTrans == null ) { 
			posTrans = this.transform.FindChild( "Move_Ch02_Point");
			if( posTrans == null ) return;
		}

		AnimatorStateInfo _currentState = anim.GetCurrentAnimatorStateInfo( 0 );
		isCurNode = _currentState.IsName("Base Layer.A") ||  _currentState.IsName("Base Layer.B") ||  _currentState.IsName("Base Layer.C") ;


		isTransition = anim.IsInTransition( 0 );
		AnimatorStateInfo _nextState = anim.GetNextAnimatorStateInfo( 0 );
		if( isTransition )
		{
			isNextNode = _nextState.IsName("Base Layer.A") ||  _nextState.IsName("Base Layer.B") ||   _nextState.IsName("Base Layer.C") ;
		}

		if( !isCurNode )
		{
			if( !anim.IsInTransition(0) )
			{
				// Only a settled state outside A, B and C records the rotation used by every later
				// hold and blend.
				lastRot = rotTrans.localRotation ;
			}
			else 
			{
				if( isNextNode ){  rotTrans.localRotation  = lastRot; }
			}
			 
		}
		else 
		{
			if( isTransition )
			{	
				Quaternion end = rotTrans.localRotation;
				Vector3 vec;
				if (overrideRotation.TryGetValue(_nextState.nameHash, out vec))
				{
					end = Quaternion.Euler(vec);	
				}

				AnimatorTransitionInfo intoInfo = anim.GetAnimatorTransitionInfo(0);
				// Blends over the transition's progress: halfway through a transition from Z 0 to
				// a Z 180 target, the rotation is Z 90.
				rotTrans.localRotation = Quaternion.Lerp(lastRot, end, intoInfo.normalizedTime );
				
			}
			else {
					rotTrans.localRotation  = lastRot;
			}
			
		}

		// Runs every frame, so a y of 8 becomes 2 unless something sets it again first.
		posTrans.localPosition = new Vector3( posTrans.localPosition.x , posTrans.localPosition.y /4 , posTrans.localPosition.z );


	}
}
