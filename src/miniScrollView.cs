    /*
     * Turns a clipped NGUI panel into a draggable, wheel-scrollable view. Presses and drags move
     * the panel transform and shift the panel's clipOffset by the opposite amount, so the content
     * slides inside a visible window that stays put. Drag deltas build up a world-space momentum
     * that LateUpdate spends each frame with spring dampening, together with accumulated wheel
     * input. The content is pulled back inside the clip region either at once or through a spring
     * coroutine started by MoveRelative. Content bounds come from the first list table among the
     * children and stay cached until OnUpdateBounds, the table setter, a press or a recalculating
     * UpdateScrollbars call clears calculatedBounds_. Scroll bars are refreshed from the bounds,
     * and their change callbacks feed back through SetDragAmount, with mIgnoreCallbacks breaking
     * that loop.
     */
    using System;
    using System.Collections;
    using UnityEngine;


    public class euiScrollView : euiScrollViewInterface
    {
        /// <summary>
        /// Cached transform; set in Awake and also filled lazily by the table and bounds getters,
        /// so those work before Awake.
        /// </summary>
        Transform              mTrans;

        /// <summary>
        /// Fetched in Awake; most movement and scroll bar members return or do nothing while this
        /// is null.
        /// </summary>
        UIPanel panel_;
        public override UIPanel panel { get { return panel_; } }

        euiListTableInterface table_;
        public override euiListTableInterface table
        {
            get
            {
                // Searches the children, inactive ones included, and keeps the first match; if
                // none is found the field stays null and the search repeats on every access.
                if (table_ == null)
                {
                    if (mTrans == null) mTrans = transform;
                    euiListTableInterface[] tables = null;
                    tables = mTrans.GetComponentsInChildren<euiListTableInterface>(true);
                    table_ = 0 < tables.Length ? tables[0] : null;
                }
                return table_;
            }

            set
            {
                // Assigning the same table keeps the cached bounds; only a different table forces
                // them to be re-read.
                if (table_ != value)
                {
                    table_ = value;
                    calculatedBounds_ = false;
                }
            }
        }

        Bounds bounds_;
        /// <summary>
        /// Cleared by the table setter, OnUpdateBounds, Press, ResetPosition and
        /// UpdateScrollbars(true); the next read of bounds re-fetches them from the table.
        /// </summary>
        bool calculatedBounds_ = false;
        Bounds bounds
        {
            get
            {
                // The flag is set even when no table exists, so bounds_ keeps its previous value
                // (initially a zero-size box at the origin) until something clears the flag again.
                if (calculatedBounds_ == false)
                {
                    calculatedBounds_ = true;
                    mTrans            = transform;
                    if (table != null)
                    {
                        bounds_ = table.bounds;
                    }
                }
                return bounds_;
            }
        }

        // 左右に移動可能か
        public override bool shouldMoveHorizontally
        {
            get
            {
                if (panel_ == null)
                    return false;

                // With soft clipping the softness is counted on both sides: content 500 wide with
                // softness 10 counts as 520, so a 510-wide panel reports that it can scroll.
                float size = bounds.size.x;
                {
                    if (panel_.clipping == UIDrawCall.Clipping.SoftClip)
                    {
                        size += panel_.clipSoftness.x * 2f;
                    }
                }
                // Strict comparison: content exactly as wide as the panel does not count as
                // scrollable.
                return panel_.width < size;
            }
        }

        // 上下に移動可能か
        public override bool shouldMoveVertically
        {
            get
            {
                if (panel_ == null)
                    return false;

                float size = bounds.size.y;
                {
                    if (panel_.clipping == UIDrawCall.Clipping.SoftClip)
                    {
                        size += panel_.clipSoftness.y * 2f;
                    }
                }
                return panel_.height < size;
            }
        }


        /// <summary>
        /// Decides whether press, drag and wheel input may move the view; it checks the content
        /// against the clip region only when disableDragIfFits is set.
        /// </summary>
        bool shouldMove
        {
            get
            {
                if (!disableDragIfFits) return true;
                if (panel_ == null) panel_ = GetComponent<UIPanel>();

                var     clip         = panel_.finalClipRegion;
                Bounds  b            = bounds;
                // clip.z and clip.w are full sizes and are halved into half extents; a zero size
                // falls back to the screen size. Example: clip (0,0,400,300) gives hw 200, so
                // content reaching x = -250 passes -200 and the view may move.
                float   hw           = clip.z == 0 ? Screen.width  : clip.z * 0.5f;
                float   hh           = clip.w == 0 ? Screen.height : clip.w * 0.5f;
                // Only axes that the movement mode allows are tested, so overflow on a locked axis
                // never enables dragging.
                if (canMoveHorizontally)
                {
                    if (b.min.x < (clip.x - hw)) return true;
                    if (b.max.x > (clip.x + hw)) return true;
                }
                if (canMoveVertically)
                {
                    if (b.min.y < (clip.y - hh)) return true;
                    if (b.max.y > (clip.y + hh)) return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Plane through the press hit point, facing back along the view's rotation; Drag
        /// intersects pointer rays with it to turn screen motion into world positions.
        /// </summary>
        Plane  mPlane = new Plane();
        /// <summary>
        /// World-space velocity built up by Drag and wheel input and spent in LateUpdate.
        /// </summary>
        Vector3 mMomentum = Vector3.zero;
        Vector3 mLastPos;
        bool mPressed = false;
        /// <summary>
        /// Accumulated wheel input, turned into momentum each frame and decayed toward zero.
        /// </summary>
        float mScroll = 0f;

        /// <summary>
        /// Cached result of shouldMove, refreshed on press, wheel input and recalculating scroll
        /// bar updates; Drag and LateUpdate only move the view while it is true.
        /// </summary>
        bool mShouldMove = false;
        /// <summary>
        /// -10 means no touch owns the drag; the scroll bar fade in WhenDragging mode reads it.
        /// </summary>
        int   mDragID    = -10;
        /// <summary>
        /// Total touch delta at the moment the drag was recognised; subtracting it from later
        /// positions starts the motion from zero instead of jumping by the drag threshold.
        /// </summary>
        Vector2 mDragStartOffset = Vector2.zero;
        /// <summary>
        /// Set while UpdateScrollbars writes bar values so the bar change callbacks do not call
        /// SetDragAmount back.
        /// </summary>
        bool mIgnoreCallbacks = false;

        /// <summary>
        /// Offset that the spring coroutine still has to apply; replaced whenever a new spring move
        /// is requested.
        /// </summary>
        Vector3 m_panelDPos = Vector3.zero;

        // 強制的に移動を継続させたり,任意の方向へ移動を加えることができる
        public override Vector3 currentMomentum
        {
            // Setting momentum also sets mShouldMove, so LateUpdate applies it even when
            // shouldMove last reported that the content fits.
            set
            {
                mMomentum = value;
                mShouldMove = true;
            }

            get
            {
                return mMomentum;
            }
        }

        bool mDragStarted;
        public bool IsDragStarted
        {
            get { return mDragStarted; }
        }

        public Vector2 lastPos
        {
            get
            {
                if (UICamera.currentTouch == null)
                    return Vector2.zero;

                // Applies the same start offset correction that Drag uses, so it reports the
                // position the drag is working from.
                return smoothDragStart ? UICamera.currentTouch.pos - mDragStartOffset : UICamera.currentTouch.pos;
            }
        }

        void Awake ()
        {
            mTrans = transform;
            panel_ = GetComponent<UIPanel>();

            // A panel without clipping is switched to a constraining mode, so finalClipRegion and
            // the constrain offset used by RestrictWithinBounds describe a real region.
            if (panel_.clipping == UIDrawCall.Clipping.None)
            {
                panel_.clipping = UIDrawCall.Clipping.ConstrainButDontClip;
            }

            // Subscribed only in play mode; OnDestroy removes it under the same condition.
            if (Application.isPlaying)
            {
                panel_.onGeometryUpdated += OnPanelChange;
            }
        }

        void OnDestroy()
        {
            if(Application.isPlaying && panel_ != null)
            {
                panel_.onGeometryUpdated -= OnPanelChange;
            }
        }

        void OnPanelChange()
        {
            // Any geometry change re-reads the bounds and re-syncs the scroll bars.
            UpdateScrollbars(true);
        }

        public override void InitDrag()
        {
            if (Application.isPlaying)
            {
                // Bounds are refreshed first because the alpha choices below depend on them.
                UpdateScrollbars(true);

                if (horizontalScrollBar != null)
                {
                    EventDelegate.Add(horizontalScrollBar.onChange, OnHorizontalBar);
                    // Initial alpha: shown when the setting is Always, otherwise only when the
                    // content overflows on that axis; LateUpdate fades it from there.
                    horizontalScrollBar.alpha = (showScrollBars == eUIShowCondition.Always || shouldMoveHorizontally) ? 1.0f : 0.0f;
                }

                if (verticalScrollBar != null)
                {
                    EventDelegate.Add(verticalScrollBar.onChange, OnVerticalBar);
                    verticalScrollBar.alpha = (showScrollBars == eUIShowCondition.Always || shouldMoveVertically) ? 1.0f : 0.0f;
                }
            }
        }

        void Start () { InitDrag(); }
        /// <summary>
        /// Only clears the cache; the table's bounds are read again on the next access.
        /// </summary>
        public override void OnUpdateBounds() { calculatedBounds_ = false; }

        /// <summary>
        /// Restrict the scroll view's contents to be within the scroll view's bounds.
        /// Returns whether the change was successful. Commonly it's 'success', unless the content fits, and there is nowhere to move.
        /// </summary>

        public override bool RestrictWithinBounds (bool instant, bool horizontal, bool vertical)
        {
            // Spring back only when not instant and the drag effect uses springs; otherwise the
            // correction is applied at once.
            bool s = !instant && dragEffect == eUIDragEffect.MomentumAndSpring;

            bool b           = false;
            var  localPos    = mTrans.localPosition;
            var  localPos_py = localPos.y;
            // Pivot pre-check on the local y only. Top pivots treat a negative y as pulled too far
            // down, bottom pivots a positive y as too far up, and either snaps y back to 0.
            // Example: top pivot at y = -30 moves by (0, 30). Other pivots skip this.
            if (vertical)
            {
                switch (pivot)
                {
                    case UIWidget.Pivot.TopLeft:
                    case UIWidget.Pivot.Top:
                    case UIWidget.Pivot.TopRight:
                        b = localPos_py < 0.0f;
                        break;
                    case UIWidget.Pivot.BottomLeft:
                    case UIWidget.Pivot.Bottom:
                    case UIWidget.Pivot.BottomRight:
                        b = 0.0f < localPos_py;
                        break;
                }
            }

            if (b)
            {
                MoveRelative(new Vector3(0f, -localPos_py, 0f), s);
                mMomentum = Vector3.zero;
                mScroll   = 0f;
                return true;
            }

            Bounds bounds            = this.bounds;
            // NGUI computes the shift that brings the content box inside the clip region; axes
            // that were not requested are zeroed so they are left alone.
            Vector3 constrainOffset  = panel_.CalculateConstrainOffset(bounds.min, bounds.max);

            if (!horizontal) constrainOffset.x = 0.0f;
            if (!vertical  ) constrainOffset.y = 0.0f;

            // Offsets of one unit or less are ignored; momentum and wheel input are cleared only
            // when a correction actually happens.
            if (constrainOffset.magnitude > 1.0f)
            {
                MoveRelative(constrainOffset, s);
                mMomentum = Vector3.zero;
                mScroll = 0f;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Update the values of the associated scroll bars.
        /// </summary>
        public override void UpdateScrollbars (bool recalculateBounds)
        {
            // Does nothing before Awake has found the panel, and the bounds cache is not cleared
            // in that case.
            if (panel_ == null) return;

            if ((horizontalScrollBar != null) || (verticalScrollBar != null))
            {
                if (recalculateBounds)
                {
                    calculatedBounds_ = false;
                    // A recalculation also refreshes mShouldMove, so bound changes can turn
                    // dragging on or off.
                    mShouldMove       = shouldMove;
                }

                Bounds b = bounds;

                Vector2 bmin = b.min;
                Vector2 bmax = b.max;

                // Skipped for zero-width content, which would otherwise divide by zero in f3.
                if ((horizontalScrollBar != null) && (bmax.x > bmin.x))
                {
                    Vector4 clip = panel_.finalClipRegion;
                    float    hsz = clip.z * 0.5f;
                    if (panel_.clipping == UIDrawCall.Clipping.SoftClip) hsz -= panel_.clipSoftness.x;

                    // fMin and fMax are the shares of content hidden left and right of the clip.
                    // Example: clip centre 0, width 400 (hsz 200), content -300..500: fMin =
                    // 100/800 = 0.125, fMax = 300/800 = 0.375, so the thumb is 0.5 long and the
                    // value is 0.125/0.5 = 0.25.
                    float fMin = (clip.x - hsz - b.min.x );
                    float fMax = (b.max.x - hsz - clip.x );
                    float f3   = (bmax.x - bmin.x);

                    fMin = Mathf.Clamp01 (fMin / f3);
                    fMax = Mathf.Clamp01 (fMax / f3);
                    float barSize = fMin + fMax;

                    mIgnoreCallbacks = true;
                    horizontalScrollBar.barSize = 1f - barSize;
                    // Content that fits gives barSize near zero; the value is forced to 0 instead
                    // of dividing by it.
                    horizontalScrollBar.value = barSize > 0.001f ? fMin / barSize : 0.0f;
                    mIgnoreCallbacks = false;
                }

                if ((verticalScrollBar != null) && (bmax.y > bmin.y))
                {
                    Vector4 clip    = panel_.finalClipRegion;
                    float    hHeight = clip.w * 0.5f;

                    if (panel_.clipping == UIDrawCall.Clipping.SoftClip)
                        hHeight -= panel_.clipSoftness.y;

                    float fMin = (clip.y - hHeight - bmin.y);
                    float fMax = (bmax.y - hHeight - clip.y);
                    float f3   = (bmax.y - bmin.y);

                    fMin       = Mathf.Clamp01 (fMin / f3);
                    fMax       = Mathf.Clamp01 (fMax / f3);
                    float barSize = fMin + fMax;

                    mIgnoreCallbacks = true;
                    verticalScrollBar.barSize = 1f - barSize;
                    // Inverted so that 0 means the top: with nothing hidden above, fMax is 0 and
                    // the value is 1 - fMin/fMin = 0.
                    verticalScrollBar.value = barSize > 0.001f ? 1f - fMin / barSize : 0.0f;
                    mIgnoreCallbacks = false;
                }
            }
            else if (recalculateBounds)
            {
                calculatedBounds_ = false;
            }
        }

        /// <summary>
        /// Maps normalised 0..1 amounts per axis to a clip centre between the two edge-aligned
        /// positions. A running spring move is cancelled first so it cannot fight the new position.
        /// </summary>
        public override void SetDragAmount(float x, float y, bool updateScrollbars)
        {
            DisableSpring();
            Bounds  b   = bounds;
            // An axis is locked when the content has no extent on it or the movement mode forbids
            // it; locked axes keep their current position.
            bool bx  = (b.min.x == b.max.x) || !canMoveHorizontally;
            bool by  = (b.min.y == b.max.y) || !canMoveVertically;
            Vector4 clip = panel_.finalClipRegion;
            // Clip values are rounded to whole units so the resulting positions stay pixel
            // aligned.
            clip.x       = Mathf.Round(clip.x);
            clip.y       = Mathf.Round(clip.y);
            clip.z       = Mathf.Round(clip.z);
            clip.w       = Mathf.Round(clip.w);
            float hw = bx ? 0f : clip.z * 0.5f;
            float hh = by ? 0f : clip.w * 0.5f;
            // maxX is the centre that aligns the clip with the content's left edge, minX the one
            // for its right edge. Example: content -300..500, clip width 400: maxX = -100, minX =
            // 300, and x = 0.25 gives centre 0.
            float maxX = bx ? 0f : b.min.x + hw;
            float minX = bx ? 0f : b.max.x - hw;
            float maxY = by ? 0f : b.min.y + hh;
            float minY = by ? 0f : b.max.y - hh;
            // Soft clipping narrows the range by the softness on each side so the faded border
            // still overlaps content at the ends.
            if (panel_.clipping == UIDrawCall.Clipping.SoftClip)
            {
                if (!bx)
                {
                    maxX -= panel_.clipSoftness.x;
                    minX += panel_.clipSoftness.x;
                }
                if (!by)
                {
                    maxY -= panel_.clipSoftness.y;
                    minY += panel_.clipSoftness.y;
                }
            }
            float resultX = bx ? 0f : Mathf.Round(Mathf.Lerp(maxX, minX, x));
            // Vertical runs from minY (clip aligned with the content top) at 0 to maxY (bottom) at
            // 1, matching the inverted vertical bar value.
            float resultY = by ? 0f : Mathf.Round(Mathf.Lerp(minY, maxY, y));
            // Without a bar refresh the transform moves by the opposite of the change in clip
            // centre, keeping position and clipOffset complementary; with a refresh only
            // clipOffset is written here.
            if (!updateScrollbars)
            {
                Vector3 lp = mTrans.localPosition;
                if (!bx)
                {
                    lp.x += clip.x - resultX;
                }

                if (!by)
                {
                    lp.y += clip.y - resultY;
                }

                mTrans.localPosition = lp;
            }

            if (!bx)
            {
                clip.x = resultX;
            }

            if (!by)
            {
                clip.y = resultY;
            }
            var baseClipRegion    = panel_.baseClipRegion;
            // clipOffset is stored relative to the base clip region, so its centre is subtracted.
            panel_.clipOffset     = new Vector2(clip.x - baseClipRegion.x, clip.y - baseClipRegion.y);
            if (updateScrollbars)
            {
                UpdateScrollbars(false);
            }

            if (onDrag != null) onDrag(eUIDragState.Scroll);
        }

        /// <summary>
        /// Inverse of SetDragAmount, built from the same ranges: clip centre 0 with maxX -100 and
        /// minX 300 gives x = 100/400 = 0.25. Locked axes and zero-length ranges return 0.
        /// </summary>
        public void GetDragAmount(out float x, out float y)
        {
            Bounds b  = bounds;
            bool bx   = (b.min.x == b.max.x) || !canMoveHorizontally;
            bool by   = (b.min.y == b.max.y) || !canMoveVertically;
            Vector4 clip = panel_.finalClipRegion;
            clip.x       = Mathf.Round(clip.x);
            clip.y       = Mathf.Round(clip.y);
            clip.z       = Mathf.Round(clip.z);
            clip.w       = Mathf.Round(clip.w);
            float hw = bx ? 0f : clip.z * 0.5f;
            float hh = by ? 0f : clip.w * 0.5f;
            float maxX = bx ? 0f : b.min.x + hw;
            float minX = bx ? 0f : b.max.x - hw;
            float maxY = by ? 0f : b.min.y + hh;
            float minY = by ? 0f : b.max.y - hh;
            if (panel_.clipping == UIDrawCall.Clipping.SoftClip)
            {
                if (!bx)
                {
                    maxX -= panel_.clipSoftness.x;
                    minX += panel_.clipSoftness.x;
                }
                if (!by)
                {
                    maxY -= panel_.clipSoftness.y;
                    minY += panel_.clipSoftness.y;
                }
            }
            x = (bx || (maxX == minX)) ? 0.0f : (clip.x - maxX) / (minX - maxX);
            y = (by || (maxY == minY)) ? 0.0f : (clip.y - minY) / (maxY - minY);
        }

        public override void ResetPosition()
        {
            // Runs only while active. The first call moves the transform to the target, and the
            // second recomputes the same target, which depends only on bounds, clip size and
            // amount, and refreshes the scroll bars from it.
            if(uiUtil.IsActiveInHierarchy(this))
            {
                calculatedBounds_ = false;
                SetDragAmount(relativePositionOnReset.x, relativePositionOnReset.y, false);
                SetDragAmount(relativePositionOnReset.x, relativePositionOnReset.y, true);
            }
        }

        void OnHorizontalBar ()
        {
            if (mIgnoreCallbacks)
                return;

            // A missing bar counts as 0 on its axis.
            float x     = horizontalScrollBar != null ? horizontalScrollBar.value : 0.0f;
            float y     = verticalScrollBar   != null ? verticalScrollBar  .value : 0.0f;
            SetDragAmount(x,y,false);
        }

        void OnVerticalBar ()
        {
            if (mIgnoreCallbacks)
                return;

            float x     = horizontalScrollBar != null ? horizontalScrollBar.value : 0.0f;
            float y     = verticalScrollBar   != null ? verticalScrollBar  .value : 0.0f;
            // NaN bar values are passed over here rather than forwarded to SetDragAmount.
            if(!float.IsNaN(x)&& !float.IsNaN(y)) SetDragAmount(x, y, false);
        }

        public override void Press (bool pressed)
        {
            // Smooth start state is reset on every press, before the active check, so the next
            // drag records a fresh offset.
            if (smoothDragStart && pressed)
            {
                mDragStarted     = false;
                mDragStartOffset = Vector2.zero;
            }
            if (!uiUtil.IsActiveInHierarchy(this))
                return;

            // Releasing the touch that owns the drag frees the slot, which lets scroll bars fade
            // in WhenDragging mode.
            if (!pressed && mDragID == UICamera.currentTouchID)
                mDragID = -10;

            // Bounds are re-read on every press and release, so content changes since the last
            // gesture are taken into account.
            calculatedBounds_ = false;
            mShouldMove = shouldMove;

            // Returns before mPressed is written, so content that fits leaves the pressed state as
            // it was.
            if (!mShouldMove)
                return;

            mPressed = pressed;

            if (pressed)
            {
                mMomentum = Vector3.zero;
                mScroll = 0f;
                DisableSpring();

                // The press hit point anchors the drag plane, so later ray hits on it give world
                // positions comparable with this one.
                mLastPos = UICamera.lastHit.point;
                mPlane.SetNormalAndPosition(mTrans.rotation * Vector3.back, mLastPos);

                // The clip offset and position are rounded to whole units before dragging so the
                // content starts on the pixel grid.
                Vector2 offset = panel_.clipOffset;
                offset.x = Mathf.Round(offset.x);
                offset.y = Mathf.Round(offset.y);
                panel_.clipOffset = offset;

                Vector3 p = mTrans.localPosition;
                p.x = Mathf.Round(p.x);
                p.y = Mathf.Round(p.y);
                mTrans.localPosition = p;

                if (onDrag != null) onDrag(eUIDragState.Start);
            }
            else
            {
                // Springs back on release only for MomentumAndSpring; other effects are clamped
                // instantly during Drag.
                if (restrictWithinPanel && panel_.clipping != UIDrawCall.Clipping.None && dragEffect == eUIDragEffect.MomentumAndSpring)
                {
                    RestrictWithinBounds(false, this.canMoveHorizontally, this.canMoveVertically);
                }

                if (onDrag != null) onDrag(eUIDragState.End);
            }
        }

        public override void Drag ()
        {
            if (!uiUtil.IsActiveInHierarchy(this) || !mShouldMove)
                return;

            // The first dragging touch claims the drag ID until it is released in Press.
            if (mDragID == -10) mDragID = UICamera.currentTouchID;
            UICamera.currentTouch.clickNotification = UICamera.ClickNotification.BasedOnDelta;

            // On the first Drag after a press, the distance already moved is stored as the start
            // offset and the move start hook runs.
            if (smoothDragStart && !mDragStarted)
            {
                mDragStarted = true;
                mDragStartOffset = UICamera.currentTouch.totalDelta;
                OnMoveStartAction();
            }

            Ray ray = smoothDragStart ? UICamera.currentCamera.ScreenPointToRay(UICamera.currentTouch.pos - mDragStartOffset) : UICamera.currentCamera.ScreenPointToRay(UICamera.currentTouch.pos);
            
            float dist = 0f;
            // A ray parallel to the plane gives no hit, and that frame's drag is dropped.
            if (mPlane.Raycast(ray, out dist))
            {
                Vector3 currentPos = ray.GetPoint(dist);
                Vector3 offset     = currentPos - mLastPos;
                mLastPos = currentPos;

                if (offset.x != 0f || offset.y != 0f)
                {
                    // The offset is masked in local space and turned back into world space. Custom
                    // mode scales it, so customMovement (1, 0.5) halves vertical motion.
                    offset = mTrans.InverseTransformDirection(offset);
                    if (movement == eUIScrollMovement.Horizontal)
                    {
                        offset.y  = 0f;
                        offset.z  = 0f;
                    }
                    else if (movement == eUIScrollMovement.Vertical)
                    {
                        offset.x  = 0f;
                        offset.z  = 0f;
                    }
                    else if (movement == eUIScrollMovement.Unrestricted)
                    {
                        offset.z = 0f;
                    }
                    else
                    {
                        offset.Scale(customMovement);
                    }
                    offset = mTrans.TransformDirection(offset);
                }

                // Momentum moves 67% of the way toward momentum plus the scaled offset. Example:
                // momentumAmount 35 scales an offset of 10 to 3.5, so momentum that starts at zero
                // becomes 2.345.
                mMomentum = Vector3.Lerp( mMomentum, mMomentum + offset * (0.01f * momentumAmount), 0.67f);

                if (!iOSDragEmulation)
                {
                    MoveAbsolute(offset);
                }
                else
                {
                    // Rubber-band effect: while the content is outside the clip region, a drag
                    // moves it only half as far and momentum is halved.
                    var constrainOffset = panel_.CalculateConstrainOffset(bounds.min, bounds.max);
                    if (constrainOffset.magnitude > 1.0f)
                    {
                        MoveAbsolute(offset * 0.5f);
                        mMomentum *= 0.5f;
                    }
                    else
                    {
                        MoveAbsolute(offset);
                    }
                }

                // Effects without spring are clamped at once after each drag step, so content
                // never leaves the bounds.
                if (restrictWithinPanel && panel_.clipping != UIDrawCall.Clipping.None && dragEffect != eUIDragEffect.MomentumAndSpring)
                {
                    RestrictWithinBounds(true, this.canMoveHorizontally, this.canMoveVertically);
                }
            }
        }

        public override void Scroll (float delta)
        {
            if (uiUtil.IsActiveInHierarchy(this))
            {
                // A factor of 0 turns wheel input off, and then a running spring move is not
                // cancelled either.
                if (scrollWheelFactor != 0f)
                {
                    DisableSpring();
                    mShouldMove = shouldMove;
                    // Reversing direction drops the accumulated amount so the view does not keep
                    // coasting the old way.
                    if (Mathf.Sign(mScroll) != Mathf.Sign(delta))
                        mScroll = 0f;

                    mScroll += delta * scrollWheelFactor;
                }
            }
        }

        void LateUpdate ()
        {
            if (!Application.isPlaying)
                return;

            // NGUI's RealTime delta keeps fades and momentum running while the game time scale is
            // zero.
            float dt = RealTime.deltaTime;

            // Fade the scroll bars
            if (showScrollBars != eUIShowCondition.Always)
            {
                bool vertical   = false;
                bool horizontal = false;

                // The bars may be shown unless the mode is WhenDragging with no active drag and
                // negligible momentum; they are then shown only on axes that overflow.
                if (showScrollBars != eUIShowCondition.WhenDragging || mDragID != -10 || mMomentum.magnitude > 0.01f)
                {
                    vertical   = shouldMoveVertically;
                    horizontal = shouldMoveHorizontally;
                }

                if (verticalScrollBar)
                {
                    float a = verticalScrollBar.alpha;
                    // Fades in at 6 alpha per second (about 1/6 s) and out at 3 per second (about
                    // 1/3 s).
                    a += vertical ? dt * 6f : -dt * 3f;
                    a = Mathf.Clamp01(a);

                    if (verticalScrollBar.alpha != a)
                    {
                        verticalScrollBar.alpha = a;
                    }
                }

                if (horizontalScrollBar)
                {
                    float a = horizontalScrollBar.alpha;
                    a += horizontal ? dt * 6f : -dt * 3f;
                    a = Mathf.Clamp01(a);

                    if (horizontalScrollBar.alpha != a)
                    {
                        horizontalScrollBar.alpha = a;
                    }
                }
            }

            // Apply momentum
            if (mShouldMove && !mPressed)
            {
                {
                    if (movement == eUIScrollMovement.Horizontal || movement == eUIScrollMovement.Unrestricted)
                    {
                        // Positive wheel input pushes momentum toward negative local x, scaled by
                        // 0.05; Unrestricted uses the horizontal axis.
                        mMomentum -= mTrans.TransformDirection(new Vector3(mScroll * 0.05f, 0f, 0f));
                    }
                    else if (movement == eUIScrollMovement.Vertical)
                    {
                        mMomentum -= mTrans.TransformDirection(new Vector3(0f, mScroll * 0.05f, 0f));
                    }
                    else
                    {
                        mMomentum -= mTrans.TransformDirection(new Vector3(mScroll * customMovement.x * 0.05f, mScroll * customMovement.y * 0.05f, 0f));
                    }
                }

                if (!MathUtil.IsApproximatelyEqual0(mMomentum))
                {
                    // The wheel amount decays toward zero with strength 20, while SpringDampen
                    // returns this frame's share of momentum and reduces mMomentum in place.
                    mScroll = NGUIMath.SpringLerp(mScroll, 0f, 20f, dt);
                    Vector3 vector = NGUIMath.SpringDampen(ref mMomentum, 9f, dt);
                    MoveAbsolute(vector);

                    // Passes instant = false, so MomentumAndSpring springs back while other
                    // effects are corrected at once.
                    if (restrictWithinPanel && panel_.clipping != UIDrawCall.Clipping.None)
                    {
                        RestrictWithinBounds(false, this.canMoveHorizontally, this.canMoveVertically);
                    }

                    // End is reported once, on the frame the momentum dies out.
                    if (MathUtil.IsApproximatelyEqual0(mMomentum))
                    {
                        if (onDrag != null) onDrag(eUIDragState.End);
                    }
                }
                else
                {
                    mScroll   = 0f;
                    mMomentum = Vector3.zero;
                }
            }
            else
            {
                mScroll = 0f;
            }

            // Runs every frame on every path, so momentum also decays while the view is pressed.
            NGUIMath.SpringDampen(ref mMomentum, 9f, dt);
        }

        /// <summary>
        /// Converts a world vector into a local delta by transforming both it and the origin as
        /// points and subtracting, which cancels the translation.
        /// </summary>
        public override void MoveAbsolute(Vector3 absolute)
        {
            if(mTrans != null)
            {
                Vector3 a = mTrans.InverseTransformPoint(absolute);
                Vector3 b = mTrans.InverseTransformPoint(Vector3.zero);
                MoveRelative(a - b);
            }
        }

        /// <summary>
        /// Moving the transform by the delta and the clip offset by its opposite keeps the visible
        /// window fixed on screen while the content shifts. Zero x and y changes are ignored.
        /// </summary>
        public override void MoveRelative(Vector3 relative, bool spring = false)
        {
            if (mTrans != null && panel_ != null)
            {
                if (relative.x != 0f || relative.y != 0f)
                {
                    if(!spring)
                    {
                        mTrans.localPosition += relative;
                        Vector2 clipOffset = panel_.clipOffset;
                        clipOffset.x      -= relative.x;
                        clipOffset.y      -= relative.y;
                        panel_.clipOffset  = clipOffset;
                        UpdateScrollbars(false);
                        if (onDrag != null) onDrag(eUIDragState.Move);
                    }
                    else
                    {
                        // A spring request replaces any remaining target, so repeated calls
                        // retarget the coroutine that is already running instead of starting
                        // another.
                        m_panelDPos = relative;
                        if (m_moveCoroutine == null)
                        {
                            m_moveCoroutine = CoroutineMove();
                            CoroutineMng.Start(m_moveCoroutine);
                        }
                    }
                }
            }
        }

        IEnumerator m_moveCoroutine;
        /// <summary>
        /// Stopping leaves m_panelDPos as it is, and the move end hook does not run.
        /// </summary>
        public override void StopMove()
        {
            if (m_moveCoroutine != null)
            {
                CoroutineMng.Stop(m_moveCoroutine);
                m_moveCoroutine = null;
            }
        }

        /// <summary>
        /// Reports only the spring coroutine; momentum coasting from LateUpdate does not count.
        /// </summary>
        public override bool IsMoving()
        {
            return m_moveCoroutine != null;
        }

        IEnumerator CoroutineMove()
        {
            // Each frame SpringLerp pulls the remaining offset toward zero with moveStrength,
            // using time scaled by moveSpeed, and the part removed is applied as a direct move,
            // which also updates scroll bars and raises Move.
            while (!MathUtil.IsApproximatelyEqual0(m_panelDPos))
            {
                var tDeltaTime = RealTime.deltaTime * moveSpeed;
                var nextDPos   = NGUIMath.SpringLerp(m_panelDPos, Vector3.zero, moveStrength, tDeltaTime);
                MoveRelative(m_panelDPos - nextDPos);
                m_panelDPos = nextDPos;

                yield return null;
            }
            // The residual is applied after the loop so the content ends exactly at the target.
            MoveRelative(m_panelDPos);
            m_panelDPos.x    = 0f;
            m_panelDPos.y    = 0f;
            m_moveCoroutine = null;

            OnMoveEndAction();
        }

        protected virtual void OnMoveStartAction()
        {
            if(onMoveStart != null)
            {
                onMoveStart();
            }
        }

        protected virtual void OnMoveEndAction()
        {
            if (onMoveEnd != null)
            {
                onMoveEnd();
            }
        }
    }
    abstract public class euiScrollViewInterface : MonoBehaviour
    {
        /// <summary>
        /// Receives Start, Move, Scroll and End notifications as the view is moved.
        /// </summary>
        public delegate void OnDrag(eUIDragState state);

        abstract public UIPanel panel { get; }

        abstract public euiListTableInterface table { get; set; }

        public eUIDragEffect dragEffect = eUIDragEffect.MomentumAndSpring;
        public bool restrictWithinPanel = true;
        /// <summary>
        /// When true, input moves the view only if the content overflows the clip region on an
        /// allowed axis.
        /// </summary>
        public bool disableDragIfFits   = false;
        /// <summary>
        /// When true, the drag threshold distance is subtracted from pointer positions so the
        /// content does not jump when dragging begins.
        /// </summary>
        public bool smoothDragStart     = true;
        /// <summary>
        /// Enables half-speed rubber-band dragging while the content is outside its bounds.
        /// </summary>
        public bool iOSDragEmulation    = true;
        /// <summary>
        /// Multiplier for wheel input; 0 turns the wheel off.
        /// </summary>
        public float scrollWheelFactor  = 0.25f;
        /// <summary>
        /// Scales how much each drag step adds to momentum; see Drag.
        /// </summary>
        public float momentumAmount     = 35f;
        public eUIShowCondition showScrollBars = eUIShowCondition.OnlyIfNeeded;
        public eUIScrollMovement movement = eUIScrollMovement.Horizontal;
        /// <summary>
        /// Per-axis drag scale, and the axes that may move, in Custom mode.
        /// </summary>
        public Vector2 customMovement     = new Vector2(1f, 0f);
        /// <summary>
        /// Normalised amounts passed to SetDragAmount by ResetPosition.
        /// </summary>
        public Vector2 relativePositionOnReset = Vector2.zero;
        public EarthUIScrollBar  horizontalScrollBar;
        public EarthUIScrollBar  verticalScrollBar;
        /// <summary>
        /// Only top and bottom pivots take part in the y-snap of RestrictWithinBounds.
        /// </summary>
        public UIWidget.Pivot pivot = UIWidget.Pivot.Center;
        public OnDrag onDrag;

        public System.Action onMoveStart;
        public System.Action onMoveEnd;

        public bool canMoveHorizontally
        {
            get
            {
                // Horizontal and Unrestricted allow x, Custom allows it only when customMovement.x
                // is non-zero, and any other mode forbids it; for example Custom (1, 0) moves only
                // horizontally.
                if (!(movement == eUIScrollMovement.Horizontal || movement == eUIScrollMovement.Unrestricted))
                {
                    if (movement != eUIScrollMovement.Custom)
                    {
                        return false;
                    }
                    return customMovement.x != 0f;
                }
                return true;
            }
        }

        public bool canMoveVertically
        {
            get
            {
                // Same rule for y: Vertical and Unrestricted allow it, Custom needs a non-zero
                // customMovement.y.
                if (!(movement == eUIScrollMovement.Vertical || movement == eUIScrollMovement.Unrestricted))
                {
                    if (movement != eUIScrollMovement.Custom)
                    {
                        return false;
                    }
                    return customMovement.y != 0f;
                }
                return true;
            }
        }

        abstract public bool shouldMoveHorizontally { get; }

        abstract public bool shouldMoveVertically { get; }

        abstract public void InitDrag();

        abstract public void OnUpdateBounds();

        /// <summary>
        /// Restricts on both axes.
        /// </summary>
        public bool RestrictWithinBounds(bool instant) { return RestrictWithinBounds(instant, true, true); }
        abstract public bool RestrictWithinBounds(bool instant, bool horizontal, bool vertical);

        abstract public void UpdateScrollbars(bool recalculateBounds);

        /// <summary>
        /// Cancels only the spring coroutine; momentum is left untouched.
        /// </summary>
        public void DisableSpring()
        {
            StopMove();
        }

        abstract public void SetDragAmount(float x, float y, bool updateScrollbars);

        [ContextMenu("Reset Clipping Position")]
        abstract public void ResetPosition();

        abstract public void Press(bool pressed);

        abstract public void Drag();

        abstract public void Scroll(float delta);

        abstract public Vector3 currentMomentum { get; set; }

        /// <summary>
        /// Spring tuning read by CoroutineMove; higher strength or speed settles faster, and
        /// subclasses may override both.
        /// </summary>
        virtual public float moveStrength { get { return 6.0f; } }
        virtual public float moveSpeed    { get { return 1.0f; } }

        abstract public void MoveAbsolute(Vector3 absolute);

        abstract public void MoveRelative(Vector3 relative, bool spring = false/*アニメーション(バネ)をかけて移動する*/);

        abstract public void StopMove();
        abstract public bool IsMoving();
    }
