/*
 * A RelativeLayout that, when AspectRatio holds a value, fits a box with that width-to-height
 * ratio inside the offered size and passes it to the base measure as AtMost limits. The layout can
 * therefore end up smaller than the box but not larger. The ratio is read from the same styleable
 * attribute the frame layout variant uses. Without a ratio it measures like a plain
 * RelativeLayout.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace MelviTec.DroidCore
{
	public class FixedAspectRatioRelativeLayout : RelativeLayout
	{
		public FixedAspectRatioRelativeLayout(Context context) : base(context)
		{
			AspectRatio = null;
		}

		public FixedAspectRatioRelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			var attrArray = context.ObtainStyledAttributes(attrs, Resource.Styleable.FixedAspectRatioFrameLayout);
			if (attrArray.HasValue(Resource.Styleable.FixedAspectRatioFrameLayout_aspectRatio))
			{
				// The 1.33 default is used only if the present attribute cannot be read as a
				// float.
				AspectRatio = attrArray.GetFloat(Resource.Styleable.FixedAspectRatioFrameLayout_aspectRatio, 1.33f);
			}
			else
			{
				AspectRatio = null;
			}
			attrArray.Recycle();
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			if (AspectRatio.HasValue)
			{
                var originalWidth = MeasureSpec.GetSize(widthMeasureSpec);
                var originalHeight = MeasureSpec.GetSize(heightMeasureSpec);
                int calculatedWidth = originalWidth;
                int calculatedHeight = originalHeight;

                if (originalWidth > 0 && originalHeight > 0)
                {
                    var ratio = (float)originalWidth / originalHeight;
                    // Example with ratio 2: an offered 900 by 300 has ratio 3, which exceeds 2, so
                    // height limits and width becomes floor(300*2) = 600 while height stays 300.
                    if (AspectRatio >= ratio)
                    {
                        calculatedHeight = (int)System.Math.Floor(originalWidth / AspectRatio.Value);
                    }
                    else
                    {
                        calculatedWidth = (int)System.Math.Floor(originalHeight * AspectRatio.Value);
                    }
                }
                else if (originalWidth > 0)
                {
                    // If only the width is known, height follows from it. If neither side is
                    // known, both stay 0 and the AtMost limits below are 0.
                    calculatedHeight = (int)System.Math.Floor(originalWidth / AspectRatio.Value);
                }
                else if (originalHeight > 0)
                {
                    calculatedWidth = (int)System.Math.Floor(originalHeight * AspectRatio.Value);
                }
                // AtMost, unlike the frame variant's Exactly, lets the RelativeLayout measure
                // smaller than the computed box when its children need less.
                base.OnMeasure(MeasureSpec.MakeMeasureSpec(calculatedWidth, MeasureSpecMode.AtMost), MeasureSpec.MakeMeasureSpec(calculatedHeight, MeasureSpecMode.AtMost));
				return;
			}

			base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
		}

		public float? AspectRatio { get; set; }
	}
}
