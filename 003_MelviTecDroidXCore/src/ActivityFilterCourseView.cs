/*
 * Shows four filter tiles for all, not started, in progress and completed courses, and returns the
 * tapped choice to the caller as an activity result. The course list and current filter come
 * through the shared AndroidStateActivity.Instance, not the intent. CreateViewModel takes the
 * list, wraps it in the view model and clears the shared slot, and OnCreate closes the screen when
 * no view model was built. OnCreate then builds the tiles with LoadFilterList, marks empty
 * categories with LoadFilterUIState, and unlocks input. A tap goes to ToggleSelection, which locks
 * input, puts the JSON-serialized filter under the extra "selectedFilter" and finishes.
 */
using Android.App;
using Android.Widget;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.GridLayout.Widget;
using System.Collections.Generic;
using MelviTec.ViewModel;
using MelviTec.Constant;
using MelviTec.InterfaceModel;
using Newtonsoft.Json;
using Android.Content;

namespace MelviTec.DroidXCore
{
    /// <summary>
    /// Declaring orientation and screen size changes means rotation does not recreate the activity.
    /// A recreated instance would find the shared list already cleared by CreateViewModel and close
    /// at once.
    /// </summary>
    [Activity(Label = "ActivityFilterCourseView",
             ParentActivity = typeof(ActivityCourseListView),
             Theme = "@style/OasisTheme.Activity",
             ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class ActivityFilterCourseView : OasisAppCompatActivityBase
    {
        private AndroidX.GridLayout.Widget.GridLayout coursefilter_gridlayout;
        /// <summary>
        /// Stays null when no list was handed over. Besides the counts, colours and names, it holds
        /// the lock flag that ToggleSelection checks.
        /// </summary>
        public ActivityCourseListFilterViewModel ViewModel { get; private set; }

        /// <summary>
        /// Keeps the handed-over list after the shared slot has been set to null.
        /// </summary>
        private List<ActivitySectionAndListData> ActivitySectionAndListData { get; set; }
        /// <summary>
        /// The caller's filter when this screen opened. It is used only to pick which tile gets the
        /// highlight colour.
        /// </summary>
        private CourseCatalogFilterType m_selectedFilter { get; set; }

        /// <summary>
        /// These four tiles are created by LoadFilterList. ToggleSelection finds the tapped tile by
        /// comparing references against them.
        /// </summary>
        private FilterPartContainer filterShowAllCourse;
        private FilterPartContainer filterNotStartedCourse;
        private FilterPartContainer filterInProgressCourse;
        private FilterPartContainer filterCompletedCourse;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // While IsCrashEncounter is set, no layout is inflated and no tile is built, so the
            // screen stays empty.
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                // A recreated instance finds no handed-over list and has nothing to show, so it
                // closes and the caller keeps its previous filter.
                if (ViewModel == null)
                {
                    Finish();
                    return;
                }
                // Order matters: the layout must be set before FindViewById. LoadFilterList must
                // run before LoadFilterUIState, because that method dereferences the tile fields
                // and must follow the Click subscriptions.
                SetContentView(Resource.Layout.ActivityFilterLayout);
                coursefilter_gridlayout = FindViewById<AndroidX.GridLayout.Widget.GridLayout>(Resource.Id.coursefilter_gridlayout);
                LoadFilterList();
                LoadFilterUIState();
                // Input is unlocked last, so taps count only once the tiles and their states are
                // in place. ToggleSelection ignores every tap while the lock is set.
                ViewModel.SetDoLockUserInteraction(false);
            }
        }

        protected override void CreateViewModel()
        {
            base.CreateViewModel();
            // With no handed-over list, ViewModel stays null and m_selectedFilter keeps its
            // default value.
            if (AndroidStateActivity.Instance.ListActivitySectionAndListData != null)
            {
                ActivitySectionAndListData = AndroidStateActivity.Instance.ListActivitySectionAndListData;
                m_selectedFilter = AndroidStateActivity.Instance.CourseCatalogFilterType;
                ViewModel = new ActivityCourseListFilterViewModel(ActivitySectionAndListData);
                // Clearing the slot makes the hand-over a one-time thing. Any later creation
                // without a fresh list ends in the Finish branch of OnCreate.
                AndroidStateActivity.Instance.ListActivitySectionAndListData = null;
            }

        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        public override bool OnOptionsItemSelected(Android.Views.IMenuItem item)
        {
            // The Up arrow acts like Back. It closes the screen without calling SetResult, so the
            // caller gets Android's default Canceled result and keeps its filter. Returning true
            // stops further handling.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public void LoadFilterList()
        {
            // Clearing first keeps a repeated call from adding a second set of tiles. The tile
            // fields are replaced by the new instances.
            coursefilter_gridlayout.RemoveAllViews();

            // An Undefined start lets GridLayout place each tile in the next free cell in the
            // order of adding. A weight of 1 on both axes shares spare space evenly. With Width
            // and Height set to 0 below, tile size comes from the weights, not from content. The
            // column count comes from the layout resource.
            AndroidX.GridLayout.Widget.GridLayout.Spec cellSpan = AndroidX.GridLayout.Widget.GridLayout.InvokeSpec(AndroidX.GridLayout.Widget.GridLayout.Undefined, 1f);
            AndroidX.GridLayout.Widget.GridLayout.Spec rowSpan = AndroidX.GridLayout.Widget.GridLayout.InvokeSpec(AndroidX.GridLayout.Widget.GridLayout.Undefined, 1f);

            filterShowAllCourse = new FilterPartContainer(ApplicationContext);
            // Every tile first gets the enabled colour, then the highlight colour if it matches
            // m_selectedFilter. LoadFilterUIState may later override both.
            filterShowAllCourse.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.EnableButtonBackGround));
            if (m_selectedFilter == CourseCatalogFilterType.AllCourse)
            {
                filterShowAllCourse.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.BtnFilterBookmarksBackgroundColor));
            }
            filterShowAllCourse.FilterIconIV.SetImageResource(Resource.Drawable.icon_filter_all_questions);
            filterShowAllCourse.FilterTitleTV.SetTextColor(Android.Graphics.Color.White);
            // The title has two lines. This tile shows only the total, while the other three pass
            // their own count and the total. For example, InProgressCount 3 and AllCourseCount 10
            // pass "3" and "10" to FilterCourseCount.
            filterShowAllCourse.FilterTitleTV.Text = ViewModel.BtnFilterShowAllCourseFilterName + "\n " + LanguageManager.LocalizedWord.FilterAllCourseCount(ViewModel.AllCourseCount.ToString());
            // The sender is the tile itself, so ToggleSelection can compare it by reference.
            filterShowAllCourse.Click += (sender, e) =>
            {
                ToggleSelection(sender as FilterPartContainer);
            };

            // Each tile gets its own LayoutParams instance, while the two Spec objects are shared
            // by all four.
            AndroidX.GridLayout.Widget.GridLayout.LayoutParams layout = new AndroidX.GridLayout.Widget.GridLayout.LayoutParams(rowSpan, cellSpan);
            layout.Width = 0;
            layout.Height = 0;
            layout.SetGravity((int)GravityFlags.FillHorizontal);
            layout.SetMargins(1, 1, 1, 1);
            filterShowAllCourse.LayoutParameters = layout;
            coursefilter_gridlayout.AddView(filterShowAllCourse);


            // The same steps repeat for the other three tiles. The fixed order of AddView calls
            // decides each tile's grid position.
            filterNotStartedCourse = new FilterPartContainer(ApplicationContext);
            filterNotStartedCourse.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.EnableButtonBackGround));
            if (m_selectedFilter == CourseCatalogFilterType.NotStarted)
            {
                filterNotStartedCourse.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.BtnFilterBookmarksBackgroundColor));
            }
            filterNotStartedCourse.FilterIconIV.SetImageResource(Resource.Drawable.icon_filter_notstarted);
            filterNotStartedCourse.FilterTitleTV.SetTextColor(AndroidUtility.ParseHexStringToColor("#FFFFFF"));
            filterNotStartedCourse.FilterTitleTV.Text = ViewModel.BtnFilterNotStartedFilterName + "\n " + LanguageManager.LocalizedWord.FilterCourseCount(ViewModel.NotStartedCount.ToString(), ViewModel.AllCourseCount.ToString());
            filterNotStartedCourse.Click += (sender, e) =>
            {
                ToggleSelection(sender as FilterPartContainer);
            };

            layout = new AndroidX.GridLayout.Widget.GridLayout.LayoutParams(rowSpan, cellSpan);
            layout.Width = 0;
            layout.Height = 0;
            layout.SetGravity((int)GravityFlags.FillHorizontal);
            layout.SetMargins(1, 1, 1, 1);
            filterNotStartedCourse.LayoutParameters = layout;
            coursefilter_gridlayout.AddView(filterNotStartedCourse);


            filterInProgressCourse = new FilterPartContainer(ApplicationContext);
            filterInProgressCourse.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.EnableButtonBackGround));
            if (m_selectedFilter == CourseCatalogFilterType.InProgress)
            {
                filterInProgressCourse.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.BtnFilterBookmarksBackgroundColor));
            }
            filterInProgressCourse.FilterIconIV.SetImageResource(Resource.Drawable.icon_filter_inprogress);
            filterInProgressCourse.FilterTitleTV.SetTextColor(AndroidUtility.ParseHexStringToColor("#FFFFFF"));
            filterInProgressCourse.FilterTitleTV.Text = ViewModel.BtnFilterInProgressFilterName + "\n " + LanguageManager.LocalizedWord.FilterCourseCount(ViewModel.InProgressCount.ToString(), ViewModel.AllCourseCount.ToString());
            filterInProgressCourse.Click += (sender, e) =>
            {
                ToggleSelection(sender as FilterPartContainer);
            };

            layout = new AndroidX.GridLayout.Widget.GridLayout.LayoutParams(rowSpan, cellSpan);
            layout.Width = 0;
            layout.Height = 0;
            layout.SetGravity((int)GravityFlags.FillHorizontal);
            layout.SetMargins(1, 1, 1, 1);
            filterInProgressCourse.LayoutParameters = layout;
            coursefilter_gridlayout.AddView(filterInProgressCourse);


            filterCompletedCourse = new FilterPartContainer(ApplicationContext);
            filterCompletedCourse.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.EnableButtonBackGround));
            if (m_selectedFilter == CourseCatalogFilterType.Completed)
            {
                filterCompletedCourse.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.BtnFilterBookmarksBackgroundColor));
            }
            filterCompletedCourse.FilterIconIV.SetImageResource(Resource.Drawable.icon_filter_completed);
            filterCompletedCourse.FilterTitleTV.SetTextColor(AndroidUtility.ParseHexStringToColor("#FFFFFF"));
            filterCompletedCourse.FilterTitleTV.Text = ViewModel.BtnFilterCompletedFilterName + "\n " + LanguageManager.LocalizedWord.FilterCourseCount(ViewModel.CompletedCount.ToString(), ViewModel.AllCourseCount.ToString());
            filterCompletedCourse.Click += (sender, e) =>
            {
                ToggleSelection(sender as FilterPartContainer);
            };

            layout = new AndroidX.GridLayout.Widget.GridLayout.LayoutParams(rowSpan, cellSpan);
            layout.Width = 0;
            layout.Height = 0;
            layout.SetGravity((int)GravityFlags.FillHorizontal);
            layout.SetMargins(1, 1, 1, 1);
            filterCompletedCourse.LayoutParameters = layout;
            coursefilter_gridlayout.AddView(filterCompletedCourse);
        }

        /// <summary>
        /// A tile view holding a centred icon with a title below it. It exposes both child views so
        /// LoadFilterList can set the image and text.
        /// </summary>
        class FilterPartContainer : RelativeLayout
        {
            public TextView FilterTitleTV { get { return tvFilterTitle; } }
            public ImageView FilterIconIV { get { return ivFilterIcon; } }

            private TextView tvFilterTitle;
            private ImageView ivFilterIcon;

            public FilterPartContainer(Context context) : base(context)
            {

                //FilterIconIV
                ivFilterIcon = new ImageView(context);
                // The generated id lets the title's Below rule refer to the icon, so it must be
                // assigned before that rule is added.
                ivFilterIcon.Id = GenerateViewId();
                ivFilterIcon.SetScaleType(ImageView.ScaleType.FitCenter);
                ivFilterIcon.SetAdjustViewBounds(true);
                // This placeholder image is always replaced by LoadFilterList.
                ivFilterIcon.SetImageResource(Resource.Drawable.icon_catalog_featured);
                // 48 dp is converted to pixels for the device density, giving a fixed square icon.
                RelativeLayout.LayoutParams ivFilterIconLayoutParams = new RelativeLayout.LayoutParams(AndroidUtility.ConvertDpToPixels(context, 48), AndroidUtility.ConvertDpToPixels(context, 48));
                // Only the icon is centred in the tile. The title hangs below it, so the icon and
                // title are not centred as a pair.
                ivFilterIconLayoutParams.AddRule(LayoutRules.CenterInParent);
                ivFilterIcon.LayoutParameters = ivFilterIconLayoutParams;
                this.AddView(ivFilterIcon);

                //FilterTitleTV
                tvFilterTitle = new TextView(context);
                tvFilterTitle.Id = GenerateViewId();
                tvFilterTitle.SetTextColor(Android.Graphics.Color.White);
                // Gravity alignment makes CenterHorizontal apply to each line of the two-line
                // title.
                tvFilterTitle.TextAlignment = TextAlignment.Gravity;
                tvFilterTitle.Gravity = GravityFlags.CenterHorizontal;
                tvFilterTitle.SetTextSize(Android.Util.ComplexUnitType.Sp, 18);
                RelativeLayout.LayoutParams tvFilterTitleLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                tvFilterTitleLayoutParams.AddRule(LayoutRules.Below, ivFilterIcon.Id);
                tvFilterTitleLayoutParams.AddRule(LayoutRules.CenterHorizontal);
                tvFilterTitle.LayoutParameters = tvFilterTitleLayoutParams;
                this.AddView(tvFilterTitle);
            }

        }

        /// <summary>
        /// Handles a tile tap by highlighting the tapped tile, colouring the others Gray, returning
        /// the matching filter and finishing.
        /// </summary>
        void ToggleSelection(FilterPartContainer aButtonToSelect)
        {
            if (ViewModel.DoLockUserInteraction == false)
            {
                // The lock is set before anything else, so a second quick tap during finishing is
                // ignored. Only OnCreate clears the lock again.
                ViewModel.SetDoLockUserInteraction(true);
                Android.Graphics.Color ColorSelected = AndroidUtility.ParseHexStringToColor(ViewModel.BtnFilterBookmarksBackgroundColor);
                Android.Graphics.Color ColorUnselected = Android.Graphics.Color.Gray;
                Intent data = new Intent();

                // The tiles are checked in a fixed order. Tiles that LoadFilterUIState made
                // non-clickable still have Enabled true, because that method changes only
                // Clickable, so they also turn Gray here.
                if (filterShowAllCourse != null)
                {
                    // Finish does not leave this method, so the checks after a match still run.
                    // For example, tapping In Progress greys All and Not Started, highlights In
                    // Progress, sets the result, then greys Completed.
                    if (filterShowAllCourse == aButtonToSelect)
                    {
                        filterShowAllCourse.SetBackgroundColor(ColorSelected);
                        // The filter is stored as a JSON string, so the caller must read the extra
                        // back with JsonConvert into CourseCatalogFilterType.
                        string selectedFilter = JsonConvert.SerializeObject(CourseCatalogFilterType.AllCourse);
                        data.PutExtra("selectedFilter", selectedFilter);
                        SetResult(Android.App.Result.Ok, data);
                        Finish();
                    }
                    else if (filterShowAllCourse.Enabled)
                        filterShowAllCourse.SetBackgroundColor(ColorUnselected);
                }
                if (filterNotStartedCourse != null)
                {
                    if (filterNotStartedCourse == aButtonToSelect)
                    {
                        filterNotStartedCourse.SetBackgroundColor(ColorSelected);
                        string selectedFilter = JsonConvert.SerializeObject(CourseCatalogFilterType.NotStarted);
                        data.PutExtra("selectedFilter", selectedFilter);
                        SetResult(Android.App.Result.Ok, data);
                        Finish();
                    }
                    else if (filterNotStartedCourse.Enabled)
                        filterNotStartedCourse.SetBackgroundColor(ColorUnselected);
                }
                if (filterInProgressCourse != null)
                {
                    if (filterInProgressCourse == aButtonToSelect)
                    {
                        filterInProgressCourse.SetBackgroundColor(ColorSelected);
                        string selectedFilter = JsonConvert.SerializeObject(CourseCatalogFilterType.InProgress);
                        data.PutExtra("selectedFilter", selectedFilter);
                        SetResult(Android.App.Result.Ok, data);
                        Finish();
                    }
                    else if (filterInProgressCourse.Enabled)
                        filterInProgressCourse.SetBackgroundColor(ColorUnselected);
                }
                if (filterCompletedCourse != null)
                {
                    if (filterCompletedCourse == aButtonToSelect)
                    {
                        filterCompletedCourse.SetBackgroundColor(ColorSelected);
                        string selectedFilter = JsonConvert.SerializeObject(CourseCatalogFilterType.Completed);
                        data.PutExtra("selectedFilter", selectedFilter);
                        SetResult(Android.App.Result.Ok, data);
                        Finish();
                    }
                    else if (filterCompletedCourse.Enabled)
                        filterCompletedCourse.SetBackgroundColor(ColorUnselected);
                }
            }
        }

        /// <summary>
        /// Must run after LoadFilterList, because it dereferences the four tile fields.
        /// </summary>
        void LoadFilterUIState()
        {
            #region Reset State

            // Only a count above zero leaves a tile clickable, so zero or a negative count
            // disables it.
            if (ViewModel.AllCourseCount > 0)
            {
                filterShowAllCourse.Clickable = true;
            }
            else
            {
                // Setting Clickable to false takes effect only because it comes after the Click
                // subscriptions, since attaching a click listener makes a view clickable again.
                filterShowAllCourse.Clickable = false;
                // The disabled colour replaces both the enabled and the highlight colour. For
                // example, CompletedCount 0 while the current filter is Completed shows the
                // Completed tile in the disabled colour.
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

            #endregion
        }
    }
}
