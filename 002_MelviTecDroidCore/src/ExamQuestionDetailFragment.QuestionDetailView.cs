/*
 * Builds and rebuilds the scrollable detail page for one exam question, and adds a web view client
 * that reports page loads and a rounded notification panel. ConstructView first drops the old
 * child views and their event subscriptions, then builds either a single lock view or the full
 * stack of banner, series, stem, answer options, submit button and reference section, based on the
 * question item's state. Events from answer-option views and the submit button are raised again as
 * this view's own events, with this view as sender. Audio clips in the stem and commentary are
 * wired so that starting one pauses the rest.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using MelviTec.BusinessModel;
using MelviTec.DroidCore.Adapters;
using MelviTec.StandardCore.Model.Services;
using MelviTec.ViewModel;
using Java.Lang;
using Java.Interop;

namespace MelviTec.DroidCore
{	
	public partial class ExamQuestionDetailFragment : Fragment
	{
		/// <summary>
		/// Contract the hosting activity provides: it receives question-updated and
		/// viewed-question-changed notifications and exposes the detail view model.
		/// </summary>
		public interface IExamQuestionDetailFragmentActivity
		{
			void HandleQuestionUpdated(object sender, EventArgs e);
			void HandleViewedQuestionChanged(object sender, ViewedQuestionChangedEventArgs e);
			ExamQuestionDetailViewModel DetailViewModel {get;}
		}

        /// <summary>
        /// Values are set explicitly and start at 1, so default(ToolbarButton), which is 0, matches
        /// no named button.
        /// </summary>
        public enum ToolbarButton
        {
            bookmarkButton = 1,
            questionNotesButton = 2,
            feedbackButton = 3,
            textSizeButton = 4,
            toolsButton = 5
        }

        #region QuestionDetailView Subclass

        private partial class QuestionDetailView : ScrollView
		{
            #region Private Methods

            /// <summary>
            /// Replaces the whole child tree on every call, so any references callers kept to
            /// earlier child views become stale. All three branches start by clearing every child
            /// field. The time-release lock is checked before the not-scored lock, so a question
            /// locked both ways shows only the time-release lock view.
            /// </summary>
            private void ConstructView()
            {
                // remove all subviews first
                this.RemoveAllViews();
                System.GC.Collect();

                if (m_questionDetailItem.IsLockedByTimeRelease)
                {
                    // Every child field is reset before the rebuild, so a field never points at a
                    // view from an earlier build that is no longer attached.
                    m_timeReleaseLockView = null;
                    m_notScoredLockView = null;
					m_containerLayout = null;
                    m_bannerView = null;
                    m_questionSeriesView = null;
                    m_stemView = null;
                    // Handlers are detached before the reference is dropped, so a discarded option
                    // view holds no delegate back to this view and can no longer raise selections
                    // here.
                    if (m_answerOptionView != null)
                    {
                        m_answerOptionView.AnswerOptionSelected -= HandleQuestionAnswerOptionSelected;
                        m_answerOptionView = null;
                    }
                    if(m_singleAnswerOptionImageView != null)
                    {
                        m_singleAnswerOptionImageView.AnswerOptionSelected -= HandleQuestionImageAnswerOptionSelected;
                        m_singleAnswerOptionImageView = null;
                    }
                    if(m_dualAnswerOptionImageView != null)
                    {
                        m_dualAnswerOptionImageView.AnswerOptionSelected -= HandleQuestionImageAnswerOptionSelected;
                        m_dualAnswerOptionImageView = null;
                    }
                    if (m_submitAnswerButton != null)
                    {
                        m_submitAnswerButton.Click -= HandleSubmitAnswerButtonClicked;
                        m_submitAnswerButton = null;
                    }
                    m_referenceAndCommentaryView = null;

					// A fresh vertical container becomes the single direct child, because a
					// ScrollView hosts only one child; every section below is added to it in
					// display order.
					m_containerLayout = new LinearLayout(this.Context);
					m_containerLayout.Orientation = Orientation.Vertical;
					m_containerLayout.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

					this.AddView(m_containerLayout);

					m_timeReleaseLockView = new TimeReleaseLockView(this.Context, m_questionDetailItem);
					var timeLockParam = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
					// The 5 dp bottom margin is converted to pixels for the current screen
					// density, as every other margin in this method is.
					timeLockParam.BottomMargin = AndroidUtility.ConvertDpToPixels(this, 5f);
					m_timeReleaseLockView.LayoutParameters = timeLockParam;
					m_containerLayout.AddView(m_timeReleaseLockView);
                } 
                else if (m_questionDetailItem.IsLockedByNotScored)
                {
                    m_timeReleaseLockView = null;
                    m_notScoredLockView = null;
                    m_containerLayout = null;
                    m_bannerView = null;
                    m_questionSeriesView = null;
                    m_stemView = null;
                    if (m_answerOptionView != null)
                    {
                        m_answerOptionView.AnswerOptionSelected -= HandleQuestionAnswerOptionSelected;
                        m_answerOptionView = null;
                    }
                    if (m_singleAnswerOptionImageView != null)
                    {
                        m_singleAnswerOptionImageView.AnswerOptionSelected -= HandleQuestionImageAnswerOptionSelected;
                        m_singleAnswerOptionImageView = null;
                    }
                    if (m_dualAnswerOptionImageView != null)
                    {
                        m_dualAnswerOptionImageView.AnswerOptionSelected -= HandleQuestionImageAnswerOptionSelected;
                        m_dualAnswerOptionImageView = null;
                    }
                    if (m_submitAnswerButton != null)
                    {
                        m_submitAnswerButton.Click -= HandleSubmitAnswerButtonClicked;
                        m_submitAnswerButton = null;
                    }
                    m_referenceAndCommentaryView = null;

                    m_containerLayout = new LinearLayout(this.Context);
                    m_containerLayout.Orientation = Orientation.Vertical;
                    m_containerLayout.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

                    this.AddView(m_containerLayout);

                    m_notScoredLockView = new NotScoredLockView(this.Context, m_questionDetailItem);
                    var timeLockParam = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                    timeLockParam.BottomMargin = AndroidUtility.ConvertDpToPixels(this, 5f);
                    m_notScoredLockView.LayoutParameters = timeLockParam;
                    m_containerLayout.AddView(m_notScoredLockView);
                }
                else
				{
                    // Unlocked layout: the same teardown as the lock branches, then the full
                    // question content.
                    m_timeReleaseLockView = null;
                    m_notScoredLockView = null;
                    m_containerLayout = null;
					m_bannerView = null;
					m_questionSeriesView = null;
                    m_stemView = null;
                    if (m_answerOptionView != null)
                    {
                        m_answerOptionView.AnswerOptionSelected -= HandleQuestionAnswerOptionSelected;
                        m_answerOptionView = null;
                    }
                    if (m_singleAnswerOptionImageView != null)
                    {
                        m_singleAnswerOptionImageView.AnswerOptionSelected -= HandleQuestionImageAnswerOptionSelected;
                        m_singleAnswerOptionImageView = null;
                    }
                    if (m_dualAnswerOptionImageView != null)
                    {
                        m_dualAnswerOptionImageView.AnswerOptionSelected -= HandleQuestionImageAnswerOptionSelected;
                        m_dualAnswerOptionImageView = null;
                    }
                    if (m_submitAnswerButton != null)
                    {
                        m_submitAnswerButton.Click -= HandleSubmitAnswerButtonClicked;
                        m_submitAnswerButton = null;
                    }
                    m_referenceAndCommentaryView = null;

					m_containerLayout = new LinearLayout(this.Context);
					m_containerLayout.Orientation = Orientation.Vertical;
					m_containerLayout.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

					this.AddView(m_containerLayout);

					// The banner is added only for non-empty status text; null and "" both skip
					// it.
					if (!string.IsNullOrEmpty(m_questionDetailItem.StatusBannerText)) 
					{
						m_bannerView = new QuestionBannerView(this.Context, m_questionDetailItem);
						var bannerLayoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
						bannerLayoutParams.BottomMargin = AndroidUtility.ConvertDpToPixels (this, 5f);
						m_bannerView.LayoutParameters = bannerLayoutParams;
						m_containerLayout.AddView (m_bannerView);
					}

					// The series view exists only when QuestionSeries is non-null;
					// HandleTextSizeUpdated makes the same check before touching it.
					if (m_questionDetailItem.QuestionSeries != null) 
					{
						m_questionSeriesView = new QuestionSeriesView(this.Context, m_questionDetailItem);
						LinearLayout.LayoutParams seriesLayout = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
						seriesLayout.BottomMargin = AndroidUtility.ConvertDpToPixels(this, 5f);
						m_questionSeriesView.LayoutParameters = seriesLayout;
						m_containerLayout.AddView (m_questionSeriesView);
					}

					// The stem view is always built in the unlocked layout. StopOthersMedia and
					// HandleTextSizeUpdated use it without a null check.
					m_stemView = new QuestionStemView (this.Context, m_questionDetailItem);
					var contentLayoutParameter = new LinearLayout.LayoutParams (ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
					m_stemView.LayoutParameters = contentLayoutParameter;
					m_containerLayout.AddView (m_stemView);

					if (m_stemView.AudioViewList != null) 
					{
						foreach (OasisCustomQuestionAudioView audioView in m_stemView.AudioViewList) 
						{
							// Removing and then adding attaches PlayButtonClicked exactly once per
							// clip, even if the same audio view instance was wired before.
							// Removing a handler that is not attached does nothing.
							audioView.PlayToggleButtonClicked -= PlayButtonClicked;
							audioView.PlayToggleButtonClicked += PlayButtonClicked;
						}
					}
					// Exactly one of the three answer-option fields is set per unlocked build: the
					// single-column image view on phones, the dual-column image view otherwise, or
					// the text option view when there are no image options. HandleTextSizeUpdated
					// repeats this choice to find it.
					if (m_questionDetailItem.HasImageAnswerOptions) 
					{
						if (Utility.GetUserInterfaceIdiomIsPhone ()) 
						{
							m_singleAnswerOptionImageView = new SingleColumnQuestionImageAnswerOptionView (this.Context, m_questionDetailItem);
							m_singleAnswerOptionImageView.AnswerOptionSelected += HandleQuestionImageAnswerOptionSelected;
							var answerOptionParam = new LinearLayout.LayoutParams (ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
							// Answer options get 20 dp of space above and 10 dp below, separating
							// them from the stem and from the submit button.
							answerOptionParam.TopMargin = AndroidUtility.ConvertDpToPixels (this, 20f);
							answerOptionParam.BottomMargin = AndroidUtility.ConvertDpToPixels (this, 10f);
							m_singleAnswerOptionImageView.LayoutParameters = answerOptionParam;
							m_containerLayout.AddView (m_singleAnswerOptionImageView);
						}
						else
						{
							m_dualAnswerOptionImageView = new DualColumnQuestionImageAnswerOptionView (this.Context, m_questionDetailItem);
							m_dualAnswerOptionImageView.AnswerOptionSelected += HandleQuestionImageAnswerOptionSelected;
							var answerOptionParam = new LinearLayout.LayoutParams (ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
							answerOptionParam.TopMargin = AndroidUtility.ConvertDpToPixels (this, 20f);
							answerOptionParam.BottomMargin = AndroidUtility.ConvertDpToPixels (this, 10f);
							m_dualAnswerOptionImageView.LayoutParameters = answerOptionParam;
							m_containerLayout.AddView (m_dualAnswerOptionImageView);
						}
					} 
					else 
					{
						m_answerOptionView = new QuestionAnswerOptionView (this.Context, m_questionDetailItem);
						m_answerOptionView.AnswerOptionSelected += HandleQuestionAnswerOptionSelected;
						var answerOptionParam = new LinearLayout.LayoutParams (ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
						answerOptionParam.TopMargin = AndroidUtility.ConvertDpToPixels (this, 20f);
						answerOptionParam.BottomMargin = AndroidUtility.ConvertDpToPixels (this, 10f);
						m_answerOptionView.LayoutParameters = answerOptionParam;
						m_containerLayout.AddView (m_answerOptionView);
					}

					// submit button
					var viewModel = m_questionDetailItem.ParentViewModel;
					// The explicit submit button appears only when the parent view model asks for
					// one and the question is not yet ANSWERED. A rebuild after answering
					// therefore leaves it out.
					if(viewModel.UseButtonToSubmitQuestionAnswer && m_questionDetailItem.AnswerStatus != ExamQuestionDetailViewModel.ExamQuestionDetailItem.QuestionAnswerStatus.ANSWERED)
					{
						m_submitAnswerButton = new Button(this.Context);
                        // 10 dp of padding on every side around the button text.
                        m_submitAnswerButton.SetPadding(AndroidUtility.ConvertDpToPixels (this, 10f),AndroidUtility.ConvertDpToPixels (this, 10f),AndroidUtility.ConvertDpToPixels (this, 10f),AndroidUtility.ConvertDpToPixels (this, 10f));
						m_submitAnswerButton.Text = viewModel.QuestionAnswerSubmitButtonText;
						m_submitAnswerButton.SetTextColor(Color.White);
						// Solid blue with white text; Color.Rgb(0,128,255) has full green-blue and
						// half green, no red.
						m_submitAnswerButton.SetBackgroundColor(Color.Rgb(0,128,255));
						var submitButtonParam = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
						submitButtonParam.TopMargin = AndroidUtility.ConvertDpToPixels (this, 10f);
						m_submitAnswerButton.LayoutParameters = submitButtonParam;
						// The click goes through HandleSubmitAnswerButtonClicked, so subscribers
						// see this view as sender rather than the button.
						m_submitAnswerButton.Click += HandleSubmitAnswerButtonClicked;
						m_containerLayout.AddView(m_submitAnswerButton);
					}

					// Reference and Rationales - only show if user has already submitted answer
					var questionViewModel = m_questionDetailItem;
                    // Both conditions are required, so an answered question with
                    // DoShowRemediationMaterial false shows no reference section at all.
                    if (questionViewModel.DoShowRemediationMaterial && questionViewModel.AnswerStatus == ExamQuestionDetailViewModel.ExamQuestionDetailItem.QuestionAnswerStatus.ANSWERED)
                    {
						m_referenceAndCommentaryView = new ReferenceAndCommentaryView(this.Context, m_questionDetailItem);
						var referenceLayoutParam = new LinearLayout.LayoutParams (ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
						referenceLayoutParam.TopMargin = AndroidUtility.ConvertDpToPixels (this, 10f);
						m_referenceAndCommentaryView.LayoutParameters = referenceLayoutParam;
						m_containerLayout.AddView (m_referenceAndCommentaryView);

                        // Commentary clips are wired like the stem clips, so playing any clip in
                        // either list pauses clips in both.
                        if (m_referenceAndCommentaryView.CommentaryView != null && m_referenceAndCommentaryView.CommentaryView.AudioViewList != null)
                        {
							foreach (OasisCustomQuestionAudioView audioView in m_referenceAndCommentaryView.CommentaryView.AudioViewList)
                            {
								audioView.PlayToggleButtonClicked -= PlayButtonClicked;
								audioView.PlayToggleButtonClicked += PlayButtonClicked;
                            }
                        }
                    }
                }
            }

			/// <summary>
			/// Raises SubmitAnswerButtonClicked with this view as sender and empty args. With no
			/// subscribers it does nothing.
			/// </summary>
			private void HandleSubmitAnswerButtonClicked(object sender, EventArgs e)
			{
				if (SubmitAnswerButtonClicked != null) 
				{
					SubmitAnswerButtonClicked.Invoke (this, EventArgs.Empty);
				}
			}

			/// <summary>
			/// Converts the text option view's args into this view's AnswerOptionSelectedEventArgs,
			/// carrying the same selected option.
			/// </summary>
			private void HandleQuestionAnswerOptionSelected(object sender, QuestionAnswerOptionView.AnswerOptionSelectedEventArgs e)
			{
				if (AnswerOptionSelected != null) 
				{
					AnswerOptionSelected.Invoke (this, new AnswerOptionSelectedEventArgs (e.SelectedUserAnswerOption));
				}
			}

			/// <summary>
			/// One overload per image option view, because each declares its own nested args type.
			/// The += in ConstructView picks the overload matching the event's delegate type.
			/// </summary>
			private void HandleQuestionImageAnswerOptionSelected(object sender, SingleColumnQuestionImageAnswerOptionView.AnswerOptionSelectedEventArgs e)
			{
				if (AnswerOptionSelected != null) 
				{
					AnswerOptionSelected.Invoke (this, new AnswerOptionSelectedEventArgs (e.SelectedUserAnswerOption));
				}
			}

			/// <summary>
			/// Same forwarding for the dual-column image options used on non-phone devices.
			/// </summary>
			private void HandleQuestionImageAnswerOptionSelected(object sender, DualColumnQuestionImageAnswerOptionView.AnswerOptionSelectedEventArgs e)
			{
				if (AnswerOptionSelected != null) 
				{
					AnswerOptionSelected.Invoke (this, new AnswerOptionSelectedEventArgs (e.SelectedUserAnswerOption));
				}
			}

            /// <summary>
            /// Starting one clip pauses every other clip in the stem and commentary; the clip that
            /// raised the event keeps playing.
            /// </summary>
            private void PlayButtonClicked(object sender, OasisCustomQuestionAudioView.PlayToggleButtonClickedEventArgs e)
            {
                StopOthersMedia(e.SenderAudioView);
            }

            #endregion
			
			#region Event Handling

			/// <summary>
			/// Re-renders text after a size change without rebuilding views. Call it only while the
			/// unlocked layout is shown: the stem and answer-option fields it uses are set only in
			/// that branch.
			/// </summary>
			public void HandleTextSizeUpdated()
			{
                // The series view is refreshed under the same null check on QuestionSeries that
                // ConstructView uses to create it.
                if (m_questionDetailItem.QuestionSeries != null)
                {
                    m_questionSeriesView.PopulateText();
                }
                m_stemView.PopulateText();
				if (m_questionDetailItem.HasImageAnswerOptions) 
				{
					if (Utility.GetUserInterfaceIdiomIsPhone ()) 
					{
						m_singleAnswerOptionImageView.PopulateTextAndImage ();
					} 
					else 
					{
						m_dualAnswerOptionImageView.PopulateTextAndImage ();
					}
				} 
				else 
				{
					m_answerOptionView.PopulateText ();
				}
                // The reference view exists only for answered questions with remediation shown, so
                // it is null-checked.
                if (m_referenceAndCommentaryView != null)
                {
                    m_referenceAndCommentaryView.PopulateText();
                }
            }

            /// <summary>
            /// Each part is null-checked, so this can be called while a lock view is shown, where
            /// all of these fields are null.
            /// </summary>
            public void StopAllMedia()
            {
                if (m_questionSeriesView != null)
                {
                    m_questionSeriesView.StopAllMedia();
                }
                if (m_stemView != null)
                {
                    m_stemView.StopAllMedia();
                }
                if (m_referenceAndCommentaryView != null && m_referenceAndCommentaryView.CommentaryView != null)
                {
                    m_referenceAndCommentaryView.CommentaryView.StopAllMedia();
                }
            }

            /// <summary>
            /// Only the stem view's media URLs are set here; commentary clips are not touched.
            /// </summary>
            public void SetAllMediaURL()
            {
                if (m_stemView != null)
                {
                    m_stemView.SetAllMediaURL();
                }
            }

            /// <summary>
            /// Clips are compared by reference. The stem list is read through m_stemView without a
            /// null check, so this needs the unlocked layout to have been built.
            /// </summary>
            public void StopOthersMedia(OasisCustomQuestionAudioView senderView)
            {
                if (m_stemView.AudioViewList != null)
                {
                    foreach (OasisCustomQuestionAudioView audioView in m_stemView.AudioViewList)
                    {
                        if (audioView != senderView)
                        {
                            audioView.Pause();
                        }
                    }
                }
                // As in the stem loop, every commentary clip except the sender is paused.
                if (m_referenceAndCommentaryView != null && m_referenceAndCommentaryView.CommentaryView != null && m_referenceAndCommentaryView.CommentaryView.AudioViewList != null)
                {
                    foreach (OasisCustomQuestionAudioView audioView in m_referenceAndCommentaryView.CommentaryView.AudioViewList)
                    {
                        if (audioView != senderView)
                        {
                            audioView.Pause();
                        }
                    }
                }
            }

			#endregion

			/// <summary>
			/// Carries the selected option out of QuestionDetailView, whichever kind of
			/// answer-option view produced it.
			/// </summary>
			public class AnswerOptionSelectedEventArgs : EventArgs
			{
				public UserAnswerOptionDetail SelectedUserAnswerOption { get; set; }
				public AnswerOptionSelectedEventArgs(UserAnswerOptionDetail selectedUserAsnwerOption) 
				{
					SelectedUserAnswerOption = selectedUserAsnwerOption;
				}
			}

			/// <summary>
			/// Public entry point for a full rebuild, for example after the question's lock or
			/// answer status changes; it runs all of ConstructView.
			/// </summary>
			public void ReloadView()
			{
				ConstructView ();
			}

		}

		#endregion

		/// <summary>
		/// Raises PageFinished after the base WebViewClient handling has run. The URL is not passed
		/// on; listeners get empty args.
		/// </summary>
		private class CustomWebViewClient : WebViewClient
		{
			public event EventHandler<EventArgs> PageFinished;

			public override void OnPageFinished (WebView view, string url)
			{
				base.OnPageFinished (view, url);
				if (PageFinished != null) 
				{
					PageFinished (this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Rounded, bordered panel with a 48 dp icon above a line of text. Callers fill both
		/// through the two properties.
		/// </summary>
		private class NotificationIslandView : LinearLayout
		{
			private ImageView ivNotification;
			private TextView tvNotification;

			public ImageView NotificationImageView
			{
				get
				{
					return ivNotification;
				}
			}

			public TextView NotificationTextView
			{
				get
				{
					return tvNotification;
				}
			}								

            public NotificationIslandView(Context context):base(context)
			{
				GradientDrawable gradientDrawable = new GradientDrawable ();
				// "#E0FFFFFF" is ARGB: alpha 0xE0, which is 224 of 255 or about 88% opaque, over
				// white.
				gradientDrawable.SetColor (AndroidUtility.ParseHexStringToIntColor ("#E0FFFFFF"));
				gradientDrawable.SetCornerRadius ((float)AndroidUtility.ConvertDpToPixels (this, 5f));
				// A 1 dp dark gray border and 5 dp corner radius frame the panel, with 12 dp
				// padding inside.
				gradientDrawable.SetStroke (AndroidUtility.ConvertDpToPixels (this, 1f), Color.DarkGray);
				this.Background = gradientDrawable;
				this.SetPadding (AndroidUtility.ConvertDpToPixels (this, 12f), AndroidUtility.ConvertDpToPixels (this, 12f),
					AndroidUtility.ConvertDpToPixels (this, 12f), AndroidUtility.ConvertDpToPixels (this, 12f));
				this.Orientation = Orientation.Vertical;
                // Centers the icon and the wrap-content text horizontally within the vertical
                // panel.
                this.SetGravity(GravityFlags.CenterHorizontal); 

                // icon					
                ivNotification = new ImageView (context);
				// The icon has a fixed 48 by 48 dp size, whatever image is set later, with an 8 dp
				// gap above the text.
				var imageParams = new LinearLayout.LayoutParams (AndroidUtility.ConvertDpToPixels (this, 48f), AndroidUtility.ConvertDpToPixels (this, 48f));
				imageParams.BottomMargin = AndroidUtility.ConvertDpToPixels (this, 8f);
				ivNotification.LayoutParameters = imageParams;
				this.AddView (ivNotification);

				// Text
				tvNotification = new TextView (context);
				// The text wraps its content, so gravity centers it instead of stretching it
				// across the panel.
				var textParams = new LinearLayout.LayoutParams (ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				tvNotification.LayoutParameters = textParams;
				this.AddView (tvNotification);
			}
		}
	}
}
