using System;
using Android.Content;
using Android.Util;
using Android.Widget;

namespace MelviTec.DroidXCore
{
    /// <summary>
    /// The full-screen image of the image screens (ImageModalAdapter's pages, ImageAssetView): the
    /// picture is scaled to fit the view and centred, keeping its aspect ratio.
    /// </summary>
    public class ScaleImageView : ImageView
    {
        public ScaleImageView(Context context) : base(context)
        {
            SetScaleType(ScaleType.FitCenter);
        }

        public ScaleImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            SetScaleType(ScaleType.FitCenter);
        }
    }
}
