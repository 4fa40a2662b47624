// Stand-in for the AndroidX CardView library of the Android platform (no Android here): CardView, a
// frame that keeps its look settings.
using Android.Content;
using Android.Util;
using Android.Widget;

namespace AndroidX.CardView.Widget
{
    public class CardView : FrameLayout
    {
        public CardView(Context context) : base(context)
        {
        }

        public CardView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public CardView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public float Radius { get; set; }

        public void SetCardBackgroundColor(int color)
        {
        }

        public void SetContentPadding(int left, int top, int right, int bottom)
        {
        }
    }
}
