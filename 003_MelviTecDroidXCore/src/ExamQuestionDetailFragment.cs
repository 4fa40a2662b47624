/*
 * Builds and runs the exam question screen inside an Android fragment: a toolbar, an optional
 * countdown row, a ViewPager of questions and a submit banner, all stacked in code in a vertical
 * LinearLayout. The host activity must implement IExamQuestionDetailFragmentActivity. OnAttach
 * stores it, and every read of the view model goes through it, so view-model work only makes sense
 * between OnAttach and OnDetach. OnCreateView wires view-model events (remaining exam time, submit
 * banner) and pager events to handlers. It then calls DisplayCurrentQuestionInScrollView, which
 * either swaps in a no-question label or moves the pager to the current index and rebuilds the
 * toolbar tool buttons. Toolbar menu clicks open notes or feedback modals in a shared overlay,
 * toggle the bookmark or change the text size.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using AndroidX.ViewPager.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using AndroidX.AppCompat.Widget;
using MelviTec.Constant;
using MelviTec.ViewModel;
using static MelviTec.ViewModel.ExamQuestionDetailViewModel;
using static MelviTec.ViewModel.ExamQuestionListViewModel;
using static Android.Views.View;
using Android.Graphics.Drawables;
using Android.Graphics;
using AndroidX.ConstraintLayout.Widget;

namespace MelviTec.DroidXCore
{
    public partial class ExamQuestionDetailFragment : Fragment
    {
        /// <summary>
        /// Host activity, cast to its interface in OnAttach and cleared in OnDetach. The ViewModel
        /// property reads through it, so it must be non-null whenever the view model is used; the
        /// timer code checks it before touching views.
        /// </summary>
        private IExamQuestionDetailFragmentActivity m_activity;
        /// <summary>
        /// Tool buttons that LoadTopBarContent has put on the toolbar. An entry is added when its
        /// menu item is first created and removed when the exam turns that tool off.
        /// </summary>
        private List<ToolbarButton> m_toolbarButtonList;
        private SwipeQuestion_CoachOverlay m_SwipeQuestionCoachOverlay;

        private AndroidX.AppCompat.Widget.Toolbar toolbar;

        /// <summary>
        /// Page adapter built from the detail view model in OnCreateView, exposed through
        /// QuestionDetailAdapter and refreshed by ApplyFilterChange.
        /// </summary>
        private ExamQuestionDetailFragment.QuestionPagerAdapter m_pagerAdapter;

        /// <summary>
        /// Root view returned by OnCreateView. Its children from top to bottom are the inflated
        /// toolbar, the optional timer row, the pager (or the no-question label in its slot) and
        /// the submit banner.
        /// </summary>
        private LinearLayout layoutMainLayout;

        /// <summary>
        /// Stays null when the exam has no positive remaining time at view creation; the timer
        /// handler and ToggleExamTimerDisplayVisibility test it for that case.
        /// </summary>
        private RelativeLayout layoutTimerContainer;
        private ImageView ivRemainingTimeIcon;
        private TextView tvRemainingTime;

        private ImageView ivRemainingQuestionIcon;
        private TextView tvRemainingQuestion;

        private Drawable _drawableRemainingTimeIcon;
        private Drawable _drawableRemainingQuestionIcon;

        /// <summary>
        /// Resolved on every access through the host activity, so reading it while the fragment is
        /// detached throws a NullReferenceException.
        /// </summary>
        private ExamQuestionDetailViewModel ViewModel { get { return m_activity.DetailViewModel; } }

        private ViewPager vpQuestionPager;
        /// <summary>
        /// Created in OnCreateView, but attached to the layout, in the pager's slot, only while
        /// there is no current question.
        /// </summary>
        private TextView tvNoQuestionLabel;

        public const String FontFamily = "sans-serif";

        /// <summary>
        /// Bottom banner whose visibility follows ViewModel.DoShowSubmitBanner, both at creation
        /// and on each ShowSubmitBanner event.
        /// </summary>
        private RelativeLayout submitButtonLayout;
        private Button submitButton;

        public ExamQuestionDetailFragment.QuestionPagerAdapter QuestionDetailAdapter
        {
            get { return m_pagerAdapter; }
        }

        /// <summary>
        /// A single overlay reused for the feedback and notes modals; each click assigns a new
        /// OverlayIsland before showing it.
        /// </summary>
        private CustomOverlayView vwOverlayView;

        private NotificationIslandView vwTextSizeNotificationIsland;

        private NotificationIslandView vwBookmarkNotificationIsland;

        /// <summary>
        /// Set from the container's context near the end of OnCreateView.
        /// </summary>
        private Context m_context;

        private Question_CoachOverlay questionCoachOverlay;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override void OnResume()
        {
            base.OnResume();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Apart from the inflated toolbar, the whole screen is built in code; the root fills
            // its parent and stacks its children vertically on a light gray background.
            layoutMainLayout = new LinearLayout(Activity);
            layoutMainLayout.Orientation = Orientation.Vertical;

            layoutMainLayout.Id = View.GenerateViewId();
            layoutMainLayout.SetBackgroundColor(Color.Rgb(245, 245, 245));
            layoutMainLayout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            layoutMainLayout.Orientation = Orientation.Vertical;

            // Init toolbar
            inflater.Inflate(Resource.Layout.Toolbar, layoutMainLayout);
            // The inflate call above, given layoutMainLayout as root, attached the toolbar as the
            // layout's first child, which is why the lookup by id on the main layout finds it
            // here.
            toolbar = layoutMainLayout.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);

            toolbar.SetNavigationIcon(Resource.Drawable.abc_ic_ab_back_material);
            // A tap on the navigation icon closes the whole activity.
            toolbar.NavigationClick += (sender, e) =>
            {
                Activity.Finish();
            };

            // All toolbar menu clicks go to one handler that dispatches on the item id.
            toolbar.MenuItemClick += HandleToolbarMenuItemClick;

            // Null means the exam has no timer. A value of zero or less also skips the timer row
            // entirely, leaving layoutTimerContainer null and the time-change event unsubscribed.
            TimeSpan? remainingTime = ViewModel.BaseQuestionListModel.RemainingExamTime;

            if (remainingTime != null && remainingTime.Value.TotalSeconds > 0)
            {
                layoutTimerContainer = new RelativeLayout(Activity);
                layoutTimerContainer.SetBackgroundColor(Color.Rgb(225, 225, 225));
                layoutTimerContainer.SetPadding(AndroidUtility.ConvertDpToPixels(Activity, 10), AndroidUtility.ConvertDpToPixels(Activity, 10), AndroidUtility.ConvertDpToPixels(Activity, 10), AndroidUtility.ConvertDpToPixels(Activity, 10));
                // Weight 0 with wrap-content height keeps the timer row at its natural height,
                // while the pager's weight 1 takes the remaining space.
                var layoutTimerContainerLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                layoutTimerContainerLayoutParams.Weight = 0f;
                layoutTimerContainer.LayoutParameters = layoutTimerContainerLayoutParams;
                layoutMainLayout.AddView(layoutTimerContainer);

                tvRemainingTime = new TextView(Activity);
                tvRemainingTime.Id = View.GenerateViewId();
                var tvRemainingTimeLayoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
                // The time label is centered at the top and anchors the rest of the row: the clock
                // icon sits to its left aligned to its top, and the question count sits below it.
                tvRemainingTimeLayoutParams.AddRule(LayoutRules.AlignParentTop);
                tvRemainingTimeLayoutParams.AddRule(LayoutRules.CenterHorizontal);
                tvRemainingTime.LayoutParameters = tvRemainingTimeLayoutParams;
                layoutTimerContainer.AddView(tvRemainingTime);

                // Both row icons get the same blue through SrcIn, which keeps the drawable's shape
                // and replaces its colors.
                _drawableRemainingTimeIcon = Activity.Resources.GetDrawable(Resource.Drawable.icon_activitytype_ondemand, null);
                _drawableRemainingTimeIcon.SetColorFilter(AndroidUtility.ParseHexStringToColor("#5AADFF"), PorterDuff.Mode.SrcIn);
                ivRemainingTimeIcon = new ImageView(Activity);
                ivRemainingTimeIcon.Id = View.GenerateViewId();
                ivRemainingTimeIcon.SetImageDrawable(_drawableRemainingTimeIcon);
                var ivRemainingTimeIconLayoutParams = new RelativeLayout.LayoutParams(AndroidUtility.ConvertDpToPixels(Activity, 16), AndroidUtility.ConvertDpToPixels(Activity, 16));
                ivRemainingTimeIconLayoutParams.AddRule(LayoutRules.LeftOf, tvRemainingTime.Id);
                ivRemainingTimeIconLayoutParams.AddRule(LayoutRules.AlignTop, tvRemainingTime.Id);
                ivRemainingTimeIconLayoutParams.RightMargin = AndroidUtility.ConvertDpToPixels(Activity, 5);
                ivRemainingTimeIcon.LayoutParameters = ivRemainingTimeIconLayoutParams;
                layoutTimerContainer.AddView(ivRemainingTimeIcon);

                tvRemainingQuestion = new TextView(Activity);
                // Placeholder text until UpdateRemainingQuestionLabel fills in the count a few
                // lines below.
                tvRemainingQuestion.Text = "-";
                tvRemainingQuestion.Id = View.GenerateViewId();
                var tvRemainingQuestionLayoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
                tvRemainingQuestionLayoutParams.AddRule(LayoutRules.Below, tvRemainingTime.Id);
                tvRemainingQuestionLayoutParams.AddRule(LayoutRules.CenterHorizontal);
                tvRemainingQuestionLayoutParams.TopMargin = AndroidUtility.ConvertDpToPixels(Activity, 5);
                tvRemainingQuestion.LayoutParameters = tvRemainingQuestionLayoutParams;
                layoutTimerContainer.AddView(tvRemainingQuestion);

                _drawableRemainingQuestionIcon = Activity.Resources.GetDrawable(Resource.Drawable.icon_unpaid_exam, null);
                _drawableRemainingQuestionIcon.SetColorFilter(AndroidUtility.ParseHexStringToColor("#5AADFF"), PorterDuff.Mode.SrcIn);
                ivRemainingQuestionIcon = new ImageView(Activity);
                ivRemainingQuestionIcon.Id = View.GenerateViewId();
                ivRemainingQuestionIcon.SetImageDrawable(_drawableRemainingQuestionIcon);
                var ivRemainingQuestionIconLayoutParams = new RelativeLayout.LayoutParams(AndroidUtility.ConvertDpToPixels(Activity, 16), AndroidUtility.ConvertDpToPixels(Activity, 16));
                ivRemainingQuestionIconLayoutParams.AddRule(LayoutRules.LeftOf, tvRemainingQuestion.Id);
                ivRemainingQuestionIconLayoutParams.AddRule(LayoutRules.AlignTop, tvRemainingQuestion.Id);
                ivRemainingQuestionIconLayoutParams.RightMargin = AndroidUtility.ConvertDpToPixels(Activity, 5);
                ivRemainingQuestionIcon.LayoutParameters = ivRemainingQuestionIconLayoutParams;
                layoutTimerContainer.AddView(ivRemainingQuestionIcon);

                // Subscribed only when the timer row exists, so this handler is attached only
                // after the row has been built.
                ViewModel.BaseQuestionListModel.RemainingExamTimeChanged += BaseQuestionListModel_RemainingExamTime;

                UpdateRemainingQuestionLabel(remainingTime.Value);  // Set the initial value of the label
            }

            // The adapter raises answer selection and per-question submit events back to this
            // fragment.
            m_pagerAdapter = new ExamQuestionDetailFragment.QuestionPagerAdapter(m_activity.DetailViewModel);
            m_pagerAdapter.AnswerOptionSelected += HandleAnswerOptionSelected;
            m_pagerAdapter.SubmitAnswerButtonClicked += HandleSubmitAnswerButtonClicked;

            vpQuestionPager = new ViewPager(Activity);
            vpQuestionPager.Adapter = m_pagerAdapter;
            // Keeps one page on each side of the visible question created, so a swipe to a
            // neighbor shows a page that already exists.
            vpQuestionPager.OffscreenPageLimit = 1;

            // HandlePageScrolled is detached around the programmatic page changes in
            // ApplyFilterChange and DisplayCurrentQuestionInScrollView, so it does not see scrolls
            // caused by those calls.
            vpQuestionPager.PageScrolled += HandlePageScrolled;


            var vpQuestionPagerLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            // Weight 1 lets the pager fill the space left between the fixed-height rows above and
            // the submit banner below.
            vpQuestionPagerLayoutParams.Weight = 1f;
            vpQuestionPager.LayoutParameters = vpQuestionPagerLayoutParams;
            tvNoQuestionLabel = new TextView(Activity);
            tvNoQuestionLabel.Gravity = GravityFlags.Center;
            // Height 0 with weight 1 matches the pager's share, so when the label is swapped in it
            // fills the same area and centers its text there.
            tvNoQuestionLabel.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, 0, 1f);
            layoutMainLayout.AddView(vpQuestionPager);

            submitButtonLayout = new RelativeLayout(Activity);
            // Banner and button colors come from the view model as hex strings and are parsed to
            // Android colors.
            submitButtonLayout.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.GrayColor));

            var submitButtonLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            submitButtonLayoutParams.Weight = 0f;
            submitButtonLayout.LayoutParameters = submitButtonLayoutParams;

            layoutMainLayout.AddView(submitButtonLayout);

            submitButton = new Button(Activity);
            submitButton.Text = LanguageManager.LocalizedWord.Submit;
            submitButton.SetPadding(AndroidUtility.ConvertDpToPixels(Activity, 35), 0, AndroidUtility.ConvertDpToPixels(Activity, 35), 0);
            submitButton.SetBackgroundDrawable(Activity.Resources.GetDrawable(Resource.Drawable.background_submit_button, null));
            submitButton.SetTextColor(AndroidUtility.ParseHexStringToColor(ViewModel.BlueColor));
            submitButton.TextAlignment = TextAlignment.Center;
            // The height is fixed at 36 dp and the width wraps the content. The 35 dp side padding
            // set above widens the button around its text, and CenterInParent centers it in the
            // banner.
            var submitButtonChildLayoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, AndroidUtility.ConvertDpToPixels(Activity, 36));
            submitButtonChildLayoutParams.AddRule(LayoutRules.CenterInParent);
            submitButtonChildLayoutParams.SetMargins(AndroidUtility.ConvertDpToPixels(Activity, 10), AndroidUtility.ConvertDpToPixels(Activity, 10), AndroidUtility.ConvertDpToPixels(Activity, 10), AndroidUtility.ConvertDpToPixels(Activity, 10));
            submitButton.LayoutParameters = submitButtonChildLayoutParams;

            submitButtonLayout.AddView(submitButton);

            // Sets the initial state; ShowSubmitBanner repeats the same check whenever the view
            // model raises that event.
            if (ViewModel.DoShowSubmitBanner)
            {
                submitButtonLayout.Visibility = ViewStates.Visible;
            }
            else
            {
                submitButtonLayout.Visibility = ViewStates.Gone;
            }

            ViewModel.ShowSubmitBanner += ShowSubmitBanner;

            submitButton.Click += SubmitButton_Click;

            // Created once and reused. It is not added to layoutMainLayout here; ShowOverlay is
            // given the Activity each time a modal opens.
            vwOverlayView = new CustomOverlayView(Activity);


            // Runs after every child exists, because it may swap the pager for tvNoQuestionLabel
            // and it rebuilds the toolbar menu items.
            DisplayCurrentQuestionInScrollView();
            m_context = container.Context;


            // enable question tutorial
            ShowQuestionTutorial();


            return layoutMainLayout;
        }

        /// <summary>
        /// Showing requires the timer row to exist, otherwise an exception is thrown. The
        /// visibility changes only when the row's parent state matches: it is made visible only
        /// while it has no parent and hidden only while it has one. The timer handler calls this
        /// with false once the remaining time goes negative; the row was added to layoutMainLayout,
        /// so it becomes Gone.
        /// </summary>
        private void ToggleExamTimerDisplayVisibility(bool isVisible)
        {
            if (layoutTimerContainer == null && isVisible)
            {
                throw new Exception("Cannot toggle on Exam Timer display before it is initialized");
            }

            if (isVisible && layoutTimerContainer.Parent == null)
            {
                layoutTimerContainer.Visibility = ViewStates.Visible;
            }
            else if (!isVisible && layoutTimerContainer.Parent != null)
            {
                layoutTimerContainer.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Refreshes both timer row labels and does nothing once the fragment is detached, since
        /// ViewModel needs m_activity. It relies on the timer row having been built, because
        /// tvRemainingTime and tvRemainingQuestion are only created with it.
        /// </summary>
        private void UpdateRemainingQuestionLabel(TimeSpan examTimeRemaining)
        {
            if (m_activity != null)
            {
                // The list model formats the time text; this method only places it.
                tvRemainingTime.Text = ViewModel.BaseQuestionListModel.GetRemainingExamTimeDisplay(examTimeRemaining);

                // Under five minutes the time turns red: 4 min 30 s gives TotalMinutes 4.5 and
                // turns red, while exactly 5:00 gives 5 and leaves the color as it is.
                if (examTimeRemaining.TotalMinutes < 5)
                {
                    tvRemainingTime.SetTextColor(Color.Red);
                }

                // Only questions still Unanswered count as remaining. For example, 3 such
                // questions give QuestionsRemaining("3"), 1 gives the singular text, and 0 gives
                // AllQuestionsAnswered.
                var questionCount = ViewModel.BaseQuestionListModel.QuestionItemList.Where(x => x.QuestionItemStatus == QuestionListItem.QuestionListItemStatus.Unanswered).Count();

                if (questionCount > 1)
                {
                    tvRemainingQuestion.Text = LanguageManager.LocalizedWord.QuestionsRemaining(questionCount.ToString());
                }
                else if (questionCount == 1)
                {
                    tvRemainingQuestion.Text = LanguageManager.LocalizedWord.OneQuestionRemaining;
                }
                else
                {
                    tvRemainingQuestion.Text = LanguageManager.LocalizedWord.AllQuestionsAnswered;
                }
            }
        }

        /// <summary>
        /// Views may only be touched on the UI thread, so the update is marshaled there.
        /// Non-negative times, zero included, refresh the labels, and a negative time hides the
        /// timer row instead. The outer check skips everything when no row was built or the
        /// fragment is detached, and UpdateRemainingQuestionLabel checks m_activity again in case a
        /// detach happens before the posted work runs.
        /// </summary>
        private void BaseQuestionListModel_RemainingExamTime(object sender, RemainingExamTimeChangedEventArgs e)
        {
            if (layoutTimerContainer != null && m_activity != null)
            {
                Utility.InvokeOnMainThread(() =>
                {
                    if (e.RemainingExamTime.TotalSeconds >= 0)
                    {
                        UpdateRemainingQuestionLabel(e.RemainingExamTime);
                    }
                    else
                    {
                        ToggleExamTimerDisplayVisibility(false);
                    }
                });
            }
        }


        /// <summary>
        /// The fragment only forwards the click; the submission itself is left to the view model.
        /// </summary>
        private void SubmitButton_Click(object sender, EventArgs e)
        {
            ViewModel.SubmitExam();
        }

        /// <summary>
        /// Raised by the view model. It re-reads DoShowSubmitBanner rather than taking a value from
        /// the event arguments.
        /// </summary>
        private void ShowSubmitBanner(object sender, EventArgs e)
        {
            if (ViewModel.DoShowSubmitBanner)
            {
                submitButtonLayout.Visibility = ViewStates.Visible;
            }
            else
            {
                submitButtonLayout.Visibility = ViewStates.Gone;
            }
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
        }

        /// <summary>
        /// The host must implement IExamQuestionDetailFragmentActivity or attaching throws. This
        /// overload and the Activity overload below run the same check, so whichever attach path
        /// the platform takes sets m_activity.
        /// </summary>
        public override void OnAttach(Context context)
        {
            base.OnAttach(context);
            if ((context is IExamQuestionDetailFragmentActivity))
            {
                // you can dynamically assign the context as the
                // listener by using "as" keyword
                m_activity = context as IExamQuestionDetailFragmentActivity;
            }
            else
            {
                throw new Exception("Activity must implement IExamQuestionDetailFragmentActivity!");
            }
        }

        public override void OnAttach(Activity activity)
        {
            base.OnAttach(activity);
            if ((activity is IExamQuestionDetailFragmentActivity))
            {
                // you can dynamically assign the context as the
                // listener by using "as" keyword
                m_activity = activity as IExamQuestionDetailFragmentActivity;
            }
            else
            {
                throw new Exception("Activity must implement IExamQuestionDetailFragmentActivity!");
            }
        }

        /// <summary>
        /// Clearing the host reference makes the m_activity checks in the timer code skip their
        /// work after detach; any other ViewModel access after this point throws.
        /// </summary>
        public override void OnDetach()
        {
            base.OnDetach();
            m_activity = null;
        }

        /// <summary>
        /// Smoothly scrolls one page forward from the view model's index; ViewPager clamps an index
        /// past the last page to the last page.
        /// </summary>
        private void GoToNextQuestion()
        {
            vpQuestionPager.SetCurrentItem(ViewModel.ViewIndex + 1, true);
        }

        /// <summary>
        /// The reverse of GoToNextQuestion; ViewPager clamps an index of -1 to the first page.
        /// </summary>
        private void GoToPreviousQuestion()
        {
            vpQuestionPager.SetCurrentItem(ViewModel.ViewIndex - 1, true);
        }

        /// <summary>
        /// Finds the visible page by its tag, built from the view model's index: index 2 looks for
        /// "QuestionDetail_2". If no page carries that tag yet, nothing is reloaded. A view with
        /// that tag that is not a QuestionDetailView would fail the cast.
        /// </summary>
        public void ReloadCurrentQuestion()
        {
            QuestionDetailView questionDetailView = (QuestionDetailView)vpQuestionPager.FindViewWithTag("QuestionDetail_" + m_activity.DetailViewModel.ViewIndex);

            if (questionDetailView != null)
            {
                questionDetailView.ReloadView();
            }
        }

        /// <summary>
        /// The order matters. First the view model aligns its selected question with the filtered
        /// list. Next the adapter is refreshed with page-scroll handling detached, so any scroll
        /// events raised during the refresh do not reach HandlePageScrolled. Last, the pager is
        /// moved to the new index.
        /// </summary>
        public void ApplyFilterChange()
        {
            ViewModel.SynchronizeSelectedQuestionWithQuestionList();
            vpQuestionPager.PageScrolled -= HandlePageScrolled;
            m_pagerAdapter.NotifyDataSetChanged();
            vpQuestionPager.PageScrolled += HandlePageScrolled;
            DisplayCurrentQuestionInScrollView();
        }

        /// <summary>
        /// Shows either the empty-state label or the pager. Each swap inserts the incoming view at
        /// the outgoing view's index and then removes the outgoing view, so the timer row above and
        /// the submit banner below keep their places. The Parent checks leave the layout unchanged
        /// on repeated calls.
        /// </summary>
        public virtual void DisplayCurrentQuestionInScrollView()
        {
            if (ViewModel.CurrentQuestionItem == null)
            {
                // there are no questions. Remove all of them and show a label saying there are no
                // questions available.
                if (tvNoQuestionLabel.Parent == null)
                {
                    // The index is read before RemoveView; in the other order IndexOfChild would
                    // return -1 and the label would be appended at the end instead.
                    layoutMainLayout.AddView(tvNoQuestionLabel, layoutMainLayout.IndexOfChild(vpQuestionPager));
                    layoutMainLayout.RemoveView(vpQuestionPager);
                }
            }
            else
            {
                // Remove the "No Question" label if it is on the parent.
                if (vpQuestionPager.Parent == null)
                {
                    layoutMainLayout.AddView(vpQuestionPager, layoutMainLayout.IndexOfChild(tvNoQuestionLabel));
                    layoutMainLayout.RemoveView(tvNoQuestionLabel);
                }
                // With a current question, the toolbar is refreshed first because it reads
                // CurrentQuestionItem. The pager then jumps to ViewIndex without animation while
                // scroll handling is off, and the page at that index is reloaded.
                LoadTopBarContent();
                vpQuestionPager.PageScrolled -= HandlePageScrolled;
                vpQuestionPager.SetCurrentItem(ViewModel.ViewIndex, false);
                ReloadCurrentQuestion();
                vpQuestionPager.PageScrolled += HandlePageScrolled;


            }

        }

        /// <summary>
        /// Sets the title, and for each of the four learner tools the exam enables, adds its menu
        /// item once (later calls find it by id) and refreshes its icon; a disabled tool has its
        /// item removed. The order argument places the items as text size (1), feedback (2), notes
        /// (3) and bookmark (4), lower values first. Every icon is tinted the same blue with SrcIn.
        /// </summary>
        private void LoadTopBarContent()
        {

            toolbar.Title = ViewModel.CurrentQuestionDisplayTitle;
            if (m_toolbarButtonList == null)
            {
                m_toolbarButtonList = new List<ToolbarButton>();
            }
            else
            {
                m_toolbarButtonList.Clear();
            }

            // Only a value of true enables the tool; the same holds for the three tool checks
            // below.
            if (ViewModel.Exam.PresentLearnerTool_Bookmark == true)
            {
                var bookmarkTopBarIcon = toolbar.Menu.FindItem(m_bookmarkButtonItemId);

                if (bookmarkTopBarIcon == null)
                {
                    bookmarkTopBarIcon = toolbar.Menu.Add(0, m_bookmarkButtonItemId, 4, LanguageManager.LocalizedWord.Bookmark);
                    bookmarkTopBarIcon.SetShowAsAction(ShowAsAction.Always);
                    if (!m_toolbarButtonList.Contains(ToolbarButton.bookmarkButton))
                    {
                        m_toolbarButtonList.Add(ToolbarButton.bookmarkButton);
                    }
                }

                Drawable bookmarkIcon = null;
                // The solid icon appears only when IsBookmarked is true and the outline icon
                // otherwise, so the icon shows the bookmark state as of this call.
                if (ViewModel.CurrentQuestionItem.UserQuestion.IsBookmarked == true)
                {
                    bookmarkIcon = Activity.GetDrawable(Resource.Drawable.baricon_bookmark_solid);
                }
                else
                {
                    bookmarkIcon = Activity.GetDrawable(Resource.Drawable.baricon_bookmark_outline);
                }
                bookmarkIcon.SetColorFilter(AndroidUtility.ParseHexStringToColor("#0088FF"), PorterDuff.Mode.SrcIn);
                bookmarkTopBarIcon.SetIcon(bookmarkIcon);
            }
            else
            {
                toolbar.Menu.RemoveItem(m_bookmarkButtonItemId);
                if (m_toolbarButtonList.Contains(ToolbarButton.bookmarkButton))
                {
                    m_toolbarButtonList.Remove(ToolbarButton.bookmarkButton);
                }
            }

            if (ViewModel.Exam.PresentLearnerTool_NoteTaking == true)
            {
                var notesTopBarIcon = toolbar.Menu.FindItem(m_questionNotesButtonItemId);

                if (notesTopBarIcon == null)
                {
                    notesTopBarIcon = toolbar.Menu.Add(0, m_questionNotesButtonItemId, 3, LanguageManager.LocalizedWord.Note);
                    notesTopBarIcon.SetShowAsAction(ShowAsAction.Always);
                    if (!m_toolbarButtonList.Contains(ToolbarButton.questionNotesButton))
                    {
                        m_toolbarButtonList.Add(ToolbarButton.questionNotesButton);
                    }
                }

                Drawable notesIcon = null;

                // Null, empty or whitespace-only notes all count as no notes and show the empty
                // icon.
                if (!String.IsNullOrWhiteSpace(ViewModel.CurrentQuestionItem.UserQuestion.UserNotes))
                {
                    notesIcon = Activity.GetDrawable(Resource.Drawable.baricon_questionnotes_filled);
                }
                else
                {
                    notesIcon = Activity.GetDrawable(Resource.Drawable.baricon_questionnotes_empty);
                }
                notesIcon.SetColorFilter(AndroidUtility.ParseHexStringToColor("#0088FF"), PorterDuff.Mode.SrcIn);
                notesTopBarIcon.SetIcon(notesIcon);
            }
            else
            {
                toolbar.Menu.RemoveItem(m_questionNotesButtonItemId);
                if (m_toolbarButtonList.Contains(ToolbarButton.questionNotesButton))
                {
                    m_toolbarButtonList.Remove(ToolbarButton.questionNotesButton);
                }
            }

            if (ViewModel.Exam.PresentLearnerTool_Comment == true)
            {
                var feedbackTopBarIcon = toolbar.Menu.FindItem(m_feedbackButtonItemId);

                if (feedbackTopBarIcon == null)
                {
                    feedbackTopBarIcon = toolbar.Menu.Add(0, m_feedbackButtonItemId, 2, LanguageManager.LocalizedWord.Feedback);
                    feedbackTopBarIcon.SetShowAsAction(ShowAsAction.Always);
                    if (!m_toolbarButtonList.Contains(ToolbarButton.feedbackButton))
                    {
                        m_toolbarButtonList.Add(ToolbarButton.feedbackButton);
                    }
                }

                Drawable feedbackIcon = null;

                // The feedback icon is the same whatever the question's state.
                feedbackIcon = Activity.GetDrawable(Resource.Drawable.baricon_feedback);

                feedbackIcon.SetColorFilter(AndroidUtility.ParseHexStringToColor("#0088FF"), PorterDuff.Mode.SrcIn);
                feedbackTopBarIcon.SetIcon(feedbackIcon);
            }
            else
            {
                toolbar.Menu.RemoveItem(m_feedbackButtonItemId);
                if (m_toolbarButtonList.Contains(ToolbarButton.feedbackButton))
                {
                    m_toolbarButtonList.Remove(ToolbarButton.feedbackButton);
                }
            }

            if (ViewModel.Exam.PresentLearnerTool_FontResize == true)
            {
                var textSizeTopBarIcon = toolbar.Menu.FindItem(m_textSizeButtonItemId);

                if (textSizeTopBarIcon == null)
                {
                    textSizeTopBarIcon = toolbar.Menu.Add(0, m_textSizeButtonItemId, 1, LanguageManager.LocalizedWord.ToggleTextSize);
                    textSizeTopBarIcon.SetShowAsAction(ShowAsAction.Always);
                    if (!m_toolbarButtonList.Contains(ToolbarButton.textSizeButton))
                    {
                        m_toolbarButtonList.Add(ToolbarButton.textSizeButton);
                    }
                }

                Drawable textSizeButtonIcon = null;

                // Any TextSizePreference other than Larger or Largest, the normal size included,
                // falls to the default case.
                switch (AppSettings.TextSizePreference)
                {
                    default:
                        textSizeButtonIcon = Activity.GetDrawable(Resource.Drawable.baricon_textsize_normal);
                        break;
                    case MelviTec.Constant.AppSettings.TextSize.Larger:
                        textSizeButtonIcon = Activity.GetDrawable(Resource.Drawable.baricon_textsize_larger);
                        break;
                    case MelviTec.Constant.AppSettings.TextSize.Largest:
                        textSizeButtonIcon = Activity.GetDrawable(Resource.Drawable.baricon_textsize_largest);
                        break;
                }

                textSizeButtonIcon.SetColorFilter(AndroidUtility.ParseHexStringToColor("#0088FF"), PorterDuff.Mode.SrcIn);
                textSizeTopBarIcon.SetIcon(textSizeButtonIcon);
            }
            else
            {
                toolbar.Menu.RemoveItem(m_textSizeButtonItemId);
                if (m_toolbarButtonList.Contains(ToolbarButton.textSizeButton))
                {
                    m_toolbarButtonList.Remove(ToolbarButton.textSizeButton);
                }
            }
        }

        /// <summary>
        /// Dispatches on the item id; ids that match none of the four tool buttons are ignored.
        /// </summary>
        private void HandleToolbarMenuItemClick(object sender, AndroidX.AppCompat.Widget.Toolbar.MenuItemClickEventArgs e)
        {
            if (e.Item.ItemId == m_textSizeButtonItemId)
            {
                ToggleQuestionTextSize();
            }
            else if (e.Item.ItemId == m_feedbackButtonItemId)
            {
                // The feedback modal is keyed by the current question's id and the exam user's id,
                // and is sized at 300 by 400 dp, centered in the overlay. Its Done button only
                // dismisses the overlay.
                QuestionFeedbackModalView questionFeedbackView = new QuestionFeedbackModalView(Activity, ViewModel.CurrentQuestionItem.Question.QuestionID, ViewModel.UserExam.UserID);

                var activityLayoutParams = new FrameLayout.LayoutParams(
                    AndroidUtility.ConvertDpToPixels(Activity, 300),
                    AndroidUtility.ConvertDpToPixels(Activity, 400));

                activityLayoutParams.Gravity = GravityFlags.Center;
                questionFeedbackView.LayoutParameters = activityLayoutParams;

                questionFeedbackView.DoneButtonClicked += (sender1, e1) =>
                {
                    vwOverlayView.DismissOverlay();
                };

                vwOverlayView.OverlayIsland = questionFeedbackView;
                vwOverlayView.ShowOverlay(Activity, true, null);
            }
            else if (e.Item.ItemId == m_questionNotesButtonItemId)
            {
                // The notes modal works on the current UserQuestion; it is 300 dp wide, with its
                // height wrapped to its content.
                QuestionNotesModalView questionNotesView = new QuestionNotesModalView(Activity, ViewModel.CurrentQuestionItem.UserQuestion);

                var activityLayoutParams = new FrameLayout.LayoutParams(
                    AndroidUtility.ConvertDpToPixels(Activity, 300),
                    ViewGroup.LayoutParams.WrapContent);

                activityLayoutParams.Gravity = GravityFlags.Center;
                questionNotesView.LayoutParameters = activityLayoutParams;

                // On Done, the toolbar is reloaded first so the notes icon switches between filled
                // and empty. Then the overlay closes and the host is told the question changed.
                questionNotesView.DoneButtonClicked += (sender1, e1) =>
                {
                    LoadTopBarContent();
                    vwOverlayView.DismissOverlay();
                    m_activity.HandleQuestionUpdated(this, EventArgs.Empty);
                };

                vwOverlayView.OverlayIsland = questionNotesView;
                vwOverlayView.ShowOverlay(Activity, true, null);
            }
            else if (e.Item.ItemId == m_bookmarkButtonItemId)
            {
                ToggleBookmark();
            }
        }

    }
}
