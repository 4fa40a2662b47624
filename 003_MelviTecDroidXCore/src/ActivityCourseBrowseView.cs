/*
 * Shows a browsable list of course search criteria, or of one criterion's options, for a user
 * handed over through the shared AndroidStateActivity.Instance singleton. CreateViewModel takes
 * the User and optional SearchCriteria from that singleton and clears them, and OnCreate then
 * reads the view model's title while wiring the toolbar, list adapter and swipe-refresh. Tapping a
 * row either opens another browse screen for the chosen criterion or opens the course list for the
 * chosen option.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AuditApp.Android;
using MelviTec.BusinessModel;
using MelviTec.ViewModel;
using Android.Content.PM;

namespace MelviTec.DroidXCore
{
	/// <summary>
	/// Orientation and screen-size changes go to the running instance instead of restarting it, so
	/// the view model built from the handed-over User stays in place across rotation.
	/// </summary>
	[Activity(Label = "ActivityCourseBrowseView", Theme = "@style/OasisTheme.Activity",
		ParentActivity = typeof(ActivityCourseListView), ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
	public class ActivityCourseBrowseView : OasisAppCompatActivityBase
	{
		Android.Widget.ListView m_courseListView;
		CourseBrowseAdapter m_courselist_Adapter;
		AndroidX.AppCompat.Widget.Toolbar toolbar;
		AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout m_swipeRefreshLayout;
		User m_currentUser;
		/// <summary>
		/// Criterion id cast from the nullable SearchCriteria; it is only read when the view model
		/// is built.
		/// </summary>
		int m_searchCriteria;

		public BrowseCourseCriteriaViewModel ViewModel { get; private set; }

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.ActivityCourseBrowseLayout);

			if (!AndroidStateActivity.Instance.IsCrashEncounter)
			{
				toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
				if (toolbar != null) {
					SetSupportActionBar(toolbar);
					// ViewModel has to be set by this point, since a null view model would throw
					// here; CreateViewModel is where it is assigned.
					SupportActionBar.Title = ViewModel.Title;
					SupportActionBar.SetDisplayHomeAsUpEnabled(true);
				}
				m_courseListView = FindViewById<Android.Widget.ListView>(Resource.Id.activitycoursebrowse_listview);
				m_courselist_Adapter = new CourseBrowseAdapter(this);
				m_courseListView.Adapter = m_courselist_Adapter;
				// Removing the handler before adding it keeps exactly one subscription even if
				// this runs again on the same list.
				m_courseListView.ItemClick -= HandleAssetClicked;
				m_courseListView.ItemClick += HandleAssetClicked;

				m_swipeRefreshLayout = FindViewById<AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout>(Resource.Id.activitylist_swiperefresh);
				m_swipeRefreshLayout.Refresh -= RefreshData;
				m_swipeRefreshLayout.Refresh += RefreshData;
			}
		}

		protected override void CreateViewModel()
		{
			base.CreateViewModel();
			System.Console.WriteLine("ActivityCourseBrowseView CreateViewModel");
			// User alone builds a top-level browse model, User plus SearchCriteria builds one
			// scoped to that criterion, and no User at all is an error.
			if (AndroidStateActivity.Instance.User != null && AndroidStateActivity.Instance.SearchCriteria != null)
			{
				m_currentUser = AndroidStateActivity.Instance.User;
				m_searchCriteria = (int)AndroidStateActivity.Instance.SearchCriteria;
				ViewModel = new BrowseCourseCriteriaViewModel(m_currentUser, m_searchCriteria);
				// The handed-over values are cleared once used, so the next screen that reads the
				// singleton does not pick up stale ones.
				AndroidStateActivity.Instance.User = null;
				AndroidStateActivity.Instance.SearchCriteria = null;
			}
			else if (AndroidStateActivity.Instance.User != null && AndroidStateActivity.Instance.SearchCriteria == null)
			{
				m_currentUser = AndroidStateActivity.Instance.User;
				ViewModel = new BrowseCourseCriteriaViewModel(m_currentUser);
				AndroidStateActivity.Instance.User = null;
			}
			else
			{
				throw new Exception("Need User and SearchCriteria (optional) to create BrowseCourseCriteriaViewModel");
			}
		}

		protected override void OnResume()
		{
			base.OnResume();
			if (!AndroidStateActivity.Instance.IsCrashEncounter)
			{
				// This uses the same guard as OnCreate, which leaves the adapter unassigned when
				// the crash flag is set.
				m_courselist_Adapter.NotifyDataSetChanged();
			}
		}

		void RefreshData(object sender, EventArgs e)
		{
			// Only the spinner is stopped when the pull gesture fires; no data is reloaded here.
			m_swipeRefreshLayout.Refreshing = false;
		}

		void HandleAssetClicked (object sender, AdapterView.ItemClickEventArgs e)
		{
			// Taps are ignored unless this activity is the current one, which keeps a late tap
			// from navigating from a screen that is no longer in front.
			if (AppDelegateBase.CurrentActivity == this)
			{
				if (ViewModel.CourseBrowseType == BrowseCourseCriteriaViewModel.BrowseCourse.CourseCriteria)
				{
					// The row position indexes the list that matches the browse type, so tapping
					// the third row reads SearchCriteriaList[2]; any other browse type does
					// nothing.
					var searchCriteriaID = ViewModel.SearchCriteriaList[e.Position].SearchCriteriaID;
					NavigationUtility.NavigateToBrowseCourseCriteriaView(ViewModel.CurrentUser, searchCriteriaID, false);
				}
				else if (ViewModel.CourseBrowseType == BrowseCourseCriteriaViewModel.BrowseCourse.CourseCriteriaOption)
				{
					var searchCriteriaOptionID = ViewModel.SearchCriteriaOptionList[e.Position].SearchCriteriaOptionID;
					NavigationUtility.NavigateToActivityCourseListScreen(ViewModel.CurrentUser, searchCriteriaOptionID, 
					                                                     ActivityCourseCatalogViewModel.CourseCatalogType.Browse, false);
				}
			}
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			// The toolbar's up arrow acts like the back button instead of starting ParentActivity
			// afresh.
			if (item.ItemId == Android.Resource.Id.Home)
			{
				OnBackPressed();
				return true;
			}
			return base.OnOptionsItemSelected(item);
		}
	}
}
