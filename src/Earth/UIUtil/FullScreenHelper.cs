/*
 * Computes, once in the constructor, how a base-sized window must scale to fill the current
 * screen. ScreenScale is the current screen size divided by the base screen size per axis, and
 * ScaleMin is the smaller axis. The window size is the screen divided by ScaleMin plus extend, and
 * the window scale is that size over baseSize. ScreenNow and ScreenScale stay live, while the
 * stored fields keep the values from construction.
 */
using UnityEngine;

namespace Earth.UIUtil
{
    public class FullScreenHelper
    {
        public Vector3 scaleDiff_;
        public Vector3 winScale_;
        public Vector3 winSize_;

        private FullScreenHelper() { }

        public FullScreenHelper(Vector3 baseSize, Vector2 extend)
        {
            Vector3 screenScale = this.ScreenScale;
            this.ScaleMin = screenScale.x;
            if (screenScale.x > screenScale.y)
            {
                this.ScaleMin = screenScale.y;
            }

            scaleDiff_ = Vector3.one;
            if (screenScale.x > screenScale.y)
            {
                // For example, with a base screen of 1000x500 and a screen of 2000x1500, the
                // scales are 2 and 3 and ScaleMin is 2. Here y is the larger axis, so scaleDiff
                // becomes (1, 2). winSize_.y is 1500/2 + extend.y = 750 + extend.y.
                scaleDiff_.x += Mathf.Abs(screenScale.x - screenScale.y);
            }
            else
            {
                scaleDiff_.y += Mathf.Abs(screenScale.x - screenScale.y);
            }

            winSize_.y = this.ScreenNow.y / this.ScaleMin + extend.y;
            winScale_.y = winSize_.y / baseSize.y;
            winSize_.x = this.ScreenNow.x / this.ScaleMin + extend.x;
            winScale_.x = winSize_.x / baseSize.x;
        }

        public Vector3 ScreenNow
        {
            get
            {
                return new Vector3(uiUtil.screenWidth, uiUtil.screenHeight);
            }
        }
        public Vector3 ScreenScale
        {
            get
            {
                return new Vector3(uiUtil.screenWidth / uiUtil.screenBaseWidth, uiUtil.screenHeight / uiUtil.screenBaseHeight);
            }
        }

        public float ScaleMin
        {
            get;
            private set;
        }

        public Vector3 ScaleDiff
        {
            get
            {
                return this.scaleDiff_;
            }
        }

        public Vector3 WindowScale
        {
            get
            {
                return this.winScale_;
            }
        }

        public Vector3 WindowSize
        {
            get
            {
                return this.winSize_;
            }
        }
    }
}
