/*
 * Builds the panel shown beneath an exam question, in which a segmented control switches between a
 * commentary pane (text plus images, videos and audio) and up to three HTML web views for the
 * reference and two remediation fields. ReferenceAndCommentaryView creates a segment and a pane
 * only for each section the detail item reports having. It wires the checked-change event to show
 * one pane and hide the others, then checks the first segment it created. Its PopulateText pushes
 * the preferred text size into every pane and hands the commentary part to
 * CommentaryView.PopulateText. Taps on commentary images and videos store a view model in a shared
 * state holder and then start a modal activity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using MelviTec.BusinessModel;
using MelviTec.ViewModel;

namespace MelviTec.DroidCore
{
	public partial class ExamQuestionDetailFragment : Fragment
	{		
		#region private classes
		private partial class CommentaryView : LinearLayout
		{
			/// <summary>
			/// Builds the children in a fixed top-to-bottom order: commentary text, then images,
			/// then videos, then audio. Each entry in the item's commentary image, video and audio
			/// lists produces exactly one child view.
			/// </summary>
			public CommentaryView(Context context, ExamQuestionDetailViewModel.ExamQuestionDetailItem aQuestionDetailItem): base(context)
			{
                m_questionDetailItem = aQuestionDetailItem;

                this.Orientation = Android.Widget.Orientation.Vertical;

                // A 10 dp spacing value. Each media child gets half of it as top margin and half
                // as bottom margin, so two adjacent media items end up 5 + 5 = 10 dp apart.
                int _bufferSpace = AndroidUtility.ConvertDpToPixels(this, 10);

                //Commentary
                m_commentaryTextView = new TextView(context);
                m_commentaryTextView.LayoutParameters = new LinearLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
                // PopulateText reads both m_commentaryTextView and m_questionDetailItem, so it can
                // only run after both have been assigned above.
                PopulateText();
                AddView(m_commentaryTextView);

                //Image
                m_imageViewList = new List<ImageView>();
                // A commentary image entry only carries an ImageID. The file path comes from the
                // first entry in ImageList with the same ImageID.
                foreach (var _commentaryImage in m_questionDetailItem.CommentaryImageList)
                {
                    var _image = m_questionDetailItem.ImageList.Where(x => x.ImageID == _commentaryImage.ImageID).FirstOrDefault();
                    ImageView _imageView = new ImageView(context);
                    _imageView.SetScaleType(ImageView.ScaleType.FitCenter);
                    // The bitmap is decoded scaled down for a 360 x 240 dp target, and the call
                    // waits on the task's Result. The constructor therefore does not continue
                    // until each image has loaded.
                    Bitmap _commentaryScaledBitmap = AndroidUtility.BitmapUtility.LoadScaledDownBitmapForDisplayAsync(FileUtility.GetAbsoluteFilePath(_image.FilePath), AndroidUtility.ConvertDpToPixels(this, 360), AndroidUtility.ConvertDpToPixels(this, 240)).Result;
                    _imageView.SetImageBitmap(_commentaryScaledBitmap);
                    // Every image box is full width and a fixed 240 dp high. The FitCenter scale
                    // type keeps the picture's aspect ratio inside that box.
                    LinearLayout.LayoutParams _commentaryImageViewLayoutParam = new LinearLayout.LayoutParams(Android.Widget.LinearLayout.LayoutParams.MatchParent, AndroidUtility.ConvertDpToPixels(this, 240));
                    _commentaryImageViewLayoutParam.SetMargins(0, _bufferSpace / 2, 0, _bufferSpace / 2);
                    _imageView.LayoutParameters = _commentaryImageViewLayoutParam;
                    m_imageViewList.Add(_imageView);
                    AddView(_imageView);

                    // Since C# 5 a foreach variable is fresh on each pass, so each lambda captures
                    // its own entry and a tap opens that image's QuestionImageID. The whole
                    // commentary image list is passed along with the ID.
                    _imageView.Click += (object sender, EventArgs e) =>
                    {
                        HandleImageTapGesture(_commentaryImage.QuestionImageID, m_questionDetailItem.CommentaryImageList);
                    };
                }

                //Video
                m_videoViewList = new List<OasisCustomQuestionVideoView>();
                // Every video entry gets a view, whether or not its file is present on the device.
                foreach (var _commentaryVideo in m_questionDetailItem.CommentaryVideoList)
                {
                    OasisCustomQuestionVideoView _videoView = new OasisCustomQuestionVideoView(context);

                    //Set Video Path
                    string _videoPath = FileUtility.GetAbsoluteFilePath(_commentaryVideo.FilePath);
                    // When the file is missing, VideoPath is left null. HandleVideoTapGesture
                    // treats that null as the cue to show the "cannot find video" alert instead of
                    // playing.
                    if (System.IO.File.Exists(_videoPath))
                    {
                        _videoView.VideoPath = _videoPath;

                        //Video Cover
                        string _coverPath = FileUtility.GetAbsoluteFilePath(_commentaryVideo.IconImageFilePath);
                        if (System.IO.File.Exists(_coverPath))
                        {
                            // Existence is tested on the absolute cover path, but the cover view
                            // is given the entry's IconImageFilePath exactly as stored.
                            _videoView.VideoCover.ImageCoverPath = _commentaryVideo.IconImageFilePath;
                        }
                    }
                    else
                    {
                        _videoView.VideoPath = null;

                        // After logging, a download of the file's URL is requested. This view
                        // keeps its null VideoPath, because nothing here assigns the path again.
                        AppLogger.Warn("Video file is missing for video of MainSystemID " + _commentaryVideo.MainSystemID.ToString());

                        //Start download missing file
                        ExamAssetDownloadManager.Instance.DownloadAsset(_commentaryVideo.DownloadURL);
                    }

                    // A title that is empty, or that equals "video" after trimming and
                    // lowercasing, is treated as a placeholder and blanked. For example, " Video "
                    // becomes "".
                    if (string.IsNullOrEmpty(_commentaryVideo.Title) || _commentaryVideo.Title.Trim().ToLower() == "video")
                    {
                        _videoView.VideoTitleTextView.Text = "";
                    }
                    else
                    {
                        _videoView.VideoTitleTextView.SetText(_commentaryVideo.Title, TextView.BufferType.Normal);
                    }

                    // Captions follow the same placeholder rule as titles. A real caption is set
                    // as plain text with BufferType.Normal.
                    if (string.IsNullOrEmpty(_commentaryVideo.Caption) || _commentaryVideo.Caption.Trim().ToLower() == "video")
                    {
                        _videoView.VideoCaptionTextView.Text = "";
                    }
                    else if (!Utility.DoStringContainComplexHTML(_commentaryVideo.Caption))
                    {
                        _videoView.VideoCaptionTextView.SetText(_commentaryVideo.Caption, TextView.BufferType.Normal);
                    }
                    else
                    {
                        _videoView.VideoCaptionTextView.SetText(_commentaryVideo.Caption, TextView.BufferType.Normal);
                    }

                    //Layout param
                    LinearLayout.LayoutParams _commentaryVideoViewLayoutParam = new LinearLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
                    _commentaryVideoViewLayoutParam.SetMargins(0, _bufferSpace / 2, 0, _bufferSpace / 2);
                    _videoView.LayoutParameters = _commentaryVideoViewLayoutParam;

                    AddView(_videoView);

                    // The path is read from the view when the tap happens, so a missing file (a
                    // null path) leads to the alert.
                    _videoView.Click += (object sender, EventArgs e) =>
                    {
                        HandleVideoTapGesture(_videoView.VideoPath);
                    };
                }

                //Audio
                m_audioViewList = new List<OasisCustomQuestionAudioView>();
                // Audio views get their media URL as an absolute path. Whether the file exists is
                // only written to the console and does not change what is built.
                foreach (var _commentaryAudio in m_questionDetailItem.CommentaryAudioList)
                {
                    OasisCustomQuestionAudioView _audioView = new OasisCustomQuestionAudioView(context);
                    _audioView.MediaUrl = FileUtility.GetAbsoluteFilePath(_commentaryAudio.FilePath);

                    Console.WriteLine("AudioView Cover FileExist: " + FileUtility.CheckIsFileExists(FileUtility.GetAbsoluteFilePath(_commentaryAudio.FilePath)).ToString());

                    //Layout param
                    LinearLayout.LayoutParams _commentaryAudioLayoutParam = new LinearLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
                    _commentaryAudioLayoutParam.SetMargins(0, _bufferSpace / 2, 0, _bufferSpace / 2);
                    _audioView.LayoutParameters = _commentaryAudioLayoutParam;

                    //Add to view List
                    m_audioViewList.Add(_audioView);
                    AddView(_audioView);

                    // Title and caption are hidden after the view has been added, so commentary
                    // audio is shown without either.
                    _audioView.TitleTextView.Visibility = Android.Views.ViewStates.Gone;
                    _audioView.CaptionTextView.Visibility = Android.Views.ViewStates.Gone;
                }
			}

			/// <summary>
			/// Applies the view model's preferred text size, in dip, and then the commentary text.
			/// It is called by the constructor and again from
			/// ReferenceAndCommentaryView.PopulateText, so a new preferred size takes effect when
			/// that method runs.
			/// </summary>
			public void PopulateText()
			{
                m_commentaryTextView.SetTextSize(Android.Util.ComplexUnitType.Dip, m_questionDetailItem.ParentViewModel.PreferredTextSize);
                m_commentaryTextView.Text = m_questionDetailItem.Question.Commentary;
			}

			/// <summary>
			/// Pauses each view in m_audioViewList, which holds every audio view the constructor
			/// created.
			/// </summary>
			public void StopAllMedia()
			{
                foreach (OasisCustomQuestionAudioView _audioView in m_audioViewList)
                {
                    _audioView.Pause();
                }
			}

			/// <summary>
			/// The view model is built on the calling thread. On the main thread it is stored in
			/// AndroidStateActivity.Instance rather than passed in the intent, and the store
			/// happens before StartActivity is called.
			/// </summary>
			public void HandleImageTapGesture(int aQuestionImageToDisplayID, List<QuestionImage> aQuestionImageSet)
			{
                var _currentViewModel = new ImageModalViewModel(aQuestionImageToDisplayID, aQuestionImageSet);

                Utility.InvokeOnMainThread(() =>
                {
                    var imageModalIntent = new Intent(AppDelegateBase.CurrentActivity, typeof(ImageModalView));
                    AndroidStateActivity.Instance.ImageModalViewModel = _currentViewModel;
                    AppDelegateBase.CurrentActivity.StartActivity(imageModalIntent);
                });
			}

			/// <summary>
			/// A null or empty path, which the constructor sets when the video file is missing,
			/// produces a localized information alert instead of opening the video modal.
			/// </summary>
			public void HandleVideoTapGesture(string aVideoPath)
			{
                //Click on video cover
                Utility.InvokeOnMainThread(() =>
                {
                    if (!string.IsNullOrEmpty(aVideoPath))
                    {
                        var _videoModalViewModel = new VideoQuestionModalViewModel(aVideoPath);
                        var _videoModalIntent = new Intent(AppDelegateBase.CurrentActivity, typeof(VideoQuestionModalView));
                        AndroidStateActivity.Instance.VideoQuestionModalViewModel = _videoModalViewModel;
                        AppDelegateBase.CurrentActivity.StartActivity(_videoModalIntent);
                    }
                    else
                    {
                        //File not exist
                        DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.Information, LanguageManager.LocalizedWord.CannotFindVideo, LanguageManager.LocalizedButton.OK);
                    }
                });
            }
		}

		private class ReferenceAndCommentaryView : LinearLayout
		{
            /// <summary>
            /// Returning true for every URL means the web view never navigates by itself. Links
            /// beginning with "http" or "www", after trimming and ignoring case, open in the
            /// generic web view under the localized reference title. Any other URL, such as a
            /// "mailto:" link, does nothing.
            /// </summary>
            public class RefrenceWebViewClient : WebViewClient
            {
                public override bool ShouldOverrideUrlLoading(WebView view, string url)
                {
                    if (url.Trim().ToLower().StartsWith("http") || url.Trim().ToLower().StartsWith("www"))
                    {
                        NavigationUtility.NavigateToGenericWebView(LanguageManager.LocalizedWord.Refrence, url);
                    }
                    return true;
                }
            }

			private CustomSegmentedControl m_segmentedControl;
			/// <summary>
			/// Each web view and the commentary view is null when its section is absent. The
			/// checked-change handler null-checks every pane it hides.
			/// </summary>
			private WebView m_referenceWebView;
            private WebView m_remediationField1WebView;
            private WebView m_remediationField2WebView;
			private CommentaryView m_commentaryView;
			private ExamQuestionDetailViewModel.ExamQuestionDetailItem m_questionDetailItem;

			/// <summary>
			/// Returns null when the item has no commentary, since the view is only created in that
			/// case.
			/// </summary>
			public CommentaryView CommentaryView
			{
				get
				{
					return m_commentaryView;
				}
			}
            /// <summary>
            /// The client setting aliases are read when the instance is created. Their SettingValue
            /// serves as the segment label and is later compared against the checked button's text
            /// to tell which remediation segment was picked.
            /// </summary>
            private ClientSetting m_remediatonField1Alias = ClientSetting.GetClientSettingBySettingCode((int)Constants.ClientSettingCode.RemediationField1);
            private ClientSetting m_remediatonField2Alias = ClientSetting.GetClientSettingBySettingCode((int)Constants.ClientSettingCode.RemediationField2);

			public ReferenceAndCommentaryView(Context context, ExamQuestionDetailViewModel.ExamQuestionDetailItem viewModel) : base(context)
			{
				m_questionDetailItem = viewModel;
				// The same 10 dp value pads all four sides of the panel.
				int bufferSpace = AndroidUtility.ConvertDpToPixels(this, 10);
                this.Orientation = Android.Widget.Orientation.Vertical;
                this.SetBackgroundColor(Color.White);
                this.SetPadding(bufferSpace, bufferSpace, bufferSpace, bufferSpace);

                //Segmented control
                m_segmentedControl = new CustomSegmentedControl(context);
                var _segmentedControlLayoutParam = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                _segmentedControlLayoutParam.BottomMargin = AndroidUtility.ConvertDpToPixels(this, 10);
                _segmentedControlLayoutParam.Gravity = Android.Views.GravityFlags.CenterHorizontal;
                m_segmentedControl.LayoutParameters = _segmentedControlLayoutParam;
                AddView(m_segmentedControl);

                //Commentary
                int? _firstSegmentedButtonID = null;    //Set to the id of the first segmented button

                // Sections are added in a fixed order: commentary, reference, remediation 1,
                // remediation 2. _firstSegmentedButtonID keeps the ID of the first button created.
                // For example, with no commentary but a reference, the reference segment is the
                // one checked at start.
                if (m_questionDetailItem.HasCommentary)
                {
                    var _commentarySegmentedButton = m_segmentedControl.CreateSegmentItem();
                    _commentarySegmentedButton.Text = "Commentary";
                    m_segmentedControl.SegmentButtonList.Add(_commentarySegmentedButton);

                    m_commentaryView = new CommentaryView(context, viewModel);
                    m_commentaryView.LayoutParameters = new ViewGroup.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.WrapContent);
                    AddView(m_commentaryView);

                    if (_firstSegmentedButtonID == null)
                    {
                        _firstSegmentedButtonID = _commentarySegmentedButton.Id;
                    }
                }

                //Reference
                if (m_questionDetailItem.HasReference)
                {
                    var _referenceSegmentedButton = m_segmentedControl.CreateSegmentItem();
                    _referenceSegmentedButton.Text = "Reference";
                    m_segmentedControl.SegmentButtonList.Add(_referenceSegmentedButton);

                    m_referenceWebView = new WebView(context);
                    // Each web view gets its own link-handling client, so links in reference and
                    // remediation HTML all follow the same rule.
                    m_referenceWebView.SetWebViewClient(new RefrenceWebViewClient());
                    m_referenceWebView.LayoutParameters = new ViewGroup.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.WrapContent);
                    AddView(m_referenceWebView);

                    if (_firstSegmentedButtonID == null)
                    {
                        _firstSegmentedButtonID = _referenceSegmentedButton.Id;
                    }
                }

                //RemediationField1
                if (m_questionDetailItem.HasRemediationField1)
                {
                    var _remediationField1SegmentedButton = m_segmentedControl.CreateSegmentItem();
                    _remediationField1SegmentedButton.Text = m_remediatonField1Alias.SettingValue;
                    m_segmentedControl.SegmentButtonList.Add(_remediationField1SegmentedButton);

                    m_remediationField1WebView = new WebView(context);
                    m_remediationField1WebView.SetWebViewClient(new RefrenceWebViewClient());
                    m_remediationField1WebView.LayoutParameters = new ViewGroup.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.WrapContent);
                    AddView(m_remediationField1WebView);

                    if (_firstSegmentedButtonID == null)
                    {
                        _firstSegmentedButtonID = _remediationField1SegmentedButton.Id;
                    }
                }

                //RemediationField2
                if (m_questionDetailItem.HasRemediationField2)
                {
                    var _remediationField2SegmentedButton = m_segmentedControl.CreateSegmentItem();
                    _remediationField2SegmentedButton.Text = m_remediatonField2Alias.SettingValue;
                    m_segmentedControl.SegmentButtonList.Add(_remediationField2SegmentedButton);

                    m_remediationField2WebView = new WebView(context);
                    m_remediationField2WebView.SetWebViewClient(new RefrenceWebViewClient());
                    m_remediationField2WebView.LayoutParameters = new ViewGroup.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.WrapContent);
                    AddView(m_remediationField2WebView);

                    if (_firstSegmentedButtonID == null)
                    {
                        _firstSegmentedButtonID = _remediationField2SegmentedButton.Id;
                    }
                }

                //Once we're done adding, construct the radio buttons.
                m_segmentedControl.ConstructSegments();

                // Runs only after every present pane exists, because it loads HTML into each web
                // view that its Has* flag reports.
                PopulateText();

                // The segment is identified by its label text. "Commentary" and "Reference" are
                // checked first, then the remediation 1 alias, and any other label falls to
                // remediation 2. If a label matches more than one test, the earlier branch wins.
                m_segmentedControl.CheckedChange += delegate (object sender, RadioGroup.CheckedChangeEventArgs e)
                {
                    var _checkedSegmentedButton = m_segmentedControl.FindViewById(e.CheckedId) as RadioButton;

                    if (_checkedSegmentedButton.Text == "Commentary")
                    {
                        m_commentaryView.Visibility = Android.Views.ViewStates.Visible;

                        if (m_referenceWebView != null)
                            m_referenceWebView.Visibility = Android.Views.ViewStates.Gone;

                        if (m_remediationField1WebView != null)
                            m_remediationField1WebView.Visibility = Android.Views.ViewStates.Gone;

                        if (m_remediationField2WebView != null)
                            m_remediationField2WebView.Visibility = Android.Views.ViewStates.Gone;
                    }
                    else if (_checkedSegmentedButton.Text == "Reference")
                    {
                        m_referenceWebView.Visibility = Android.Views.ViewStates.Visible;

                        if (m_commentaryView != null)
                            m_commentaryView.Visibility = Android.Views.ViewStates.Gone;

                        if (m_remediationField1WebView != null)
                            m_remediationField1WebView.Visibility = Android.Views.ViewStates.Gone;

                        if (m_remediationField2WebView != null)
                            m_remediationField2WebView.Visibility = Android.Views.ViewStates.Gone;
                    }
                    else if (_checkedSegmentedButton.Text == m_remediatonField1Alias.SettingValue)
                    {
                        m_remediationField1WebView.Visibility = Android.Views.ViewStates.Visible;

                        if (m_commentaryView != null)
                            m_commentaryView.Visibility = Android.Views.ViewStates.Gone;

                        if (m_referenceWebView != null)
                            m_referenceWebView.Visibility = Android.Views.ViewStates.Gone;

                        if (m_remediationField2WebView != null)
                            m_remediationField2WebView.Visibility = Android.Views.ViewStates.Gone;
                    }
                    else
                    {
                        m_remediationField2WebView.Visibility = Android.Views.ViewStates.Visible;

                        if (m_commentaryView != null)
                            m_commentaryView.Visibility = Android.Views.ViewStates.Gone;

                        if (m_referenceWebView != null)
                            m_referenceWebView.Visibility = Android.Views.ViewStates.Gone;

                        if (m_remediationField1WebView != null)
                            m_remediationField1WebView.Visibility = Android.Views.ViewStates.Gone;
                    }
                };

                //Check the top segmented (if it exists)
                if (_firstSegmentedButtonID != null)
                {
                    // The handler is subscribed before Check is called. The initial check
                    // therefore fires it, leaving only the first section's pane visible and the
                    // others Gone.
                    m_segmentedControl.Check((int)_firstSegmentedButtonID);
                }
			}

			/// <summary>
			/// Each section is refreshed only when its Has* flag is true, which matches the cases
			/// in which the constructor created the pane.
			/// </summary>
			public void PopulateText()
			{
                if (m_questionDetailItem.HasCommentary)
                {
                    m_commentaryView.PopulateText();
                } 

                if (m_questionDetailItem.HasReference)
                {
                    // The HTML is generated with the preferred text size because the web views do
                    // not follow TextView sizing. LoadDataWithBaseURL replaces the whole page, so calling
                    // this again restyles it.
                    string _referenceHTML = m_questionDetailItem.GenerateTextSizeAwareHTML(m_questionDetailItem.Question.Reference, FontFamily, m_questionDetailItem.ParentViewModel.PreferredTextSize);
                    // A null base URL and utf-8 encoding are passed. The generated page holds all
                    // the styling, so a repeated call simply replaces the content.
                    m_referenceWebView.LoadDataWithBaseURL(null, _referenceHTML, "text/html", "utf-8", null);
                }

                if (m_questionDetailItem.HasRemediationField1)
                {
                    // Remediation fields are turned into HTML the same way as the reference, using
                    // the same font family and preferred text size.
                    string _remediationField1HTML = m_questionDetailItem.GenerateTextSizeAwareHTML(m_questionDetailItem.Question.RemediationField1, FontFamily, m_questionDetailItem.ParentViewModel.PreferredTextSize);
                    m_remediationField1WebView.LoadDataWithBaseURL(null, _remediationField1HTML, "text/html", "utf-8", null);
                }

                if (m_questionDetailItem.HasRemediationField2)
                {
                    string _remediationField2HTML = m_questionDetailItem.GenerateTextSizeAwareHTML(m_questionDetailItem.Question.RemediationField2, FontFamily, m_questionDetailItem.ParentViewModel.PreferredTextSize);
                    m_remediationField2WebView.LoadDataWithBaseURL(null, _remediationField2HTML, "text/html", "utf-8", null);
                }
			}
		}

		private partial class QuestionDetailView : ScrollView
		{
			/// <summary>
			/// The detail item that the constructor stores and that ConstructView builds from.
			/// </summary>
			private ExamQuestionDetailViewModel.ExamQuestionDetailItem m_questionDetailItem;
			private LinearLayout m_containerLayout;
			private TimeReleaseLockView m_timeReleaseLockView;
			private NotScoredLockView m_notScoredLockView;

            private QuestionBannerView m_bannerView;
            private QuestionSeriesView m_questionSeriesView;
            private QuestionStemView m_stemView;
            private QuestionAnswerOptionView m_answerOptionView;
            private SingleColumnQuestionImageAnswerOptionView m_singleAnswerOptionImageView;
            private DualColumnQuestionImageAnswerOptionView m_dualAnswerOptionImageView;
            private Button m_submitAnswerButton;
            private ReferenceAndCommentaryView m_referenceAndCommentaryView;

            //Events
            public event EventHandler<AnswerOptionSelectedEventArgs> AnswerOptionSelected;
            /// <summary>
            /// Carries the candidate's response to subscribers of AnswerOptionSelected.
            /// </summary>
            public class AnswerOptionSelectedEventArgs: EventArgs
            {
                public CandidateQuestionResponse CandidateResponse;
            }

            public event EventHandler<EventArgs> SubmitAnswerButtonClicked;

            /// <summary>
            /// Stores the item before ConstructView builds the children, and sets a light grey
            /// background (RGB 225, 225, 225) behind the content.
            /// </summary>
            public QuestionDetailView(Context context, ExamQuestionDetailViewModel.ExamQuestionDetailItem questionDetailItem) : base(context)
			{
                m_questionDetailItem = questionDetailItem;
                this.SetBackgroundColor(Color.Rgb(225, 225, 225));
                ConstructView();
			}
		}

		#endregion
	}
}
