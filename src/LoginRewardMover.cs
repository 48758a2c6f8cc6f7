/*
 * Moves this object's transform in local space toward a target point using Vector3.SmoothDamp, one
 * step per frame. When the move ends, it calls a one-shot callback. The component is enabled only
 * while a move is running, so enabled also reports whether a move is in progress.
 */
using System;
using UnityEngine;

public class LoginRewardMover : MonoBehaviour
{
    private Action OnMoveEndAction = null;
    private Transform targetTrans = null;
    private float time = 0.0f;

    private Vector3 current;
    private Vector3 currentVec;
    private Vector3 to;

    void Awake()
    {
        // The component is disabled until StartMove is called, so Update does nothing before then.
        this.enabled = false;
        this.targetTrans = transform;
    }

    void Update()
    {
        this.current = Vector3.SmoothDamp( this.current, this.to, ref this.currentVec, this.time );
        this.targetTrans.localPosition = this.current;

        // The move ends once the speed drops to about 0.316 units per second (squared speed 0.1).
        // The position then snaps exactly onto the target. If from equals to, the speed stays zero
        // and the move ends on the first frame.
        if ( this.currentVec.sqrMagnitude <= 0.1f )
        {
            this.targetTrans.localPosition = this.to;

            if ( this.OnMoveEndAction != null )
            {
                // The field is cleared before the call so the callback runs only once.
                Action cache = this.OnMoveEndAction;
                this.OnMoveEndAction = null;
                cache();
            }

            this.enabled = false;
        }
    }

    public void StartMove( Vector3 from, Vector3 to, float time, Action OnMoveEndAction )
    {
        this.currentVec = Vector3.zero;
        this.targetTrans.localPosition = this.current = from;
        this.to = to;
        this.time = time;
        this.OnMoveEndAction = OnMoveEndAction;
        this.enabled = true;
    }

    public void StartMoveV( float from, float to, float time, Action OnMoveEndAction )
    {
        // Only y changes. The current x and z are used for both the start point and the end point.
        Vector3 fromV = this.targetTrans.localPosition;
        fromV.y = from;

        Vector3 toV = this.targetTrans.localPosition;
        toV.y = to;

        this.StartMove( fromV, toV, time, OnMoveEndAction );
    }

    public void StartMoveH( float from, float to, float time, Action OnMoveEndAction )
    {
        Vector3 fromH = this.targetTrans.localPosition;
        fromH.x = from;

        Vector3 toH = this.targetTrans.localPosition;
        toH.x = to;

        this.StartMove( fromH, toH, time, OnMoveEndAction );
    }

    public bool IsMoving()
    {
        return this.enabled;
    }
}
