// Stand-in for the Android platform (no Android here): Android.App.ActionBar, named by the app only
// for its LayoutParams.
using Android.Views;

namespace Android.App
{
    public abstract class ActionBar : Java.Lang.Object
    {
        public class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }
}
