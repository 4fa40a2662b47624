/*
 * Shows the user's app messages in a list, or a centred no-messages label when there are none.
 * OnCreate records the hosting activity and creates the MessageCenterViewModel. OnCreateView
 * builds the layout in code and hands this fragment to a MessageListAdapter, which reads the same
 * view model. Each OnResume reloads the view model's data, refreshes the adapter and decides which
 * of the two views is visible. Tapping a row passes its message to the view model's read handling.
 */
using System;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

using AndroidX.SwipeRefreshLayout.Widget;

using MelviTec.BusinessModel;
using MelviTec.ViewModel;
using Plugin.Connectivity;

using Unity;
using AndroidX.AppCompat.App;
using Java.Net;

using Fragment = Android.App.Fragment;

namespace MelviTec.DroidXCore
{
    /// <summary>
    ///fragment for message list.
    /// </summary>
    public class MessageCenterFragment : Fragment
    {
        private FrameLayout m_rootContainerLayout;
        private TextView m_noMessageTextView;
        private ListView m_messageListView;

        private MessageListAdapter m_messageListAdapter;

        private ActivityCourseCatalogView m_parentActivity;
        private ActivityCourseListView m_parentCourseListActivity;
        private NavigateErrorView m_parentCourseErrorActivity;

        private bool m_isFirstLoad = true;

        /// <summary>
        /// Gets the view model.
        /// </summary>
        /// <value>
        /// The view model.
        /// </value>
        public MessageCenterViewModel ViewModel { get; private set; }

        /// <summary>
        /// Called when [create].
        /// </summary>
        /// <param name="savedInstanceState">The saved instance state.</param>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The exact runtime type is compared, so a subclass of either checked activity falls
            // to the last branch, and any host that is not an ActivityCourseListView makes that
            // cast throw InvalidCastException.
            if (this.Activity.GetType() == typeof(ActivityCourseCatalogView))
            {
                m_parentActivity = (ActivityCourseCatalogView)this.Activity;
            } else if (this.Activity.GetType() == typeof(NavigateErrorView))
            {
                m_parentCourseErrorActivity = (NavigateErrorView)this.Activity;
            }
            else
            {
                m_parentCourseListActivity = (ActivityCourseListView)this.Activity;

            }

            // The view model has to exist before OnCreateView, because the adapter constructor
            // reads it; the fragment lifecycle calls OnCreate first.
            ViewModel = new MessageCenterViewModel();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // A FrameLayout stacks its children, so the toolbar layout, the label and the list are
            // drawn over one another; OnResume hides either the label or the list.
            m_rootContainerLayout = new FrameLayout(this.Activity);
            inflater.Inflate(Resource.Layout.Toolbar, m_rootContainerLayout);
            m_noMessageTextView = new TextView(this.Activity);
            m_noMessageTextView.SetTextSize(ComplexUnitType.Sp, 18);
            m_noMessageTextView.Text = LanguageManager.LocalizedWord.NoMessageFound;
            m_noMessageTextView.SetTypeface(m_noMessageTextView.Typeface, TypefaceStyle.Bold);
            m_noMessageTextView.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent,
                                                                                        ViewGroup.LayoutParams.MatchParent);
            m_noMessageTextView.Gravity = GravityFlags.Center;
            m_rootContainerLayout.AddView(m_noMessageTextView);

            m_messageListView = new ListView(this.Activity);
            m_messageListView.ChoiceMode = ChoiceMode.Single;
            m_messageListView.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent,
                                                                                ViewGroup.LayoutParams.MatchParent);
            m_messageListView.ItemClick += (sender, e) =>
            {
                // e.Position indexes MobileAppMessageList directly, the same list the adapter
                // counts and draws from.
                ViewModel.HandleMessageRead(ViewModel.MobileAppMessageList[e.Position]);
            };
            m_rootContainerLayout.AddView(m_messageListView);
            m_messageListAdapter = new MessageListAdapter(this);
            m_messageListView.Adapter = m_messageListAdapter;

            return m_rootContainerLayout;
        }

        public override void OnResume()
        {
            base.OnResume();
            // Data is reloaded before NotifyDataSetChanged so the rows redraw from the fresh list,
            // and the count check below uses the same reloaded data.
            ViewModel.ReloadData();
            m_messageListAdapter.NotifyDataSetChanged();

            if (ViewModel.MobileAppMessageList.Count > 0)
            {
                m_noMessageTextView.Visibility = ViewStates.Gone;
                m_messageListView.Visibility = ViewStates.Visible;
            }
            else
            {
                m_noMessageTextView.Visibility = ViewStates.Visible;
                m_messageListView.Visibility = ViewStates.Gone;
            }
        }
    }
}
