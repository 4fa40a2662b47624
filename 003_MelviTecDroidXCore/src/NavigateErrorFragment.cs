/*
 * Shows the error message from its own NavigateErrorViewModel inside a NavigateErrorView activity,
 * which places this fragment in its container.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using MelviTec.ViewModel;
using Unity;

namespace MelviTec.DroidXCore
{
    /// <summary>
    ///fragment for home screen.
    /// </summary>
    public class NavigateErrorFragment : Fragment
    {
        public NavigateErrorViewModel ViewModel { get; private set; }

        private TextView m_errorMessageTV;
        private NavigateErrorView m_parentActivity;

        /// <summary>
        /// Called when [create].
        /// </summary>
        /// <param name="savedInstanceState">The saved instance state.</param>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The cast throws InvalidCastException if the fragment is hosted by any other
            // activity.
            m_parentActivity = (NavigateErrorView)this.Activity;

            ViewModel = new NavigateErrorViewModel();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.NavigateErrorFragment, container, false);
            m_errorMessageTV = view.FindViewById<TextView>(Resource.Id.error_message_tv);
            // The text is read once when the view is built; a later change to ErrorMessage is not
            // shown until the view is created again.
            m_errorMessageTV.Text = ViewModel.ErrorMessage;

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
        }
    }
}
