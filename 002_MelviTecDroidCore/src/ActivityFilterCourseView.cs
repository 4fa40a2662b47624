/*
 * Shows four filter tiles (all, not started, in progress, completed) and returns the chosen filter
 * to the activity that started it. CreateViewModel takes the section list and the current filter
 * from the shared AndroidStateActivity instance and clears the list slot. OnCreate then builds the
 * tiles with LoadFilterList and greys out empty ones with LoadFilterUIState, in that order. A tap
 * goes to ToggleSelection, which locks further taps and marks the tapped tile. It then puts the
 * filter as a JSON string under the "selectedFilter" extra, sets Result.Ok and finishes the
 * activity.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using MelviTec.BusinessModel;
using MelviTec.Constant;
using MelviTec.DataModel.AuditApp;
using MelviTec.InterfaceModel;
using MelviTec.ViewModel;
using GridLayout = Android.Support.V7.Widget.GridLayout;

namespace MelviTec.DroidCore
{
    /// <summary>
    /// Declares ActivityCourseListView as the parent activity, but the toolbar Home item is handled
    /// in OnOptionsItemSelected. Orientation and screen size changes are declared as handled by the
    /// activity, so rotating does not recreate it and rebuild the tiles.
    /// </summary>
    [Activity(Label = "ActivityFilterCourseView", ParentActivity = typeof(ActivityCourseListView),
       Theme = "@style/OasisTheme.Activity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class ActivityFilterCourseView : OasisAppCompatActivityBase
    {
        /// <summary>
        /// Created in CreateViewModel only when shared state holds section data. If it is left
        /// null, OnCreate finishes the activity without building the view.
        /// </summary>
        public ActivityCourseListFilterViewModel ViewModel { get; private set; }
        /// <summary>
        /// Grid holding the four tiles; LoadFilterList empties it and refills it on each call.
        /// </summary>
        private GridLayout coursefilter_gridlayout;

        /// <summary>
        /// The four tiles stay null until LoadFilterList creates them. ToggleSelection compares
        /// them by reference with the tapped sender to find which filter was picked.
        /// </summary>
        FilterPartContainer filterShowAllCourse;
        FilterPartContainer filterNotStartedCourse;
        FilterPartContainer filterInProgressCourse;
        FilterPartContainer filterCompletedCourse;
        /// <summary>
        /// Section data copied from shared state before that state is cleared; the view model is
        /// built from it.
        /// </summary>
        private List<ActivitySectionAndListData> ActivitySectionAndListData { get; set; }
        /// <summary>
        /// Filter already in use, read from shared state; the tile matching it gets the highlight
        /// color when it is built.
        /// </summary>
        private CourseCatalogFilterType m_selectedFilter { get; set; }
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Clear the view if App crash and we are in the new instance.
            if (AndroidStateActivity.Instance.IsCrashEncounter) { return; }

            // No section data was handed over to this instance, so there is nothing to show.
            if (ViewModel == null) { Finish(); return; }

            SetContentView(Resource.Layout.ActivityFilterLayout);
            coursefilter_gridlayout = FindViewById<GridLayout>(Resource.Id.coursefilter_gridlayout);

            // LoadFilterUIState must run after LoadFilterList: it reads the tile fields that
            // LoadFilterList assigns and repaints empty tiles over the colors set there.
            LoadFilterList();
            LoadFilterUIState();
            // Opens the tap lock that ToggleSelection closes, so the first tap on a tile is
            // accepted.
            ViewModel.SetDoLockUserInteraction(false);
        }
        protected override void CreateViewModel()
        {
            base.CreateViewModel();
            // Only runs when a list was handed over; otherwise ViewModel stays null.
            if (AndroidStateActivity.Instance.ListActivitySectionAndListData != null)
            {
                ActivitySectionAndListData = AndroidStateActivity.Instance.ListActivitySectionAndListData;
                m_selectedFilter = AndroidStateActivity.Instance.CourseCatalogFilterType;

                ViewModel = new ActivityCourseListFilterViewModel(ActivitySectionAndListData);
                // Clearing the slot makes the hand-over one-shot: an instance created later finds
                // null and gets no view model. CourseCatalogFilterType is read but left in place.
                AndroidStateActivity.Instance.ListActivitySectionAndListData = null;

            }
        }
        protected override void OnResume()
        {
            base.OnResume();
        }
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Home is the toolbar up arrow. It is handled as a back press and returns true, so the
            // base handling does not also run.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Builds the tiles in a fixed order: all, not started, in progress, completed. Each gets
        /// the enabled background, then the highlight color if it matches m_selectedFilter. Each
        /// also gets an icon, white title text made of its name, a newline and a localized count,
        /// and a click handler that calls ToggleSelection. The layout params of every tile share
        /// the same row and column specs.
        /// </summary>
        public void LoadFilterList()
        {
            coursefilter_gridlayout.RemoveAllViews();

            //Spec to stretch horizontally and vertically and span 1 row and 1 column
            GridLayout.Spec rowSpec = GridLayout.InvokeSpec(Android.Widget.GridLayout.Undefined, 1f);
            GridLayout.Spec columnSpec = GridLayout.InvokeSpec(Android.Widget.GridLayout.Undefined, 1f);

            //Initialising the object 1
            filterShowAllCourse = new FilterPartContainer(this.ApplicationContext);
            filterShowAllCourse.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.EnableButtonBackGround));
            // Example: with m_selectedFilter set to ShowAll, this tile ends up with
            // BtnFilterBookmarksBackgroundColor and the other three keep EnableButtonBackGround. A
            // tile whose count is zero is repainted later with the disabled color.
            if (m_selectedFilter == CourseCatalogFilterType.ShowAll)
            {
                filterShowAllCourse.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.BtnFilterBookmarksBackgroundColor));
            }
            filterShowAllCourse.FilterIconIV.SetImageResource(Resource.Drawable.icon_filter_all_questions);
            filterShowAllCourse.FilterTitleTV.SetTextColor(Color.White);

            // The all tile shows only the total. The others pass both their own count and
            // AllCourseCount to FilterCourseCount, so each can read as a part of the total.
            filterShowAllCourse.FilterTitleTV.Text = ViewModel.BtnFilterShowAllCourseFilterName
                + "\n " + LanguageManager.LocalizedWord.FilterAllCourseCount(ViewModel.AllCourseCount.ToString());

            // The sender is the tile itself, so the cast gives ToggleSelection the instance to
            // compare against the four fields.
            filterShowAllCourse.Click += delegate (object sender, System.EventArgs e)
            {
                ToggleSelection((FilterPartContainer)sender);
            };

            GridLayout.LayoutParams layoutParams = new GridLayout.LayoutParams(rowSpec, columnSpec);

            #region  - Setting Height & Width for our Index button -
            //Setting our width & height for our Index button
            layoutParams.Width = 0;
            // Zero width and height, together with the weight 1 specs, let GridLayout share the
            // free space equally among the tiles instead of sizing each to its content.
            layoutParams.Height = 0;
            #endregion

            #region - Setting Alignment -
            //Set GridLayout Alignment
            layoutParams.SetGravity(GravityFlags.FillHorizontal);
            #endregion

            #region  - Setting Margins -
            //Setting our Margins
            layoutParams.SetMargins(1, 1, 1, 1);
            #endregion

            filterShowAllCourse.LayoutParameters = layoutParams;

            //Adding our object to our Layout
            coursefilter_gridlayout.AddView(filterShowAllCourse);


            //Not Started
            //Initialising the object 1
            filterNotStartedCourse = new FilterPartContainer(this.ApplicationContext);
            filterNotStartedCourse.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.EnableButtonBackGround));
            
            if (m_selectedFilter == CourseCatalogFilterType.NotStarted)
            {
                filterNotStartedCourse.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.BtnFilterBookmarksBackgroundColor));
            }

            filterNotStartedCourse.FilterIconIV.SetImageResource(Resource.Drawable.icon_filter_notstarted);
            filterNotStartedCourse.FilterTitleTV.SetTextColor(AndroidUtility.ParseHexStringToColor("#FFFFFF"));

            filterNotStartedCourse.FilterTitleTV.Text = ViewModel.BtnFilterNotStartedFilterName
                + "\n " + LanguageManager.LocalizedWord.FilterCourseCount(ViewModel.NotStartedCount.ToString(), ViewModel.AllCourseCount.ToString());

            filterNotStartedCourse.Click += delegate (object sender, System.EventArgs e)
            {
                ToggleSelection((FilterPartContainer)sender);
            };
            

            GridLayout.LayoutParams layoutParams2 = new GridLayout.LayoutParams(rowSpec, columnSpec);

            #region  - Setting Height & Width for our Index button -
            //Setting our width & height for our Index button
            layoutParams2.Width = 0;
            layoutParams2.Height = 0;
            #endregion

            #region - Setting Alignment -
            //Set GridLayout Alignment
            layoutParams2.SetGravity(GravityFlags.FillHorizontal);
            #endregion

            #region  - Setting Margins -
            //Setting our Margins
            layoutParams2.SetMargins(1, 1, 1, 1);
            #endregion

            filterNotStartedCourse.LayoutParameters = layoutParams2;

            //Adding our object to our Layout
            coursefilter_gridlayout.AddView(filterNotStartedCourse);
            
            //In Progress
            //Initialising the object 1
            filterInProgressCourse = new FilterPartContainer(this.ApplicationContext);
            filterInProgressCourse.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.EnableButtonBackGround));
            if (m_selectedFilter == CourseCatalogFilterType.InProgress)
            {
                filterInProgressCourse.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.BtnFilterBookmarksBackgroundColor));
            }
            filterInProgressCourse.FilterIconIV.SetImageResource(Resource.Drawable.icon_filter_inprogress);
            filterInProgressCourse.FilterTitleTV.SetTextColor(AndroidUtility.ParseHexStringToColor("#FFFFFF"));

            filterInProgressCourse.FilterTitleTV.Text = ViewModel.BtnFilterInProgressFilterName
                + "\n " + LanguageManager.LocalizedWord.FilterCourseCount(ViewModel.InProgressCount.ToString(), ViewModel.AllCourseCount.ToString());

            filterInProgressCourse.Click += delegate (object sender, System.EventArgs e)
            {
                ToggleSelection((FilterPartContainer)sender);
            };
            

            GridLayout.LayoutParams layoutParams3 = new GridLayout.LayoutParams(rowSpec, columnSpec);

            #region  - Setting Height & Width for our Index button -
            //Setting our width & height for our Index button
            layoutParams3.Width = 0;
            layoutParams3.Height = 0;
            #endregion

            #region - Setting Alignment -
            //Set GridLayout Alignment
            layoutParams3.SetGravity(GravityFlags.FillHorizontal);
            #endregion

            #region  - Setting Margins -
            //Setting our Margins
            layoutParams3.SetMargins(1, 1, 1, 1);
            #endregion

            filterInProgressCourse.LayoutParameters = layoutParams3;

            //Adding our object to our Layout
            coursefilter_gridlayout.AddView(filterInProgressCourse);
            
            //Completed
            filterCompletedCourse = new FilterPartContainer(this.ApplicationContext);
            filterCompletedCourse.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.EnableButtonBackGround));
            if (m_selectedFilter == CourseCatalogFilterType.Completed)
            {
                filterCompletedCourse.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.BtnFilterBookmarksBackgroundColor));
            }
            filterCompletedCourse.FilterIconIV.SetImageResource(Resource.Drawable.icon_filter_completed);
            filterCompletedCourse.FilterTitleTV.SetTextColor(AndroidUtility.ParseHexStringToColor("#FFFFFF"));

            filterCompletedCourse.FilterTitleTV.Text = ViewModel.BtnFilterCompletedFilterName
                + "\n " + LanguageManager.LocalizedWord.FilterCourseCount(ViewModel.CompletedCount.ToString(), ViewModel.AllCourseCount.ToString());

            filterCompletedCourse.Click += delegate (object sender, System.EventArgs e)
            {
                ToggleSelection((FilterPartContainer)sender);
            };
            

            GridLayout.LayoutParams layoutParams4 = new GridLayout.LayoutParams(rowSpec, columnSpec);

            #region  - Setting Height & Width for our Index button -
            //Setting our width & height for our Index button
            layoutParams4.Width = 0;
            layoutParams4.Height = 0;
            #endregion

            #region - Setting Alignment -
            //Set GridLayout Alignment
            layoutParams4.SetGravity(GravityFlags.FillHorizontal);
            #endregion

            #region  - Setting Margins -
            //Setting our Margins
            layoutParams4.SetMargins(1, 1, 1, 1);
            #endregion

            filterCompletedCourse.LayoutParameters = layoutParams4;

            //Adding our object to our Layout
            coursefilter_gridlayout.AddView(filterCompletedCourse);
        }

        /// <summary>
        /// Handles a tap on a tile. The first accepted tap sets the view model lock, so later taps
        /// return at once; this method never clears the lock, and OnCreate sets it to false. Each
        /// non-null tile is then checked: the tapped one is highlighted and sets the result, and
        /// every other tile whose Enabled is true is painted gray.
        /// </summary>
        void ToggleSelection(FilterPartContainer aButtonToSelect)
        {
            if (ViewModel.DoLockUserInteraction) { return; }

            ViewModel.SetDoLockUserInteraction(true);

            Color bClr = AndroidUtility.ParseHexStringToColor(ViewModel.BtnFilterBookmarksBackgroundColor);

            Color nClr = Color.Gray;

            // A single intent carries the result; only the tapped tile writes to it, under the key
            // "selectedFilter".
            Intent intent = new Intent();
            string selectedJsonString;

            if (filterShowAllCourse != null)
            {
                if (filterShowAllCourse == aButtonToSelect)
                {
                    filterShowAllCourse.SetBackgroundColor(bClr);
                    // The extra holds the filter as a string produced by JsonConvert, not as the
                    // enum value itself.
                    selectedJsonString = JsonConvert.SerializeObject(CourseCatalogFilterType.ShowAll);
                    intent.PutExtra("selectedFilter", selectedJsonString);
                    SetResult(Result.Ok, intent);
                    // Finish does not leave the method, so the tiles below are still checked and
                    // repainted. Example: tapping the in-progress tile paints the all and
                    // not-started tiles gray, highlights in-progress, sets InProgress with
                    // Result.Ok, then paints the completed tile gray.
                    Finish();
                }
                else if (filterShowAllCourse.Enabled)
                {
                    filterShowAllCourse.SetBackgroundColor(nClr);
                }

            }

            if (filterNotStartedCourse != null)
            {
                if (filterNotStartedCourse == aButtonToSelect)
                {
                    filterNotStartedCourse.SetBackgroundColor(bClr);
                    selectedJsonString = JsonConvert.SerializeObject(CourseCatalogFilterType.NotStarted);
                    intent.PutExtra("selectedFilter", selectedJsonString);
                    SetResult(Result.Ok, intent);
                    Finish();
                }

                else if (filterNotStartedCourse.Enabled)
                {
                    filterNotStartedCourse.SetBackgroundColor(nClr);
                }
            }

            if (filterInProgressCourse != null)
            {
                if (filterInProgressCourse == aButtonToSelect)
                {
                    filterInProgressCourse.SetBackgroundColor(bClr);
                    selectedJsonString = JsonConvert.SerializeObject(CourseCatalogFilterType.InProgress);
                    intent.PutExtra("selectedFilter", selectedJsonString);
                    SetResult(Result.Ok, intent);
                    Finish();
                }
                else if (filterInProgressCourse.Enabled)
                {
                    filterInProgressCourse.SetBackgroundColor(nClr);
                }
            }

            if (filterCompletedCourse != null)
            {
                if (filterCompletedCourse == aButtonToSelect)
                {
                    filterCompletedCourse.SetBackgroundColor(bClr);
                    selectedJsonString = JsonConvert.SerializeObject(CourseCatalogFilterType.Completed);
                    intent.PutExtra("selectedFilter", selectedJsonString);
                    SetResult(Result.Ok, intent);
                    Finish();
                }
                else if (filterCompletedCourse.Enabled)
                {
                    filterCompletedCourse.SetBackgroundColor(nClr);
                }
            }
        }

        /// <summary>
        /// Applies the counts: a tile with a count above zero stays clickable, and a tile with zero
        /// gets Clickable false plus DisableButtonBackGround. That color replaces whatever
        /// LoadFilterList set, including the highlight. Example: NotStartedCount 0 and
        /// CompletedCount 3 leave the not-started tile grey and untappable, while the completed
        /// tile stays tappable.
        /// </summary>
        void LoadFilterUIState()
        {
            if (ViewModel.AllCourseCount > 0)
            {
                filterShowAllCourse.Clickable = true;
            }
            else
            {
                // Clickable is set after LoadFilterList attached the Click handlers. Attaching a
                // click handler makes an Android view clickable, so this later false value is the
                // one that holds.
                filterShowAllCourse.Clickable = false;
                filterShowAllCourse.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.DisableButtonBackGround));
            }

            if (ViewModel.NotStartedCount > 0)
            {
                filterNotStartedCourse.Clickable = true;
            }
            else
            {
                filterNotStartedCourse.Clickable = false;
                filterNotStartedCourse.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.DisableButtonBackGround));
            }

            if (ViewModel.InProgressCount > 0)
            {
                filterInProgressCourse.Clickable = true;
            }
            else
            {
                filterInProgressCourse.Clickable = false;
                filterInProgressCourse.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.DisableButtonBackGround));
            }

            if (ViewModel.CompletedCount > 0)
            {
                filterCompletedCourse.Clickable = true;
            }
            else
            {
                filterCompletedCourse.Clickable = false;
                filterCompletedCourse.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.DisableButtonBackGround));
            }

        }


        /// <summary>
        /// A tile view: a 48 dp icon centered in the RelativeLayout with a title text below it.
        /// Both are exposed read-only so LoadFilterList can set the icon, text and color.
        /// </summary>
        private class FilterPartContainer : RelativeLayout
        {

            #region UIControl
            private TextView tvFilterTitle;

            private ImageView ivFilterIcon;
            #endregion UIControl


            #region Getter & Setter
            public TextView FilterTitleTV
            {
                get { return tvFilterTitle; }
            }

            public ImageView FilterIconIV
            {
                get { return ivFilterIcon; }
            }
            #endregion Getter & Setter

            public FilterPartContainer(Context context)
                : base(context)
            {


                #region filter icon image view
                ivFilterIcon = new ImageView(context);
                // Generated ids are needed because the title's Below rule refers to the icon by
                // its id.
                ivFilterIcon.Id = GenerateViewId();

                ivFilterIcon.SetScaleType(ImageView.ScaleType.FitCenter);
                ivFilterIcon.SetAdjustViewBounds(true);
                // Default icon; LoadFilterList replaces it on each of the four tiles.
                ivFilterIcon.SetImageResource(Resource.Drawable.icon_catalog_featured);
                LayoutParams para = new LayoutParams(AndroidUtility.ConvertDpToPixels(context, 48),
                                                      AndroidUtility.ConvertDpToPixels(context, 48));
                para.AddRule(LayoutRules.CenterInParent);
                ivFilterIcon.LayoutParameters = para;
                AddView(ivFilterIcon);
                #endregion filter icon image view

                #region filter title text view
                tvFilterTitle = new TextView(context);
                tvFilterTitle.Id = GenerateViewId();
                tvFilterTitle.SetTextColor(Color.White);

                tvFilterTitle.TextAlignment = TextAlignment.Gravity;
                tvFilterTitle.Gravity = GravityFlags.CenterHorizontal;
                // Size in sp, so it follows the user's font scale setting.
                tvFilterTitle.SetTextSize(Android.Util.ComplexUnitType.Sp, 18);
                LayoutParams para1 = new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
                para1.AddRule(LayoutRules.Below, ivFilterIcon.Id);
                para1.AddRule(LayoutRules.CenterHorizontal);
                tvFilterTitle.LayoutParameters = para1;
                AddView(tvFilterTitle);
                #endregion filter title text view

            }
        }


    }
}
