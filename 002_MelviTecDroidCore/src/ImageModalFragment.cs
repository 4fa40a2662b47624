/*
 * Fragment whose view is just the inflated image modal page layout, with no logic of its own.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using Android.OS;

namespace MelviTec.DroidXCore
{
    public class ImageModalFragment : Fragment
    {
        public ImageModalFragment()
        {
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // attachToRoot is false because the fragment manager attaches the returned view to the
            // container itself.
            View view = inflater.Inflate(MelviTec.DroidXCore.Resource.Layout.ImageModalPage, container, false);
            return view;
        }
        public override void OnResume()
        {
            base.OnResume();
        }
    }


}
