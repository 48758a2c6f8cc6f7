/*
 * Extension methods that set all four NGUI anchors of a UIRect in one call, plus the AnchorTarget
 * and AnchorOffset types they read. Each Transform overload wraps its target in an AnchorTarget
 * that uses it for every side, then delegates. For each side, the relative value comes from
 * AnchorTarget.Relative when that value is zero or more, and from the method's default otherwise.
 * With the default relatives, the offsets are signed so that a positive value moves an edge toward
 * the target's interior. Anchors are set to update on enable and are then reset and applied
 * immediately.
 */
using UnityEngine;

namespace Earth.UIUtil
{
    public static class AnchorExtentions
    {
        /// <summary>
        /// 親 (innerRect) を 子 (target) で囲う
        /// </summary>
        public static void SetAnchorInnerParents(this UIRect innerRect, Transform target, AnchorOffset absoluteOffset)
        {
            SetAnchorInnerParents(innerRect, new AnchorTarget(target), absoluteOffset);
        }

        /// <summary>
        /// 親 (innerRect) を 子 (target) で囲う
        /// </summary>
        public static void SetAnchorInnerParents(this UIRect innerRect, AnchorTarget anchorTarget, AnchorOffset absoluteOffset)
        {
            // The default relatives 0/1/0/1 stretch innerRect over the whole target. For example,
            // offset (10,10,5,5) leaves a 10-unit inset on the left and right and a 5-unit inset
            // at the top and bottom.
            AnchorTarget.Relative   r   = anchorTarget.relative;

            innerRect.leftAnchor.target     = anchorTarget.left;
            innerRect.leftAnchor.relative   = r.getLeft(0);
            innerRect.leftAnchor.absolute   = (int)absoluteOffset.l;

            innerRect.rightAnchor.target    = anchorTarget.right;
            innerRect.rightAnchor.relative  = r.getRight(1);
            innerRect.rightAnchor.absolute  = -(int)absoluteOffset.r;

            innerRect.bottomAnchor.target   = anchorTarget.bottom;
            innerRect.bottomAnchor.relative = r.getBottom(0);
            innerRect.bottomAnchor.absolute = (int)absoluteOffset.b;

            innerRect.topAnchor.target      = anchorTarget.top;
            innerRect.topAnchor.relative    = r.getTop(1);
            innerRect.topAnchor.absolute    = -(int)absoluteOffset.t;

            // With OnEnable, anchors are recalculated when the widget is enabled rather than every
            // frame. ResetAndUpdateAnchors applies them now.
            innerRect.updateAnchors         = UIRect.AnchorUpdate.OnEnable;
            innerRect.ResetAndUpdateAnchors();
        }

        /// <summary>
        /// 横幅をtargetにあわせる
        /// </summary>
        public static void SetAnchorWideTop(this UIRect innerRect, Transform target, AnchorOffset absoluteOffset)
        {
            SetAnchorWideTop(innerRect, new AnchorTarget(target), absoluteOffset);
        }

        /// <summary>
        /// 横幅をtargetにあわせる
        /// </summary>
        public static void SetAnchorWideTop(this UIRect innerRect, AnchorTarget anchorTarget, AnchorOffset absoluteOffset)
        {
            AnchorTarget.Relative   r   = anchorTarget.relative;

            innerRect.leftAnchor.target     = anchorTarget.left;
            innerRect.leftAnchor.relative   = r.getLeft(0);
            innerRect.leftAnchor.absolute   = (int)absoluteOffset.l;

            innerRect.rightAnchor.target    = anchorTarget.right;
            innerRect.rightAnchor.relative  = r.getRight(1);
            innerRect.rightAnchor.absolute  = -(int)absoluteOffset.r;

            innerRect.bottomAnchor.target   = anchorTarget.bottom;
            // Bottom is anchored to the target's top (relative 1), as the top edge is. The rect
            // therefore becomes a strip along the top whose height is b - t; for example, b=40 and
            // t=0 give a 40-unit strip flush with the top.
            innerRect.bottomAnchor.relative = r.getBottom(1);
            innerRect.bottomAnchor.absolute = -(int)absoluteOffset.b;

            innerRect.topAnchor.target      = anchorTarget.top;
            innerRect.topAnchor.relative    = r.getTop(1);
            innerRect.topAnchor.absolute    = -(int)absoluteOffset.t;

            innerRect.updateAnchors         = UIRect.AnchorUpdate.OnEnable;
            innerRect.ResetAndUpdateAnchors();
        }

        /// <summary>
        /// 横幅をtargetにあわせる
        /// </summary>
        public static void SetAnchorWide(this UIRect innerRect, Transform target, AnchorOffset absoluteOffset)
        {
            SetAnchorWide(innerRect, new AnchorTarget(target), absoluteOffset);
        }

        /// <summary>
        /// 横幅をtargetにあわせる
        /// </summary>
        public static void SetAnchorWide(this UIRect innerRect, AnchorTarget anchorTarget, AnchorOffset absoluteOffset)
        {
            AnchorTarget.Relative   r   = anchorTarget.relative;

            innerRect.leftAnchor.target     = anchorTarget.left;
            innerRect.leftAnchor.relative   = r.getLeft(0);
            innerRect.leftAnchor.absolute   = (int)absoluteOffset.l;

            innerRect.rightAnchor.target    = anchorTarget.right;
            innerRect.rightAnchor.relative  = r.getRight(1);
            innerRect.rightAnchor.absolute  = -(int)absoluteOffset.r;

            // Clearing the vertical targets leaves height and vertical position unanchored, so
            // only the horizontal span follows the target.
            innerRect.bottomAnchor.target   = null;

            innerRect.topAnchor.target      = null;

            innerRect.updateAnchors         = UIRect.AnchorUpdate.OnEnable;
            innerRect.ResetAndUpdateAnchors();
        }

        /// <summary>
        /// 右上をtargetにあわせる
        /// </summary>
        public static void SetAnchorRightTop(this UIRect innerRect, Transform target, AnchorOffset absoluteOffset)
        {
            SetAnchorRightTop(innerRect, new AnchorTarget(target), absoluteOffset);
        }

        /// <summary>
        /// 右上をtargetにあわせる
        /// </summary>
        public static void SetAnchorRightTop(this UIRect innerRect, AnchorTarget anchorTarget, AnchorOffset absoluteOffset)
        {
            AnchorTarget.Relative r = anchorTarget.relative;

            innerRect.leftAnchor.target = anchorTarget.left;
            // All four edges use relative 1, the target's top-right corner, so width is l - r and
            // height is b - t. For example, offset (100,0,50,0) gives a 100x50 rect tucked into
            // the top-right corner.
            innerRect.leftAnchor.relative = r.getLeft(1);
            innerRect.leftAnchor.absolute = -(int)absoluteOffset.l;

            innerRect.rightAnchor.target = anchorTarget.right;
            innerRect.rightAnchor.relative = r.getRight(1);
            innerRect.rightAnchor.absolute = -(int)absoluteOffset.r;

            innerRect.bottomAnchor.target = anchorTarget.bottom;
            innerRect.bottomAnchor.relative = r.getBottom(1);
            innerRect.bottomAnchor.absolute = -(int)absoluteOffset.b;

            innerRect.topAnchor.target = anchorTarget.top;
            innerRect.topAnchor.relative = r.getTop(1);
            innerRect.topAnchor.absolute = -(int)absoluteOffset.t;

            innerRect.updateAnchors = UIRect.AnchorUpdate.OnEnable;
            innerRect.ResetAndUpdateAnchors();
        }

        public static void UnSetAnchor(this UIRect target)
        {
            // Clears the anchors by passing a null Transform to NGUI's SetAnchor.
            target.SetAnchor((Transform)null);
        }
    }

    /// <summary>
    /// Holds a target per side plus optional relative overrides. The public constructors either use
    /// one Transform for every side or take one Transform per side.
    /// </summary>
    public class AnchorTarget
    {
        public Transform left;
        public Transform right;
        public Transform bottom;
        public Transform top;
        public Relative relative = new Relative();

        private AnchorTarget() { }

        public AnchorTarget(Transform target)
        {
            left = right = bottom = top = target;
        }

        public AnchorTarget(Transform left, Transform right, Transform bottom, Transform top)
        {
            this.left = left;
            this.right = right;
            this.bottom = bottom;
            this.top = top;
        }

        public class Relative
        {
            /// <summary>
            /// -1, or any negative value, means unset, so the getters fall back to the caller's
            /// default. Values of 0 and above are used as given; for example, left=0.5 anchors the
            /// left edge to the target's horizontal centre.
            /// </summary>
            public float left = -1;
            public float right = -1;
            public float bottom = -1;
            public float top = -1;

            public float getLeft(float defaultValue)
            {
                return left >= 0 ? left : defaultValue;
            }

            public float getRight(float defaultValue)
            {
                return right >= 0 ? right : defaultValue;
            }

            public float getBottom(float defaultValue)
            {
                return bottom >= 0 ? bottom : defaultValue;
            }

            public float getTop(float defaultValue)
            {
                return top >= 0 ? top : defaultValue;
            }
        }
    }

    public struct AnchorOffset
    {
        public float l;
        public float r;
        public float b;
        public float t;

        public AnchorOffset(float l, float r, float b, float t)
        {
            this.l = l;
            this.r = r;
            this.b = b;
            this.t = t;
        }

        /// <summary>
        /// new AnchorOffset() leaves all four fields at 0, which means no inset.
        /// </summary>
        public static AnchorOffset zero { get { return new AnchorOffset(); } }
    }
}
