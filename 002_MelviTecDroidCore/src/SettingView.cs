/*
 * Shows a standalone settings activity with a toolbar and a navigation drawer, offering the same
 * keep-login, text-size and button actions as the settings fragment. OnCreate reads this.ViewModel
 * right after base.OnCreate, so it relies on the CreateViewModel override having run by then. When
 * AndroidStateActivity reports a crash encounter, both OnCreate and OnResume skip all view work.
 * Otherwise OnResume reloads the user's name and stored settings each time the activity comes
 * forward. The keep-login switch and the text-size segments write directly to AppSettings.
 */
namespace MelviTec.DroidCore
{
	using System.Collections.Generic;

	using Android.App;
	using Android.OS;
	using Android.Runtime;
	using Android.Support.Design.Widget;
	using Android.Support.V4.Widget;
	using Android.Support.V7.Widget;
	using Android.Views;
	using Android.Widget;
	using AuditApp.Android;
	using MelviTec.BusinessModel;
	using MelviTec.Constant;
	using MelviTec.ViewModel;

	/// <summary>
	/// With orientation and screen-size changes declared as handled, rotation does not recreate the
	/// activity, so its fields and subscriptions survive.
	/// </summary>
	[Activity(Label = "SettingView", Theme = "@style/OasisTheme.Activity", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
	public class SettingView : OasisAppCompatActivityBase, View.IOnClickListener, NavigationView.IOnNavigationItemSelectedListener, CompoundButton.IOnCheckedChangeListener
	{
		private DrawerLayout m_drawerLayout;

		private Android.Support.V7.Widget.Toolbar toolbar;

		private NavigationView m_NavView;

		private TextView m_usernameTV;

		private Switch m_keeplogin;

		private CustomSegmentedControl m_textSizeSegmentedControl;
		
		private Button m_manageDownloadBtn;

		private Button m_syncDataBtn;

		private Button m_uploadLogsBtn;
		
		public SettingViewModel ViewModel { get; private set; }
		
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// With the crash flag set, no layout is loaded and every view field stays null.
			// OnResume checks the same flag before LoadSettingViewData, which dereferences those
			// fields.
			if (!AndroidStateActivity.Instance.IsCrashEncounter)
			{
				this.SetContentView(Resource.Layout.SettingLayout);

				this.m_drawerLayout = this.FindViewById<DrawerLayout>(Resource.Id.CourseCatalog_DrawerLayout);
				this.toolbar = this.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
				this.m_NavView = this.FindViewById<NavigationView>(Resource.Id.coursecatalog_NavView);

				this.m_usernameTV = this.FindViewById<TextView>(Resource.Id.username_tv);
				this.m_keeplogin = this.FindViewById<Switch>(Resource.Id.keeplogin);
				this.m_textSizeSegmentedControl = this.FindViewById<CustomSegmentedControl>(Resource.Id.textsize_customsegmentedcontrol);

				this.m_manageDownloadBtn = this.FindViewById<Button>(Resource.Id.managedownload_btn);
				this.m_syncDataBtn = this.FindViewById<Button>(Resource.Id.syncdata_btn);
				this.m_uploadLogsBtn = this.FindViewById<Button>(Resource.Id.uploadlog_btn);
				
				this.m_manageDownloadBtn.Click -= this.ViewModel.HandleManageLocalAssetClicked;
				this.m_manageDownloadBtn.Click += this.ViewModel.HandleManageLocalAssetClicked;

				this.m_syncDataBtn.Click -= this.ViewModel.HandleBtnSyncDataClicked;
				this.m_syncDataBtn.Click += this.ViewModel.HandleBtnSyncDataClicked;

				this.m_uploadLogsBtn.Click -= this.ViewModel.HandleBtnPushAppLogClicked;
				this.m_uploadLogsBtn.Click += this.ViewModel.HandleBtnPushAppLogClicked;

				if (this.toolbar != null)
				{
					this.SetSupportActionBar(this.toolbar);
					this.SupportActionBar.Title = this.ViewModel.Title;

					this.toolbar.SetNavigationIcon(Resource.Drawable.icon_menu);
					this.toolbar.SetNavigationOnClickListener(this);
				}

				this.toolbar.SetNavigationOnClickListener(this);

				this.m_NavView.SetNavigationItemSelectedListener(this);

				// Segment icons are kept as resource ids here. Each one is resolved to a new
				// drawable and attached as the left compound drawable, which the checked-change
				// handler reads back through GetCompoundDrawables()[0].
				var settingSelected = Resource.Drawable.buttonimage_textsize_normal;
				var courseSelected = Resource.Drawable.buttonimage_textsize_larger;
				var assessmentSelected = Resource.Drawable.buttonimage_textsize_largest;

				var textSizeSelectedDrawableList = new List<int>();
				textSizeSelectedDrawableList.Add(settingSelected);
				textSizeSelectedDrawableList.Add(courseSelected);
				textSizeSelectedDrawableList.Add(assessmentSelected);

				this.m_textSizeSegmentedControl.NumberOfSegments = textSizeSelectedDrawableList.Count;
				for (int i = 0; i < this.m_textSizeSegmentedControl.NumberOfSegments; i++)
				{
					Android.Graphics.Drawables.Drawable drawable = this.Resources.GetDrawable(textSizeSelectedDrawableList[i]);
					this.m_textSizeSegmentedControl.SegmentButtonList[i].SetCompoundDrawablesWithIntrinsicBounds(drawable, null, null, null);
				}

				this.m_textSizeSegmentedControl.Invalidate();
				this.m_textSizeSegmentedControl.CheckedChange -= this.TextSizeSegmentedControl_CheckedChange;
				this.m_textSizeSegmentedControl.CheckedChange += this.TextSizeSegmentedControl_CheckedChange;

				m_keeplogin.SetOnCheckedChangeListener(this);
			}
		}

		/// <summary>
		/// Creates the view model that OnCreate uses when it wires the button handlers.
		/// </summary>
		protected override void CreateViewModel()
		{
			base.CreateViewModel();

			this.ViewModel = new SettingViewModel();
		}
		#region CompoundButton.IOnCheckedChangeListener

		/// <summary>
		/// Checked stores persistent login and the current user's login name; unchecked clears
		/// both. AppSession.LoggedInUser must be non-null on the checked path.
		/// </summary>
		void CompoundButton.IOnCheckedChangeListener.OnCheckedChanged(CompoundButton buttonView, bool isChecked) 
		{
			if (isChecked)
			{
				AppSettings.PersistentLogin = true;
				AppSettings.LoggedInLoginName = AppSession.LoggedInUser.LoginName;
			}
			else
			{
				AppSettings.PersistentLogin = false;
				AppSettings.LoggedInLoginName = null;
			}
		}
		/// <summary>
		/// Looks up the checked button through the activity and takes its position among the
		/// control's children. For example, the second segment gives 1: its left drawable is tinted
		/// white, the others are cleared, TextSizePreference becomes (TextSize)1, and a short toast
		/// shows the index.
		/// </summary>
		private void TextSizeSegmentedControl_CheckedChange(object sender, RadioGroup.CheckedChangeEventArgs e)
		{
			int indexOfChild = this.m_textSizeSegmentedControl.IndexOfChild(this.FindViewById(m_textSizeSegmentedControl.CheckedRadioButtonId));

			for (int i = 0; i < this.m_textSizeSegmentedControl.NumberOfSegments; i++)
			{
				if (i == indexOfChild)
				{
					this.m_textSizeSegmentedControl.SegmentButtonList[i].GetCompoundDrawables()[0].SetColorFilter(AndroidUtility.ParseHexStringToColor("#FFFFFF"), Android.Graphics.PorterDuff.Mode.SrcIn);
				}
				else
				{
					this.m_textSizeSegmentedControl.SegmentButtonList[i].GetCompoundDrawables()[0].ClearColorFilter();
				}
			}

			AppSettings.TextSizePreference = (AppSettings.TextSize)indexOfChild;

			Toast.MakeText(this.BaseContext, "UnChecked: " + indexOfChild, ToastLength.Short).Show();
		}
		#endregion

		/// <summary>
		/// Reloads on every resume, so settings changed while the activity was in the background
		/// are shown again.
		/// </summary>
		protected override void OnResume()
		{
			 base.OnResume();

			if(!AndroidStateActivity.Instance.IsCrashEncounter)
			{
				this.LoadSettingViewData();
			}
		}

		public void LoadSettingViewData()
		{
			User loggedInUser = AppSession.LoggedInUser;
			if(loggedInUser != null)
			{
				this.m_usernameTV.Text = loggedInUser.UserName;
				this.m_keeplogin.Checked = AppSettings.PersistentLogin;
				this.m_textSizeSegmentedControl.SegmentButtonList[(int)AppSettings.TextSizePreference].Checked = true;
			}
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			return base.OnOptionsItemSelected(item);
		}
		#region View.IOnClickListener
		/// <summary>
		/// This activity is registered as a click listener only on the toolbar navigation icon, so
		/// any click it receives opens the drawer from the start edge.
		/// </summary>
		void View.IOnClickListener.OnClick(View v)
		{
			this.m_drawerLayout.OpenDrawer(Android.Support.V4.View.GravityCompat.Start);
		}
		#endregion
		#region NavigationView.IOnNavigationItemSelectedListener
		/// <summary>
		/// Marks the item checked and closes the drawers before branching. The four known ids
		/// return true, but only log off performs an action; any other id returns false.
		/// </summary>
		bool NavigationView.IOnNavigationItemSelectedListener.OnNavigationItemSelected(IMenuItem menuItem)
		{
			menuItem.SetChecked(true);
			int id = menuItem.ItemId;

			this.m_drawerLayout.CloseDrawers();

			if (id == Resource.Id.action_myactivities)
			{
				return true;
			}
			else if (id == Resource.Id.action_settings)
			{
				return true;
			}
			else if (id == Resource.Id.action_support)
			{
				return true;
			}
			else if (id == Resource.Id.action_logoff)
			{
				// Request for Log off
				NavigationUtility.Logout();

				return true;
			}

			return false;
		}
		#endregion

		public override void OnBackPressed()
		{
			 base.OnBackPressed();
		}
	}
}
