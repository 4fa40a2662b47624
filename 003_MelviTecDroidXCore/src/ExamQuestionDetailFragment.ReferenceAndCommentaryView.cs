using System;
using System.Linq;
using MelviTec.BusinessModel;
using MelviTec.ViewModel;

using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Android.Webkit;
using Android.Util;
using Android.Views;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Android.Media;
using Android.Content.Res;
using Android.Text;
using static MelviTec.DroidXCore.ExamQuestionListFragment;

namespace MelviTec.DroidXCore
{
    /// <summary>
    /// Question detail fragment inside of the question pager.
    /// Displays data for a single question.
    /// </summary>
    public partial class ExamQuestionDetailFragment : Fragment
    {
        private partial class ReferenceAndCommentaryView : LinearLayout
        {
            /// <summary>
            /// Both aliases are read once per view. Their SettingValue is the label of the
            /// remediation tabs, and the CheckedChange handler also compares it against the tapped
            /// tab's text, so both uses see the same value.
            /// </summary>
            private BusinessModel.ClientSetting m_remediatonField1Alias = BusinessModel.ClientSetting.GetClientSettingBySettingCode((int)Constant.ClientSetting.ClientSettingCode.QuestionRemediationField1Alias);
            private BusinessModel.ClientSetting m_remediatonField2Alias = BusinessModel.ClientSetting.GetClientSettingBySettingCode((int)Constant.ClientSetting.ClientSettingCode.QuestionRemediationField2Alias);

            /// <summary>
            /// Keeps link taps inside reference and remediation HTML from navigating the embedded
            /// WebView in place.
            /// </summary>
            public class RefrenceWebViewClient : WebViewClient
            {
                public override bool ShouldOverrideUrlLoading(WebView view, string url)
                {
                    // Only links starting with "http" or "www" (after trimming, in any case) open
                    // in the generic web view screen. Any other link, including an empty one, does
                    // nothing.
                    if (!string.IsNullOrEmpty(url) &&
                        (url.Trim().ToLower().StartsWith("http") || url.Trim().ToLower().StartsWith("www")))
                    {
                        NavigationUtility.NavigateToGenericWebView(LanguageManager.LocalizedWord.Refrence, url, false);
                    }
                    // Returning true in every case means the embedded WebView never loads the
                    // tapped URL itself, so the loaded content stays on screen.
                    return true;
                }
            }

            /// <summary>
            /// Builds one tab per available content type, in the fixed order commentary, reference,
            /// remediation field 1, remediation field 2. Each content view is added below the
            /// segmented control, and the tab handler picks which one is shown.
            /// </summary>
            public ReferenceAndCommentaryView(Context context,
                                              ExamQuestionDetailViewModel.ExamQuestionDetailItem viewModel) : base(context)
            {
                // Set data member of view model
                m_questionDetailItem = viewModel;

                // Set layout of root view
                AndroidUtility.ConvertDpToPixels(this, 10);
                // Vertical, so the segmented control sits on top and the content views stack below
                // it. All but one are hidden once a tab is checked.
                this.Orientation = Android.Widget.Orientation.Vertical;

                // Create and add heading to layout
                m_segmentedControl = new CustomSegmentedControl(context);
                // The background and BackColor share the same gray, so unselected segments blend
                // into the bar. The selected segment is marked by its white background.
                m_segmentedControl.SetBackgroundColor(AndroidUtility.ParseHexStringToColor("#DADADA"));
                m_segmentedControl.TextColor = Android.Graphics.Color.Black;
                m_segmentedControl.BackColor = AndroidUtility.ParseHexStringToColor("#DADADA");
                m_segmentedControl.BorderColor = Android.Graphics.Color.Transparent;
                m_segmentedControl.SelectedTextColor = Android.Graphics.Color.Black;
                m_segmentedControl.SelectedBackColor = Android.Graphics.Color.White;
                m_segmentedControl.PressedTextColor = Color.Black;
                m_segmentedControl.PressedBackColor = Color.Transparent;
                m_segmentedControl.DisableTextColor = Color.Black;
                m_segmentedControl.DisableBackColor = Color.Transparent;

                var buttonLayoutParam = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                buttonLayoutParam.Gravity = GravityFlags.CenterHorizontal;
                m_segmentedControl.LayoutParameters = buttonLayoutParam;

                this.AddView(m_segmentedControl);
                // Records the Id of the first tab created so it can be checked at the end. It
                // stays null when the question has no commentary, reference or remediation
                // content, and then no tab is checked.
                int? firstTabId = null;
                // Tab labels are compared as text in the CheckedChange handler. "Commentary" here
                // must match the literal used there.
                if (m_questionDetailItem.HasCommentary == true)
                {
                    CustomSegmentedControl.SegmentItem commentaryButton = m_segmentedControl.CreateSegmentItem();
                    commentaryButton.Text = "Commentary";
                    m_segmentedControl.SegmentButtonList.Add(commentaryButton);

                    m_commentaryView = new CommentaryView(context, viewModel);
                    m_commentaryView.SetBackgroundColor(Color.White);
                    m_commentaryView.SetPadding(AndroidUtility.ConvertDpToPixels(context, 10),
                                           AndroidUtility.ConvertDpToPixels(context, 10),
                                           AndroidUtility.ConvertDpToPixels(context, 10),
                                           AndroidUtility.ConvertDpToPixels(context, 10));
                    m_commentaryView.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                    this.AddView(m_commentaryView);
                    // Tabs are added in order, so only the first tab created sets firstTabId.
                    if (firstTabId == null)
                    {
                        firstTabId = commentaryButton.Id;
                    }
                }
                if (m_questionDetailItem.HasReference == true)
                {
                    CustomSegmentedControl.SegmentItem referenceButton = m_segmentedControl.CreateSegmentItem();
                    // Must match the "Reference" literal compared in the CheckedChange handler.
                    referenceButton.Text = "Reference";
                    m_segmentedControl.SegmentButtonList.Add(referenceButton);

                    m_referenceWebView = new WebView(context);
                    m_referenceWebView.SetBackgroundColor(Color.White);
                    // Each WebView gets its own client instance so link taps are redirected the
                    // same way in every tab.
                    m_referenceWebView.SetWebViewClient(new RefrenceWebViewClient());
                    m_referenceWebView.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                    this.AddView(m_referenceWebView);
                    if (firstTabId == null)
                    {
                        firstTabId = referenceButton.Id;
                    }
                }
                if (m_questionDetailItem.HasRemediationField1 == true)
                {
                    CustomSegmentedControl.SegmentItem remediationField1Button = m_segmentedControl.CreateSegmentItem();
                    // The tab label comes from a client setting, so the handler finds this tab by
                    // that same setting value, not by a fixed string.
                    remediationField1Button.Text = m_remediatonField1Alias.SettingValue;
                    m_segmentedControl.SegmentButtonList.Add(remediationField1Button);

                    m_remediationField1WebView = new WebView(context);
                    m_remediationField1WebView.SetBackgroundColor(Color.White);
                    m_remediationField1WebView.SetWebViewClient(new RefrenceWebViewClient());
                    m_remediationField1WebView.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                    this.AddView(m_remediationField1WebView);
                    if (firstTabId == null)
                    {
                        firstTabId = remediationField1Button.Id;
                    }
                }
                if (m_questionDetailItem.HasRemediationField2 == true)
                {
                    CustomSegmentedControl.SegmentItem remediationField2Button = m_segmentedControl.CreateSegmentItem();
                    // The label comes from the second alias. The handler reaches this tab through
                    // its final else branch, so no text comparison is needed for it.
                    remediationField2Button.Text = m_remediatonField2Alias.SettingValue;
                    m_segmentedControl.SegmentButtonList.Add(remediationField2Button);

                    m_remediationField2WebView = new WebView(context);
                    m_remediationField2WebView.SetBackgroundColor(Color.White);
                    m_remediationField2WebView.SetWebViewClient(new RefrenceWebViewClient());
                    m_remediationField2WebView.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                    this.AddView(m_remediationField2WebView);
                    if (firstTabId == null)
                    {
                        firstTabId = remediationField2Button.Id;
                    }
                }
                
                // Called only after every SegmentItem has been added to SegmentButtonList, so all
                // tabs exist before the control is built. Items added later would not be part of
                // this construction.
                m_segmentedControl.ConstructSegments();
                // Loads content into the views created above. It has to run after those views
                // exist, because PopulateText touches only the views whose Has flags are true.
                PopulateText();
                m_segmentedControl.ViewCornerRadius = AndroidUtility.ConvertDpToPixels(context, 10);
                // The text of the checked radio button decides which content view is visible. The
                // branches are tested in the order commentary, reference, remediation field 1, and
                // any other text falls to remediation field 2. The visible view is shown directly,
                // and the others are hidden only when they were created.
                m_segmentedControl.CheckedChange += (object sender, RadioGroup.CheckedChangeEventArgs e) => {
                    RadioButton rb = (RadioButton)m_segmentedControl.FindViewById(e.CheckedId);
                    // The text comparison depends on the tab labels being distinct. A remediation
                    // alias equal to "Commentary" or "Reference" would be handled by the earlier
                    // branch.
                    if (rb.Text == "Commentary")
                    {
                        m_commentaryView.Visibility = ViewStates.Visible;
                        if (m_referenceWebView != null)
                        {
                            m_referenceWebView.Visibility = ViewStates.Gone;
                        }
                        if (m_remediationField1WebView != null)
                        {
                            m_remediationField1WebView.Visibility = ViewStates.Gone;
                        }
                        if (m_remediationField2WebView != null)
                        {
                            m_remediationField2WebView.Visibility = ViewStates.Gone;
                        }
                    }
                    else if (rb.Text == "Reference")
                    {
                        m_referenceWebView.Visibility = ViewStates.Visible;
                        if (m_commentaryView != null)
                        {
                            m_commentaryView.Visibility = ViewStates.Gone;
                        }
                        if (m_remediationField1WebView != null)
                        {
                            m_remediationField1WebView.Visibility = ViewStates.Gone;
                        }
                        if (m_remediationField2WebView != null)
                        {
                            m_remediationField2WebView.Visibility = ViewStates.Gone;
                        }
                    }
                    else if (rb.Text == m_remediatonField1Alias.SettingValue)
                    {
                        m_remediationField1WebView.Visibility = ViewStates.Visible;
                        if (m_commentaryView != null)
                        {
                            m_commentaryView.Visibility = ViewStates.Gone;
                        }
                        if (m_referenceWebView != null)
                        {
                            m_referenceWebView.Visibility = ViewStates.Gone;
                        }
                        if (m_remediationField2WebView != null)
                        {
                            m_remediationField2WebView.Visibility = ViewStates.Gone;
                        }
                    }
                    else
                    {
                        m_remediationField2WebView.Visibility = ViewStates.Visible;
                        if (m_commentaryView != null)
                        {
                            m_commentaryView.Visibility = ViewStates.Gone;
                        }
                        if (m_referenceWebView != null)
                        {
                            m_referenceWebView.Visibility = ViewStates.Gone;
                        }
                        if (m_remediationField1WebView != null)
                        {
                            m_remediationField1WebView.Visibility = ViewStates.Gone;
                        }
                    }
                };
                // Checking the first tab after the handler is attached makes the handler run once
                // at build time. That leaves exactly one content view visible and the others gone.
                // Before this call, every added content view is visible.
                if (firstTabId != null)
                {
                    m_segmentedControl.Check(firstTabId.Value);
                }
            }

            /// <summary>
            /// Reloads commentary, reference and remediation content. The Has flags must have the
            /// same values as when the view was built, because each branch uses the view created
            /// under that flag. The HTML is regenerated with the parent view model's current
            /// PreferredTextSize.
            /// </summary>
            public void PopulateText()
            {
                // Only need to populate if it was created
                if (m_questionDetailItem.HasCommentary == true)
                {
                    m_commentaryView.PopulateText();
                }
                if (m_questionDetailItem.HasReference == true)
                {
                    string referenceHtml = m_questionDetailItem.GenerateTextSizeAwareHTML(m_questionDetailItem.Question.Reference, FontFamily, m_questionDetailItem.ParentViewModel.PreferredTextSize);
                    // LoadDataWithBaseURL takes the HTML string directly, with a text/html MIME type and
                    // utf-8 encoding.
                    m_referenceWebView.LoadDataWithBaseURL(null, referenceHtml, "text/html", "utf-8", null);
                }
                if (m_questionDetailItem.HasRemediationField1 == true)
                {
                    string remediationHtml1 = m_questionDetailItem.GenerateTextSizeAwareHTML(m_questionDetailItem.Question.RemediationField1, FontFamily, m_questionDetailItem.ParentViewModel.PreferredTextSize);
                    m_remediationField1WebView.LoadDataWithBaseURL(null, remediationHtml1, "text/html", "utf-8", null);
                }
                if (m_questionDetailItem.HasRemediationField2 == true)
                {
                    string remediationHtml2 = m_questionDetailItem.GenerateTextSizeAwareHTML(m_questionDetailItem.Question.RemediationField2, FontFamily, m_questionDetailItem.ParentViewModel.PreferredTextSize);
                    m_remediationField2WebView.LoadDataWithBaseURL(null, remediationHtml2, "text/html", "utf-8", null);
                }
            }
        }
        
        /// <summary>
        /// Internal class representing the layout of an exam question detail page view.
        /// </summary>
        private partial class QuestionDetailView : ScrollView
        {
            /// <summary>
            /// View model representing detailed data for exam question to be displayed.
            /// </summary>
            private ExamQuestionDetailViewModel.ExamQuestionDetailItem m_questionDetailItem;

            /// <summary>
            /// Root container layout of the question detail view.
            /// </summary>
            private LinearLayout m_containerLayout;

            /// <summary>
            /// View displayed in lieu of all other question detail information if the 
            /// question has been locked by time-release rules.
            /// </summary>
            private TimeReleaseLockView m_timeReleaseLockView;

            /// <summary>
            /// View displayed in lieu of all other question detail information if the 
            /// question has been designated as not scored.
            /// </summary>
            private NotScoredLockView m_notScoredLockView;

            /// <summary>
            /// View containing the banner and description message related to the question's submission status.
            /// </summary>
            private QuestionBannerView m_bannerView;

            /// <summary>
            /// View showing the question's position within a series of questions, if the
            /// question belongs to a question series.
            /// </summary>
            private QuestionSeriesView m_questionSeriesView;

            /// <summary>
            /// View containing the question stem display.
            /// </summary>
            private QuestionStemView m_stemView;

            /// <summary>
            /// View containing the selectable answer options for the question.
            /// </summary>
            private QuestionAnswerOptionView m_answerOptionView;

            /// <summary>
            /// View containing the single-column image answer options for the question.
            /// </summary>
            private SingleColumnQuestionImageAnswerOptionView m_singleAnswerOptionImageView;

            /// <summary>
            /// View containing the dual-column image answer options for the question.
            /// </summary>
            private DualColumnQuestionImageAnswerOptionView m_dualAnswerOptionImageView;

            /// <summary>
            /// Button to be pressed to submit an answer.
            /// This is used for select/multiselect questions that are marked to require a "submit" button click
            /// to submit an answer.
            /// </summary>
            private Button m_submitAnswerButton;

            /// <summary>
            /// The container view for the remediation view segmented control and the content that is defined for it to show.
            /// That content will either be a detailed reference, or commentary.
            /// Also, if the question has been completed, correctly or incorrectly, the remediation view content will be displayed.
            /// </summary>
            private ReferenceAndCommentaryView m_referenceAndCommentaryView;

            /// <summary>
            /// Event raised when a new answer option is selected at the detail view level.
            /// </summary>
            public event EventHandler<AnswerOptionSelectedEventArgs> AnswerOptionSelected;

            /// <summary>
            /// Event raised when the "submit answer" button is clicked.
            /// This is relevant to multi-select and select questions that have been marked
            /// as requiring a button click to submit answers.
            /// </summary>
            public event EventHandler<EventArgs> SubmitAnswerButtonClicked;
            
            /// <summary>
            /// Initializes a new instance of the <see cref="MelviTec.DroidXCore.ExamQuestionDetailFragment.QuestionDetailView"/> class.
            /// </summary>
            /// <param name="context">Context to use for the control.</param>
            /// <param name="questionDetailItem">Question detail item to display.</param>
            public QuestionDetailView(Context context, ExamQuestionDetailViewModel.ExamQuestionDetailItem questionDetailItem) : base(context)
            {
                // Set view model
                m_questionDetailItem = questionDetailItem;

                // Configure layout of root view
                this.SetBackgroundColor(Color.Rgb(225, 225, 225));

                // Build view, depending on locked and submission status, and on the nature of the question.
                ConstructView();
            }

            /// <summary>
            /// Method to build the exam question detail view, using the constructors and methods of
            /// sub-views.
            /// </summary>
            private void ConstructView()
            {
                // Clear view children in the event this is a rebuild
                this.RemoveAllViews();
                // Collect any garbage from prior clear of container layout
                GC.Collect();

                // First determine if question has been locked by time-release. If so,
                // we only show the time-release information.
                if (m_questionDetailItem.IsLockedByTimeRelease == true)
                {
                    // Clear all members of view in case this is a re-build
                    m_timeReleaseLockView = null;
                    // Each branch resets every member before rebuilding. A rebuild can switch
                    // between the locked, not scored and normal layouts, and stale references from
                    // an earlier layout would otherwise remain.
                    m_notScoredLockView = null;
                    m_containerLayout = null;
                    m_bannerView = null;
                    m_questionSeriesView = null;
                    m_stemView = null;

                    // Handlers are detached before the reference is dropped, so a removed child
                    // view cannot keep raising AnswerOptionSelected or Click into this view.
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

                    // Add container layout
                    m_containerLayout = new LinearLayout(this.Context);
                    m_containerLayout.Orientation = Android.Widget.Orientation.Vertical;
                    m_containerLayout.LayoutParameters = new LinearLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);                       
                    // A ScrollView takes a single direct child, so every sub-view goes into this
                    // vertical container and never into the ScrollView itself.
                    this.AddView(m_containerLayout);

                    // Add time-release lock view
                    m_timeReleaseLockView = new TimeReleaseLockView(this.Context, m_questionDetailItem);
                    var timeReleaseLockViewLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                    timeReleaseLockViewLayoutParams.BottomMargin = AndroidUtility.ConvertDpToPixels(this, 5);
                    m_timeReleaseLockView.LayoutParameters = timeReleaseLockViewLayoutParams;
                    // When the question is locked by time release, this lock view is the only
                    // content. The time-release check comes before the not scored check, so it
                    // takes precedence when both apply.
                    m_containerLayout.AddView(m_timeReleaseLockView);

                    // No other view will be displayed
                    return;
                }
                // Second, determine if question has been locked by not scored. If so,
                // we only show the not scored information.
                if (m_questionDetailItem.IsLockedByNotScored == true)
                {
                    // Clear all members of view in case this is a re-build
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

                    // Add container layout
                    m_containerLayout = new LinearLayout(this.Context);
                    m_containerLayout.Orientation = Android.Widget.Orientation.Vertical;
                    m_containerLayout.LayoutParameters = new LinearLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);                       
                    this.AddView(m_containerLayout);

                    // Add not scored view
                    m_notScoredLockView = new NotScoredLockView(this.Context, m_questionDetailItem);
                    var notScoredLockViewLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                    notScoredLockViewLayoutParams.BottomMargin = AndroidUtility.ConvertDpToPixels(this, 5);
                    m_notScoredLockView.LayoutParameters = notScoredLockViewLayoutParams;
                    // When the question is not scored (and not time-locked), only the not scored
                    // notice is shown.
                    m_containerLayout.AddView(m_notScoredLockView);

                    // No other view will be displayed
                    return;
                }

                // Clear all members of view in case this is a re-build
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

                // From here the normal layout is built top to bottom, and the order of the AddView
                // calls is the order on screen: banner, series, stem, answer options, submit
                // button, remediation.
                m_referenceAndCommentaryView = null;

                // For normal questions/answers, add the container and build the sub-views.
                // Create and add container layout
                m_containerLayout = new LinearLayout(this.Context);
                m_containerLayout.Orientation = Android.Widget.Orientation.Vertical;
                m_containerLayout.LayoutParameters = new LinearLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);                       
                this.AddView(m_containerLayout);

                // Add banner view
                if (string.IsNullOrEmpty(m_questionDetailItem.StatusBannerText) == false)
                {
                    m_bannerView = new QuestionBannerView(this.Context, m_questionDetailItem);
                    var bannerViewLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                    bannerViewLayoutParams.BottomMargin = AndroidUtility.ConvertDpToPixels(this, 5);
                    m_bannerView.LayoutParameters = bannerViewLayoutParams;
                    m_containerLayout.AddView(m_bannerView);
                }

                // Add "question X of Y" view
                if (m_questionDetailItem.QuestionSeries != null)
                {
                    m_questionSeriesView = new QuestionSeriesView(this.Context, m_questionDetailItem);
                    var questionSeriesViewLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                    questionSeriesViewLayoutParams.BottomMargin = AndroidUtility.ConvertDpToPixels(this, 5);
                    m_questionSeriesView.LayoutParameters = questionSeriesViewLayoutParams;
                    m_containerLayout.AddView(m_questionSeriesView);
                }

                // Add question stem
                m_stemView = new QuestionStemView(this.Context, m_questionDetailItem);
                var stemViewLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                m_stemView.LayoutParameters = stemViewLayoutParams;
                m_containerLayout.AddView(m_stemView);
                // Removing the handler before adding it keeps each audio view subscribed exactly
                // once, even if the same view instance is wired again.
                if (m_stemView.AudioViewList != null)
                {
                    foreach(OasisCustomQuestionAudioView audioView in m_stemView.AudioViewList)
                    {
                        audioView.PlayToggleButtonClicked -= PlayButtonClicked;
                        audioView.PlayToggleButtonClicked += PlayButtonClicked;
                    }
                }

                // Add answer options
                if (m_questionDetailItem.HasImageAnswerOptions == true)
                {
                    // Add container for single or dual column image answer options (depending on device type)
                    if (Utility.GetUserInterfaceIdiomIsPhone() == true)
                    {
                        // Single column
                        m_singleAnswerOptionImageView = new SingleColumnQuestionImageAnswerOptionView(this.Context, m_questionDetailItem);
                        m_singleAnswerOptionImageView.AnswerOptionSelected += HandleQuestionImageAnswerOptionSelected;
                        var singleAnswerOptionImageViewLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                        singleAnswerOptionImageViewLayoutParams.TopMargin = AndroidUtility.ConvertDpToPixels(this, 20);
                        singleAnswerOptionImageViewLayoutParams.BottomMargin = AndroidUtility.ConvertDpToPixels(this, 10);
                        m_singleAnswerOptionImageView.LayoutParameters = singleAnswerOptionImageViewLayoutParams;
                        m_containerLayout.AddView(m_singleAnswerOptionImageView);
                    }
                    else
                    {
                        // Dual column
                        m_dualAnswerOptionImageView = new DualColumnQuestionImageAnswerOptionView(this.Context, m_questionDetailItem);
                        m_dualAnswerOptionImageView.AnswerOptionSelected += HandleQuestionImageAnswerOptionSelected;
                        var dualAnswerOptionImageViewLayoutParams = new LinearLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
                        dualAnswerOptionImageViewLayoutParams.TopMargin = AndroidUtility.ConvertDpToPixels(this, 20);
                        dualAnswerOptionImageViewLayoutParams.BottomMargin = AndroidUtility.ConvertDpToPixels(this, 10);
                        m_dualAnswerOptionImageView.LayoutParameters = dualAnswerOptionImageViewLayoutParams;
                        m_containerLayout.AddView(m_dualAnswerOptionImageView);
                    }
                }
                else
                {
                    // Add container for answer options
                    m_answerOptionView = new QuestionAnswerOptionView(this.Context, m_questionDetailItem);
                    m_answerOptionView.AnswerOptionSelected += HandleQuestionAnswerOptionSelected;
                    var answerOptionsViewLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                    answerOptionsViewLayoutParams.TopMargin = AndroidUtility.ConvertDpToPixels(this, 20);
                    answerOptionsViewLayoutParams.BottomMargin = AndroidUtility.ConvertDpToPixels(this, 10);
                    m_answerOptionView.LayoutParameters = answerOptionsViewLayoutParams;
                    m_containerLayout.AddView(m_answerOptionView);
                }

                // Add submit button, if question is configured for "submit answer" button usage
                if ((m_questionDetailItem.ParentViewModel.UseButtonToSubmitQuestionAnswer == true) &&
                    ((m_questionDetailItem.AnswerStatus != ExamQuestionDetailViewModel.ExamQuestionDetailItem.QuestionAnswerStatus.Graded)))
                {
                    m_submitAnswerButton = new Android.Widget.Button(this.Context);
                    m_submitAnswerButton.SetPadding(AndroidUtility.ConvertDpToPixels(this, 10),
                                                    AndroidUtility.ConvertDpToPixels(this, 10),
                                                    AndroidUtility.ConvertDpToPixels(this, 10),
                                                    AndroidUtility.ConvertDpToPixels(this, 10));
                    m_submitAnswerButton.Text = m_questionDetailItem.ParentViewModel.QuestionAnswerSubmitButtonText;
                    m_submitAnswerButton.SetTextColor(Android.Graphics.Color.White);
                    m_submitAnswerButton.SetBackgroundColor(Android.Graphics.Color.Rgb(0, 128, 255));                    
                    var submitButtonViewLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                    submitButtonViewLayoutParams.TopMargin = AndroidUtility.ConvertDpToPixels(this, 10);
                    m_submitAnswerButton.LayoutParameters = submitButtonViewLayoutParams;
                    m_submitAnswerButton.Click += HandleSubmitAnswerButtonClicked;
                    m_containerLayout.AddView(m_submitAnswerButton);
                }

                // Add container for remediation views if the question has been completed.
                if ((m_questionDetailItem.DoShowRemediationMaterial == true) &&
                    (m_questionDetailItem.AnswerStatus == ExamQuestionDetailViewModel.ExamQuestionDetailItem.QuestionAnswerStatus.Graded))
                {
                    m_referenceAndCommentaryView = new ReferenceAndCommentaryView(this.Context, m_questionDetailItem);
                    var containerLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                    containerLayoutParams.TopMargin = AndroidUtility.ConvertDpToPixels(this, 10);
                    m_referenceAndCommentaryView.LayoutParameters = containerLayoutParams;
                    m_containerLayout.AddView(m_referenceAndCommentaryView);

                    // Commentary may be absent, and it may have no audio. Both are checked before
                    // audio handlers are wired.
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

            /// <summary>
            /// Method to force the detail view to reconstruct it's view for the question
            /// detail being displayed in the form of child views.
            /// </summary>
            public void ReloadView()
            {
                // Rebuilds every child view from the current state of the question detail item.
                // Locked status, answer status and submit button usage are re-read each time.
                ConstructView();
            }

            /// <summary>
            /// Method called when the submit answer button is clicked.
            /// </summary>
            /// <param name="sender">Object that raised the event.</param>
            /// <param name="e">Event args.</param>
            private void HandleSubmitAnswerButtonClicked(object sender, EventArgs e)
            {
                // With no subscribers the click is ignored.
                if (this.SubmitAnswerButtonClicked != null)
                {
                    this.SubmitAnswerButtonClicked(this, EventArgs.Empty);
                }
            }

            /// <summary>
            /// Method called when an answer option is selected at the child control level,
            /// to propagate the event up, converting at the view level to the detail view containing
            /// the child view.
            /// </summary>
            /// <param name="sender">Object that raised the event.</param>
            /// <param name="e">Event args.</param>
            private void HandleQuestionAnswerOptionSelected(object sender, QuestionAnswerOptionView.AnswerOptionSelectedEventArgs e)
            {
                // Re-raises the child's event with this view as the sender and a new args object
                // holding the same selected option, so listeners depend only on the detail view's
                // event.
                if (this.AnswerOptionSelected != null)
                {
                    this.AnswerOptionSelected(this,
                        new AnswerOptionSelectedEventArgs(e.SelectedUserAnswerOption));
                }
            }

            /// <summary>
            /// Method called when an answer option is selected at the child control level,
            /// to propagate the event up, converting at the view level to the detail view containing
            /// the child view.
            /// </summary>
            /// <param name="sender">Object that raised the event.</param>
            /// <param name="e">Event args.</param>
            private void HandleQuestionImageAnswerOptionSelected(object sender, SingleColumnQuestionImageAnswerOptionView.AnswerOptionSelectedEventArgs e)
            {
                // The single-column image view has its own args type, which this overload converts
                // to the detail view's args.
                if (this.AnswerOptionSelected != null)
                {
                    this.AnswerOptionSelected(this,
                        new AnswerOptionSelectedEventArgs(e.SelectedUserAnswerOption));
                }
            }

            /// <summary>
            /// Method called when an answer option is selected at the child control level,
            /// to propagate the event up, converting at the view level to the detail view containing
            /// the child view.
            /// </summary>
            /// <param name="sender">Object that raised the event.</param>
            /// <param name="e">Event args.</param>
            private void HandleQuestionImageAnswerOptionSelected(object sender, DualColumnQuestionImageAnswerOptionView.AnswerOptionSelectedEventArgs e)
            {
                // The dual-column overload does the same conversion for the dual-column args type.
                // The -= and += calls pick the overload that matches each child view's event type.
                if (this.AnswerOptionSelected != null)
                {
                    this.AnswerOptionSelected(this,
                        new AnswerOptionSelectedEventArgs(e.SelectedUserAnswerOption));
                }
            }
        }
    }
}
