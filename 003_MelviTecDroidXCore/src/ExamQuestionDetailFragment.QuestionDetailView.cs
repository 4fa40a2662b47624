/*
 * Holds the question detail scroll view's media and text-size helpers, plus small helper types for
 * the exam question detail fragment. A play toggle on any audio clip goes through
 * PlayButtonClicked to StopOthersMedia, which pauses the other stem and commentary clips.
 * HandleTextSizeUpdated and StopAllMedia pass one call on to whichever child views the question
 * built, and skip those that are absent or unused. A web view client raises an event when a page
 * finishes loading, and a notification view stacks an icon over text in a rounded, bordered box.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Graphics.Drawables;
using Android.Net;

using MelviTec.BusinessModel;
using MelviTec.ViewModel;

using Unity;
using Android.Content.Res;
using Net = System.Net.Http;
using Android.Webkit;
using Android.Runtime;
using System;

#pragma warning disable CA1416 // Validate platform compatibility
namespace MelviTec.DroidXCore
{
    public partial class ExamQuestionDetailFragment : Fragment
    {
        private partial class QuestionDetailView : ScrollView
        {
            /// <summary>
            /// Passes the toggled clip on as the one to spare, so toggling any clip pauses every
            /// other stem and commentary clip.
            /// </summary>
            private void PlayButtonClicked(object sender, OasisCustomQuestionAudioView.PlayToggleButtonClickedEventArgs e)
            {
                StopOthersMedia(e.SenderAudioView);
            }

            /// <summary>
            /// Re-renders every text-bearing child after a text size change. The stem and answer
            /// option views are used without null checks, so this must only be called once the
            /// question layout has been built.
            /// </summary>
            public void HandleTextSizeUpdated()
            {
                // The series header is refreshed only when the question belongs to a series;
                // otherwise its view is left alone.
                if (m_questionDetailItem.QuestionSeries != null)
                    m_questionSeriesView.PopulateText();

                m_stemView.PopulateText();

                // Image answer options use the single view on phones and the dual view otherwise,
                // so only the one in use is refreshed; text-only options go through the plain
                // answer option view.
                if (m_questionDetailItem.HasImageAnswerOptions)
                {
                    if (Utility.GetUserInterfaceIdiomIsPhone())
                        m_singleAnswerOptionImageView.PopulateTextAndImage();
                    else
                        m_dualAnswerOptionImageView.PopulateTextAndImage();
                }
                else
                    m_answerOptionView.PopulateText();

                if (m_referenceAndCommentaryView != null)
                    m_referenceAndCommentaryView.PopulateText();
            }

            /// <summary>
            /// Stops media in the series, stem and commentary views, each only if present; the
            /// answer option views are not asked to stop anything here.
            /// </summary>
            public void StopAllMedia()
            {
                if (m_questionSeriesView != null)
                    m_questionSeriesView.StopAllMedia();

                if (m_stemView != null)
                    m_stemView.StopAllMedia();

                // The commentary is nested inside the reference view, so both levels must exist
                // before its clips can be stopped.
                if (m_referenceAndCommentaryView != null && m_referenceAndCommentaryView.CommentaryView != null)
                    m_referenceAndCommentaryView.CommentaryView.StopAllMedia();
            }

            /// <summary>
            /// Only the stem view receives media URLs here, and it is skipped when it has not been
            /// created.
            /// </summary>
            public void SetAllMediaURL()
            {
                if (m_stemView != null)
                    m_stemView.SetAllMediaURL();
            }
            #region Public classes
            /// <summary>
            /// Carries the chosen answer option to subscribers of a selection event; the
            /// constructor only stores the option it is given.
            /// </summary>
            public class AnswerOptionSelectedEventArgs : System.EventArgs
            {
                public MelviTec.BusinessModel.UserAnswerOptionDetail SelectedUserAnswerOption
                {
                    get;
                    set;
                }

                public AnswerOptionSelectedEventArgs(MelviTec.BusinessModel.UserAnswerOptionDetail selectedUserAsnwerOption)
                {
                    SelectedUserAnswerOption = selectedUserAsnwerOption;
                }
            }
            #endregion
            /// <summary>
            /// Pauses every stem clip and every commentary clip except the sender, so a clip started
            /// from the commentary keeps playing.
            /// </summary>
            public void StopOthersMedia(OasisCustomQuestionAudioView senderView)
            {
                // Series clips are left alone here, unlike in StopAllMedia. The stem view itself
                // is used without a check, so it must exist before any clip can be toggled.
                if (m_stemView.AudioViewList != null)
                {
                    int index = 0;
                    foreach (OasisCustomQuestionAudioView audioView in m_stemView.AudioViewList)
                    {
                        if (audioView != senderView)
                        {
                            audioView.Pause();
                        }
                        index++;
                    }
                }

                // Each of the three levels on the path to the commentary clips may be null, so
                // each one is checked.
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
        }
        /// <summary>
        /// Web view client that reports each finished page load as a .NET event.
        /// </summary>
        private class CustomWebViewClient : WebViewClient
        {
            public event System.EventHandler<System.EventArgs> PageFinished;

            /// <summary>
            /// The base handler runs first, then the event is raised with empty args; with no
            /// subscribers nothing further happens.
            /// </summary>
            public override void OnPageFinished(WebView view, string url)
            {
                base.OnPageFinished(view, url);

                if (PageFinished != null)
                    this.PageFinished(this, System.EventArgs.Empty);
            }
        }
        /// <summary>
        /// Rounded, bordered box that holds an icon above a line of text; callers fill both through
        /// the two read-only properties.
        /// </summary>
        private class NotificationIslandView : LinearLayout
        {
            private ImageView ivNotification;
            private TextView tvNotification;

            public ImageView NotificationImageView
            {
                get { return ivNotification; }
            }

            public TextView NotificationTextView
            {
                get { return tvNotification; }
            }

            public NotificationIslandView(Context context) : base(context)
            {
                // Background is filled with a color parsed from a hex string and has 5 dp corners
                // and a 1 dp dark gray border; every dp value goes through ConvertDpToPixels so
                // sizes follow screen density.
                GradientDrawable x = new();
                x.SetColor(AndroidUtility.ParseHexStringToIntColor("#E0FFFFFF"));
                x.SetCornerRadius(AndroidUtility.ConvertDpToPixels(this, 5));
                x.SetStroke(AndroidUtility.ConvertDpToPixels(this, 1), Android.Graphics.Color.DarkGray);
                Background = x;
                SetPadding(AndroidUtility.ConvertDpToPixels(this, 12),
                                    AndroidUtility.ConvertDpToPixels(this, 12),
                                    AndroidUtility.ConvertDpToPixels(this, 12),
                                    AndroidUtility.ConvertDpToPixels(this, 12));
                // Children stack vertically and are centered horizontally: first the 48 by 48 dp
                // icon with an 8 dp gap below it, then the text sized to its content.
                Orientation = Android.Widget.Orientation.Vertical;
                SetGravity(Android.Views.GravityFlags.CenterHorizontal);

                ivNotification = new ImageView(context);
                LinearLayout.LayoutParams ivLayoutParams = new(AndroidUtility.ConvertDpToPixels(this, 48), AndroidUtility.ConvertDpToPixels(this, 48));
                ivLayoutParams.BottomMargin = AndroidUtility.ConvertDpToPixels(this, 8);
                ivNotification.LayoutParameters = ivLayoutParams;
                AddView(ivNotification);

                tvNotification = new TextView(context);
                LinearLayout.LayoutParams tvLayoutParams = new(LayoutParams.WrapContent, LayoutParams.WrapContent);

                tvNotification.LayoutParameters = tvLayoutParams;
                AddView(tvNotification);
            }
        }
        #region Public types
        /// <summary>
        /// Numbering starts at 1, so bookmarkButton is 1 and toolsButton is 5, and no member has
        /// the default value 0.
        /// </summary>
        public enum ToolbarButton
        {
            bookmarkButton = 1,
            questionNotesButton,
            feedbackButton,
            textSizeButton,
            toolsButton
        }

        #endregion

        #region Public interfaces

        /// <summary>
        /// Contract for the host activity: it receives question update and viewed-question change
        /// notifications and exposes the detail view model.
        /// </summary>
        public interface IExamQuestionDetailFragmentActivity
        {
            void HandleQuestionUpdated(object sender, System.EventArgs e);
            void HandleViewedQuestionChanged(object sender, ExamQuestionDetailFragment.ViewedQuestionChangedEventArgs e);
            ExamQuestionDetailViewModel DetailViewModel { get; }
        }

        #endregion
    }
}
#pragma warning restore CA1416 // Validate platform compatibility
