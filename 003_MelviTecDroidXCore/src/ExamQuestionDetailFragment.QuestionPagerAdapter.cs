/*
 * Drives a ViewPager of exam question pages and connects it to the question detail view model and
 * the hosting activity. QuestionPagerAdapter builds one QuestionDetailView per page from the view
 * model, tags it by position and relays its answer-selected and submit-clicked events upward. The
 * fragment's handlers turn those events into SubmitSelectedUserAnswer calls, and the post-submit
 * action returned by the view model decides whether the pager advances, jumps to a question or
 * reloads the current one. Page scrolling updates the view model's ViewIndex, stops media on the
 * page being left and refreshes the top bar. Toolbar actions toggle text size or bookmark and show
 * a reusable notification island in the overlay, and small LinearLayout classes build the status
 * banner and lock views.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Webkit;
using Android.Widget;
using Android.Graphics.Drawables.Shapes;

using Java.Interop;
using System.Timers;
using Newtonsoft.Json;
using MelviTec.BusinessModel;
using MelviTec.ViewModel;
using AndroidX.ViewPager.Widget;
using Android.Print;

namespace MelviTec.DroidXCore
{
    public partial class ExamQuestionDetailFragment : Android.App.Fragment
    {
        #region Events

        /// <summary>
        /// Carries the pager index of the question now in view. It is sent to the activity's
        /// HandleViewedQuestionChanged both after a scroll settles on a new index and after a
        /// submit that jumps to a designated question.
        /// </summary>
        public class ViewedQuestionChangedEventArgs : EventArgs
        {
            public int QuestionIndex { get; set; }

            public ViewedQuestionChangedEventArgs(int questionIndex)
            {
                QuestionIndex = questionIndex;
            }
        }

        #endregion


        #region Adapters

        // A PagerAdapter for the question ViewPager (QuestionPagerAdapter)
        public class QuestionPagerAdapter : AndroidX.ViewPager.Widget.PagerAdapter
        {
            // The data we want to show in the ViewPager
            private MelviTec.ViewModel.ExamQuestionDetailViewModel m_viewModel;


            /// <summary>
            /// Raised with the adapter as sender. It wraps the page's selected option in the
            /// adapter's own args type, so listeners never handle QuestionDetailView's event types
            /// directly.
            /// </summary>
            public event EventHandler<AnswerOptionSelectedEventArgs> AnswerOptionSelected;
            /// <summary>
            /// Forwards the page's EventArgs unchanged, whichever page's submit button was tapped.
            /// </summary>
            public event EventHandler<EventArgs> SubmitAnswerButtonClicked;


            // Constructor
            public QuestionPagerAdapter(MelviTec.ViewModel.ExamQuestionDetailViewModel viewModel)
            {
                // The view model is kept by reference. Count and each page's content are read from
                // it when the ViewPager asks, so data changes appear once NotifyDataSetChanged
                // rebuilds the pages.
                m_viewModel = viewModel;
            }


            #region Derived Functions

            /// <summary>
            /// ViewPager uses this to bound valid positions. When QuestionCount is 0, no page is
            /// ever instantiated.
            /// </summary>
            public override int Count
            {
                get { return m_viewModel.QuestionCount; }
            }

            /// <summary>
            /// InstantiateItem returns the page view itself as the key object, so a reference
            /// comparison is enough to match a child view to its key.
            /// </summary>
            public override bool IsViewFromObject(View view, Java.Lang.Object @object)
            {
                if (view == @object)
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Builds the page from the view model item at position and subscribes the adapter's
            /// relay handlers. It tags the view with "QuestionDetail_" plus the position, so
            /// position 3 gets "QuestionDetail_3". StopCurrentQuestionMedia and SetAllMediaURL find
            /// pages by exactly this tag, so the format must stay in step with theirs.
            /// </summary>
            public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
            {
                QuestionDetailView tempDetailView = new QuestionDetailView(container.Context, m_viewModel.GetQuestionDetailItem(position));
                tempDetailView.AnswerOptionSelected += HandleAnswerOptionSelected;
                tempDetailView.SubmitAnswerButtonClicked += HandleSubmitAnswerButtonClicked;
                tempDetailView.Tag = "QuestionDetail_" + position.ToString();
                // The view must be added to the container here, and it is returned as the page's
                // key, which is what IsViewFromObject compares against.
                container.AddView(tempDetailView);
                return tempDetailView;
            }

            /// <summary>
            /// Expects the object to be the QuestionDetailView returned by InstantiateItem. It
            /// unsubscribes the same two handlers added there before removing the view, so a page
            /// the ViewPager discards no longer relays events through the adapter.
            /// </summary>
            public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
            {
                QuestionDetailView tempDetailView = @object as QuestionDetailView;
                tempDetailView.AnswerOptionSelected -= HandleAnswerOptionSelected;
                tempDetailView.SubmitAnswerButtonClicked -= HandleSubmitAnswerButtonClicked;

                container.RemoveView(tempDetailView);
            }

            /// <summary>
            /// Returning PositionNone for every object makes NotifyDataSetChanged (see
            /// RefreshInterface) destroy and re-create all live pages. Each page is therefore
            /// rebuilt from current view model data instead of being kept as is.
            /// </summary>
            public override int GetItemPosition(Java.Lang.Object @object)
            {
                return PositionNone;
            }

            #endregion


            #region Event Handlers

            /// <summary>
            /// Re-wraps the view's UserAnswerOptionDetail in the adapter's
            /// AnswerOptionSelectedEventArgs. Nothing is raised when there are no subscribers.
            /// </summary>
            private void HandleAnswerOptionSelected(object sender, QuestionDetailView.AnswerOptionSelectedEventArgs e)
            {
                if (AnswerOptionSelected != null)
                {
                    AnswerOptionSelected(this, new AnswerOptionSelectedEventArgs(e.SelectedUserAnswerOption));
                }
            }

            /// <summary>
            /// Passes the original EventArgs through, with the adapter instead of the page as
            /// sender.
            /// </summary>
            private void HandleSubmitAnswerButtonClicked(object sender, EventArgs e)
            {
                if (SubmitAnswerButtonClicked != null)
                {
                    SubmitAnswerButtonClicked(this, e);
                }
            }

            #endregion


            #region Events

            /// <summary>
            /// Payload for AnswerOptionSelected. The fragment reads
            /// SelectedUserAnswerOption.UserQuestionID from it and passes the option to the view
            /// model's SelectUserAnswer.
            /// </summary>
            public class AnswerOptionSelectedEventArgs : EventArgs
            {
                public MelviTec.BusinessModel.UserAnswerOptionDetail SelectedUserAnswerOption { get; set;}

                public AnswerOptionSelectedEventArgs(MelviTec.BusinessModel.UserAnswerOptionDetail selectedUserAsnwerOption)
                {
                    SelectedUserAnswerOption = selectedUserAsnwerOption;
                }
            }
            #endregion
        }

        #endregion


        #region It's show time!

        /// <summary>
        /// Toolbar item ids come from View.GenerateViewId when the fragment is constructed, so they
        /// are unique at run time and do not collide with resource ids.
        /// </summary>
        private int m_textSizeButtonItemId = Android.Views.View.GenerateViewId();
        private int m_questionNotesButtonItemId = Android.Views.View.GenerateViewId();
        private int m_bookmarkButtonItemId = Android.Views.View.GenerateViewId();
        private int m_feedbackButtonItemId = Android.Views.View.GenerateViewId();


        /// <summary>
        /// The view model toggles the size first, and the island then shows
        /// AppSettings.TextSizePreference, so it displays the value after the toggle. Only pages
        /// the pager currently holds are told to re-apply the size, and the top bar is reloaded
        /// last.
        /// </summary>
        private void ToggleQuestionTextSize()
        {
            // Toggle the text size
            m_activity.DetailViewModel.ToggleTextSize();

            // Create the text size island, if it hasn't already been created
            if (vwTextSizeNotificationIsland == null)
            {
                // Created once and reused on later toggles, where only the text is changed. It is
                // 125 dp wide, converted to pixels, and centred in the overlay.
                vwTextSizeNotificationIsland = new NotificationIslandView(Activity);
                vwTextSizeNotificationIsland.NotificationImageView.SetImageDrawable(Activity.GetDrawable(Resource.Drawable.baricon_textsize_largest));

                vwTextSizeNotificationIsland.NotificationTextView.SetTextColor(Color.Black);
                vwTextSizeNotificationIsland.NotificationTextView.SetTextSize(ComplexUnitType.Sp, 16);
                vwTextSizeNotificationIsland.LayoutParameters = new FrameLayout.LayoutParams(AndroidUtility.ConvertDpToPixels(Activity, 125), ViewGroup.LayoutParams.WrapContent)
                {
                    Gravity = GravityFlags.Center,
                };
            }
            
            // Update the text in the island to show the updated text size -- then display it
            vwTextSizeNotificationIsland.NotificationTextView.Text = AppSettings.TextSizePreference.ToString();

            // The same overlay is also used by the bookmark toggle with its own island, so the
            // island is assigned right before each ShowOverlay call.
            vwOverlayView.OverlayIsland = vwTextSizeNotificationIsland;
            vwOverlayView.ShowOverlay(Activity, false, 2000);


            // Visits the pager's current children, not every question; pages the ViewPager has not
            // built yet pick up the new size when InstantiateItem creates them. Every child up to
            // ChildCount is visited.
            for (int i = 0; i < vpQuestionPager.ChildCount; i++)
            {
                View temp = vpQuestionPager.GetChildAt(i);
                // The type test skips any pager child that is not a question page.
                if (temp is QuestionDetailView)
                {
                    ((QuestionDetailView)temp).HandleTextSizeUpdated();
                }
            }

            // Runs after the toggle so the top bar is rebuilt from the updated state.
            LoadTopBarContent();
        }

        #region ToolbarButtonClicks

        /// <summary>
        /// The order of steps matters. The view model persists the toggle first, then the activity
        /// is told the question changed, and only then is IsBookmarked read to pick the message. As
        /// a result the text matches the new state: toggling an unbookmarked question shows
        /// BookmarkAdded.
        /// </summary>
        private void ToggleBookmark()
        {
            // Update the database
            m_activity.DetailViewModel.ToggleBookmark();

            // Update the question viewpager
            m_activity.HandleQuestionUpdated(this, EventArgs.Empty);


            // Create the bookmark island, if it hasn't already been created
            if (vwBookmarkNotificationIsland == null)
            {
                // Create the bookmark island, hide the icon, and show the text
                vwBookmarkNotificationIsland = new NotificationIslandView(Activity);
                // Text-only island: the icon is hidden, and the width wraps the localized message.
                vwBookmarkNotificationIsland.NotificationImageView.Visibility = ViewStates.Gone;
                vwBookmarkNotificationIsland.NotificationTextView.SetTextColor(Color.Black);
                vwBookmarkNotificationIsland.NotificationTextView.SetTextSize(ComplexUnitType.Sp, 16);
                vwBookmarkNotificationIsland.LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
                {
                    Gravity = GravityFlags.Center,
                };

                // Only the left and right padding change, to 25 dp each; the top and bottom keep
                // the view's current values.
                vwBookmarkNotificationIsland.SetPadding(AndroidUtility.ConvertDpToPixels(Activity, 25), vwBookmarkNotificationIsland.PaddingTop, AndroidUtility.ConvertDpToPixels(Activity, 25), vwBookmarkNotificationIsland.PaddingBottom);
            }

            vwBookmarkNotificationIsland.NotificationTextView.Text = m_activity.DetailViewModel.CurrentQuestionItem.UserQuestion.IsBookmarked ? LanguageManager.LocalizedWord.BookmarkAdded : LanguageManager.LocalizedWord.BookmarkRemoved;
        
            vwOverlayView.OverlayIsland = vwBookmarkNotificationIsland;
            vwOverlayView.ShowOverlay(Activity, false, 2000);
            
            // Update the question bar
            LoadTopBarContent();
        }

        #endregion


        /// <summary>
        /// The view model decides what happens after a submit and returns the action. Each branch
        /// moves the pager its own way and then tells the activity the question was updated. Any
        /// other action value causes no navigation. isSubmitFromButtonSubmit is true only when
        /// called from the submit button handler; the automatic submit after a selection uses the
        /// default false.
        /// </summary>
        private void SubmitSelectedUserAnswer(bool isSubmitFromButtonSubmit = false)
        {
            ExamQuestionDetailViewModel.UserQuestionAnswerPostSubmitAction action = m_activity.DetailViewModel.SubmitSelectedUserAnswer(isSubmitFromButtonSubmit);
            if (action == ExamQuestionDetailViewModel.UserQuestionAnswerPostSubmitAction.AdvanceToNextQuestion)
            {
                // Go to the next question
                GoToNextQuestion();

                // Notify the activity that the current question has been updated
                m_activity.HandleQuestionUpdated(this, EventArgs.Empty);
            
            }
            else if (action == ExamQuestionDetailViewModel.UserQuestionAnswerPostSubmitAction.GoToDesignatedQuestion)
            {
                // The view model has already chosen the target question, and its ViewIndex is then
                // reported to the activity as the newly viewed question.
                DisplayCurrentQuestionInScrollView();

                // Let the Activity know that the current question has been updated
                m_activity.HandleQuestionUpdated(this, EventArgs.Empty);

                // And let the activity know the viewed question view changed in case it needs to make adjustments in the Test Taken Started mode -- SWIPE
                m_activity.HandleViewedQuestionChanged(this, new ViewedQuestionChangedEventArgs(m_activity.DetailViewModel.ViewIndex));
            }
            else if (action == ExamQuestionDetailViewModel.UserQuestionAnswerPostSubmitAction.ReloadCurrentQuestion)
            {
                // Stays on the same question and rebuilds it, then offers the swipe tutorial.
                ReloadCurrentQuestion();

                // Notify the activity that the current question has been updated
                m_activity.HandleQuestionUpdated(this, EventArgs.Empty);

                // Show the swipe tutorial if appropriate
                ShowSwipeTutorial();
            }

            // The remaining-time label is updated only when a value exists and is above zero. With
            // 90 seconds left it is refreshed; with null or 0 seconds it is left as it was.
            TimeSpan? timeRemaining = ViewModel.BaseQuestionListModel.RemainingExamTime;

            if (timeRemaining != null)
            {
                if (timeRemaining.Value.TotalSeconds > 0)
                {
                    UpdateRemainingQuestionLabel(timeRemaining.Value);
                }
            }
        }

        /// <summary>
        /// Constructs the toolbar coach overlay only when no Toolbar tutorial record exists for the
        /// logged-in user, and only in SelfAssessment mode or when the exam's ExamTypeID is 1. An
        /// overlay already held in questionCoachOverlay is kept, so it is built at most once per
        /// fragment.
        /// </summary>
        private void ShowQuestionTutorial()
        {
            UserTutorial tutorial = UserTutorial.GetUserTutorialByUserIDAndTutorialCode(AppSession.LoggedInUser.UserID, (int)UserTutorial.TutorialCodeE.Toolbar);
            if (tutorial == null)
            {
                if (AppConfig.CurrentApplicationMode == AppConfig.ApplicationMode.SelfAssessment || ViewModel.Exam.ExamTypeID == 1)
                {
                    if (questionCoachOverlay == null)
                    {
                        questionCoachOverlay = new Question_CoachOverlay(m_context, Activity, m_toolbarButtonList);
                    }
                }
            }
        }

        /// <summary>
        /// Constructs a new swipe coach overlay on every call while no GestureSubmitAnswer tutorial
        /// record exists for the user. Unlike the toolbar overlay, an earlier instance is not
        /// reused.
        /// </summary>
        private void ShowSwipeTutorial()
        {
            UserTutorial tutorial = UserTutorial.GetUserTutorialByUserIDAndTutorialCode(AppSession.LoggedInUser.UserID, (int)UserTutorial.TutorialCodeE.GestureSubmitAnswer);
            if (tutorial == null)
            {
                m_SwipeQuestionCoachOverlay = new SwipeQuestion_CoachOverlay(m_context, Activity);
            }

        }

        #region Event Handlers

        /// <summary>
        /// Records the selection in the view model before any submit, so SubmitSelectedUserAnswer
        /// works on the option just chosen.
        /// </summary>
        private void HandleAnswerOptionSelected(object sender, QuestionPagerAdapter.AnswerOptionSelectedEventArgs e)
        {
            MelviTec.BusinessModel.UserQuestion tempUserQuestion = MelviTec.BusinessModel.UserQuestion.GetUserQuestionByUserQuestionID(e.SelectedUserAnswerOption.UserQuestionID); ;
            m_activity.DetailViewModel.SelectUserAnswer(e.SelectedUserAnswerOption);

            // If the user isn't using the submit button to submit their question answer choice, then submit it.
            // Otherwise, wait until the user clicks the submit button before showing the feedback.
            if (!m_activity.DetailViewModel.UseButtonToSubmitQuestionAnswer)
            {
                    SubmitSelectedUserAnswer();
            }
        }

        /// <summary>
        /// Passes true so the view model knows the submit came from the button rather than from a
        /// selection.
        /// </summary>
        private void HandleSubmitAnswerButtonClicked(object sender, EventArgs e)
        {
            SubmitSelectedUserAnswer(true);
        }

        /// <summary>
        /// Works out which question is mostly on screen. e.Position is the leftmost visible page,
        /// and PositionOffset is how far it has scrolled toward the next one, with 0.5 as the
        /// halfway mark. With ViewIndex 4: position 4 at offset 0.7 gives 5; position 3 at 0.2
        /// gives 3; position 3 at 0.8 and position 4 at 0.3 both keep 4; an offset of exactly 0.5
        /// also keeps the current index.
        /// </summary>
        private void HandlePageScrolled(object sender, ViewPager.PageScrolledEventArgs e)
        {
            int newQuestionIndex = m_activity.DetailViewModel.ViewIndex;

            if (e.Position == m_activity.DetailViewModel.ViewIndex && e.PositionOffset > 0.5)
            {
                newQuestionIndex = m_activity.DetailViewModel.ViewIndex + 1;
            }
            else if (e.Position == m_activity.DetailViewModel.ViewIndex - 1 && e.PositionOffset < 0.5)
            {
                newQuestionIndex = m_activity.DetailViewModel.ViewIndex - 1;
            }
            else if (e.Position != m_activity.DetailViewModel.ViewIndex && e.Position != m_activity.DetailViewModel.ViewIndex - 1)
            {
                newQuestionIndex = e.Position;
            }

            if (newQuestionIndex != m_activity.DetailViewModel.ViewIndex)
            {
                // Must run before ViewIndex changes. StopCurrentQuestionMedia finds the page by
                // the current ViewIndex tag, so reversing the order would stop the new page's
                // media instead of the old one's.
                StopCurrentQuestionMedia();

                // Update the index of the current question
                m_activity.DetailViewModel.ViewIndex = newQuestionIndex;
                m_activity.HandleViewedQuestionChanged(this, new ViewedQuestionChangedEventArgs(newQuestionIndex));

                // Update the top bar content
                LoadTopBarContent();
            }
        }

        /// <summary>
        /// Because GetItemPosition returns PositionNone, this rebuilds every live page from the
        /// view model rather than only updating Count.
        /// </summary>
        public void RefreshInterface()
        {
            m_pagerAdapter.NotifyDataSetChanged();
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Finds the page for the current ViewIndex by the tag set in InstantiateItem. When the
        /// ViewPager has not built that page, or has destroyed it, FindViewWithTag yields null and
        /// nothing is stopped.
        /// </summary>
        private void StopCurrentQuestionMedia()
        {
            // Get the current view
            QuestionDetailView tempView = (QuestionDetailView)vpQuestionPager.FindViewWithTag("QuestionDetail_" + m_activity.DetailViewModel.ViewIndex.ToString());

            if (tempView != null)
            {
                // Stop all media
                tempView.StopAllMedia();
            }
        }

        /// <summary>
        /// Uses the same tag lookup for any index, so newIndex 2 finds "QuestionDetail_2". It does
        /// nothing when that page is not currently built.
        /// </summary>
        private void SetAllMediaURL(int newIndex)

        {
            // Get the current view
            QuestionDetailView tempView = (QuestionDetailView)vpQuestionPager.FindViewWithTag("QuestionDetail_" + newIndex.ToString());

            if (tempView != null)
            {
                tempView.SetAllMediaURL();
            }
        }

        #endregion


        #region Child Views

        // The "Status" banner shown above a question
        private class QuestionBannerView : LinearLayout
        {
            #region Variables

            MelviTec.ViewModel.ExamQuestionDetailViewModel.ExamQuestionDetailItem m_questionDetail;
            private ImageView m_bannerIconIV;
            private TextView m_bannerTitleTV;

            #endregion


            #region Properties

            public ImageView BannerIconIV
            {
                get { return m_bannerIconIV; }
            }

            public TextView BannerTitleTV
            {
                get { return m_bannerTitleTV; }
            }

            #endregion


            #region Constructors

            /// <summary>
            /// Horizontal row with a 24 dp tinted icon followed by the title. The background is
            /// parsed from the item's BannerBackgroundColor hex string, and the text comes from
            /// StatusBannerText.
            /// </summary>
            public QuestionBannerView(Context context, MelviTec.ViewModel.ExamQuestionDetailViewModel.ExamQuestionDetailItem questionDetail)
                : base(context)
            {
                // Set the size of views
                int itemSize = AndroidUtility.ConvertDpToPixels(this, 24);
                int smallPadding = AndroidUtility.ConvertDpToPixels(this, 10);

                // Setup the banner
                this.Orientation = Orientation.Horizontal;
                this.SetPadding(smallPadding, smallPadding, smallPadding, smallPadding);
                this.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(questionDetail.BannerBackgroundColor));

                m_bannerIconIV = new ImageView(context);
                m_bannerIconIV.LayoutParameters = new LayoutParams(itemSize, itemSize) { Gravity = GravityFlags.CenterVertical };
                Drawable drawable = this.Resources.GetDrawable(Resource.Drawable.icon_activitytype_ondemand);
                // Mutate gives this drawable its own state, so the tint applied next does not
                // change other users of the same drawable resource.
                drawable = drawable.Mutate();
                // SrcIn replaces the icon's colours with the given one while keeping its alpha
                // shape.
                drawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#A90004"), PorterDuff.Mode.SrcIn);
                m_bannerIconIV.SetImageDrawable(drawable);
                this.AddView(m_bannerIconIV);

                m_bannerTitleTV = new TextView(context);
                m_bannerTitleTV.TextAlignment = Android.Views.TextAlignment.Center;
                m_bannerTitleTV.SetPadding(smallPadding, 0, 0, 0);
                m_bannerTitleTV.LayoutParameters = new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent) { Gravity = GravityFlags.CenterVertical };
                this.AddView(m_bannerTitleTV);

                m_bannerTitleTV.SetText(questionDetail.StatusBannerText, TextView.BufferType.Normal);
            }


            #endregion
        }

        /// <summary>
        /// Vertical stack of a 48 dp lock icon, a bold NotReleased title and a subtitle with the
        /// release date. Text sizes are 14 and 10 sp on phones and 16 and 12 sp otherwise,
        /// converted to pixels.
        /// </summary>
        private class TimeReleaseLockView : LinearLayout
        {
            #region Variables

            MelviTec.ViewModel.ExamQuestionDetailViewModel.ExamQuestionDetailItem m_questionDetail;
            private ImageView m_bannerIconIV;
            private TextView m_bannerTitleTV;
            private TextView m_bannerSubTitleTV;

            #endregion


            #region Properties

            public ImageView BannerIconIV
            {
                get { return m_bannerIconIV; }
            }

            public TextView BannerTitleTV
            {
                get { return m_bannerTitleTV; }
            }

            public TextView BannerSubTitleTV
            {
                get { return m_bannerSubTitleTV; }
            }

            #endregion


            #region Constructors

            public TimeReleaseLockView(Context context, MelviTec.ViewModel.ExamQuestionDetailViewModel.ExamQuestionDetailItem questionDetail)
                : base(context)
            {
                // Set the size of views
                int itemSize = AndroidUtility.ConvertDpToPixels(this, 48);
                int smallPadding = AndroidUtility.ConvertDpToPixels(this, 10);
                int largePadding = AndroidUtility.ConvertDpToPixels(this, 20);

                // Setup the banner
                this.Orientation = Orientation.Vertical;
                this.SetPadding(smallPadding, largePadding, smallPadding, smallPadding);

                m_bannerIconIV = new ImageView(context);
                m_bannerIconIV.LayoutParameters = new LayoutParams(itemSize, itemSize) { Gravity = GravityFlags.CenterHorizontal };
                Drawable drawable = this.Resources.GetDrawable(Resource.Drawable.icon_lock);
                drawable = drawable.Mutate();
                m_bannerIconIV.SetImageDrawable(drawable);
                this.AddView(m_bannerIconIV);

                m_bannerTitleTV = new TextView(context);
                if (Utility.GetUserInterfaceIdiomIsPhone())
                {
                    // These values are converted to pixels and then set as a pixel text size.
                    m_bannerTitleTV.SetTextSize(ComplexUnitType.Px, AndroidUtility.ConvertSpToPixels(this, 14));
                }
                else
                {
                    m_bannerTitleTV.SetTextSize(ComplexUnitType.Px, AndroidUtility.ConvertSpToPixels(this, 16));
                }
                m_bannerTitleTV.TextAlignment = Android.Views.TextAlignment.Center;
                m_bannerTitleTV.SetPadding(smallPadding, 0, 0, 0);
                m_bannerTitleTV.SetForegroundGravity(GravityFlags.CenterHorizontal);
                // Setting the style to Bold
                m_bannerTitleTV.SetTextColor(Android.Graphics.Color.Black);
                m_bannerTitleTV.SetTypeface(m_bannerTitleTV.Typeface, TypefaceStyle.Bold);

                m_bannerTitleTV.LayoutParameters = new LayoutParams(LayoutParams.WrapContent, LayoutParams.MatchParent) { Gravity = GravityFlags.CenterHorizontal };
                this.AddView(m_bannerTitleTV);

                m_bannerSubTitleTV = new TextView(context);
                if (Utility.GetUserInterfaceIdiomIsPhone())
                {
                    m_bannerSubTitleTV.SetTextSize(ComplexUnitType.Px, AndroidUtility.ConvertSpToPixels(this, 10));
                }
                else
                {
                    m_bannerSubTitleTV.SetTextSize(ComplexUnitType.Px, AndroidUtility.ConvertSpToPixels(this, 12));
                }
                m_bannerSubTitleTV.TextAlignment = Android.Views.TextAlignment.Center;
                m_bannerSubTitleTV.SetForegroundGravity(GravityFlags.CenterHorizontal);
                m_bannerSubTitleTV.SetPadding(smallPadding, 0, 0, 0);
                m_bannerSubTitleTV.SetTextColor(Android.Graphics.Color.Black);
                m_bannerSubTitleTV.LayoutParameters = new LayoutParams(LayoutParams.WrapContent, LayoutParams.MatchParent) { Gravity = GravityFlags.CenterHorizontal };
                this.AddView(m_bannerSubTitleTV);

                m_bannerTitleTV.SetText(LanguageManager.LocalizedWord.NotReleased, TextView.BufferType.Normal);
                // Requires UserQuestion.AvailableStartDate to have a value, because .Value throws
                // InvalidOperationException on null. The date is converted to local time and
                // formatted as an abbreviated month, an unpadded day and a four-digit year; the
                // month name follows the current culture.
                m_bannerSubTitleTV.SetText(LanguageManager.LocalizedInstruction.QuestionAvailableOn(String.Format("{0:MMM d, yyyy}", questionDetail.UserQuestion.AvailableStartDate.Value.ToLocalTime())), TextView.BufferType.Normal);
            }


            #endregion
        }

        // The "Status" view to show when a question has been removed from scoring
        private class NotScoredLockView : LinearLayout
        {
            #region Variables

            MelviTec.ViewModel.ExamQuestionDetailViewModel.ExamQuestionDetailItem m_questionDetail;
            private ImageView m_bannerIconIV;
            private TextView m_bannerTitleTV;
            private TextView m_bannerSubTitleTV;

            #endregion


            #region Properties

            public ImageView BannerIconIV
            {
                get { return m_bannerIconIV; }
            }

            public TextView BannerTitleTV
            {
                get { return m_bannerTitleTV; }
            }

            public TextView BannerSubTitleTV
            {
                get { return m_bannerSubTitleTV; }
            }

            #endregion


            #region Constructors

            /// <summary>
            /// Same layout and text sizes as TimeReleaseLockView, but with the restricted icon and
            /// the fixed NotScored and QuestionRemoved texts. It reads nothing from questionDetail.
            /// </summary>
            public NotScoredLockView(Context context, MelviTec.ViewModel.ExamQuestionDetailViewModel.ExamQuestionDetailItem questionDetail)
                : base(context)
            {
                // Set the size of views
                int itemSize = AndroidUtility.ConvertDpToPixels(this, 48);
                int smallPadding = AndroidUtility.ConvertDpToPixels(this, 10);
                int largePadding = AndroidUtility.ConvertDpToPixels(this, 20);

                // Setup the banner
                this.Orientation = Orientation.Vertical;
                this.SetPadding(smallPadding, largePadding, smallPadding, smallPadding);

                m_bannerIconIV = new ImageView(context);
                m_bannerIconIV.LayoutParameters = new LayoutParams(itemSize, itemSize) { Gravity = GravityFlags.CenterHorizontal };
                Drawable drawable = this.Resources.GetDrawable(Resource.Drawable.icon_restricted);
                drawable = drawable.Mutate();
                m_bannerIconIV.SetImageDrawable(drawable);
                this.AddView(m_bannerIconIV);

                m_bannerTitleTV = new TextView(context);
                if (Utility.GetUserInterfaceIdiomIsPhone())
                {
                    m_bannerTitleTV.SetTextSize(ComplexUnitType.Px, AndroidUtility.ConvertSpToPixels(this, 14));
                }
                else
                {
                    m_bannerTitleTV.SetTextSize(ComplexUnitType.Px, AndroidUtility.ConvertSpToPixels(this, 16));
                }
                m_bannerTitleTV.TextAlignment = Android.Views.TextAlignment.Center;
                m_bannerTitleTV.SetPadding(smallPadding, 0, 0, 0);
                m_bannerTitleTV.SetForegroundGravity(GravityFlags.CenterHorizontal);
                // Setting the style to Bold
                m_bannerTitleTV.SetTextColor(Android.Graphics.Color.Black);
                m_bannerTitleTV.SetTypeface(m_bannerTitleTV.Typeface, TypefaceStyle.Bold);

                m_bannerTitleTV.LayoutParameters = new LayoutParams(LayoutParams.WrapContent, LayoutParams.MatchParent) { Gravity = GravityFlags.CenterHorizontal };
                this.AddView(m_bannerTitleTV);

                m_bannerSubTitleTV = new TextView(context);
                if (Utility.GetUserInterfaceIdiomIsPhone())
                {
                    m_bannerSubTitleTV.SetTextSize(ComplexUnitType.Px, AndroidUtility.ConvertSpToPixels(this, 10));
                }
                else
                {
                    m_bannerSubTitleTV.SetTextSize(ComplexUnitType.Px, AndroidUtility.ConvertSpToPixels(this, 12));
                }
                m_bannerSubTitleTV.TextAlignment = Android.Views.TextAlignment.Center;
                m_bannerSubTitleTV.SetForegroundGravity(GravityFlags.CenterHorizontal);
                m_bannerSubTitleTV.SetPadding(smallPadding, 0, 0, 0);
                m_bannerSubTitleTV.SetTextColor(Android.Graphics.Color.Black);
                m_bannerSubTitleTV.LayoutParameters = new LayoutParams(LayoutParams.WrapContent, LayoutParams.MatchParent) { Gravity = GravityFlags.CenterHorizontal };
                this.AddView(m_bannerSubTitleTV);

                // Both texts are localized constants, so every question removed from scoring shows
                // the same wording.
                m_bannerTitleTV.SetText(LanguageManager.LocalizedWord.NotScored, TextView.BufferType.Normal);
                m_bannerSubTitleTV.SetText(LanguageManager.LocalizedInstruction.QuestionRemoved, TextView.BufferType.Normal);
            }


            #endregion
        }


        private partial class QuestionSeriesView : LinearLayout
        {
            private MelviTec.ViewModel.ExamQuestionDetailViewModel.ExamQuestionDetailItem m_questionDetail;

            private TextView m_questionSeriesTitleTV;
            private LinearLayout m_questionSeriesContainer;
            private WebView m_questionSeriesStemTV;
            private List<KeyValuePair<string, string>> m_imageRelativePathAndTitlePairList;
            private List<OasisCustomQuestionAudioView> m_audioViewList;

            public TextView QuestionSeriesTitleTV
            {
                get { return m_questionSeriesTitleTV; }
            }

            public WebView QuestionSeriesStemTV
            {
                get { return m_questionSeriesStemTV; }
            }
        }

        #endregion
    }

    #endregion
}
