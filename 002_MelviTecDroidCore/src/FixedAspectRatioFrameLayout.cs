/*
 * A FrameLayout that, when AspectRatio holds a value, sizes itself to the largest width-to-height
 * box with that ratio fitting the offered size, and forces that size with Exactly specs. The ratio
 * comes from the aspectRatio XML attribute or the property. Without a ratio it measures like a
 * plain FrameLayout.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace MelviTec.DroidCore
{
	public class FixedAspectRatioFrameLayout : FrameLayout
	{
		public FixedAspectRatioFrameLayout(Context context) : base(context)
		{
			AspectRatio = null;
		}

		public FixedAspectRatioFrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			var attrArray = context.ObtainStyledAttributes(attrs, Resource.Styleable.FixedAspectRatioFrameLayout);
			if (attrArray.HasValue(Resource.Styleable.FixedAspectRatioFrameLayout_aspectRatio))
			{
				// The 1.33 default only applies if the attribute cannot be read as a float, since
				// HasValue was checked first.
				AspectRatio = attrArray.GetFloat(Resource.Styleable.FixedAspectRatioFrameLayout_aspectRatio, 1.33f);
			}
			else
			{
				AspectRatio = null;
			}
			// The styled attribute array must be recycled once read.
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
					// A wanted ratio at least as wide as the offered box means width limits, so
					// height shrinks. Example: 1000 by 1000 with ratio 1.5 gives height
					// floor(1000/1.5) = 666 and width 1000.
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
					// With only one side offered, the other is derived from it. When both sizes
					// are 0, the result is 0 by 0.
					calculatedHeight = (int)System.Math.Floor(originalWidth / AspectRatio.Value);
				}
				else if (originalHeight > 0)
				{
					calculatedWidth = (int)System.Math.Floor(originalHeight * AspectRatio.Value);
				}
				base.OnMeasure(MeasureSpec.MakeMeasureSpec(calculatedWidth, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(calculatedHeight, MeasureSpecMode.Exactly));
				return;
			}

			base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
		}

		public float? AspectRatio { get; set; }
	}
}
