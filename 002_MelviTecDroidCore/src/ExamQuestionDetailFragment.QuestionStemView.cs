/*
 * Builds two Android views for an exam question screen, both nested in the fragment and both fed
 * from one ExamQuestionDetailItem. The stem view stacks an optional series title and a white
 * container holding the stem and lead-in HTML in WebViews, followed by one block for each image,
 * video and audio item. The answer view lists the answer options as tappable rows whose background
 * follows selection and grading. Each view has a PopulateText that reapplies PreferredTextSize and
 * can be called again after the size changes. Image and video taps pause audio, store a view model
 * on AndroidStateActivity.Instance and then start a modal activity; answer taps update the rows
 * and raise AnswerOptionSelected.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Webkit;
using Android.Runtime;
using Android.Graphics;
using MelviTec.ViewModel;
using MelviTec.BusinessModel;

namespace MelviTec.DroidCore
{
    public partial class ExamQuestionDetailFragment : Fragment
    {
        private partial class QuestionStemView : LinearLayout
        {
            #region Constructor

            /// <summary>
            /// Builds the whole view tree at once, and the order of the AddView calls is the order
            /// on screen: optional series title, then the container with stem, lead-in, images,
            /// videos and audio in that sequence. The fields created here are what PopulateText,
            /// StopAllMedia and the tap handlers read later, so those methods depend on this
            /// constructor having run.
            /// </summary>
            public QuestionStemView(Context context, ViewModel.ExamQuestionDetailViewModel.ExamQuestionDetailItem questionDetail) : base(context)
            {
                // Stored before PopulateText runs, because PopulateText reads everything through
                // this field rather than through the constructor parameter.
                m_questionDetail = questionDetail;

                this.FocusableInTouchMode = false;

                // One margin unit, 10 passed through ConvertDpToPixels. Half of it is used as the
                // top and bottom margin of each WebView and media item, and the division is on
                // integers, so a 25 px unit gives 12 px.
                int commonMargin = AndroidUtility.ConvertDpToPixels(context, (float)10);

                this.Orientation = Orientation.Vertical;
                this.SetBackgroundColor(Color.Transparent);

                LinearLayout.LayoutParams linearLayoutLayoutParams;

                // The title TextView exists only when the item belongs to a series. PopulateText
                // tests the same QuestionSeries condition before it touches
                // m_questionSeriesTitleTV, which otherwise stays null.
                if (m_questionDetail.QuestionSeries != null)
                {
                    m_questionSeriesTitleTV = new TextView(context);
                    m_questionSeriesTitleTV.SetPadding(commonMargin, commonMargin, commonMargin, commonMargin);
                    m_questionSeriesTitleTV.TextAlignment = TextAlignment.Center;

                    m_questionSeriesTitleTV.SetPadding(commonMargin, commonMargin, 0, 0);

                    m_questionSeriesTitleTV.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent) { Gravity = GravityFlags.Bottom };
                    this.AddView(m_questionSeriesTitleTV);

                    m_questionSeriesTitleTV.SetText(m_questionDetail.QuestionSeries_QuestionHeaderTitle, TextView.BufferType.Normal);
                }

                // Created even when there is no stem, lead-in or media, so every later child goes
                // into it and gets its padding and white background.
                m_questionSeriesContainer = new LinearLayout(context);
                m_questionSeriesContainer.Orientation = Orientation.Vertical;
                m_questionSeriesContainer.SetPadding(commonMargin, commonMargin, commonMargin, commonMargin);
                m_questionSeriesContainer.SetBackgroundColor(Color.White);
                linearLayoutLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                m_questionSeriesContainer.LayoutParameters = linearLayoutLayoutParams;
                this.AddView(m_questionSeriesContainer);

                // The stem WebView is created only for non-empty stem text. PopulateText repeats
                // this test, so it never loads into a missing m_stemWebView.
                if (!string.IsNullOrEmpty(questionDetail.Question.Stem))
                {
                    m_stemWebView = new WebView(context);
                    m_stemWebView.HorizontalScrollBarEnabled = false;
                    m_stemWebView.VerticalScrollBarEnabled = false;
                    LinearLayout.LayoutParams stemWebViewLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                    stemWebViewLayoutParams.SetMargins(0, commonMargin / 2, 0, commonMargin / 2);
                    m_stemWebView.LayoutParameters = stemWebViewLayoutParams;
                    m_questionSeriesContainer.AddView(m_stemWebView);

                }

                // Same pairing as the stem: the lead-in WebView exists only when LeadIn is
                // non-empty, and PopulateText applies the same test.
                if (!string.IsNullOrEmpty(questionDetail.Question.LeadIn))
                {
                    m_leadInWebView = new WebView(context);

                    LinearLayout.LayoutParams leadInWebViewLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                    leadInWebViewLayoutParams.SetMargins(0, commonMargin / 2, 0, commonMargin / 2);
                    m_leadInWebView.LayoutParameters = leadInWebViewLayoutParams;
                    m_questionSeriesContainer.AddView(m_leadInWebView);
                }

                // Runs after both WebViews are created and attached, so the first HTML load
                // already uses the current preferred text size.
                PopulateText();

                m_imageViewList = new List<ImageView>();

                //QuestionImage
                foreach (QuestionImage _questionImage in questionDetail.QuestionImageList)
                {

                    View gapView = new View(context);
                    gapView.SetBackgroundColor(Color.Gray);
                    LinearLayout.LayoutParams gapViewLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, AndroidUtility.ConvertDpToPixels(context, 1));
                    gapViewLayoutParams.SetMargins(AndroidUtility.ConvertDpToPixels(context, 5), AndroidUtility.ConvertDpToPixels(context, 5), AndroidUtility.ConvertDpToPixels(context, 5), AndroidUtility.ConvertDpToPixels(context, 5));
                    gapView.LayoutParameters = gapViewLayoutParams;
                    m_questionSeriesContainer.AddView(gapView);

                    // The Image record is found by matching ImageID in ImageList. If several
                    // records share the ID, the first one wins.
                    Image _image = questionDetail.ImageList.Where(x => x.ImageID == _questionImage.ImageID).FirstOrDefault();
                    ImageView imageView = new ImageView(context);
                    imageView.SetScaleType(ImageView.ScaleType.FitCenter);
                    // The bitmap is loaded scaled down toward a 360 by 240 box, both values passed
                    // through ConvertDpToPixels, and the call waits on Result. The constructor
                    // therefore returns only after every image has been decoded.
                    Bitmap bm = AndroidUtility.BitmapUtility.LoadScaledDownBitmapForDisplayAsync(FileUtility.GetAbsoluteFilePath(_image.FilePath), AndroidUtility.ConvertDpToPixels(this, (float)360), AndroidUtility.ConvertDpToPixels(this, (float)240)).Result;

                    imageView.SetImageBitmap(bm);
                    // Width fills the parent and height is fixed at the 240 value. FitCenter then
                    // fits the bitmap inside that box without cropping.
                    LinearLayout.LayoutParams imageViewLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, AndroidUtility.ConvertDpToPixels(this, (float)240));
                    imageViewLayoutParams.SetMargins(0, commonMargin / 2, 0, commonMargin / 2);
                    imageView.LayoutParameters = imageViewLayoutParams;
                    m_imageViewList.Add(imageView);
                    m_questionSeriesContainer.AddView(imageView);

                    // The lambda captures this iteration's _questionImage, so each image opens the
                    // modal at its own QuestionImageID. The full list is passed along as well, so
                    // the modal receives the whole image set.
                    imageView.Click += (object sender, EventArgs e) =>
                    {
                        HandleImageTapGesture(_questionImage.QuestionImageID, questionDetail.QuestionImageList);
                    };

                    // The title and caption TextViews go below the image, both centred
                    // horizontally, and are added even when they end up empty.
                    TextView imageTitleTV = new TextView(context);
                    imageTitleTV.Gravity = GravityFlags.CenterHorizontal;
                    LinearLayout.LayoutParams imageTitleTVLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                    imageTitleTV.LayoutParameters = imageTitleTVLayoutParams;
                    m_questionSeriesContainer.AddView(imageTitleTV);

                    TextView imageCaptionTV = new TextView(context);
                    imageCaptionTV.Gravity = GravityFlags.CenterHorizontal;
                    LinearLayout.LayoutParams imageCaptionTVLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                    imageCaptionTV.LayoutParameters = imageCaptionTVLayoutParams;
                    m_questionSeriesContainer.AddView(imageCaptionTV);
                   
                    // A title that is missing, or that reads "video" after trimming and
                    // lowercasing (for example " Video "), is shown as empty. Any other title is
                    // shown as given.
                    if (string.IsNullOrEmpty(_questionImage.Title) || _questionImage.Title.Trim().ToLower() == "video")
                    {
                        imageTitleTV.Text = "";
                    }
                    else
                    {
                        imageTitleTV.SetText(_questionImage.Title, TextView.BufferType.Normal);
                    }

                    // Captions follow the same rule, but they are read from the matched Image
                    // record rather than from the QuestionImage.
                    if (string.IsNullOrEmpty(_image.Caption) || _image.Caption.Trim().ToLower() == "video")
                    {
                        imageCaptionTV.Text = "";
                    }
                    else
                    {
                        if (!Utility.DoStringContainComplexHTML(_image.Caption))
                        {
                            imageCaptionTV.SetText(_image.Caption, TextView.BufferType.Normal);
                        }
                        else
                        {
                            imageCaptionTV.SetText(_image.Caption, TextView.BufferType.Normal);
                        }
                    }
                }

                m_videoViewList = new List<OasisCustomQuestionVideoView>();

                //QuestionVideo
                foreach (BusinessModel.Video _questionImage in questionDetail.QuestionVideoList)
                {
                    View gapView = new View(context);
                    gapView.SetBackgroundColor(Color.Gray);
                    LinearLayout.LayoutParams gapViewLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, AndroidUtility.ConvertDpToPixels(context, 1));
                    gapViewLayoutParams.SetMargins(AndroidUtility.ConvertDpToPixels(context, 5), AndroidUtility.ConvertDpToPixels(context, 5), AndroidUtility.ConvertDpToPixels(context, 5), AndroidUtility.ConvertDpToPixels(context, 5));
                    gapView.LayoutParameters = gapViewLayoutParams;
                    m_questionSeriesContainer.AddView(gapView);

                    BusinessModel.Video _video = _questionImage;

                    // One video view per Video entry. Video views are not added to any list here,
                    // so StopAllMedia does not reach them.
                    OasisCustomQuestionVideoView _videoView = new OasisCustomQuestionVideoView(context);

                    string videoLocalPath = FileUtility.GetAbsoluteFilePath(_video.FilePath);

                    // Whether the local file exists decides the view's state. When it exists, the
                    // path is set and the cover is considered. When it is missing, VideoPath is
                    // null, which HandleVideoTapGesture turns into a "cannot find video" alert.
                    if (File.Exists(videoLocalPath))
                    {
                        _videoView.VideoPath = videoLocalPath;

                        string localIconImageFilePath = FileUtility.GetAbsoluteFilePath(_video.IconImageFilePath);
                        // A cover is assigned only if the icon path resolves to an existing local
                        // file. Otherwise ImageCoverPath is left as the view created it.
                        if (File.Exists(localIconImageFilePath))
                        {
                            _videoView.VideoCover.ImageCoverPath = _video.IconImageFilePath;
                        }
                    }
                    else
                    {
                        // A null path marks the video as unavailable for this view. The Click
                        // handler reads VideoPath at tap time, not at construction time.
                        _videoView.VideoPath = null;

                        AppLogger.Warn("Video file is missing for video of MainSystemID " + _video.MainSystemID);

                        // Start download when asset not available on a particular page
                        ExamAssetDownloadManager _instance = ExamAssetDownloadManager.Instance;
                        // Requests the missing file by its DownloadURL while this view is still
                        // built with a null VideoPath.
                        _instance.DownloadAsset(_video.DownloadURL);
                    }

                    // Video titles and captions are blanked with the same "video" placeholder rule
                    // used for images.
                    if (String.IsNullOrEmpty(_video.Title) || _video.Title.Trim().ToLower() == "video")
                    {
                        _videoView.VideoTitleTextView.Text = "";
                    }
                    else
                    {
                        _videoView.VideoTitleTextView.SetText(_video.Title, TextView.BufferType.Normal);
                    }

                    if (string.IsNullOrEmpty(_video.Caption) || _video.Caption.Trim().ToLower() == "video")
                    {
                        _videoView.VideoCaptionTextView.Text = "";
                    }
                    else
                    {
                        if (!Utility.DoStringContainComplexHTML(_video.Caption))
                        {
                            _videoView.VideoCaptionTextView.SetText(_video.Caption, TextView.BufferType.Normal);
                        }
                        else
                        {
                            _videoView.VideoCaptionTextView.SetText(_video.Caption, TextView.BufferType.Normal);
                        }
                    }

                    LinearLayout.LayoutParams videoViewLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                    videoViewLayoutParams.SetMargins(0, commonMargin / 2, 0, commonMargin / 2);
                    _videoView.LayoutParameters = videoViewLayoutParams;
                    m_questionSeriesContainer.AddView(_videoView);

                    // The handler reads _videoView.VideoPath when the tap happens, so the path the
                    // view holds at that moment decides between opening the modal and showing the
                    // alert.
                    _videoView.Click += (object sender, EventArgs e) =>
                    {
                        HandleVideoTapGesture(_videoView.VideoPath);
                    };
                }

                //QuestionAudio
                m_audioViewList = new List<OasisCustomQuestionAudioView>();

                // Same block layout as the video loop, but the placeholder word that blanks titles
                // and captions here is "audio".
                foreach (BusinessModel.Audio _questionImage in questionDetail.QuestionAudioList)
                {
                    View gapView = new View(context);
                    gapView.SetBackgroundColor(Color.Gray);
                    LinearLayout.LayoutParams gapViewLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, AndroidUtility.ConvertDpToPixels(context, 1));
                    gapViewLayoutParams.SetMargins(AndroidUtility.ConvertDpToPixels(context, 5), AndroidUtility.ConvertDpToPixels(context, 5), AndroidUtility.ConvertDpToPixels(context, 5), AndroidUtility.ConvertDpToPixels(context, 5));
                    gapView.LayoutParameters = gapViewLayoutParams;
                    m_questionSeriesContainer.AddView(gapView);

                    BusinessModel.Audio _audio = _questionImage;


                    OasisCustomQuestionAudioView _audioView = new OasisCustomQuestionAudioView(context);
                    // MediaUrl is set to the absolute path whether or not the file exists. Unlike
                    // video, a missing audio file leads to no download request and no null path.
                    _audioView.MediaUrl = FileUtility.GetAbsoluteFilePath(_audio.FilePath);

                    // Writes the file-existence result to the console only; it does not affect the
                    // layout.
                    System.Console.WriteLine("AudioView Cover FileExist: " + FileUtility.CheckIsFileExists(FileUtility.GetAbsoluteFilePath(_audio.FilePath)));


                    LinearLayout.LayoutParams audioViewLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                    audioViewLayoutParams.SetMargins(0, commonMargin / 2, 0, commonMargin / 2);
                    _audioView.LayoutParameters = audioViewLayoutParams;
                    // Registered in m_audioViewList, which is the list StopAllMedia pauses and
                    // SetAllMediaURL walks.
                    m_audioViewList.Add(_audioView);
                    m_questionSeriesContainer.AddView(_audioView);

                    // An empty title, or one that reads "audio" after trimming and lowercasing, is
                    // shown as blank.
                    if (string.IsNullOrEmpty(_audio.Title) || _audio.Title.Trim().ToLower() == "audio")
                    {
                        _audioView.TitleTextView.Text = "";
                    }
                    else
                    {
                        _audioView.TitleTextView.SetText(_audio.Title, TextView.BufferType.Normal);
                    }
                    if (string.IsNullOrEmpty(_audio.Caption) || _audio.Caption.Trim().ToLower() == "audio")
                    {
                        _audioView.CaptionTextView.Text = "";
                    }
                    else
                    {
                        if (!Utility.DoStringContainComplexHTML(_audio.Caption))
                        {
                            _audioView.CaptionTextView.SetText(_audio.Caption, TextView.BufferType.Normal);
                        }
                        else
                        {
                            _audioView.CaptionTextView.SetText(_audio.Caption, TextView.BufferType.Normal);
                        }
                    }
                    // The cover needs both a non-empty icon path and an existing local file.
                    // Otherwise the cover image is set to Gone, so it takes no space in the row,
                    // which differs from Invisible.
                    if (!string.IsNullOrEmpty(_audio.IconImageFilePath)
                        && FileUtility.CheckIsFileExists(FileUtility.GetAbsoluteFilePath(_audio.IconImageFilePath)))
                        {
                        _audioView.CoverImageFilePath = _audio.IconImageFilePath;
                        _audioView.CoverImageView.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        _audioView.CoverImageView.Visibility = ViewStates.Gone;
                    }
                }
            }

            #endregion Constructor

            #region Public helper methods

            /// <summary>
            /// Builds the view model on the calling thread and then moves to the main thread for UI
            /// work. The modal receives its view model through AndroidStateActivity.Instance rather
            /// than through intent extras, so that property must be assigned before StartActivity,
            /// as it is here.
            /// </summary>
            public void HandleImageTapGesture(int aQuestionImageToDisplayID, List<QuestionImage> aQuestionImageSet)
            {
                ImageModalViewModel _currentViewModel = new ImageModalViewModel(aQuestionImageToDisplayID, aQuestionImageSet);
                Utility.InvokeOnMainThread(() =>
                {   
                    // Pauses audio before the modal covers this screen, so playback does not
                    // continue behind it.
                    StopAllMedia();
                    Intent imageModalIntent = new Intent(AppDelegateBase.CurrentActivity, typeof(ImageModalView));
                    AndroidStateActivity.Instance.ImageModalViewModel = _currentViewModel;
                    AppDelegateBase.CurrentActivity.StartActivity(imageModalIntent);
                });
            }

            /// <summary>
            /// Called from each video view's Click handler with that view's current VideoPath. A
            /// usable path opens the video modal, and any other path shows an alert instead.
            /// </summary>
            public void HandleVideoTapGesture(string aVideoPath)
            {
                Utility.InvokeOnMainThread(() =>
                {
                    // A null or empty path, which the constructor sets when the local file is
                    // missing, leads to the localized "cannot find video" alert with an OK button.
                    if (!String.IsNullOrEmpty(aVideoPath))
                    {
                        StopAllMedia();
                        VideoQuestionModalViewModel _currentViewModel = new VideoQuestionModalViewModel(aVideoPath);
                        Intent videoModalIntent = new Intent(AppDelegateBase.CurrentActivity, typeof(VideoQuestionModalView));
                        // As with images, the view model is stored on the shared activity state
                        // before StartActivity, so it is in place for the video modal.
                        AndroidStateActivity.Instance.VideoQuestionModalViewModel = _currentViewModel;

                        AppDelegateBase.CurrentActivity.StartActivity(videoModalIntent);
                    }
                    else
                    {
                        DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.Information, LanguageManager.LocalizedWord.CannotFindVideo, LanguageManager.LocalizedButton.OK);
                    }
                });
            }

            /// <summary>
            /// Pauses every audio view built by the constructor. Video views are not tracked in any
            /// list, so this touches audio only.
            /// </summary>
            public void StopAllMedia()
            {
                foreach (OasisCustomQuestionAudioView _view in m_audioViewList)
                {
                    _view.Pause();
                }
            }

            /// <summary>
            /// Reassigns each audio view's MediaUrl to the value it already holds, so whatever the
            /// MediaUrl setter does runs again with the same path. It walks AudioViewList.
            /// </summary>
            public void SetAllMediaURL()
            {
                foreach (OasisCustomQuestionAudioView _view in AudioViewList)
                {
                    string _currentAudioURL = _view.MediaUrl;
                    _view.MediaUrl = _currentAudioURL;

                }
            }
            /// <summary>
            /// Applies ParentViewModel.PreferredTextSize to every text part that exists. The series
            /// title uses sp units, while the stem and lead-in are rebuilt as HTML through
            /// GenerateTextSizeAwareHTML with the fragment's FontFamily and reloaded into their
            /// WebViews.
            /// </summary>
            public void PopulateText()
            {
                if (m_questionDetail.QuestionSeries != null)
                {
                    m_questionSeriesTitleTV.SetTextSize(ComplexUnitType.Sp, m_questionDetail.ParentViewModel.PreferredTextSize);
                }
                if (!string.IsNullOrEmpty(m_questionDetail.Question.Stem))
                {
                    string stemText = m_questionDetail.GenerateTextSizeAwareHTML(m_questionDetail.Question.Stem, ExamQuestionDetailFragment.FontFamily, m_questionDetail.ParentViewModel.PreferredTextSize);
                    // LoadDataWithBaseURL with a text/html MIME type and UTF-8 encoding replaces any earlier
                    // content, so calling this again applies the new text size.
                    m_stemWebView.LoadDataWithBaseURL(null, stemText, "text/html", "UTF-8", null);
                }
                // Uses the same guard as the constructor, so the lead-in is reloaded only when its
                // WebView was created.
                if (!string.IsNullOrEmpty(m_questionDetail.Question.LeadIn))
                {
                    string leadInText = m_questionDetail.GenerateTextSizeAwareHTML(m_questionDetail.Question.LeadIn, ExamQuestionDetailFragment.FontFamily, m_questionDetail.ParentViewModel.PreferredTextSize);
                    m_leadInWebView.LoadDataWithBaseURL(null, leadInText, "text/html", "UTF-8", null);
                }
            }

            #endregion Public helper methods
        }

        private partial class QuestionAnswerOptionView : LinearLayout
        {
            /// <summary>
            /// Carries the UserAnswerOptionDetail behind the tapped row to AnswerOptionSelected
            /// listeners.
            /// </summary>
            public class AnswerOptionSelectedEventArgs : EventArgs
            {
                public UserAnswerOptionDetail SelectedUserAnswerOption { get; set; }

                public AnswerOptionSelectedEventArgs(UserAnswerOptionDetail selectedUserAsnwerOption)
                {
                    SelectedUserAnswerOption = selectedUserAsnwerOption;
                }
            }

            private partial class AnswerLayout : RelativeLayout
            {
                #region Member variables

                private TextView m_answerText;
                private ImageView m_selectedIcon;

                private Context m_context;
                private AnswerOptionDisplayState m_displayState = AnswerOptionDisplayState.NotSelected;
                private MultipleSelectAnswerState m_answerState;
                #endregion Member variables

                #region Properties
                /// <summary>
                /// Setting this property recolours the row right away: white when not selected,
                /// blue when selected, pale green for a correct answer and pale red for an
                /// incorrect one.
                /// </summary>
                public AnswerOptionDisplayState DisplayState
                {
                    get { return m_displayState; }
                    set
                    {
                        m_displayState = value;

                        // A value outside these four cases is still stored, but the background
                        // colour is left as it was.
                        switch (m_displayState)
                        {
                            case AnswerOptionDisplayState.NotSelected:
                                this.SetBackgroundColor(Color.White);
                                break;
                            case AnswerOptionDisplayState.Selected:
                                this.SetBackgroundColor(Color.Rgb(135, 195, 255));
                                break;
                            case AnswerOptionDisplayState.CorrectAnswer:
                                this.SetBackgroundColor(Color.Rgb(204, 230, 204));
                                break;
                            case AnswerOptionDisplayState.IncorrectAnswer:
                                this.SetBackgroundColor(Color.Rgb(230, 204, 204));
                                break;
                        }
                    }
                }
                #endregion Properties
            }

            #region Events

            /// <summary>
            /// Raised after the tapped row's selection and colour have been updated, and only for
            /// ungraded questions.
            /// </summary>
            public event EventHandler<AnswerOptionSelectedEventArgs> AnswerOptionSelected;

            #endregion Events

            #region Member variables

            /// <summary>
            /// A QuestionTypeID equal to this value is treated as multiple-answer: its selection
            /// icon is visible, taps toggle rows, and grading records a per-row AnswerState. Every
            /// other type is single-select.
            /// </summary>
            private const int MultipleChoiceMultipleAnswerQuestionTypeID = 8;

            private ViewModel.ExamQuestionDetailViewModel.ExamQuestionDetailItem m_questionDetailItem;

            private List<View> m_answerOptionTextSeparatorList;

            /// <summary>
            /// Rows are stored in the same order and number as UserAnswerOptionList. The click
            /// handler and PopulateText find an option by its row's index, so the two must stay
            /// aligned.
            /// </summary>
            private List<AnswerLayout> m_answerOptionAnswerLayoutList;

            #endregion Member variables

            #region Constructor

            /// <summary>
            /// Builds one row per answer option and colours each from the item's AnswerStatus and
            /// the option's IsSelected and IsCorrect flags. Click handling is wired only for
            /// questions that are not graded yet.
            /// </summary>
            public QuestionAnswerOptionView(Context context, ViewModel.ExamQuestionDetailViewModel.ExamQuestionDetailItem aQuestionDetailItem) : base(context)
            {
                m_questionDetailItem = aQuestionDetailItem;

                this.Orientation = Orientation.Vertical;
                this.SetBackgroundColor(Color.White);


                m_answerOptionTextSeparatorList = new List<View>();
                m_answerOptionAnswerLayoutList = new List<AnswerLayout>();

                int defaultMargin = AndroidUtility.ConvertDpToPixels(this, (float)10);

                // With n options the view holds n rows and n-1 dividers, because a divider goes
                // before every row except the first.
                for (int i = 0; i < m_questionDetailItem.UserAnswerOptionList.Count; i++)
                {
                    UserAnswerOptionDetail _userAnswerOption = m_questionDetailItem.UserAnswerOptionList[i];

                    //Add divider
                    if (i > 0)
                    {
                        View dividerView = new View(context);
                        dividerView.SetBackgroundColor(Color.Rgb(200, 200, 200));
                        dividerView.Elevation = (float)1;
                        dividerView.TranslationZ = (float)0;
                        LinearLayout.LayoutParams dividerViewLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, AndroidUtility.ConvertDpToPixels(this, (float)1));
                        // The negative half-unit top and bottom margins pull the 1-unit divider
                        // over the edges of the rows next to it. Elevation 1 keeps it drawn above
                        // them.
                        dividerViewLayoutParams.SetMargins(defaultMargin, AndroidUtility.ConvertDpToPixels(this, (float)-0.5), defaultMargin, AndroidUtility.ConvertDpToPixels(this, -(float)0.5));
                        dividerView.LayoutParameters = dividerViewLayoutParams;
                        m_answerOptionTextSeparatorList.Add(dividerView);
                        this.AddView(dividerView);
                    }

                    //Add AnswerLayout
                    AnswerLayout _answerLayout = new AnswerLayout(context);
                    _answerLayout.SetPadding(defaultMargin, defaultMargin, defaultMargin, defaultMargin);
                    // View.Selected is seeded from the stored IsSelected. The click handler later
                    // reads and flips this flag to toggle multiple-answer rows.
                    _answerLayout.Selected = _userAnswerOption.IsSelected;
                    LinearLayout.LayoutParams _answerLayoutLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                    _answerLayout.LayoutParameters = _answerLayoutLayoutParams;
                    m_answerOptionAnswerLayoutList.Add(_answerLayout);
                    this.AddView(_answerLayout);

                    // Single-select rows hide the icon with Invisible rather than Gone, so the
                    // icon keeps its space and row layouts match across question types.
                    if (m_questionDetailItem.Question.QuestionTypeID == MultipleChoiceMultipleAnswerQuestionTypeID)
                    {
                        _answerLayout.SelectedIcon.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        _answerLayout.SelectedIcon.Visibility = ViewStates.Invisible;
                    }

                    // Graded questions show the result. Ungraded questions show only which rows
                    // are currently picked.
                    if (m_questionDetailItem.AnswerStatus == ViewModel.ExamQuestionDetailViewModel.ExamQuestionDetailItem.QuestionAnswerStatus.Graded)
                    {
                        // Multiple-answer grading: a selected correct row turns green and a
                        // selected wrong row turns red. Unselected rows stay white, while
                        // AnswerState still records whether that row was correct.
                        if (m_questionDetailItem.Question.QuestionTypeID == MultipleChoiceMultipleAnswerQuestionTypeID)
                        {
                            if (_userAnswerOption.IsSelected)
                            {
                                if (_userAnswerOption.IsCorrect)
                                {
                                    _answerLayout.DisplayState = AnswerLayout.AnswerOptionDisplayState.CorrectAnswer;
                                    _answerLayout.AnswerState = AnswerLayout.MultipleSelectAnswerState.CorrectAnswerSelected;
                                }
                                else
                                {
                                    _answerLayout.DisplayState = AnswerLayout.AnswerOptionDisplayState.IncorrectAnswer;
                                    _answerLayout.AnswerState = AnswerLayout.MultipleSelectAnswerState.IncorrectAnswerSelected;
                                }
                            }
                            else
                            {
                                _answerLayout.DisplayState = AnswerLayout.AnswerOptionDisplayState.NotSelected;

                                if (_userAnswerOption.IsCorrect)
                                {
                                    _answerLayout.AnswerState = AnswerLayout.MultipleSelectAnswerState.CorrectAnswer;
                                }
                                else
                                {
                                    _answerLayout.AnswerState = AnswerLayout.MultipleSelectAnswerState.IncorrectAnswer;
                                }
                            }
                        }
                        else
                        {
                            if (_userAnswerOption.IsSelected)
                            {
                                if (_userAnswerOption.IsCorrect)
                                {
                                    _answerLayout.DisplayState = AnswerLayout.AnswerOptionDisplayState.CorrectAnswer;
                                }
                                else
                                {
                                    _answerLayout.DisplayState = AnswerLayout.AnswerOptionDisplayState.IncorrectAnswer;
                                }
                            }
                            else
                            {
                                // Single-answer grading: an unselected correct row turns green
                                // only when DoShowCorrectAnswer is set. For example, if the user
                                // picked B (wrong) and A is correct, B is red, and A is green with
                                // the flag or white without it.
                                if (_userAnswerOption.IsCorrect && m_questionDetailItem.DoShowCorrectAnswer)
                                {
                                    _answerLayout.DisplayState = AnswerLayout.AnswerOptionDisplayState.CorrectAnswer;
                                }
                                else
                                {
                                    _answerLayout.DisplayState = AnswerLayout.AnswerOptionDisplayState.NotSelected;
                                }
                            }

                            // Single-answer rows always get Unanswer, whatever their colour.
                            _answerLayout.AnswerState = AnswerLayout.MultipleSelectAnswerState.Unanswer;
                        }
                    }
                    else
                    {
                        // Before grading, the colour reflects only the stored selection.
                        if (_userAnswerOption.IsSelected)
                        {
                            _answerLayout.DisplayState = AnswerLayout.AnswerOptionDisplayState.Selected;
                        }
                        else
                        {
                            _answerLayout.DisplayState = AnswerLayout.AnswerOptionDisplayState.NotSelected;
                        }

                        _answerLayout.AnswerState = AnswerLayout.MultipleSelectAnswerState.Unanswer;
                    }

                    // Graded rows get no click handler, so they ignore taps. The handler also
                    // checks this status again.
                    if (m_questionDetailItem.AnswerStatus != ViewModel.ExamQuestionDetailViewModel.ExamQuestionDetailItem.QuestionAnswerStatus.Graded)
                    {
                        _answerLayout.Click += HandleAnswerOptionViewClicked;
                    }
                }

                // Runs after every row exists, because PopulateText looks up
                // m_answerOptionAnswerLayoutList by the option index.
                PopulateText();
            }

            #endregion Constructor

            #region Event handler

            void HandleAnswerOptionViewClicked(object sender, EventArgs e)
            {
                // Repeats the graded check, so a handler already attached to a row does nothing
                // once the question is graded.
                if (m_questionDetailItem.AnswerStatus == ViewModel.ExamQuestionDetailViewModel.ExamQuestionDetailItem.QuestionAnswerStatus.Graded)
                {
                    return;
                }

                AnswerLayout answerLayout = sender as AnswerLayout;

                // The tapped row's position in the list is the index of its option in
                // UserAnswerOptionList.
                int _answerLayoutIndex = m_answerOptionAnswerLayoutList.IndexOf(answerLayout);
                UserAnswerOptionDetail _userAnswerOptionDetail = m_questionDetailItem.UserAnswerOptionList[_answerLayoutIndex];

                // Multiple-answer: only the tapped row flips between Selected and NotSelected, and
                // the other rows keep their state.
                if (m_questionDetailItem.Question.QuestionTypeID == MultipleChoiceMultipleAnswerQuestionTypeID)
                {
                    foreach (AnswerLayout _answerLayout in m_answerOptionAnswerLayoutList)
                    {
                        if (_answerLayout == answerLayout)
                        {
                            if (_answerLayout.Selected)
                            {
                                _answerLayout.Selected = false;
                                _answerLayout.DisplayState = AnswerLayout.AnswerOptionDisplayState.NotSelected;
                            }
                            else
                            {
                                _answerLayout.Selected = true;
                                _answerLayout.DisplayState = AnswerLayout.AnswerOptionDisplayState.Selected;
                            }

                            break;
                        }
                    }
                }
                else
                {
                    // Single-select: the tapped row becomes selected and every other row is
                    // cleared. Tapping the row that is already selected leaves it selected.
                    foreach (AnswerLayout _answerLayout in m_answerOptionAnswerLayoutList)
                    {
                        if (_answerLayout == answerLayout)
                        {
                            _answerLayout.Selected = true;
                            _answerLayout.DisplayState = AnswerLayout.AnswerOptionDisplayState.Selected;
                        }
                        else
                        {
                            _answerLayout.Selected = false;
                            _answerLayout.DisplayState = AnswerLayout.AnswerOptionDisplayState.NotSelected;
                        }
                    }
                }

                //Notify
                if (AnswerOptionSelected != null)
                {
                    // The listener receives the option for the tapped index. This handler does not
                    // change the option's IsSelected itself; it changes only the row's Selected
                    // flag and colour.
                    AnswerOptionSelected(this, new AnswerOptionSelectedEventArgs(m_questionDetailItem.UserAnswerOptionList[_answerLayoutIndex]));
                }
            }

            #endregion Event handler

            #region Public helper methods

            /// <summary>
            /// For each index, converts the option's formatted HTML to styled text in compact mode
            /// and applies PreferredTextSize in dip units, while the stem view's series title uses
            /// sp. Rows and options are paired by the same index i.
            /// </summary>
            public void PopulateText()
            {
                for (int i = 0; i < m_questionDetailItem.UserAnswerOptionList.Count; i++)
                {
                    UserAnswerOptionDetail _userAnswerOption = m_questionDetailItem.UserAnswerOptionList[i];
                    AnswerLayout _answerLayout = m_answerOptionAnswerLayoutList[i];
                    _answerLayout.AnswerText.SetText(AndroidUtility.ConvertHTMLtoSpanned(_userAnswerOption.FormattedAnswerOptionTextDisplay, Android.Text.FromHtmlOptions.ModeCompact), TextView.BufferType.Normal);
                    _answerLayout.AnswerText.SetTextSize(ComplexUnitType.Dip, m_questionDetailItem.ParentViewModel.PreferredTextSize);
                }

            }

            #endregion Public helper methods
        }
    }
}
