/*
 * Builds an exam question screen in code: a toolbar, a ViewPager of questions fed by
 * QuestionPagerAdapter, and a submit-exam banner. All of these work off the host activity's
 * ExamQuestionDetailViewModel, reached through m_activity. OnAttach must therefore run before
 * OnCreateView. When the adapter reports an answer selection or a submit click, the answer goes to
 * the view model. The post-submit action the view model returns decides whether the pager moves
 * forward, redisplays the question or reloads it. Swipes, bookmark, note and answer changes are
 * all reported back to the activity through HandleQuestionUpdated and HandleViewedQuestionChanged.
 * Toolbar tool buttons are added, re-iconed or removed from the exam's learner-tool flags each
 * time the top bar is reloaded.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using MelviTec.Constant;
using MelviTec.BusinessModel;
using MelviTec.ViewModel;

namespace MelviTec.DroidCore
{
	public partial class ExamQuestionDetailFragment : Fragment
	{
		/// <summary>
		/// Set in OnAttach and cleared in OnDetach. The ViewModel property and almost every handler
		/// dereference it, so they can only run while the fragment is attached.
		/// </summary>
		private IExamQuestionDetailFragmentActivity m_activity;

		/// <summary>
		/// Cleared at the start of each LoadTopBarContent call. An entry is added only in the
		/// branch that newly creates its menu item. The list is handed to Question_CoachOverlay.
		/// </summary>
		private List<ToolbarButton> m_toolbarButtonList;

		private SwipeQuestion_CoachOverlay m_SwipeQuestionCoachOverlay;

		private Android.Support.V7.Widget.Toolbar toolbar;

		private QuestionPagerAdapter m_pagerAdapter;

		private LinearLayout layoutMainLayout;

		private Android.Support.V4.View.ViewPager vpQuestionPager;
		private TextView tvNoQuestionLabel;

		/// <summary>
		/// Ids are generated once per fragment instance so they do not clash with other view ids.
		/// They are used to find, remove and route clicks for the four toolbar items.
		/// </summary>
		private int m_textSizeButtonItemId = View.GenerateViewId();
		private int m_questionNotesButtonItemId = View.GenerateViewId();
		private int m_bookmarkButtonItemId = View.GenerateViewId();
		private int m_feedbackButtonItemId = View.GenerateViewId();

		public const string FontFamily = "sans-serif";

		/// <summary>
		/// Not cached: each read goes through m_activity, so it reflects the activity's current
		/// view model.
		/// </summary>
		private ExamQuestionDetailViewModel ViewModel
		{
			get { return m_activity.DetailViewModel; }
		}

		public QuestionPagerAdapter QuestionDetailAdapter
		{
			get { return m_pagerAdapter; }
		}

		private RelativeLayout submitButtonLayout;

		private Button submitButton;

		private CustomOverlayView vwOverlayView;

		private NotificationIslandView vwTextSizeNotificationIsland;

		private NotificationIslandView vwBookmarkNotificationIsland;

		private Context m_context;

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
			// The whole layout is built in code. The vertical LinearLayout stacks toolbar, pager
			// and submit banner in that order.
			layoutMainLayout = new LinearLayout(Activity);
			layoutMainLayout.Orientation = Orientation.Vertical; 
			layoutMainLayout.Id = View.GenerateViewId();
			layoutMainLayout.SetBackgroundColor(Color.Rgb(245, 245, 245));
			layoutMainLayout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
			layoutMainLayout.Orientation = Orientation.Vertical;

			// The toolbar is inflated into the main layout, so the FindViewById below can locate
			// it by its resource id.
			inflater.Inflate(Resource.Layout.Toolbar, layoutMainLayout);

			toolbar = layoutMainLayout.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
			toolbar.SetNavigationIcon(Resource.Drawable.abc_ic_ab_back_material);
			// Any click on the toolbar view itself finishes the host activity.
			toolbar.Click += delegate
			{
				Activity.Finish();
			};
			toolbar.MenuItemClick += HandleToolbarMenuItemClick;

			// The adapter receives the same view model instance, so page count and content follow
			// its state.
			m_pagerAdapter = new QuestionPagerAdapter(m_activity.DetailViewModel);
			m_pagerAdapter.AnswerOptionSelected += HandleAnswerOptionSelected;
			m_pagerAdapter.SubmitAnswerButtonClicked += HandleSubmitAnswerButtonClicked;

			vpQuestionPager = new Android.Support.V4.View.ViewPager(Activity);
			vpQuestionPager.Adapter = m_pagerAdapter;
			// Keeps one page on each side attached. ToggleQuestionTextSize walks the attached
			// children, so those neighbours also receive the text size update.
			vpQuestionPager.OffscreenPageLimit = 1;
			vpQuestionPager.PageScrolled += HandlePageScrolled;
			// With weight 1 against the banner's weight 0, the pager takes all height the submit
			// banner does not use.
			vpQuestionPager.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent){Weight = 1};
			layoutMainLayout.AddView(vpQuestionPager);

			submitButtonLayout = new RelativeLayout(Activity);
			submitButtonLayout.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.GrayColor));
			submitButtonLayout.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent){Weight = 0};
			layoutMainLayout.AddView(submitButtonLayout);

			submitButton = new Button(Activity);
			submitButton.Text = LanguageManager.LocalizedWord.Submit;
			submitButton.SetPadding(AndroidUtility.ConvertDpToPixels(Activity, 35), 0, AndroidUtility.ConvertDpToPixels(Activity, 35), 0);
			submitButton.SetBackgroundDrawable(Activity.Resources.GetDrawable(Resource.Drawable.background_submit_button, null));
			submitButton.SetTextColor(AndroidUtility.ParseHexStringToColor(ViewModel.BlueColor));
			submitButton.TextAlignment = TextAlignment.Center;

			RelativeLayout.LayoutParams submitBtnLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, AndroidUtility.ConvertDpToPixels(Activity, 36));
			submitBtnLayoutParams.AddRule(LayoutRules.CenterInParent);

			submitBtnLayoutParams.SetMargins(AndroidUtility.ConvertDpToPixels(Activity, 10), AndroidUtility.ConvertDpToPixels(Activity, 10), AndroidUtility.ConvertDpToPixels(Activity, 10), AndroidUtility.ConvertDpToPixels(Activity, 10));
			submitButton.LayoutParameters = submitBtnLayoutParams;

			submitButtonLayout.AddView(submitButton);


			// Sets the initial banner visibility. Afterwards the ShowSubmitBanner event subscribed
			// below keeps it in sync.
			if (ViewModel.DoShowSubmitBanner)
			{
				submitButtonLayout.Visibility = ViewStates.Visible;
            }
			else{
				submitButtonLayout.Visibility = ViewStates.Gone;
			}

			ViewModel.ShowSubmitBanner += ShowSubmitBanner;
			submitButton.Click += SubmitButton_Click;

			vwOverlayView = new CustomOverlayView(Activity);
			// Not added to the layout here. DisplayCurrentQuestionInScrollView swaps it in place
			// of the pager when there is no current question.
			tvNoQuestionLabel = new TextView(Activity);
			tvNoQuestionLabel.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent){Weight = 1};
			// Must run after the toolbar and pager exist, because it calls LoadTopBarContent and
			// SetCurrentItem on them.
			DisplayCurrentQuestionInScrollView();

			// Set before ShowQuestionTutorial, which passes m_context to the coach overlay.
			m_context = container.Context;
			ShowQuestionTutorial();

			return layoutMainLayout;
		}

		/// <summary>
		/// Submits the whole exam, unlike the per-question submit that comes from the adapter.
		/// </summary>
		void SubmitButton_Click(object sender, EventArgs e)
		{
			ViewModel.SubmitExam();
		}

		/// <summary>
		/// Re-reads DoShowSubmitBanner on every event, using the same rule as in OnCreateView.
		/// </summary>
		void ShowSubmitBanner(object sender, EventArgs e)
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
		/// Both OnAttach overloads apply the same check, so the interface requirement holds
		/// whichever one the platform calls. A host that lacks the interface makes attachment
		/// throw.
		/// </summary>
		public override void OnAttach(Context context)
		{
			base.OnAttach(context);

			if (context is IExamQuestionDetailFragmentActivity)
				m_activity = context as IExamQuestionDetailFragmentActivity;
			else
				throw new Exception("Activity must implement IExamQuestionDetailFragmentActivity!");
		}

		public override void OnAttach(Activity activity)
		{
			base.OnAttach(activity);

			if (activity is IExamQuestionDetailFragmentActivity)
				m_activity = activity as IExamQuestionDetailFragmentActivity;
			else
				throw new Exception("Activity must implement IExamQuestionDetailFragmentActivity!");
		} 

		public override void OnDetach()
		{
			base.OnDetach();

			// After this, ViewModel and every handler that reads m_activity can no longer be used.
			m_activity = null;
		}

		private void GoToNextQuestion ()
		{
			// Animates to the next page. ViewIndex itself is updated afterwards by
			// HandlePageScrolled as the scroll passes halfway.
			vpQuestionPager.SetCurrentItem(ViewModel.ViewIndex + 1, true);
		}

		private void GoToPreviousQuestion ()
		{
			vpQuestionPager.SetCurrentItem(ViewModel.ViewIndex - 1, true);
		}

		public void ReloadCurrentQuestion ()
		{
			// Pages are located by the tag "QuestionDetail_" plus their index. If that page is not
			// currently attached, the lookup returns null and nothing is reloaded.
			var currentQuestionView = (QuestionDetailView)vpQuestionPager.FindViewWithTag("QuestionDetail_" + m_activity.DetailViewModel.ViewIndex);
			if (currentQuestionView != null)
			{
				currentQuestionView.ReloadView();
			}
		}

		/// <summary>
		/// Resyncs the selected question with the filtered list. PageScrolled is detached while the
		/// adapter refreshes, so page shifts caused by the data change are not read as user swipes
		/// that rewrite ViewIndex.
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
		/// Swaps between the pager and the no-question label. The Parent null checks keep a view
		/// from being added twice, since AddView fails for a child that already has a parent.
		/// </summary>
		public virtual void DisplayCurrentQuestionInScrollView()
		{
			if (ViewModel.CurrentQuestionItem == null)
			{
				if (tvNoQuestionLabel.Parent == null)
				{
					layoutMainLayout.RemoveView(vpQuestionPager);
					layoutMainLayout.AddView(tvNoQuestionLabel);
				}
				return;
			}
			else
			{
				if (vpQuestionPager.Parent == null)
				{
					layoutMainLayout.RemoveView(tvNoQuestionLabel);
					layoutMainLayout.AddView(vpQuestionPager);
				}

				LoadTopBarContent();
				// The handler is removed during the non-animated jump to ViewIndex, so the jump
				// does not feed back into HandlePageScrolled.
				vpQuestionPager.PageScrolled -= HandlePageScrolled;
				vpQuestionPager.SetCurrentItem(ViewModel.ViewIndex, false);
				ReloadCurrentQuestion();
				vpQuestionPager.PageScrolled += HandlePageScrolled;
			}
		}

		/// <summary>
		/// For each learner tool, the menu item is created once (FindItem returns null on the first
		/// call). Its icon is refreshed on every call. When the exam flag is off, the item is
		/// removed instead. The order values place text size 1, feedback 2, notes 3 and bookmark 4.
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

			if (ViewModel.Exam.PresentLearnerTool_Bookmark)
			{
				var bookmarkButtonItem = toolbar.Menu.FindItem(m_bookmarkButtonItemId);
				if (bookmarkButtonItem == null)
				{
					bookmarkButtonItem = toolbar.Menu.Add(0, m_bookmarkButtonItemId, 4, LanguageManager.LocalizedWord.Bookmark);
					bookmarkButtonItem.SetShowAsAction(ShowAsAction.Always);

					if (!m_toolbarButtonList.Contains(ToolbarButton.bookmarkButton))
					{
						m_toolbarButtonList.Add(ToolbarButton.bookmarkButton);
					}
				}

				Android.Graphics.Drawables.Drawable image = null;
				if (ViewModel.CurrentQuestionItem.UserQuestion.IsBookmarked)
				{
					image = Activity.GetDrawable(Resource.Drawable.baricon_bookmark_solid);
				}
				else
				{
					image = Activity.GetDrawable(Resource.Drawable.baricon_bookmark_outline);
				}
				// SrcIn keeps the drawable's alpha shape but replaces its colours with the tint,
				// so the same icons render in the toolbar blue.
				image.SetColorFilter(AndroidUtility.ParseHexStringToColor("#0088FF"), PorterDuff.Mode.SrcIn);

				bookmarkButtonItem.SetIcon(image);
			}
			else
			{
				
				toolbar.Menu.RemoveItem(m_bookmarkButtonItemId);

				if (m_toolbarButtonList.Contains(ToolbarButton.bookmarkButton))
				{
					m_toolbarButtonList.Remove(ToolbarButton.bookmarkButton);
				}
			}

			if (ViewModel.Exam.PresentLearnerTool_NoteTaking)
			{
				var questionNotesButtonItem = toolbar.Menu.FindItem(m_questionNotesButtonItemId);
				if (questionNotesButtonItem == null)
				{
					questionNotesButtonItem = toolbar.Menu.Add(0, m_questionNotesButtonItemId, 3, LanguageManager.LocalizedWord.Note);
					questionNotesButtonItem.SetShowAsAction(ShowAsAction.Always);

					if (!m_toolbarButtonList.Contains(ToolbarButton.questionNotesButton))
					{
						m_toolbarButtonList.Add(ToolbarButton.questionNotesButton);
					}
				}

				Android.Graphics.Drawables.Drawable image = null;
				// Notes that are only whitespace count as empty and get the empty icon.
				if (!string.IsNullOrWhiteSpace(ViewModel.CurrentQuestionItem.UserQuestion.UserNotes))
				{
					image = Activity.GetDrawable(Resource.Drawable.baricon_questionnotes_filled);
				}
				else
				{
					image = Activity.GetDrawable(Resource.Drawable.baricon_questionnotes_empty);
				}
				image.SetColorFilter(AndroidUtility.ParseHexStringToColor("#0088FF"), PorterDuff.Mode.SrcIn);

				questionNotesButtonItem.SetIcon(image);

			}
			else
			{
				
				toolbar.Menu.RemoveItem(m_questionNotesButtonItemId);

				if (m_toolbarButtonList.Contains(ToolbarButton.questionNotesButton))
				{
					m_toolbarButtonList.Remove(ToolbarButton.questionNotesButton);
				}
			}

			if (ViewModel.Exam.PresentLearnerTool_Comment)
			{	
				var feedbackButtonItem = toolbar.Menu.FindItem(m_feedbackButtonItemId);
				if (feedbackButtonItem == null)
				{
					feedbackButtonItem = toolbar.Menu.Add(0, m_feedbackButtonItemId, 2, LanguageManager.LocalizedWord.Feedback);
					feedbackButtonItem.SetShowAsAction(ShowAsAction.Always);

					if (!m_toolbarButtonList.Contains(ToolbarButton.feedbackButton))
					{
						m_toolbarButtonList.Add(ToolbarButton.feedbackButton);
					}
				}

				Android.Graphics.Drawables.Drawable image = null;
				image = Activity.GetDrawable(Resource.Drawable.baricon_feedback);
				image.SetColorFilter(AndroidUtility.ParseHexStringToColor("#0088FF"), PorterDuff.Mode.SrcIn);

				feedbackButtonItem.SetIcon(image);
			}
			else
			{
				
				toolbar.Menu.RemoveItem(m_feedbackButtonItemId);

				if (m_toolbarButtonList.Contains(ToolbarButton.feedbackButton))
				{
					m_toolbarButtonList.Remove(ToolbarButton.feedbackButton);
				}
			}

			if (ViewModel.Exam.PresentLearnerTool_FontResize)
			{
				var textSizeButtonItem = toolbar.Menu.FindItem(m_textSizeButtonItemId);
				if (textSizeButtonItem == null)
				{
					textSizeButtonItem = toolbar.Menu.Add(0, m_textSizeButtonItemId, 1, LanguageManager.LocalizedWord.ToggleTextSize);
					textSizeButtonItem.SetShowAsAction(ShowAsAction.Always);

					if (!m_toolbarButtonList.Contains(ToolbarButton.textSizeButton))
					{
						m_toolbarButtonList.Add(ToolbarButton.textSizeButton);
					}
				}

				Android.Graphics.Drawables.Drawable image = null;
				// Normal and any unlisted TextSize value share the normal icon.
				switch (AppSettings.TextSizePreference)
				{
					case AppSettings.TextSize.Normal:
					default:
						image = Activity.GetDrawable(Resource.Drawable.baricon_textsize_normal);
						break;
					case AppSettings.TextSize.Medium:
						image = Activity.GetDrawable(Resource.Drawable.baricon_textsize_larger);
						break;
					case AppSettings.TextSize.Largest:
						image = Activity.GetDrawable(Resource.Drawable.baricon_textsize_largest);
						break;
				}
				image.SetColorFilter(AndroidUtility.ParseHexStringToColor("#0088FF"), PorterDuff.Mode.SrcIn);

				textSizeButtonItem.SetIcon(image);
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
		/// Each branch returns after handling its item. Ids that match none of the four generated
		/// ids are ignored.
		/// </summary>
		private void HandleToolbarMenuItemClick(object sender, Android.Support.V7.Widget.Toolbar.MenuItemClickEventArgs e)
		{
			if (e.Item.ItemId == m_textSizeButtonItemId)
			{
				ToggleQuestionTextSize();
				return;
			}

			if (e.Item.ItemId == m_feedbackButtonItemId)
			{
				// The feedback modal gets the current question's id and the exam's user id. Its
				// Done button only dismisses the overlay.
				var feedbackView = new QuestionFeedbackModalView(Activity, ViewModel.CurrentQuestionItem.Question.QuestionID, ViewModel.UserExam.UserID);
				feedbackView.LayoutParameters = new FrameLayout.LayoutParams(AndroidUtility.ConvertDpToPixels(Activity, 300), AndroidUtility.ConvertDpToPixels(Activity, 400)){Gravity = GravityFlags.Center};
				feedbackView.DoneButtonClicked += (sender1, e1) => {
					vwOverlayView.DismissOverlay ();
				};
				vwOverlayView.OverlayIsland = feedbackView;
				vwOverlayView.ShowOverlay(Activity, true);
				
				return;
			}

			if (e.Item.ItemId == m_questionNotesButtonItemId)
			{
				// The notes modal edits the current UserQuestion. On Done the toolbar is reloaded
				// so the notes icon reflects the new text, then the activity is told the question
				// changed.
				var questionNotesView = new QuestionNotesModalView(Activity, ViewModel.CurrentQuestionItem.UserQuestion);
				questionNotesView.LayoutParameters = new FrameLayout.LayoutParams(AndroidUtility.ConvertDpToPixels(Activity, 300), ViewGroup.LayoutParams.WrapContent){Gravity = GravityFlags.Center};
				questionNotesView.DoneButtonClicked += (sender1, e1) => {
					LoadTopBarContent();
					vwOverlayView.DismissOverlay ();
					m_activity.HandleQuestionUpdated(this, EventArgs.Empty);
				};
				vwOverlayView.OverlayIsland = questionNotesView;
				vwOverlayView.ShowOverlay(Activity, true);
				return;
			}

			if (e.Item.ItemId == m_bookmarkButtonItemId)
			{
				ToggleBookmark();
				return;
			}

		}

		/// <summary>
		/// The view model toggles the preference first, so the island text and the pages read the
		/// new value. The notification island is created on first use and reused after that.
		/// </summary>
		private void ToggleQuestionTextSize()
		{
			m_activity.DetailViewModel.ToggleTextSize();

			if (vwTextSizeNotificationIsland == null)
			{
				vwTextSizeNotificationIsland = new NotificationIslandView(Activity);
				vwTextSizeNotificationIsland.NotificationImageView.SetImageDrawable(Activity.GetDrawable(Resource.Drawable.baricon_textsize_largest));
				vwTextSizeNotificationIsland.NotificationTextView.SetTextColor(Color.Black);
				vwTextSizeNotificationIsland.NotificationTextView.SetTextSize(ComplexUnitType.Sp, 16);
				vwTextSizeNotificationIsland.LayoutParameters = new FrameLayout.LayoutParams(AndroidUtility.ConvertDpToPixels(Activity, 125), ViewGroup.LayoutParams.WrapContent){Gravity = GravityFlags.Center};
			}

			// Shows the enum name of the new preference, for example Medium after one toggle from
			// Normal.
			vwTextSizeNotificationIsland.NotificationTextView.Text = AppSettings.TextSizePreference.ToString();
			vwOverlayView.OverlayIsland = vwTextSizeNotificationIsland;
			vwOverlayView.ShowOverlay(Activity, false, 2000);

			// Every attached page is sent HandleTextSizeUpdated here.
			for (int i = 0; i < vpQuestionPager.ChildCount; i++)
			{
				var questionFragment = vpQuestionPager.GetChildAt(i);
				if (questionFragment is QuestionDetailView)
				{
					(questionFragment as QuestionDetailView).HandleTextSizeUpdated();
				}
			}

			// Reloads the toolbar so the text size icon matches the new preference.
			LoadTopBarContent();
		}

		/// <summary>
		/// The bookmark is toggled in the view model and the activity is notified before the
		/// message is chosen. The message therefore reflects the new state: false becoming true
		/// shows BookmarkAdded.
		/// </summary>
		private void ToggleBookmark()
		{
			m_activity.DetailViewModel.ToggleBookmark();
			m_activity.HandleQuestionUpdated(this, EventArgs.Empty);

			if (vwBookmarkNotificationIsland == null)
			{
				vwBookmarkNotificationIsland = new NotificationIslandView(Activity);
				vwBookmarkNotificationIsland.NotificationImageView.Visibility = ViewStates.Gone;
				vwBookmarkNotificationIsland.NotificationTextView.SetTextColor(Color.Black);
				vwBookmarkNotificationIsland.NotificationTextView.SetTextSize(ComplexUnitType.Sp, 16);
				vwBookmarkNotificationIsland.LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent){Gravity = GravityFlags.Center};
				vwBookmarkNotificationIsland.SetPadding(AndroidUtility.ConvertDpToPixels(Activity, 25), vwBookmarkNotificationIsland.PaddingTop, AndroidUtility.ConvertDpToPixels(Activity, 25), vwBookmarkNotificationIsland.PaddingBottom);
            }

			vwBookmarkNotificationIsland.NotificationTextView.Text = m_activity.DetailViewModel.CurrentQuestionItem.UserQuestion.IsBookmarked ? LanguageManager.LocalizedWord.BookmarkAdded : LanguageManager.LocalizedWord.BookmarkRemoved;
			vwOverlayView.OverlayIsland = vwBookmarkNotificationIsland;
			vwOverlayView.ShowOverlay(Activity, false, 2000);
			LoadTopBarContent();
		}

		/// <summary>
		/// The view model decides what follows a submit. Next question pages forward. Display
		/// current state redisplays the question and reports the viewed index. Reload refreshes the
		/// page and may show the swipe tutorial. Any other action does nothing here.
		/// </summary>
		private void SubmitSelectedUserAnswer(bool isSubmitFromButtonSubmit = false)
		{
			var postSubmitAction = m_activity.DetailViewModel.SubmitSelectedUserAnswer(isSubmitFromButtonSubmit);
			if (postSubmitAction == ExamQuestionDetailViewModel.UserQuestionAnswerPostSubmitAction.GoToNextQuestion)
			{
				GoToNextQuestion();
				m_activity.HandleQuestionUpdated(this, EventArgs.Empty);
			}
			else if (postSubmitAction == ExamQuestionDetailViewModel.UserQuestionAnswerPostSubmitAction.DisplayCurrentQuestionState)
			{
				DisplayCurrentQuestionInScrollView();
				m_activity.HandleQuestionUpdated(this, EventArgs.Empty);
				m_activity.HandleViewedQuestionChanged(this, new ViewedQuestionChangedEventArgs(m_activity.DetailViewModel.ViewIndex));
			}
			else if (postSubmitAction ==  ExamQuestionDetailViewModel.UserQuestionAnswerPostSubmitAction.ReloadCurrentQuestion)
			{
				ReloadCurrentQuestion();
				m_activity.HandleQuestionUpdated(this, EventArgs.Empty);

				ShowSwipeTutorial();
			}
		}

		/// <summary>
		/// Created at most once per fragment instance because of the null check in
		/// ShowQuestionTutorial.
		/// </summary>
		Question_CoachOverlay questionCoachOverlay;

		/// <summary>
		/// Tutorial code 1 is used only when the user has no record for it, and only in production
		/// mode or for exams with ExamTypeID 1.
		/// </summary>
		private void ShowQuestionTutorial()
		{
			var userTutorial = UserTutorial.GetUserTutorialByUserIDAndTutorialCode(AppSession.LoggedInUser.UserID, 1);
			if (userTutorial == null)
			{
				if (AppConfig.CurrentApplicationMode == AppConfig.ApplicationMode.Production ||
				   ViewModel.Exam.ExamTypeID == 1)
				{
					if (questionCoachOverlay == null)
					{
						questionCoachOverlay = new Question_CoachOverlay(m_context, Activity, m_toolbarButtonList);
					}
				}	
			}
		}

		private void ShowSwipeTutorial()
		{
			// Tutorial code 5. Unlike the question tutorial, a new overlay is constructed on every
			// call while no record exists.
			var userTutorial = UserTutorial.GetUserTutorialByUserIDAndTutorialCode(AppSession.LoggedInUser.UserID, 5);
			if (userTutorial == null)
			{
				m_SwipeQuestionCoachOverlay = new SwipeQuestion_CoachOverlay(m_context, Activity);
			}
		}

		/// <summary>
		/// The option is stored in the view model first. It is submitted at once only when the exam
		/// does not require a button press to submit answers.
		/// </summary>
		private void HandleAnswerOptionSelected(object sender, QuestionPagerAdapter.AnswerOptionSelectedEventArgs e)
		{
			var answer = UserQuestion.GetUserQuestionByUserQuestionID(e.SelectedUserAnswerOption.UserQuestionID);

			m_activity.DetailViewModel.SelectUserAnswer(e.SelectedUserAnswerOption);

			if (!m_activity.DetailViewModel.UseButtonToSubmitQuestionAnswer)
			{
				SubmitSelectedUserAnswer();
			}
		}

		private void HandleSubmitAnswerButtonClicked(object sender, EventArgs e)
		{
			// The button path passes true, so the view model can tell it apart from auto-submit on
			// selection.
			SubmitSelectedUserAnswer(isSubmitFromButtonSubmit: true);
		}

		/// <summary>
		/// Position is the leftmost visible page and ViewIndex the last settled one. With ViewIndex
		/// 3: position 3 at offset 0.6 gives 4; position 2 at offset 0.4 gives 2; position 2 at
		/// offset 0.7 stays 3; position 7 (a jump) gives 7.
		/// </summary>
		private void HandlePageScrolled(object sender, Android.Support.V4.View.ViewPager.PageScrolledEventArgs e)
		{
			int currentIndex = m_activity.DetailViewModel.ViewIndex;
			if (e.Position == m_activity.DetailViewModel.ViewIndex && e.PositionOffset > 0.50)
				currentIndex = m_activity.DetailViewModel.ViewIndex + 1;
			else if (e.Position == m_activity.DetailViewModel.ViewIndex-1 && e.PositionOffset < 0.50)
				currentIndex = m_activity.DetailViewModel.ViewIndex - 1;
			else if (e.Position != m_activity.DetailViewModel.ViewIndex && e.Position != m_activity.DetailViewModel.ViewIndex - 1)
				currentIndex = e.Position;

			if (currentIndex != m_activity.DetailViewModel.ViewIndex)
			{
				// Media must be stopped before ViewIndex changes, because StopCurrentQuestionMedia
				// finds the page by the current ViewIndex.
				StopCurrentQuestionMedia();

				m_activity.DetailViewModel.ViewIndex = currentIndex;
				m_activity.HandleViewedQuestionChanged(this, new ViewedQuestionChangedEventArgs(currentIndex));
				LoadTopBarContent();
			}
		}

		/// <summary>
		/// Refreshes pages without detaching PageScrolled, unlike ApplyFilterChange, and without
		/// redisplaying the current question.
		/// </summary>
		public void RefreshInterface()
		{
			m_pagerAdapter.NotifyDataSetChanged();
		}

		private void StopCurrentQuestionMedia()
		{
			var currentQuestionView = (QuestionDetailView)vpQuestionPager.FindViewWithTag("QuestionDetail_" + m_activity.DetailViewModel.ViewIndex);
			if (currentQuestionView != null)
				currentQuestionView.StopAllMedia();
		}

		/// <summary>
		/// Looks up the page for newIndex by its tag. It does nothing when that page is not
		/// attached.
		/// </summary>
		private void SetAllMediaURL(int newIndex)
		{
			var currentQuestionView = (QuestionDetailView)vpQuestionPager.FindViewWithTag("QuestionDetail_" + newIndex);
			if (currentQuestionView != null)
				currentQuestionView.SetAllMediaURL();
		}


		


		/// <summary>
		/// Carries the newly viewed question index to the activity's HandleViewedQuestionChanged.
		/// </summary>
		public class ViewedQuestionChangedEventArgs : EventArgs
		{
			public int QuestionIndex{ get; set; }
			public ViewedQuestionChangedEventArgs(int questionIndex)
			{
				QuestionIndex = questionIndex;
			}
		}

		public partial class QuestionPagerAdapter : Android.Support.V4.View.PagerAdapter
		{
			/// <summary>
			/// Shares the fragment's view model. Count reads QuestionCount on each call, so the
			/// page count follows the view model after NotifyDataSetChanged.
			/// </summary>
			private ExamQuestionDetailViewModel m_viewModel;

			public QuestionPagerAdapter(ExamQuestionDetailViewModel viewModel)
			{
				m_viewModel = viewModel;
			}

			public override int Count
			{
				get { return m_viewModel.QuestionCount; }
			}

			/// <summary>
			/// The page key object is compared by identity with the view, so a page matches only
			/// when the object stored for it is that same view.
			/// </summary>
			public override bool IsViewFromObject(View view, Java.Lang.Object @object)
			{
				if (view == @object)
					return true;
				else
					return false;
			}

			/// <summary>
			/// Both events are subscribed in OnCreateView. The fragment turns them into
			/// SelectUserAnswer and per-question submit calls on the view model.
			/// </summary>
			public event EventHandler<AnswerOptionSelectedEventArgs> AnswerOptionSelected;
			public event EventHandler<EventArgs> SubmitAnswerButtonClicked;


		}
	}
}
