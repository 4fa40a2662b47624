/*
 * Measures a RelativeLayout so that its shape follows an optional width-to-height ratio, read from
 * XML or set in code. It shrinks whichever side is too long for that ratio, and with no ratio it
 * measures exactly as RelativeLayout does.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace MelviTec.DroidXCore
{
    public class FixedAspectRatioRelativeLayout : RelativeLayout
    {
        public FixedAspectRatioRelativeLayout(Context context) : base(context)
        {
            AspectRatio = null;
        }

        public FixedAspectRatioRelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            // The ratio is read from the FixedAspectRatioFrameLayout styleable, and the typed
            // array is recycled once the value has been taken.
            var typedArray = context.ObtainStyledAttributes(attrs, Resource.Styleable.FixedAspectRatioFrameLayout);

            // Only an attribute that is present sets a ratio; without it AspectRatio stays null,
            // which turns off fixed-ratio measuring.
            if (typedArray.HasValue(Resource.Styleable.FixedAspectRatioFrameLayout_aspectRatio))
            {
                AspectRatio = typedArray.GetFloat(Resource.Styleable.FixedAspectRatioFrameLayout_aspectRatio, 1.33f);
            }
            else
            {
                AspectRatio = null;
            }

            typedArray.Recycle();
        }

        /// <summary>
        /// Width divided by height, with null meaning no fixed ratio; a new value is used on the
        /// next measure pass.
        /// </summary>
        public float? AspectRatio { get; set; }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            if (AspectRatio != null)
            {
                // GetSize ignores the spec mode, so the branches below treat a size of zero as
                // unknown.
                int widthSize = MeasureSpec.GetSize(widthMeasureSpec);
                int heightSize = MeasureSpec.GetSize(heightMeasureSpec);

                int viewWidth = widthSize;
                int viewHeight = heightSize;

                //both are set
                if (widthSize > 0 && heightSize > 0)
                {
                    //view aspect ratio
                    float viewAspectRatio = (float)widthSize / (float)heightSize;

                    // Example: with 1000x1000 available and ratio 1.5, the view ratio is 1.0, so
                    // height becomes floor(1000/1.5)=666. With ratio 0.5 the else branch makes
                    // width floor(1000*0.5)=500, so the side that is kept always fits.
                    if (AspectRatio >= viewAspectRatio)
                    {
                        viewHeight = (Int32)Math.Floor(viewWidth / (float)AspectRatio);
                    }
                    else
                    {
                        viewWidth = (Int32)Math.Floor(viewHeight * (float)AspectRatio);
                    }
                }
                //only width set
                else if (widthSize > 0)
                {
                    // Example: a width of 900 with ratio 1.5 gives a height of 600.
                    viewHeight = (Int32)Math.Floor(viewWidth / (float)AspectRatio);
                }
                //only height set
                else if (heightSize > 0)
                {
                    viewWidth = (Int32)Math.Floor(viewHeight * (float)AspectRatio);
                }
                // Both sizes are passed as Exactly, so the layout keeps the computed size; with neither
                // size known both stay zero.
                base.OnMeasure(MeasureSpec.MakeMeasureSpec(viewWidth, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(viewHeight, MeasureSpecMode.Exactly));

            }
            else
            {
                base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            }
        }

    }
}
