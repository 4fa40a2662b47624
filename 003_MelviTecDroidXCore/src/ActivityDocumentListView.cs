/*
 * Shows one user's document assets for a learning activity in a grid, with a segmented filter and
 * buttons to mark the content complete or to move on to the next part. CreateViewModel reads the
 * activity, user, content type and optional module or section IDs from the shared
 * AndroidStateActivity singleton, builds the view model, and clears the fields it has used.
 * OnCreate reads that view model right after base.OnCreate, so it must exist by then; OnCreate
 * inflates the layout, sizes grid cells from the display width and wires the handlers. OnResume
 * reloads view history and button state and subscribes to sync completion, and OnPause
 * unsubscribes, so refreshes only arrive while the screen is in front.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using Android.Views;
using MelviTec.ViewModel;
using MelviTec.BusinessModel;
using MelviTec.InterfaceModel;

using Toolbar = AndroidX.AppCompat.Widget.Toolbar;
using AndroidX.AppCompat.Content;
using Debug = System.Diagnostics.Debug ;

namespace MelviTec.DroidXCore
{
	[Activity(Label = "ActivityDocumentListView", Theme = "@style/OasisTheme.Activity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class ActivityDocumentListView : OasisAppCompatActivityBase
    {
        #region Data Fields

        private Toolbar toolbar;
        /// <summary>
        /// Grid of asset covers; its column count and cell size are recomputed on rotation in
        /// OnConfigurationChanged.
        /// </summary>
        GridView m_documentGridView;

        private DocumentGridAdapter m_documentGridAdapter;

        /// <summary>
        /// Pixel size of one grid cell cover, with height kept at two thirds of width (for example,
        /// width 513 gives height 342 by integer math).
        /// </summary>
        int m_coverHeight, m_coverWidth;

        CustomSegmentedControl m_document_SegmentControl;
        Button m_proceedToNextSectionBtn, m_markAsCompletedBtn;
        LinearLayout m_buttonContainer;

        private List<LearningActivityModule> m_listActivityModules;
        private List<LearningActivityModuleSection> m_listActivityModuleSections;

        private LearningActivity m_TargetActivity;
        private User m_User;

        /// <summary>
        /// Optional module and section IDs copied out of the singleton; when either is set, the
        /// view model is built with the overload that takes both.
        /// </summary>
        private int? m_TargetModuleID;
        private int? m_TargetModuleSectionID;

        private ActivityDocumentListViewModel.ContentType m_ContentType;

        private bool m_isFirstLoad = true;
        #endregion


        #region Properties

        static bool UserInterfaceIdiomIsPhone
        {
            get { return Utility.GetUserInterfaceIdiomIsPhone(); }
        }

        public ActivityDocumentListViewModel ViewModel { get; private set; }

        /// <summary>
        /// Phones and screens with a text asset get one column; otherwise as many 250 dp columns as
        /// fit the current width, rounded down by integer division. For example, 1600 px wide at a
        /// density where 250 dp is 500 px gives 1600 / 500 = 3 columns.
        /// </summary>
        private int m_columnCount
        {
            get
            {
				if (Utility.GetUserInterfaceIdiomIsPhone())
				{
					return 1;
				}
				else
				{
					if (ViewModel.HasTextAsset)
					{
						return 1;
					}
					else
					{
                        return (int)m_currentDisplayWidthInPixels / AndroidUtility.ConvertDpToPixels(this, 250);
					}

				}
            }
        }

        public int ColumnCount
        {
            get { return m_columnCount; }
        }

        /// <summary>
        /// Display size is re-read on each access, so values taken after rotation reflect the new
        /// orientation.
        /// </summary>
        private float m_currentDisplayWidthInPixels
        {
            get { return AndroidUtility.GetCurrentDisplaySize(this).WidthPixels; } // Android
        }

        private float m_currentDisplayHeightInPixels
        {
            get { return AndroidUtility.GetCurrentDisplaySize(this).HeightPixels; } // Android
        }


        /// <summary>
        /// Item ID given to the delete menu entry and matched again in OnOptionsItemSelected.
        /// </summary>
        private const int m_deleteMenuId = 99;
        private IMenu m_menu;

        /// <summary>
        /// Gap between cells in both directions, and also subtracted once per column gap when
        /// computing cell width.
        /// </summary>
        private float m_minimumInterspacing
        {
            get { return AndroidUtility.ConvertDpToPixels(this, 10); }
        }

        #endregion

		#region Life Cycle

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

            // To prevent crashes on Android 8 tablets, since do not used state-full activity and the activity may be restarted when its’ own constructor is not called
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                // When the crash flag is set this block is skipped, so the layout is not inflated
                // and the view fields stay null.
                SetContentView(MelviTec.DroidXCore.Resource.Layout.ActivityDocumentListLayout);

                m_buttonContainer = FindViewById<LinearLayout>(MelviTec.DroidXCore.Resource.Id.button_view);

                toolbar = FindViewById<Toolbar>(MelviTec.DroidXCore.Resource.Id.toolbar);
                if (toolbar != null)
                {
                    SetSupportActionBar(toolbar);
                    SupportActionBar.Title = "";
                    SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                }
                m_documentGridView = FindViewById<GridView>(MelviTec.DroidXCore.Resource.Id.module_gridview);
                // Column count and spacing must be set before GetWidthColum, which uses the same
                // column count and spacing to divide the width.
                m_documentGridView.SetNumColumns(m_columnCount);
                m_documentGridView.SetVerticalSpacing((int)m_minimumInterspacing);
                m_documentGridView.SetHorizontalSpacing((int)m_minimumInterspacing);

                m_coverWidth = GetWidthColum();
                m_coverHeight = (m_coverWidth * 2) / 3;

                // The adapter starts with the full main asset list; the segment handler later
                // swaps its data between all and unviewed assets.
                m_documentGridAdapter = new DocumentGridAdapter(this, ViewModel.ActivityMainAssetList, ViewModel.ActivityAssetHistoryList, ViewModel.ManagedUserLearningActivity, m_coverHeight, m_coverWidth);
                m_documentGridView.Adapter = m_documentGridAdapter;

                // Removing before adding keeps each handler registered at most once on this view;
                // the same pattern is used for the segment control and both buttons.
                m_documentGridView.ItemClick -= HandleAssetClicked;
                m_documentGridView.ItemClick += HandleAssetClicked;

                m_document_SegmentControl = FindViewById<CustomSegmentedControl>(MelviTec.DroidXCore.Resource.Id.toolbar_customsegmentedcontrol);
                m_document_SegmentControl.NumberOfSegments = ViewModel.FilterDocumentButtonSegmentedDataList.Count;

                // Only the "All" segment gets its count here; the counts of the other segments are
                // set by UpdateCountSegment during OnResume.
                for (int i = 0; i < ViewModel.FilterDocumentButtonSegmentedDataList.Count; i++)
                {
                    if (ViewModel.FilterDocumentButtonSegmentedDataList[i].ButtonAction == ActivityDocumentListViewModel.DocumentActionType.All)
                    {
                        m_document_SegmentControl.SegmentButtonList[i].Text = ViewModel.FilterDocumentButtonSegmentedDataList[i].TitleButton + " (" + ViewModel.ActivityMainAssetList.Count.ToString() + ")";
                    }
                }

                // Restores the segment index kept in the view model, so the selection survives the
                // view model outliving the views.
                m_document_SegmentControl.SegmentButtonList[ViewModel.FilterDocumentButtonSegmentSelectedIndex].Checked = true;
                m_document_SegmentControl.ViewCornerRadius = AndroidUtility.ConvertDpToPixels(this, 5);
                m_document_SegmentControl.Invalidate();
                m_document_SegmentControl.CheckedChange -= M_Document_SegmentControl_CheckedChange;
                m_document_SegmentControl.CheckedChange += M_Document_SegmentControl_CheckedChange;

                m_proceedToNextSectionBtn = FindViewById<Button>(MelviTec.DroidXCore.Resource.Id.proceedToNextSection_btn);
                m_proceedToNextSectionBtn.Click -= ViewModel.HandleProceedToNextSection;
                m_proceedToNextSectionBtn.Click += ViewModel.HandleProceedToNextSection;
                m_proceedToNextSectionBtn.SetText(ViewModel.ProceedToNextPartText, Android.Widget.TextView.BufferType.Normal);

                m_markAsCompletedBtn = FindViewById<Button>(MelviTec.DroidXCore.Resource.Id.markAsCompleted_btn);
                m_markAsCompletedBtn.Click -= ViewModel.HandleMarkAsCompleted;
                m_markAsCompletedBtn.Click += ViewModel.HandleMarkAsCompleted;
                m_markAsCompletedBtn.SetText(ViewModel.MarkAsCompletedText, Android.Widget.TextView.BufferType.Normal);

            }
		}

        private void M_Document_SegmentControl_CheckedChange(object sender, RadioGroup.CheckedChangeEventArgs e)
        {
            // The checked radio button's position among the control's children is the segment
            // index; with nothing checked the index is negative and no filter is applied.
            var l_selectedIndex = m_document_SegmentControl.IndexOfChild(FindViewById(m_document_SegmentControl.CheckedRadioButtonId));
            ViewModel.FilterDocumentButtonSegmentSelectedIndex = l_selectedIndex;

            if (ViewModel.FilterDocumentButtonSegmentSelectedIndex >= 0)
            {
                var l_buttonAction = ViewModel.FilterDocumentButtonSegmentedDataList[l_selectedIndex].ButtonAction;

                if (l_buttonAction == ActivityDocumentListViewModel.DocumentActionType.All)
                {
                    // "All" shows the view model's source data and "New" its unviewed assets; any
                    // other action type leaves the grid data unchanged.
                    m_documentGridAdapter.UpdateData(ViewModel.SourceData);
                }
                else if (l_buttonAction == ActivityDocumentListViewModel.DocumentActionType.New)
                {
                    m_documentGridAdapter.UpdateData(ViewModel.UnviewedAssetList);
                }

                // Recounts after filtering, because UpdateCountSegment skips whichever segment is
                // now checked.
                UpdateCountSegment();
            }
        }

        protected override void CreateViewModel()
        {
            base.CreateViewModel();
            // We need to create the target activity, user, and contentType here
            if (AndroidStateActivity.Instance.LearningActivity != null && AndroidStateActivity.Instance.User != null && AndroidStateActivity.Instance.ContentType != null)
            {
                    m_TargetActivity = AndroidStateActivity.Instance.LearningActivity;
                    m_User = AndroidStateActivity.Instance.User;
                    m_ContentType = AndroidStateActivity.Instance.ContentType;

                    // Either ID alone is enough to choose the targeted constructor; the missing
                    // one is passed as null.
                    if (AndroidStateActivity.Instance.TargetModuleID != null || AndroidStateActivity.Instance.TargetModuleSectionID != null)
                    {
                       

                        if (AndroidStateActivity.Instance.TargetModuleID != null)
                             m_TargetModuleID = (int)AndroidStateActivity.Instance.TargetModuleID;


                        if (AndroidStateActivity.Instance.TargetModuleSectionID != null)
                            m_TargetModuleSectionID =(int)AndroidStateActivity.Instance.TargetModuleSectionID;

                        // The IDs are cleared once consumed so a later screen built from the same
                        // singleton does not inherit this target.
                        AndroidStateActivity.Instance.TargetModuleID = null;
                        AndroidStateActivity.Instance.TargetModuleSectionID = null;

                        ViewModel = new ActivityDocumentListViewModel(m_TargetActivity, m_User, m_ContentType, m_TargetModuleID, m_TargetModuleSectionID);
                    }
                    else
                    {
                        ViewModel = new ActivityDocumentListViewModel(m_TargetActivity, m_User, m_ContentType);

                    }

                    // Activity and user are cleared after use, while ContentType is left in the
                    // singleton.
                    AndroidStateActivity.Instance.LearningActivity = null;
                    AndroidStateActivity.Instance.User = null;

            }
            else
            {
                // Thrown when any of activity, user or content type is missing from the singleton,
                // since the view model cannot be built without them.
                throw new Exception("Need aTargetActivity, aUser, and aContentType to create ActivityDocumentListViewModel");
            }
        }

        protected override void OnResume()
		{
			base.OnResume();

            // To prevent crashes on Android 8 tablets, since do not used state-full activity and the activity may be restarted when its’ own constructor is not called
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                // Runs on every resume, including the first, so history and buttons also reflect
                // changes made in screens opened from this one.
                RefreshView();

                // Paired with the removal in OnPause, so at most one subscription exists while the
                // activity is in front.
                SyncManager.ScheduledDataSyncCompleted += HandleScheduledDataSyncCompleted;

                m_isFirstLoad = false;
            }
        }

		protected override void OnStart()
		{
			base.OnStart();

		}

		protected override void OnPause()
		{
			base.OnPause();

			// Without this removal the sync event would keep calling RefreshView on a paused
			// screen.
			SyncManager.ScheduledDataSyncCompleted -= HandleScheduledDataSyncCompleted;
		}

		protected override void OnStop()
		{
			base.OnStop();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

		}

		#endregion

		#region Event Handling

        void RefreshView()
        {
            // The user's record is re-fetched from storage by ID; a null result means the progress
            // no longer exists and the user is sent back to the catalog.
            var l_userLearningActivity = UserLearningActivity.GetUserLearningActivityByUserLearningActivityID(ViewModel.ManagedUserLearningActivity.UserLearningActivityID);

            if (l_userLearningActivity != null)
            {
                var listAssetID = ViewModel.ActivityAssetList.Select(x => x.LearningActivityAssetID).ToList();
                // History is reloaded for exactly the IDs of the current asset list, so counts and
                // finished flags match what the grid shows.
                ViewModel.SetActivityAssetHistoryList(LearningActivityAssetViewHistory.GetItemByUserLearningActivityIDAndLearningActivityAssetIDList(ViewModel.ManagedUserLearningActivity.UserLearningActivityID, listAssetID));

                UpdateCountSegment();

                // Runs after the history reload so it works on fresh view history, and before
                // LoadDocumentList, which uses that history for the button state.
                ViewModel.MarkTextAssetAsComplete();

                LoadDocumentList();
            }
            else
            {
                DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.ProgressReset, LanguageManager.LocalizedInstruction.ProgressHasBeenReset, LanguageManager.LocalizedButton.OK, () =>
                    {
                        NavigationUtility.NavigateToActivityCourseCatalogScreen(ViewModel.UserToDisplay, true);
                    });
            }
        }

        private void HandleScheduledDataSyncCompleted(object sender, EventArgs e)
        { 
            // Sync completion can arrive off the UI thread, so the refresh is marshalled to the
            // main thread before touching views.
            Utility.InvokeOnMainThread(() =>
            {
                RefreshView();
            });
            
        }

        private void UpdateCountSegment()
        {
            // Skips the "All" segment and the segment that is checked; each other segment shows
            // its count and is enabled only when that count is above zero.
            for (int i = 0; i < m_document_SegmentControl.NumberOfSegments; i++)
            {
                var countData = 0;

                if (ViewModel.FilterDocumentButtonSegmentedDataList[i].ButtonAction != ActivityDocumentListViewModel.DocumentActionType.All &&
                    m_document_SegmentControl.IndexOfChild(FindViewById(m_document_SegmentControl.CheckedRadioButtonId)) != i)
                {
                    if (ViewModel.FilterDocumentButtonSegmentedDataList[i].ButtonAction == ActivityDocumentListViewModel.DocumentActionType.New)
                    {
                        // For example, three unviewed assets label the segment "New (3)" and
                        // enable it; zero shows the bare title and disables it. Action types other
                        // than New always count zero and are disabled.
                        countData = ViewModel.UnviewedAssetList.Count();
                    }


                    if (countData > 0)
                    {
                        m_document_SegmentControl.SegmentButtonList[i].Text = ViewModel.FilterDocumentButtonSegmentedDataList[i].TitleButton + " (" + countData.ToString() + ")";
                        m_document_SegmentControl.SegmentButtonList[i].Enabled = true;
                    }
                    else
                    {
                        m_document_SegmentControl.SegmentButtonList[i].Text = ViewModel.FilterDocumentButtonSegmentedDataList[i].TitleButton;
                        m_document_SegmentControl.SegmentButtonList[i].Enabled = false;
                    }
                }
            }

            m_document_SegmentControl.Invalidate();

        }

        private void LoadDocumentList()
        {
            // The adapter normally exists from OnCreate and only gets new view history and cell
            // size; it is built here when OnCreate skipped setup.
            if (m_documentGridAdapter != null)
            {
                m_documentGridAdapter.UpdateViewHistoryData(ViewModel.ActivityAssetHistoryList, m_coverHeight, m_coverWidth);
            }
            else
            {
                m_documentGridAdapter = new DocumentGridAdapter(this, ViewModel.ActivityMainAssetList, ViewModel.ActivityAssetHistoryList, ViewModel.ManagedUserLearningActivity, m_coverHeight, m_coverWidth);
                m_documentGridView.Adapter = m_documentGridAdapter;
            }

            // The current part is LearningContent or BonusContent depending on the content type;
            // it is the starting point for finding the next accessible part.
            var l_nextActivityPart = LearningActivity.ActivityPart.LearningContent;
            if (ViewModel.LearningContentType == ActivityDocumentListViewModel.ContentType.LearningContent)
            {
                l_nextActivityPart = LearningActivity.ActivityPart.LearningContent;
            }
            else
            {
                l_nextActivityPart = LearningActivity.ActivityPart.BonusContent;
            }

            var l_activityPartDetailListData = new ActivityPartDetailListData(ViewModel.LearningActivityToDisplay, l_nextActivityPart, null);
            var l_NextAccessiblePartDetailListData = ActivityPartDetailListData.GetNextAccessiblePartDetailData(ViewModel.LearningActivityToDisplay, ViewModel.ManagedUserLearningActivity, l_activityPartDetailListData);

            var l_hasNextAccessiblePart = false;
            if (l_NextAccessiblePartDetailListData != null)
            {
                // A next part only counts if it is a different part type, accessible and not yet
                // complete; otherwise no proceed button is offered.
                if (l_NextAccessiblePartDetailListData.PartType != l_activityPartDetailListData.PartType)
                {
                    l_hasNextAccessiblePart = l_NextAccessiblePartDetailListData.IsAccessible && !(l_NextAccessiblePartDetailListData.IsComplete);
                }
            }

			var _completedAssetIDList = ViewModel.ActivityAssetHistoryList.Where(x => x.HasFinished == true).Select(x => x.LearningActivityAssetID).ToList();
            // Mandatory count is the number of main assets that cannot be skipped and have no
            // finished history entry. For example, four assets with one skippable and two of the
            // rest finished leave one mandatory, which keeps mark-as-completed hidden.
            var _mandatoryCount = ViewModel.ActivityMainAssetList.Where(x => x.AllowSkipping == false && !_completedAssetIDList.Contains(x.LearningActivityAssetID)).Count();

            // Learning content outside a document repository never shows the proceed button;
            // mark-as-completed depends on whether the screen shows the whole activity, one module
            // or one section.
            if (ViewModel.LearningContentType == ActivityDocumentListViewModel.ContentType.LearningContent && ViewModel.LearningActivityToDisplay.LearningActivityTypeID != Constant.LearningActivityType.DocumentRepository)
            {
                m_proceedToNextSectionBtn.Visibility = ViewStates.Gone;
                m_markAsCompletedBtn.Visibility = ViewStates.Gone;

                if (ViewModel.CurrentStateActivityDocument == ActivityDocumentListViewModel.CurrentState.Activity)
                {
                    // At activity level the user must not have completed the activity yet, must
                    // have no mandatory assets left, and every module must be complete.
                    if (ViewModel.ManagedUserLearningActivity.LearningCompletionTime == null && _mandatoryCount == 0 && ViewModel.ManagedUserLearningActivity.CheckAllModuleIsComplete())
                    {
                        m_markAsCompletedBtn.Visibility = ViewStates.Visible;
                    }
                }
                else if (ViewModel.CurrentStateActivityDocument == ActivityDocumentListViewModel.CurrentState.Module)
                {
                    if (!ViewModel.UserLearningModule.IsCompleted && _mandatoryCount == 0)
                    {
                        m_markAsCompletedBtn.Visibility = ViewStates.Visible;
                    }
                }
                else if (ViewModel.CurrentStateActivityDocument == ActivityDocumentListViewModel.CurrentState.ModuleSection)
                {
                    // The section record may be null, in which case the button stays hidden.
                    if (ViewModel.UserLearningModuleSection != null)
                    {
                        if (!ViewModel.UserLearningModuleSection.IsCompleted && _mandatoryCount == 0)
                        {
                            m_markAsCompletedBtn.Visibility = ViewStates.Visible;
                        }
                    }
                }
            }
            else
            {
                // Bonus content and document repositories only offer the proceed button, labelled
                // with the next part's name.
                if (l_hasNextAccessiblePart)
                {
                    m_proceedToNextSectionBtn.Visibility = ViewStates.Visible;
                    m_proceedToNextSectionBtn.SetText(LanguageManager.LocalizedInstruction.ProceedToNextSection(l_NextAccessiblePartDetailListData.PartName), Android.Widget.TextView.BufferType.Normal);
                }
                else
                {
                    m_proceedToNextSectionBtn.Visibility = ViewStates.Gone;
                    m_markAsCompletedBtn.Visibility = ViewStates.Gone;
                }
            }

            // The container is hidden when neither button is visible, so no empty button bar takes
            // up space.
            if (m_proceedToNextSectionBtn.Visibility != ViewStates.Visible && m_markAsCompletedBtn.Visibility != ViewStates.Visible)
            {
                m_buttonContainer.Visibility = ViewStates.Gone;
            }
            else
            {
                m_buttonContainer.Visibility = ViewStates.Visible;
            }
        }

        private void HandleAssetClicked(object sender, AdapterView.ItemClickEventArgs e)
		{
            // Clicks are only acted on while this activity is the current one.
            if (AppDelegateBase.CurrentActivity == this)
            {
                // Position is resolved through the adapter, so it maps to whichever list, all or
                // unviewed, the grid is showing.
                LearningActivityAsset learningActivityAsset = m_documentGridAdapter.Item(e.Position);

                this.ViewModel.ActivityDocumentListItemClicked(learningActivityAsset, ViewModel.ManagedUserLearningActivity);
            }
		}

        public override void OnBackPressed()
		{
            base.OnBackPressed();
		}

        

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			// Delete is offered only for a single-section activity without credits for a manual
			// request, at least 1 MB downloaded and no parent module.
			if (ViewModel.SectionCount == 1 && !ViewModel.ManagedUserLearningActivity.HasCreditsForManualRequest && ViewModel.ActivityDownloadedSizeInMB >= 1 && !ViewModel.ParentHasModule)
            {
                menu.Add(0, m_deleteMenuId, 0, LanguageManager.LocalizedWord.Delete)
                    .SetIcon(MelviTec.DroidXCore.Resource.Drawable.icon_delete).SetShowAsAction(ShowAsAction.Always);
            }

            m_menu = menu;
			return base.OnCreateOptionsMenu(menu);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			// The toolbar's up arrow, enabled in OnCreate, behaves like the back button.
			if (item.ItemId == Android.Resource.Id.Home)
			{
				OnBackPressed();
				return true;
			}
			else if (item.ItemId == m_deleteMenuId)
			{
                // Only asks for confirmation through the view model; no assets are deleted at this
                // point.
                ViewModel.DeleteLocalAssetsConfirmation();
				return true;
			}
			return base.OnOptionsItemSelected(item);
		}


		#endregion

		#region Support Fxns

        

        /// <summary>
        /// Width of one cell: display width minus 5 dp padding on each side and one interspacing
        /// per column gap, split evenly across columns. For example, 1600 px, 10 px padding, 20 px
        /// spacing and 3 columns give (1600 - 20 - 40) / 3 = 513.
        /// </summary>
        private int GetWidthColum()
        {
            Console.WriteLine("m_columnCount: " + m_columnCount.ToString());

            // Reduce the height of the cell if it has a text asset
            if (ViewModel.HasTextAsset)
            {
                // With a text asset only 70% of the width is used; the column count is then always
                // one, so no gaps are subtracted.
                return (int)((0.7f * m_currentDisplayWidthInPixels) - (2 * AndroidUtility.ConvertDpToPixels(this, 5)) - ((m_columnCount - 1) * m_minimumInterspacing)) / m_columnCount;
            }
            else
            {
                return (int)(m_currentDisplayWidthInPixels - (2 * AndroidUtility.ConvertDpToPixels(this, 5)) - ((m_columnCount - 1) * m_minimumInterspacing)) / m_columnCount;
            }
        }

        /// <summary>
        /// The manifest declares orientation and screen size changes as handled here, so the
        /// activity is kept and the grid is resized in place instead of being recreated.
        /// </summary>
        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            m_documentGridView.SetNumColumns(m_columnCount);
            m_coverWidth = GetWidthColum();
            m_coverHeight = (m_coverWidth * 2) / 3;
            // Pushes the new cover size into the existing adapter so visible cells redraw at the
            // new dimensions.
            m_documentGridAdapter.UpdateCellSize(m_coverWidth, m_coverHeight);
        }

        #endregion

    }
}
