/*
 * Shows an exam's questions as a selectable list under a toolbar, and passes row taps, filter
 * choices and delete or retake commands to a view model that it gets from the host activity. The
 * host must implement the nested activity interface. OnAttach stores the host, and OnCreateView,
 * OnResume and every handler read its ListViewModel, so the fragment has to be attached before its
 * view is built. A nested adapter reads rows directly from the view model's QuestionItemList and
 * paints each one into a nested ConstraintLayout row view that is built in code. While resumed,
 * the fragment listens for the view model's reload request. A filter panel is created on first use
 * and shown in an overlay; when a filter is applied, it flows back into the view model, the list,
 * the selection, the filter icon and the host.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.RecyclerView.Widget;
using MelviTec.BusinessModel;
using MelviTec.Constant;
using MelviTec.ViewModel;
using static MelviTec.ViewModel.ExamQuestionListViewModel;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace MelviTec.DroidXCore
{
    public class ExamQuestionListFragment : Android.App.Fragment
    {
        /// <summary>
        /// Stays true until the first OnResume completes. Later resumes take the refresh branch
        /// there, which repaints rows and rebinds the adapter. The first resume skips that branch
        /// because OnCreateView has just attached a fresh adapter.
        /// </summary>
        bool m_isFirstLoad = true;
        /// <summary>
        /// Can be set before any view exists. OnCreateView reads it after the toolbar is inflated,
        /// so a value set early still takes effect.
        /// </summary>
        bool m_doDisplayUpNavigationButton = true;

        /// <summary>
        /// Set in OnAttach and cleared in OnDetach. Nearly every method reaches the view model
        /// through this reference, so any of them called while the fragment is detached throws
        /// NullReferenceException.
        /// </summary>
        private ExamQuestionListFragment.IExamQuestionListFragmentActivity m_activity;
        /// <summary>
        /// Created again in each OnCreateView and wraps the view model returned by the host at that
        /// moment.
        /// </summary>
        private ExamQuestionListAdapter m_adapter;

        Toolbar toolbar;
        /// <summary>
        /// LoadToolbarButtons reassigns these references each time it rebuilds the menu, and
        /// HandleToolbarMenuItemClick matches the clicked item against them by reference. A button
        /// left out of the current menu keeps whatever reference it had before.
        /// </summary>
        IMenuItem m_filterButton;
        IMenuItem m_deleteButton;
        IMenuItem m_retakeButton;
        LinearLayout layoutMain;

        ListView lvQuestionList;

        /// <summary>
        /// Created once per view in OnCreateView. It hosts the filter panel while that panel is
        /// open.
        /// </summary>
        CustomOverlayView vwOverlayView;
        /// <summary>
        /// Built on the first filter click and reused for every later click, so its view model and
        /// event subscription are created only once per fragment view.
        /// </summary>
        ExamQuestionListFilterModalView vwFilterView;

        /// <summary>
        /// The setter pushes the change to the toolbar right away once the toolbar exists. Before
        /// OnCreateView the toolbar is null, so only the flag is stored.
        /// </summary>
        public bool DoDisplayUpNavigationButton
        {
            get => m_doDisplayUpNavigationButton;
            set
            {
                m_doDisplayUpNavigationButton = value;
                UpdateToolbarNavigationButton(m_doDisplayUpNavigationButton);
                
            }
        }

        /// <summary>
        /// Raised with the sender and arguments of the toolbar's navigation click. It fires only
        /// while the back arrow is shown, because the click handler is detached when the arrow is
        /// hidden.
        /// </summary>
        public event EventHandler UpNavigationButtonClicked;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        /// <summary>
        /// Builds the whole view in code: a vertical LinearLayout with the inflated toolbar on top
        /// and a ListView below that fills the rest. It needs m_activity, so OnAttach must already
        /// have run.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The adapter keeps the view model reference and copies nothing, so later changes to
            // the question list appear after NotifyDataSetChanged.
            m_adapter = new ExamQuestionListAdapter(m_activity.ListViewModel);

            layoutMain = new LinearLayout(Activity);
            layoutMain.Orientation = Orientation.Vertical;
            // Passing layoutMain as the root attaches the inflated toolbar to it, so the
            // FindViewById on layoutMain below can find it.
            inflater.Inflate(Resource.Layout.Toolbar, layoutMain);

            toolbar = layoutMain.FindViewById<Toolbar>(Resource.Id.toolbar);
            toolbar.Title = LanguageManager.LocalizedWord.Questions;
            toolbar.MenuItemClick += HandleToolbarMenuItemClick;

            // The toolbar now exists, so this applies the stored flag, including a value set
            // through the property before the view was created.
            UpdateToolbarNavigationButton(m_doDisplayUpNavigationButton);

            lvQuestionList = new ListView(Activity);
            lvQuestionList.Adapter = m_adapter;
            // Single-choice mode lets SetSelection mark exactly one row as checked.
            lvQuestionList.ChoiceMode = ChoiceMode.Single;
            lvQuestionList.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            lvQuestionList.DividerHeight = 1;
            // On a tap, SetSelection runs first and stores the index in the view model. The host
            // is then told the position and the UserQuestion at that same index in
            // QuestionItemList, so by the time the host reacts, the view model already holds the
            // new selection.
            lvQuestionList.ItemClick += (sender, e) =>
            {
                SetSelection(e.Position);
                m_activity.OnQuestionSelected(this, new ExamQuestionSelectedEventArgs(e.Position, m_activity.ListViewModel.QuestionItemList[e.Position].UserQuestion));
            };

            layoutMain.AddView(lvQuestionList);

            // Created here but shown only from the filter button handler, with the filter panel as
            // its content.
            vwOverlayView = new CustomOverlayView(Activity);

            return layoutMain;
        }

        /// <summary>
        /// Clears the menu and adds items back based on the view model's three Do-show flags.
        /// Because of the clear, calling it again from OnResume or a reload request never
        /// duplicates items. ShowAsAction.IfRoom places each item on the bar when there is space
        /// and in the overflow menu otherwise.
        /// </summary>
        public void LoadToolbarButtons()
        {
            toolbar.Menu.Clear();
            if (m_activity.ListViewModel.DoShowFilterQuestionBtn)
            {
                m_filterButton = toolbar.Menu.Add(LanguageManager.LocalizedWord.Filter);
                m_filterButton.SetShowAsAction(ShowAsAction.IfRoom);
                // The filter icon depends on the active filter, so it is set through
                // UpdateFilterIcon. That method reads m_filterButton, which is assigned two lines
                // above.
                UpdateFilterIcon();
            }
            if (m_activity.ListViewModel.DoShowQuizRetakeButton)
            {
                m_retakeButton = toolbar.Menu.Add(LanguageManager.LocalizedWord.Retake);
                var icon = Activity.GetDrawable(Resource.Drawable.baricon_replay);
                // SrcIn keeps the drawable's alpha shape and replaces its colours with the tint,
                // giving the same blue as the filter icon.
                icon.SetColorFilter(AndroidUtility.ParseHexStringToColor("#0088FF"), PorterDuff.Mode.SrcIn);
                m_retakeButton.SetIcon(icon);
                m_retakeButton.SetShowAsAction(ShowAsAction.IfRoom);
            }
            if (m_activity.ListViewModel.DoShowQuizDeleteButton)
            {
                m_deleteButton = toolbar.Menu.Add(LanguageManager.LocalizedWord.Delete);
                m_deleteButton.SetIcon(Resource.Drawable.icon_delete);
                m_deleteButton.SetShowAsAction(ShowAsAction.IfRoom);
            }
        }

        /// <summary>
        /// Applies the stored SelectedIndex once the view hierarchy exists, so a selection that was
        /// already in the view model is shown the first time the list appears.
        /// </summary>
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            SetSelection(m_activity.ListViewModel.SelectedIndex);
        }

        /// <summary>
        /// Both overloads store the host as the interface or throw, so a host that does not
        /// implement the interface fails at attach time rather than later. Either overload may run
        /// depending on the platform version; both store the same host.
        /// </summary>
        public override void OnAttach(Activity activity)
        {
            base.OnAttach(activity);

            if (activity is ExamQuestionListFragment.IExamQuestionListFragmentActivity)
            {
                m_activity = activity as ExamQuestionListFragment.IExamQuestionListFragmentActivity;
                return;
            }

            throw new Exception("Activity must implement IExamQuestionListFragmentActivity!");
        }

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);

            if (context is ExamQuestionListFragment.IExamQuestionListFragmentActivity)
            {
                m_activity = context as ExamQuestionListFragment.IExamQuestionListFragmentActivity;
                return;
            }

            throw new Exception("Activity must implement IExamQuestionListFragmentActivity!");
        }

        /// <summary>
        /// Clears the host reference. From here until the next attach, any method that reaches
        /// ListViewModel throws.
        /// </summary>
        public override void OnDetach()
        {
            base.OnDetach();
            m_activity = null;
        }
        public override void OnStart()
        {
            base.OnStart();
        }
        /// <summary>
        /// Every resume reapplies the stored selection, subscribes to reload requests and rebuilds
        /// the toolbar. Resumes after the first also repaint visible rows and rebind the adapter,
        /// so changes made to the view model while the fragment was away are shown.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            if (!m_isFirstLoad)
            {
                // UpdateItemDisplay repaints the row views already on screen. NotifyDataSetChanged
                // then makes the list read the count and rows again in case the item list itself
                // changed.
                UpdateItemDisplay();
                m_adapter.NotifyDataSetChanged();
            }

            SetSelection(m_activity.ListViewModel.SelectedIndex);
            // Cleared only after the selection has been applied, so only later resumes enter the
            // refresh branch above.
            m_isFirstLoad = false;

            // Removed before it is added, so repeated resumes keep one subscription. The removal
            // in OnDestroy keeps the view model from calling back into a destroyed fragment.
            m_activity.ListViewModel.ViewReloadRequested -= ViewReloadRequested;
            m_activity.ListViewModel.ViewReloadRequested += ViewReloadRequested;
            
            // Rebuilt on each resume because the view model's button flags may have changed while
            // the fragment was away.
            LoadToolbarButtons();
        }

        /// <summary>
        /// Exam time tracking is stopped here, on destroy, and not on pause or stop. It therefore
        /// keeps running while the fragment is paused or stopped. m_activity is still set at this
        /// point because OnDestroy runs before OnDetach in the fragment lifecycle.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();

            m_activity.ListViewModel.StopExamTimeTracking();

            // Removes the subscription that OnResume adds, so the view model no longer holds a
            // reference to this fragment through the event.
            m_activity.ListViewModel.ViewReloadRequested -= ViewReloadRequested;
        }

        /// <summary>
        /// Detaching the click handler first means repeated toggles leave at most one subscription.
        /// When the arrow is hidden, both the icon and the handler are gone. If the toolbar does
        /// not exist yet, nothing happens and OnCreateView applies the flag later.
        /// </summary>
        private void UpdateToolbarNavigationButton(bool showNavButton)
        {
            if (toolbar != null)
            {
                toolbar.NavigationClick -= HandleNavigationButtonClick;

                if (showNavButton)
                {
                    this.toolbar.SetNavigationIcon(Resource.Drawable.abc_ic_ab_back_material);
                    this.toolbar.NavigationClick += HandleNavigationButtonClick;
                }
                else
                {
                    this.toolbar.NavigationIcon = null;
                }
            }
            
        }

        /// <summary>
        /// Passes the click to subscribers of UpNavigationButtonClicked. With no subscribers, the
        /// click is ignored.
        /// </summary>
        void HandleNavigationButtonClick(object sender, EventArgs e)
        {
            if (UpNavigationButtonClicked != null)
                UpNavigationButtonClicked(sender, e);
        }

        /// <summary>
        /// Requires m_filterButton to be set, so it only works after LoadToolbarButtons has added
        /// the filter item. The chosen drawable is tinted blue with SrcIn before it is set on the
        /// item.
        /// </summary>
        public void UpdateFilterIcon()
        {
            // The outline icon means no filter is active. The solid icon means some filter other
            // than AllQuestions is applied.
            Drawable icon = null;

            if (m_activity.ListViewModel.QuestionListFilter == QuestionListFilterType.AllQuestions)
            {
                icon = Activity.GetDrawable(Resource.Drawable.baricon_filter_outline);
            } 
            else
            {
                icon = Activity.GetDrawable(Resource.Drawable.baricon_filter_solid);
            }
            icon.SetColorFilter(AndroidUtility.ParseHexStringToColor("#0088FF"), PorterDuff.Mode.SrcIn);
            m_filterButton.SetIcon(icon);
        }

        /// <summary>
        /// Repaints row views already on screen without waiting for the adapter to rebuild them.
        /// ListView children cover only the visible rows, so a list position maps to child index
        /// position minus FirstVisiblePosition. For example, with rows 5 to 12 visible, position 7
        /// is child 2. With no position given, every visible row is repainted.
        /// </summary>
        public void UpdateItemDisplay(int? position = null)
        {
            int firstVisiblePos = lvQuestionList.FirstVisiblePosition;
            int lastVisiblePos = lvQuestionList.LastVisiblePosition;

            if (position == null)
            {
                for (int i = firstVisiblePos; i <= lastVisiblePos; i++)
                {
                    int childIndex = i - firstVisiblePos;
                    var item = lvQuestionList.GetChildAt(childIndex) as QuestionListItemView;

                    m_adapter.UpdateView(item, m_adapter[i]);
                }
            }
            else
            {
                // A position outside the visible range is skipped. Its row is painted by GetView
                // when it scrolls into view.
                if (position.Value >= firstVisiblePos && position.Value <= lastVisiblePos)
                {
                    int childIndex = position.Value - firstVisiblePos;
                    var item = lvQuestionList.GetChildAt(childIndex) as QuestionListItemView;
                    m_adapter.UpdateView(item, m_adapter[position.Value]);
                }
            }
        }

        /// <summary>
        /// Always stores the index in the view model. Only on non-phone layouts does it also check
        /// the row and scroll to it; on phones the list is left with no checked row. It uses
        /// lvQuestionList, so the view must already exist.
        /// </summary>
        public void SetSelection(int position)
        {
            m_activity.ListViewModel.SelectedIndex = position;
            // Clears any earlier check before marking the new row, so on phones nothing stays
            // highlighted after the index changes.
            lvQuestionList.ClearChoices();

            if (Utility.GetUserInterfaceIdiomIsPhone() == false)
            {
                lvQuestionList.SetItemChecked(position, true);
                lvQuestionList.SmoothScrollToPosition(position);
            }
        }

        /// <summary>
        /// Works out which button was tapped by comparing the clicked item with the stored menu
        /// item references.
        /// </summary>
        void HandleToolbarMenuItemClick(object sender, Toolbar.MenuItemClickEventArgs e)
        {
            if (e.Item == m_filterButton)
            {
                // Reuse path: the existing panel reloads its contents and is shown again. Its view
                // model keeps the QuestionFilterApplied subscription made on first creation, so
                // the handler is never attached twice.
                if (vwFilterView != null)
                {
                    vwFilterView.ReloadFilterView();
                } 
                else
                {
                    // The panel's view model gets the exam and the current category filter.
                    // AllQuestions is passed as its starting filter type.
                    var token = new ExamQuestionListFilterViewModel(m_activity.ListViewModel.UserExam, m_activity.ListViewModel.CategoryFilter, QuestionListFilterType.AllQuestions);
                    token.QuestionFilterApplied += HandleQuestionFilterApplied;
                    vwFilterView = new ExamQuestionListFilterModalView(Activity, token);
                    // The panel is a fixed 300 by 400 dp, converted to pixels for the screen's
                    // density, and centred within its frame parent.
                    FrameLayout.LayoutParams layoutParams = new FrameLayout.LayoutParams(AndroidUtility.ConvertDpToPixels(Activity, 300), AndroidUtility.ConvertDpToPixels(Activity, 400));
                    layoutParams.Gravity = GravityFlags.Center;
                    vwFilterView.LayoutParameters = layoutParams;
                }
                // Both the new and the reused path end here, showing the panel as the overlay's
                // island. HandleQuestionFilterApplied dismisses the overlay after a filter is
                // applied.
                vwOverlayView.OverlayIsland = vwFilterView;
                vwOverlayView.ShowOverlay(Activity, true, null);
                
            }
            else if (e.Item == m_deleteButton)
            {
                // The view model carries out the delete and the retake. This handler does not
                // refresh the list itself; a refresh comes through ViewReloadRequested if the view
                // model raises it.
                m_activity.ListViewModel.DeleteQuiz();
            }
            else if (e.Item == m_retakeButton)
            {
                m_activity.ListViewModel.RetakeQuiz();
            }
        }

        /// <summary>
        /// Runs only between OnResume and OnDestroy, when the fragment is subscribed. It rebinds
        /// the list data and also rebuilds the toolbar, because the view model's button flags may
        /// have changed along with the data.
        /// </summary>
        void ViewReloadRequested(object sender, EventArgs e)
        {
            this.m_adapter.NotifyDataSetChanged();
            LoadToolbarButtons();
        }

        /// <summary>
        /// The order matters. The view model applies the filter first, so the adapter's count and
        /// rows, the selected index and the filter icon all read the new state. The host is told
        /// only after that, and the overlay is closed last.
        /// </summary>
        void HandleQuestionFilterApplied(object sender, ExamQuestionListFilterViewModel.QuestionFilterChangedEventArgs e)
        {
            m_activity.ListViewModel.ApplyQuestionListFilter(e.SelectedFilter);
            this.m_adapter.NotifyDataSetChanged();
            SetSelection(m_activity.ListViewModel.SelectedIndex);
            UpdateFilterIcon();
            m_activity.HandleQuestionFilterApplied(this, e);

            vwOverlayView.DismissOverlay();
        }

        /// <summary>
        /// Carries the tapped list position and the UserQuestion that QuestionItemList held at that
        /// position when the row was tapped.
        /// </summary>
        public class ExamQuestionSelectedEventArgs : EventArgs
        {
            public int Position { get; set; }
            public UserQuestion UserQuestion { get; set; }

            public ExamQuestionSelectedEventArgs(int pos, UserQuestion userQuestion)
            {
                Position = pos;
                UserQuestion = userQuestion;
            }
        }


        /// <summary>
        /// The host activity must implement this; OnAttach throws otherwise. ViewReloadRequested is
        /// added and removed through ListViewModel, so the removal only takes effect if the
        /// property returns the same instance on each call.
        /// </summary>
        public interface IExamQuestionListFragmentActivity
        {
            void OnQuestionSelected(object sender, ExamQuestionSelectedEventArgs e);
            void HandleQuestionFilterApplied(object sender, ExamQuestionListFilterViewModel.QuestionFilterChangedEventArgs e);
            ExamQuestionListViewModel ListViewModel { get; }
        }

        /// <summary>
        /// Count and the indexer read QuestionItemList directly from the view model. After the list
        /// changes, NotifyDataSetChanged is needed before the ListView sees the new rows.
        /// </summary>
        class ExamQuestionListAdapter : BaseAdapter<QuestionListItem>
        {
            /// <summary>
            /// Tinted drawables are created the first time a row needs them and then shared by
            /// every row this adapter paints. Each one is mutated before tinting so that its colour
            /// filter does not carry over to other users of the same resource.
            /// </summary>
            private Drawable m_bookmarkBlueDrawable;
            private Drawable m_bookmarkGrayDrawable;

            private Drawable m_userNotesBlueDrawable;
            private Drawable m_userNotesGrayDrawable;

            private Drawable m_chevronRightBlueDrawable;
            private Drawable m_chevronRightGrayDrawable;

            private ExamQuestionListViewModel m_viewModel;

            public ExamQuestionListAdapter(ExamQuestionListViewModel viewModel)
            {
                m_viewModel = viewModel;
            }

            public override QuestionListItem this[int position] => m_viewModel.QuestionItemList[position];

            public override int Count => m_viewModel.QuestionItemList.Count;

            public override long GetItemId(int position)
            {
                // The id is simply the position, so it identifies a row only as long as the list
                // order does not change.
                return position;
            }

            /// <summary>
            /// Reuses the recycled row view the ListView passes in, or builds a new
            /// QuestionListItemView when there is none. In both cases UpdateView resets all of the
            /// row's content from the item at this position.
            /// </summary>
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                if (convertView == null)
                {
                    convertView = new QuestionListItemView(parent.Context);
                    convertView.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                }

                convertView.SetBackgroundColor(Color.White);

                var dataSource = m_viewModel.QuestionItemList[position];
                var view = convertView as QuestionListItemView;

                UpdateView(view, dataSource);

                return convertView;
            }

            /// <summary>
            /// Paints one row from its item: the background from IsSelected, the answer-status
            /// icon, the title, the bookmark and note icons, and the series link icons. Every
            /// branch sets visibility explicitly because a recycled view still carries the previous
            /// row's state. An enum value that is not handled throws an exception.
            /// </summary>
            public void UpdateView(QuestionListItemView view, QuestionListItem dataSource)
            {
                var currentQuestionItemView = view as QuestionListItemView;
                var currentQuestionItem = dataSource;

                // Selected rows get a light grey background and all other rows are transparent.
                currentQuestionItemView.Selected = dataSource.IsSelected;
                if (currentQuestionItemView.Selected)
                {
                    currentQuestionItemView.SetBackgroundColor(AndroidUtility.ParseHexStringToColor("#E9E9E9"));
                }
                else
                {
                    currentQuestionItemView.SetBackgroundColor(Color.Transparent);
                }

                switch (currentQuestionItem.QuestionItemStatus)
                {
                    // Every status except Answered shows an icon. Answered makes the icon
                    // Invisible rather than Gone, so it still takes up its 24 dp slot and the
                    // title stays in the same place.
                    case QuestionListItem.QuestionListItemStatus.LockedByTimeRelease:
                        currentQuestionItemView.AnswerStatusImageView.Visibility = ViewStates.Visible;
                        currentQuestionItemView.AnswerStatusImageView.SetImageResource(Resource.Drawable.icon_lock);
                        break;
                    case QuestionListItem.QuestionListItemStatus.LockedByIsNotScored:
                        currentQuestionItemView.AnswerStatusImageView.Visibility = ViewStates.Visible;
                        currentQuestionItemView.AnswerStatusImageView.SetImageResource(Resource.Drawable.icon_restricted);
                        break;
                    case QuestionListItem.QuestionListItemStatus.Unanswered:
                        currentQuestionItemView.AnswerStatusImageView.Visibility = ViewStates.Visible;
                        currentQuestionItemView.AnswerStatusImageView.SetImageResource(Resource.Drawable.icon_questionmark);
                        break;
                    case QuestionListItem.QuestionListItemStatus.Answered:
                        currentQuestionItemView.AnswerStatusImageView.Visibility = ViewStates.Invisible;
                        break;
                    case QuestionListItem.QuestionListItemStatus.Correct:
                        currentQuestionItemView.AnswerStatusImageView.Visibility = ViewStates.Visible;
                        currentQuestionItemView.AnswerStatusImageView.SetImageResource(Resource.Drawable.icon_yes);
                        break;
                    case QuestionListItem.QuestionListItemStatus.Incorrect:
                        currentQuestionItemView.AnswerStatusImageView.Visibility = ViewStates.Visible;
                        currentQuestionItemView.AnswerStatusImageView.SetImageResource(Resource.Drawable.icon_no);
                        break;
                    case QuestionListItem.QuestionListItemStatus.QuestionTimeOut:
                        currentQuestionItemView.AnswerStatusImageView.Visibility = ViewStates.Visible;
                        // The time-out icon is loaded and mutated on every bind, unlike the cached
                        // drawables, so its red tint applies only to this copy.
                        var d = view.Resources.GetDrawable(Resource.Drawable.icon_activitytype_ondemand, null).Mutate();
                        d.SetColorFilter(AndroidUtility.ParseHexStringToColor("#A90004"), PorterDuff.Mode.SrcIn);
                        currentQuestionItemView.AnswerStatusImageView.SetImageDrawable(d);
                        break;
                    default:
                        throw new Exception("Unrecognized Question Status");
                }

                currentQuestionItemView.QuestionTitleTextView.Text = currentQuestionItem.Title;

                switch (currentQuestionItem.QuestionBookmarkStatus)
                {
                    // Bookmarked shows a blue icon, NotBookmarked a light grey one, and
                    // FeatureDisabled hides it with Gone, which removes the slot from the layout.
                    case QuestionListItem.QuestionListBookmarkStatus.Bookmarked:
                        currentQuestionItemView.BookmarkStatusImageView.Visibility = ViewStates.Visible;
                        if (m_bookmarkBlueDrawable == null)
                        {
                            m_bookmarkBlueDrawable = view.Context.GetDrawable(Resource.Drawable.baricon_bookmark_solid).Mutate();
                            m_bookmarkBlueDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#0088FF"), PorterDuff.Mode.SrcIn);
                        }
                        currentQuestionItemView.BookmarkStatusImageView.SetImageDrawable(m_bookmarkBlueDrawable);
                        break;
                    case QuestionListItem.QuestionListBookmarkStatus.NotBookmarked:
                        currentQuestionItemView.BookmarkStatusImageView.Visibility = ViewStates.Visible;
                        if (m_bookmarkGrayDrawable == null)
                        {
                            m_bookmarkGrayDrawable = view.Context.GetDrawable(Resource.Drawable.baricon_bookmark_solid).Mutate();
                            m_bookmarkGrayDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#d0d0d0"), PorterDuff.Mode.SrcIn);
                        }
                        currentQuestionItemView.BookmarkStatusImageView.SetImageDrawable(m_bookmarkGrayDrawable);
                        break;
                    case QuestionListItem.QuestionListBookmarkStatus.FeatureDisabled:
                        currentQuestionItemView.BookmarkStatusImageView.Visibility = ViewStates.Gone;
                        break;
                    default:
                        throw new Exception("Unrecognized Question Bookmark Status");
                }

                switch (currentQuestionItem.QuestionNoteStatus)
                {
                    // Follows the same pattern as the bookmark icon, using the cached blue and
                    // grey note drawables.
                    case QuestionListItem.QuestionListQuestionNoteStatus.HasQuestionNotes:
                        currentQuestionItemView.UserNotesImageView.Visibility = ViewStates.Visible;
                        if (m_userNotesBlueDrawable == null)
                        {
                            m_userNotesBlueDrawable = view.Context.GetDrawable(Resource.Drawable.baricon_questionnotes_filled).Mutate();
                            m_userNotesBlueDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#0088FF"), PorterDuff.Mode.SrcIn);
                        }
                        currentQuestionItemView.UserNotesImageView.SetImageDrawable(m_userNotesBlueDrawable);
                        break;
                    case QuestionListItem.QuestionListQuestionNoteStatus.NoQuestionNotes:
                        currentQuestionItemView.UserNotesImageView.Visibility = ViewStates.Visible;
                        if (m_userNotesGrayDrawable == null)
                        {
                            m_userNotesGrayDrawable = view.Context.GetDrawable(Resource.Drawable.baricon_questionnotes_filled).Mutate();
                            m_userNotesGrayDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#d0d0d0"), PorterDuff.Mode.SrcIn);
                        }
                        currentQuestionItemView.UserNotesImageView.SetImageDrawable(m_userNotesGrayDrawable);
                        break;
                    case QuestionListItem.QuestionListQuestionNoteStatus.FeatureDisabled:
                        currentQuestionItemView.UserNotesImageView.Visibility = ViewStates.Gone;
                        break;
                    default:
                        throw new Exception("Unrecognized Question Note Status");
                }

                // The top link shows when the series has a question before this one, and the
                // bottom link when it has one after. For example, in a three-question series the
                // middle question shows both links and the first shows only the bottom one.
                // Questions outside any series show neither.
                if (currentQuestionItem.QuestionSeries != null)
                {
                    var hasNext = m_viewModel.CalculateHasNextQuestionInSeries(currentQuestionItem);
                    var hasPrevious = m_viewModel.CalculateHasPreviousQuestionInSeries(currentQuestionItem);

                    if (hasNext)
                    {
                        currentQuestionItemView.GroupLinkImageViewBottom.Visibility = ViewStates.Visible;
                        currentQuestionItemView.GroupLinkImageViewBottom.SetImageResource(Resource.Drawable.icon_grouplink);
                    } 
                    else
                    {
                        currentQuestionItemView.GroupLinkImageViewBottom.Visibility = ViewStates.Invisible;
                    }

                    if (hasPrevious)
                    {
                        currentQuestionItemView.GroupLinkImageViewTop.Visibility = ViewStates.Visible;
                        currentQuestionItemView.GroupLinkImageViewTop.SetImageResource(Resource.Drawable.icon_grouplink);
                    } 
                    else
                    {
                        currentQuestionItemView.GroupLinkImageViewTop.Visibility = ViewStates.Invisible;
                    }
                } 
                else
                {
                    currentQuestionItemView.GroupLinkImageViewTop.Visibility = ViewStates.Invisible;
                    currentQuestionItemView.GroupLinkImageViewBottom.Visibility = ViewStates.Invisible;
                }
            }
        }

        /// <summary>
        /// Lays out one row in code with a ConstraintSet: the answer icon on the left, the title in
        /// the middle, and the notes icon then the bookmark icon on the right. Two 16 dp link icons
        /// are pinned to the top and bottom edges. All constraints go into one set that is applied
        /// after every child has been added.
        /// </summary>
        class QuestionListItemView : ConstraintLayout
        {
            ImageView m_answerStatusImageView;
            TextView m_questionTitleTextView;
            ImageView m_bookmarkStatusImageView;
            ImageView m_userNotesImageView;
            ImageView m_groupLinkImageViewTop;
            ImageView m_groupLinkImageViewBottom;
            
            public ImageView AnswerStatusImageView { get => m_answerStatusImageView; }
            public TextView QuestionTitleTextView { get => m_questionTitleTextView; }
            public ImageView BookmarkStatusImageView { get => m_bookmarkStatusImageView; }
            public ImageView UserNotesImageView { get => m_userNotesImageView; }
            public ImageView GroupLinkImageViewTop { get => m_groupLinkImageViewTop; }
            public ImageView GroupLinkImageViewBottom { get => m_groupLinkImageViewBottom; }

            public QuestionListItemView(Context context) : base(context)
            {
                // In the activated state the background is colour 161, 208, 255; otherwise it is
                // transparent.
                var sld = new StateListDrawable();
                var gray = new ColorDrawable(Color.Rgb(161, 208, 255));
                sld.AddState(new int[] { Android.Resource.Attribute.StateActivated }, gray);
                var transparent = new ColorDrawable(Color.Transparent);
                sld.AddState(new int[] { -Android.Resource.Attribute.StateActivated }, transparent);
                this.Background = sld;
                // Each view gets a generated id because ConstraintSet connects views by id. The
                // row's own id serves as the anchor for the edge constraints.
                this.Id = GenerateViewId();

                this.SetPadding(AndroidUtility.ConvertDpToPixels(this, 10), 0, AndroidUtility.ConvertDpToPixels(this, 10), 0);

                ConstraintSet constraints = new ConstraintSet();

                m_answerStatusImageView = new ImageView(context);
                m_answerStatusImageView.Id = GenerateViewId();
                m_answerStatusImageView.SetScaleType(ImageView.ScaleType.CenterCrop);
                m_answerStatusImageView.SetPadding(0, AndroidUtility.ConvertDpToPixels(this, 8), 0, AndroidUtility.ConvertDpToPixels(this, 8));
                // Created with zero size; the real size comes from the ConstraintSet, which sets
                // 24 by 24 dp below.
                var answerImageViewLayoutParams = new ConstraintLayout.LayoutParams(0, 0);
                answerImageViewLayoutParams.VerticalBias = 0.5F;
                answerImageViewLayoutParams.HorizontalWeight = 0;
                m_answerStatusImageView.LayoutParameters = answerImageViewLayoutParams;

                constraints.Connect(m_answerStatusImageView.Id, ConstraintSet.Left, this.Id, ConstraintSet.Left);
                constraints.Connect(m_answerStatusImageView.Id, ConstraintSet.Top, this.Id, ConstraintSet.Top);
                constraints.Connect(m_answerStatusImageView.Id, ConstraintSet.Bottom, this.Id, ConstraintSet.Bottom);

                constraints.ConstrainWidth(m_answerStatusImageView.Id, AndroidUtility.ConvertDpToPixels(this, 24));
                constraints.ConstrainHeight(m_answerStatusImageView.Id, AndroidUtility.ConvertDpToPixels(this, 24));

                this.AddView(m_answerStatusImageView);

                m_questionTitleTextView = new TextView(context);
                m_questionTitleTextView.Id = GenerateViewId();
                m_questionTitleTextView.SetTextColor(Color.Black);
                m_questionTitleTextView.SetPadding(0, AndroidUtility.ConvertDpToPixels(this, 8), 0, AndroidUtility.ConvertDpToPixels(this, 8));
                // The title has no fixed width. It takes the space left between the answer icon
                // and the notes icon once the neighbour constraints near the end are applied.
                var questionTitleTextViewLayoutParams = new ConstraintLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, 0);
                questionTitleTextViewLayoutParams.VerticalBias = 0.5F;
                questionTitleTextViewLayoutParams.HorizontalWeight = 1;
                m_questionTitleTextView.LayoutParameters = questionTitleTextViewLayoutParams;

                // Edge constraints here pin the title to the top and bottom of the row, and the
                // vertical bias of 0.5 centres it between them.
                constraints.ConstrainDefaultHeight(m_questionTitleTextView.Id, 1);
                constraints.Connect(m_questionTitleTextView.Id, ConstraintSet.Top, this.Id, ConstraintSet.Top);
                constraints.Connect(m_questionTitleTextView.Id, ConstraintSet.Bottom, this.Id, ConstraintSet.Bottom);

                this.AddView(m_questionTitleTextView);

                m_userNotesImageView = new ImageView(context);
                m_userNotesImageView.Id = GenerateViewId();
                m_userNotesImageView.SetScaleType(ImageView.ScaleType.FitCenter);
                var userNotesImageViewLayoutParams = new ConstraintLayout.LayoutParams(0, 0);
                userNotesImageViewLayoutParams.VerticalBias = 0.5F;
                userNotesImageViewLayoutParams.HorizontalWeight = 0;
                m_userNotesImageView.LayoutParameters = userNotesImageViewLayoutParams;

                constraints.ConstrainDefaultWidth(m_userNotesImageView.Id, 1);
                constraints.Connect(m_userNotesImageView.Id, ConstraintSet.Top, this.Id, ConstraintSet.Top);
                constraints.Connect(m_userNotesImageView.Id, ConstraintSet.Bottom, this.Id, ConstraintSet.Bottom);

                constraints.ConstrainWidth(m_userNotesImageView.Id, AndroidUtility.ConvertDpToPixels(this, 24));
                constraints.ConstrainHeight(m_userNotesImageView.Id, AndroidUtility.ConvertDpToPixels(this, 24));

                this.AddView(m_userNotesImageView);

                m_bookmarkStatusImageView = new ImageView(context);
                m_bookmarkStatusImageView.Id = GenerateViewId();
                m_bookmarkStatusImageView.SetScaleType(ImageView.ScaleType.FitCenter);
                m_answerStatusImageView.SetPadding(0, AndroidUtility.ConvertDpToPixels(this, 8), 0, AndroidUtility.ConvertDpToPixels(this, 8));
                var bookmarkStatusLayoutParams = new ConstraintLayout.LayoutParams(0, 0);
                bookmarkStatusLayoutParams.VerticalBias = 0.5F;
                bookmarkStatusLayoutParams.HorizontalWeight = 0;
                m_bookmarkStatusImageView.LayoutParameters = bookmarkStatusLayoutParams;

                constraints.ConstrainDefaultWidth(m_bookmarkStatusImageView.Id, 1);
                // The bookmark icon is the only child tied to the row's right edge, so it ends the
                // horizontal sequence that begins with the answer icon on the left.
                constraints.Connect(m_bookmarkStatusImageView.Id, ConstraintSet.Right, this.Id, ConstraintSet.Right);
                constraints.Connect(m_bookmarkStatusImageView.Id, ConstraintSet.Top, this.Id, ConstraintSet.Top);
                constraints.Connect(m_bookmarkStatusImageView.Id, ConstraintSet.Bottom, this.Id, ConstraintSet.Bottom);

                constraints.ConstrainWidth(m_bookmarkStatusImageView.Id, AndroidUtility.ConvertDpToPixels(this, 24));
                constraints.ConstrainHeight(m_bookmarkStatusImageView.Id, AndroidUtility.ConvertDpToPixels(this, 24));

                this.AddView(m_bookmarkStatusImageView);

                m_groupLinkImageViewTop = new ImageView(context);
                m_groupLinkImageViewTop.SetImageResource(Resource.Drawable.icon_grouplink);
                m_groupLinkImageViewTop.Id = GenerateViewId();
                m_groupLinkImageViewTop.SetScaleType(ImageView.ScaleType.FitCenter);
                m_groupLinkImageViewTop.SetPadding(0, -AndroidUtility.ConvertDpToPixels(this, 16), 0, 0);

                var groupLinkImageViewTopLayoutParams = new ConstraintLayout.LayoutParams(0, 0);
                groupLinkImageViewTopLayoutParams.VerticalBias = 0.5F;
                groupLinkImageViewTopLayoutParams.HorizontalWeight = 0;
                m_groupLinkImageViewTop.LayoutParameters = groupLinkImageViewTopLayoutParams;

                constraints.ConstrainDefaultWidth(m_groupLinkImageViewTop.Id, 1);
                constraints.Connect(m_groupLinkImageViewTop.Id, ConstraintSet.Top, this.Id, ConstraintSet.Top);

                constraints.ConstrainWidth(m_groupLinkImageViewTop.Id, AndroidUtility.ConvertDpToPixels(this, 16));
                constraints.ConstrainHeight(m_groupLinkImageViewTop.Id, AndroidUtility.ConvertDpToPixels(this, 16));

                this.AddView(m_groupLinkImageViewTop);

                m_groupLinkImageViewBottom = new ImageView(context);
                m_groupLinkImageViewBottom.SetImageResource(Resource.Drawable.icon_grouplink);
                m_groupLinkImageViewBottom.Id = GenerateViewId();
                m_groupLinkImageViewBottom.SetScaleType(ImageView.ScaleType.FitCenter);

                m_groupLinkImageViewBottom.SetPadding(0, 0, 0, -AndroidUtility.ConvertDpToPixels(this, 16));

                var groupLinkImageViewBottomLayoutParams = new ConstraintLayout.LayoutParams(0, 0);
                groupLinkImageViewBottomLayoutParams.VerticalBias = 0.5F;
                groupLinkImageViewBottomLayoutParams.HorizontalWeight = 0;
                m_groupLinkImageViewBottom.LayoutParameters = groupLinkImageViewBottomLayoutParams;

                constraints.ConstrainDefaultWidth(m_groupLinkImageViewBottom.Id, 1);
                constraints.Connect(m_groupLinkImageViewBottom.Id, ConstraintSet.Bottom, this.Id, ConstraintSet.Bottom);

                constraints.ConstrainWidth(m_groupLinkImageViewBottom.Id, AndroidUtility.ConvertDpToPixels(this, 16));
                constraints.ConstrainHeight(m_groupLinkImageViewBottom.Id, AndroidUtility.ConvertDpToPixels(this, 16));

                this.AddView(m_groupLinkImageViewBottom);

                // Neighbours are linked in both directions: the answer icon and title with 5 dp
                // margins, the title and notes icon with 5 dp, and the notes and bookmark icons
                // with 3 dp. Together with the left and right edge links, this forms a chain
                // across the row.
                constraints.Connect(m_answerStatusImageView.Id, ConstraintSet.Right, m_questionTitleTextView.Id, ConstraintSet.Left, AndroidUtility.ConvertDpToPixels(this, 5));
                constraints.Connect(m_questionTitleTextView.Id, ConstraintSet.Left, m_answerStatusImageView.Id, ConstraintSet.Right, AndroidUtility.ConvertDpToPixels(this, 5));
                constraints.Connect(m_questionTitleTextView.Id, ConstraintSet.Right, m_userNotesImageView.Id, ConstraintSet.Left, AndroidUtility.ConvertDpToPixels(this, 5));
                constraints.Connect(m_userNotesImageView.Id, ConstraintSet.Left, m_questionTitleTextView.Id, ConstraintSet.Right, AndroidUtility.ConvertDpToPixels(this, 5));
                constraints.Connect(m_userNotesImageView.Id, ConstraintSet.Right, m_bookmarkStatusImageView.Id, ConstraintSet.Left, AndroidUtility.ConvertDpToPixels(this, 3));
                constraints.Connect(m_bookmarkStatusImageView.Id, ConstraintSet.Left, m_userNotesImageView.Id, ConstraintSet.Right, AndroidUtility.ConvertDpToPixels(this,3));

                // Equal 5 dp links to the left and right of the parent centre both link icons
                // horizontally. Each is tied to only one vertical edge, so it sits at the top or
                // bottom of the row.
                constraints.Connect(m_groupLinkImageViewTop.Id, ConstraintSet.Left, ConstraintSet.ParentId, ConstraintSet.Left, AndroidUtility.ConvertDpToPixels(this, 5));
                constraints.Connect(m_groupLinkImageViewBottom.Id, ConstraintSet.Left, ConstraintSet.ParentId, ConstraintSet.Left, AndroidUtility.ConvertDpToPixels(this, 5));
                constraints.Connect(m_groupLinkImageViewTop.Id, ConstraintSet.Right, ConstraintSet.ParentId, ConstraintSet.Right, AndroidUtility.ConvertDpToPixels(this, 5));
                constraints.Connect(m_groupLinkImageViewBottom.Id, ConstraintSet.Right, ConstraintSet.ParentId, ConstraintSet.Right, AndroidUtility.ConvertDpToPixels(this, 5));

                // Applied last so that every id referenced in the set belongs to a child that has
                // already been added.
                constraints.ApplyTo(this);
            }
        }
    }
}
