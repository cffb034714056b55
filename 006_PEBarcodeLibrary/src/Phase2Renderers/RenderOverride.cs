/*
 * Holds per-render display options: a position offset, replacement foreground and background
 * colours stored as integers, and three switches for a transparent background, grayed template
 * objects and an X in place of a missing image. Each value has only a virtual getter and setter,
 * so subclasses can compute values instead of storing them. Until set, the offset is 0,0, both
 * colours are 0 and every switch is false.
 */
using System.Drawing;
using CymeNia.UDF;

namespace PE.BarcodeLibrary.Phase2Renderers
{
    /// <summary>
    /// Provides some ability to customize how an object will be rendered.
    /// </summary>
    public class RenderOverride
    {
        private PointF positionOffset;
        /// <summary>
        /// The colours are kept as plain ints, and nothing here turns them into a Color; how they
        /// are read is up to the caller.
        /// </summary>
        private int overrideForeColor;
        private int overrideBackColor;
        private bool shouldDrawTransparentBackground;
        private bool shouldGrayTemplateObjects;
        private bool shouldDrawXForNullImage;

        public virtual PointF GetPositionOffset()
        {
            return positionOffset;
        }

        public virtual void SetPositionOffset(PointF positionOffset)
        {
            this.positionOffset = positionOffset;
        }

        public virtual int GetOverrideForeColor()
        {
            return overrideForeColor;
        }

        public virtual void SetOverrideForeColor(int overrideForeColor)
        {
            this.overrideForeColor = overrideForeColor;
        }

        public virtual bool ShouldDrawTransparentBackground()
        {
            return shouldDrawTransparentBackground;
        }

        public virtual void SetShouldDrawTransparentBackground(bool shouldDrawTransparentBackground)
        {
            this.shouldDrawTransparentBackground = shouldDrawTransparentBackground;
        }

        public virtual bool ShouldGrayTemplateObjects()
        {
            return shouldGrayTemplateObjects;
        }

        public virtual void SetShouldGrayTemplateObjects(bool shouldGrayTemplateObjects)
        {
            this.shouldGrayTemplateObjects = shouldGrayTemplateObjects;
        }

        public virtual int GetOverrideBackColor()
        {
            return overrideBackColor;
        }

        public virtual void SetOverrideBackColor(int overrideBackColor)
        {
            this.overrideBackColor = overrideBackColor;
        }

        public virtual bool ShouldDrawXForNullImage()
        {
            return shouldDrawXForNullImage;
        }

        public virtual void SetShouldDrawXForNullImage(bool shouldDrawXForNullImage)
        {
            this.shouldDrawXForNullImage = shouldDrawXForNullImage;
        }
    }
}
