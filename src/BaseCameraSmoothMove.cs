/*
 * Moves a camera rig so that a target ends up under a given screen position, tweening a move
 * transform and a zoom transform. While isUpdate is set, UpdateProc waits out public_start_wait
 * and then calls CameraMove; autoReset clears isUpdate so the move runs once. CameraMove scales
 * and aligns the screen point, then casts a ray from the camera placed at its final zoom onto a
 * large box collider on public_root_col. The hit point decides how far the move transform must
 * travel. The tweens are added on demand and destroy themselves when finished.
 */
using UnityEngine;

public class BaseCameraSmoothMove : MonoBehaviour
{
    //マウスタッチ座標は【LeftTop】基準。　下基準の座標なら【LeftBottom】基準になるはず
    //想定解像度
    public Camera			public_camera			= null;
    public Transform		public_move_trans   	= null;
    public Transform		public_zoom_trans   	= null;
    public Transform		public_target			= null;
    public GameObject		public_root_col     	= null;
    private Transform		m_move_trans			= null;
    private Transform		m_zoom_trans			= null;
    private Camera			m_view_camera			= null;
    private GameObject		m_root_col          	= null;
    public Vector2		public_screen_pos		= Vector2.zero;
    public float		public_zoom_value		= -5;
    public float		public_tween_duration	= 0.5f;
    public float		public_start_wait		= 0.0f;
    public RESOLUTION_ALIGN	public_align		= RESOLUTION_ALIGN.TOP;
    /// <summary>
    /// Bit flags: TOP is 1, BOTTOM 2, RIGHT 4 and LEFT 8, and the corners are ORs of these, so
    /// TOP_RIGHT is 5. CENTER (0) sets none, which leaves the scaled position unaligned.
    /// </summary>
    public enum RESOLUTION_ALIGN
    {
        CENTER		= 0,
        TOP			= 1,
        BOTTOM		= 2,
        RIGHT		= 4,// << 2
        LEFT		= 8,// << 3
        TOP_RIGHT	= TOP | RIGHT,// << 2
        TOP_LEFT	= TOP | LEFT,// << 3

        BOTTOM_RIGHT= BOTTOM | RIGHT,// << 2
        BOTTOM_LEFT	= BOTTOM | LEFT,// << 3
    }

    /// <summary>
    /// When true, isUpdate is cleared on the frame the move fires, so each request moves the camera
    /// once. The collider is then removed right after the move.
    /// </summary>
    public bool autoReset = true;
    public bool isUpdate;

    // Use this for initialization
    void Awake()
    {
    }

    // Update is called once per frame
    void Update()
    {
        UpdateProc();
    }

    public void UpdateProc()
    {
        if (isUpdate)
        {
            // The start delay counts down only while isUpdate is set.
            if (public_start_wait > 0.0f)
            {
                public_start_wait -= Time.deltaTime;
            }
            else
            {
                public_start_wait = 0.0f;
                if (autoReset)
                {
                    isUpdate = false;
                }
                Vector2 pos = Vector3.zero;
                pos = public_screen_pos;
                CameraMove( public_camera, public_move_trans, public_zoom_trans, public_target, pos );
            }
        }
    }

    public void CameraMove( Camera _cam, Transform _move_trans, Transform _zoom_trans, Transform _target, Vector2 _scr_pos )
    {
        if (_cam == null)
        {
            return;
        }
        if (_move_trans == null || _zoom_trans == null)
        {
            return;
        }
        if (_target == null)
        {
            return;
        }
        // public_root_col must be set, because the collider helpers use it without a null check.
        m_root_col = public_root_col;
        CreateCollider();
        m_view_camera	= _cam;
        m_move_trans	= _move_trans;
        m_zoom_trans	= _zoom_trans;
        Vector3 vWorld	= ScreenToWorldPos( _scr_pos );
        // vOffset runs from the move transform to the world point under the screen position.
        // Subtracting it from the target gives where the move transform would need to be, which is
        // then expressed in the move transform's local space.
        Vector3 vOffset	= vWorld - m_move_trans.position;
        Vector3 vBase	= m_move_trans.InverseTransformPoint( _target.position - vOffset );
        Vector3 vMove = Vector3.zero;
        // Only the local y of that position is used, and it is applied as a local z move. The x
        // and z differences are dropped.
        vMove.z			= vBase.y;
        Vector3 vMoveFinal  = m_move_trans.localPosition + vMove;
        // The zoom transform moves to this absolute local position, so any x or y it had is reset
        // to 0.
        Vector3 vZoom       = new Vector3( 0, 0, public_zoom_value );
        PlayTween( m_move_trans.gameObject, OnFinishedDolly, vMoveFinal );
        PlayTween( m_zoom_trans.gameObject, OnFinishedZoom, vZoom );
        if (!isUpdate)
        {
            DestoryCollider();
        }
    }

    private void PlayTween( GameObject move_target, EventDelegate.Callback callBack, Vector3 move_pos )
    {
        TweenPosition _tween = move_target.GetComponent<TweenPosition>();
        if (_tween == null)
        {
            _tween = move_target.AddComponent<TweenPosition>();
        }
        // Both keys have zero tangents, so the tween eases in and out. It always starts from the
        // current local position, which lets a new move take over mid-way.
        _tween.animationCurve = new AnimationCurve(new Keyframe(0, 0, 0, 0), new Keyframe(1, 1, 0, 0));
        _tween.duration = public_tween_duration;
        _tween.from = move_target.transform.localPosition;
        _tween.to = move_pos;
        // Set replaces any earlier callback on the reused tween instead of adding a second one.
        EventDelegate.Set(_tween.onFinished, callBack);

        // Fire.
        _tween.ResetToBeginning();
        _tween.PlayForward();
    }

    private void OnFinishedDolly()
    {
        if (m_move_trans != null)
        {
            TweenPosition _tween = m_move_trans.GetComponent<TweenPosition>();
            if (_tween != null)
            {
                // The component is removed on finish; the next PlayTween adds a fresh one.
                Destroy(_tween);
            }
        }
    }

    private void OnFinishedZoom()
    {
        if (m_zoom_trans != null)
        {
            TweenPosition _tween = m_zoom_trans.GetComponent<TweenPosition>();
            if (_tween != null)
            {
                Destroy(_tween);
            }
        }
    }

    private void CreateCollider()
    {
        BoxCollider _col = null;
        _col = m_root_col.GetComponent<BoxCollider>();
        if(_col == null)
        {
            _col = m_root_col.AddComponent<BoxCollider>();
        }
        if (_col != null)
        {
            // A flat box 20000 wide and 100000 tall with zero depth, centered on the root's
            // origin, which gives the ray a surface to hit almost anywhere on screen.
            Vector3 vBoxSize = new Vector3(20000.0f, 100000.0f, 0.0f);
            _col.center  = new Vector3( 0.0f, 0.0f, -vBoxSize.z );
            _col.size    = vBoxSize;
        }
    }

    private void DestoryCollider()
    {
        BoxCollider _col = m_root_col.GetComponent<BoxCollider>();
        if (_col != null)
        {
            Destroy( _col );
        }
    }

    private Vector3 ScreenToWorldPos( Vector2 _scr_pos )
    {
        Vector3 vWorld = Vector3.zero;
        _scr_pos		   = BaseScreenPosCorrespondingResolutionAlign(_scr_pos, public_align);
        // The camera is moved to the target zoom only long enough to build the ray, then restored.
        // The hit therefore reflects the view after the zoom tween. With no hit, the result stays
        // Vector3.zero.
        Vector3 vPrevView  = m_view_camera.transform.localPosition;
        m_view_camera.transform.localPosition = new Vector3( vPrevView.x, vPrevView.y, public_zoom_value );
        Ray cameraRay      = m_view_camera.ScreenPointToRay(new Vector3(_scr_pos.x, _scr_pos.y, 0));
        m_view_camera.transform.localPosition = vPrevView;
        RaycastHit _hit;
        if (Physics.Raycast(cameraRay.origin, cameraRay.direction, out _hit, Mathf.Infinity, -1073741823)) {
            if( _hit.collider != null ){
                vWorld = _hit.point;
            }
        }
        return vWorld;
    }
    
    private Vector2 BaseScreenPosCorrespondingResolution(Vector2 base_screen_pos)
    {
        //解像度をここで取得する
        float screen_scale = uiUtil.screenScale;
        // Scales the design-space position by the UI scale before alignment.
        return base_screen_pos * screen_scale;
    }

    private Vector2 BaseScreenPosCorrespondingResolutionAlign( Vector2 base_screen_pos, RESOLUTION_ALIGN align )
    {
        return BaseScreenPosCorrespondingResolutionAlignCore( BaseScreenPosCorrespondingResolution(base_screen_pos), align );
    }
    
    private Vector2 BaseScreenPosCorrespondingResolutionAlignTop(Vector2 base_screen_pos)
    {
        return BaseScreenPosCorrespondingResolutionAlign( base_screen_pos, RESOLUTION_ALIGN.TOP );
    }
    
    private Vector2 BaseScreenPosCorrespondingResolutionAlignBottom(Vector2 base_screen_pos)
    {
        return BaseScreenPosCorrespondingResolutionAlign( base_screen_pos, RESOLUTION_ALIGN.BOTTOM );
    }

    private Vector2 BaseScreenPosCorrespondingResolutionAlignRight(Vector2 base_screen_pos)
    {
        return BaseScreenPosCorrespondingResolutionAlign( base_screen_pos, RESOLUTION_ALIGN.RIGHT );
    }

    private Vector2 BaseScreenPosCorrespondingResolutionAlignLeft(Vector2 base_screen_pos)
    {
        return BaseScreenPosCorrespondingResolutionAlign( base_screen_pos, RESOLUTION_ALIGN.LEFT );
    }

    private Vector2 BaseScreenPosCorrespondingResolutionAlignCore( Vector2 base_screen_pos, RESOLUTION_ALIGN align )
    {
        Vector2 pos = base_screen_pos;
        if( 0 < (align & RESOLUTION_ALIGN.TOP) )
        {//※角の感知.
            // Positions are offsets from the screen center. Example: with screenHeight 1080 and
            // TOP, a scaled y of 100 becomes 640; with BOTTOM it becomes 440. If both bits are
            // set, BOTTOM wins because it is applied later.
            pos.y = uiUtil.screenHeight / 2f + base_screen_pos.y;
        }
        if( 0 < (align & RESOLUTION_ALIGN.BOTTOM) )
        {
            pos.y = uiUtil.screenHeight / 2f - base_screen_pos.y;
        }
        if( 0 < (align & RESOLUTION_ALIGN.RIGHT) )
        {
            pos.x = uiUtil.screenWidth / 2f + base_screen_pos.x;
        }
        if( 0 < (align & RESOLUTION_ALIGN.LEFT) )
        {// ※角は常時.
            // Example: with screenWidth 1920 and LEFT, a scaled x of 200 becomes 760. LEFT
            // overrides RIGHT when both bits are set.
            pos.x = uiUtil.screenWidth / 2f - base_screen_pos.x;
        }
        return pos;
    }
}
