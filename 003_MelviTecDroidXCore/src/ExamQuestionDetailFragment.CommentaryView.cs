/*
 * Builds the commentary tab as a vertical stack in a fixed order: the commentary text, one
 * fixed-height image per commentary image, one video view per commentary video, then one audio
 * player per commentary audio. Image and video taps pause every commentary audio player, store a
 * view model on the AndroidStateActivity singleton and then start a modal activity from
 * AppDelegateBase.CurrentActivity. The modal can find its view model only because it is stored
 * before StartActivity is called. A video whose file is missing is still shown, but its tap raises
 * an alert and a download of the file is requested. The event-args constructor of the dual-column
 * option only stores its two flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Webkit;
using Android.Widget;
using MelviTec.BusinessModel;
using MelviTec.ViewModel;

namespace MelviTec.DroidXCore
{
    /// <summary>
    /// The parts of the question detail views that the other partial files use and do not hold:
    /// the commentary view, the members of the reference and commentary view, and the constructor
    /// of the dual-column image selection arguments. They follow the older Android layer's
    /// versions of the same classes.
    /// </summary>
    public partial class ExamQuestionDetailFragment : Android.App.Fragment
    {
        private partial class ReferenceAndCommentaryView : LinearLayout
        {
            private CustomSegmentedControl m_segmentedControl;
            private WebView m_referenceWebView;
            private WebView m_remediationField1WebView;
            private WebView m_remediationField2WebView;
            private CommentaryView m_commentaryView;
            private ExamQuestionDetailViewModel.ExamQuestionDetailItem m_questionDetailItem;

            /// <summary>
            /// Null when the question has no commentary.
            /// </summary>
            public CommentaryView CommentaryView
            {
                get { return m_commentaryView; }
            }
        }

        private partial class DualColumnQuestionImageAnswerOptionView
        {
            private partial class DualColumnImageAnswerOption
            {
                public partial class ImageItemSelectedEventArgs
                {
                    /// <summary>
                    /// Both flags are stored exactly as given, so both true or both false is also
                    /// accepted.
                    /// </summary>
                    public ImageItemSelectedEventArgs(bool aLeftColumnIsSelected, bool aRightColumnIsSelected)
                    {
                        LeftColumnIsSelected = aLeftColumnIsSelected;
                        RightColumnIsSelected = aRightColumnIsSelected;
                    }
                }
            }
        }

        /// <summary>
        /// The commentary tab: the commentary text, then its images, videos and audio clips.
        /// </summary>
        private class CommentaryView : LinearLayout
        {
            private TextView m_commentaryTextView;
            private List<ImageView> m_imageViewList;
            private List<OasisCustomQuestionAudioView> m_audioViewList;
            private List<OasisCustomQuestionVideoView> m_videoViewList;
            /// <summary>
            /// The source of the commentary text, the preferred text size, the three commentary
            /// media lists and the ImageList that image file paths are looked up in. It is kept so
            /// that PopulateText can read the text and size again later.
            /// </summary>
            private ExamQuestionDetailViewModel.ExamQuestionDetailItem m_questionDetailItem;

            /// <summary>
            /// This list is created and filled only in the constructor, one player per entry of
            /// CommentaryAudioList, in list order.
            /// </summary>
            public List<OasisCustomQuestionAudioView> AudioViewList
            {
                get { return m_audioViewList; }
            }

            public CommentaryView(Context context, ExamQuestionDetailViewModel.ExamQuestionDetailItem aQuestionDetailItem) : base(context)
            {
                m_questionDetailItem = aQuestionDetailItem;

                this.Orientation = Android.Widget.Orientation.Vertical;

                // Half of this spacing goes above and below every media view, so neighbouring
                // media end up about 10 dp apart. For example, at a density of 2.5, 10 dp is 25
                // px, and integer division gives 12 px on each side.
                int _bufferSpace = AndroidUtility.ConvertDpToPixels(this, 10);

                //Commentary
                m_commentaryTextView = new TextView(context);
                m_commentaryTextView.LayoutParameters = new LinearLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
                // PopulateText writes into m_commentaryTextView, so it can only run after that
                // view has been created here. It can be called again later to apply a changed
                // preferred text size.
                PopulateText();
                AddView(m_commentaryTextView);

                //Image
                m_imageViewList = new List<ImageView>();
                foreach (var _commentaryImage in m_questionDetailItem.CommentaryImageList)
                {
                    // A commentary entry refers to a row of ImageList through ImageID; the first
                    // matching row supplies the file path.
                    var _image = m_questionDetailItem.ImageList.Where(x => x.ImageID == _commentaryImage.ImageID).FirstOrDefault();
                    ImageView _imageView = new ImageView(context);
                    _imageView.SetScaleType(ImageView.ScaleType.FitCenter);
                    // The file is decoded for a 360 by 240 dp target. Reading .Result waits for
                    // the task, so the decode finishes inside this constructor on the thread that
                    // builds the view.
                    Bitmap _commentaryScaledBitmap = AndroidUtility.BitmapUtility.LoadScaledDownBitmapForDisplayAsync(FileUtility.GetAbsoluteFilePath(_image.FilePath), AndroidUtility.ConvertDpToPixels(this, 360), AndroidUtility.ConvertDpToPixels(this, 240)).Result;
                    _imageView.SetImageBitmap(_commentaryScaledBitmap);
                    // The width fills the parent and the height is fixed at 240 dp. FitCenter then
                    // scales the bitmap to fit inside that box without changing its aspect ratio.
                    LinearLayout.LayoutParams _commentaryImageViewLayoutParam = new LinearLayout.LayoutParams(LayoutParams.MatchParent, AndroidUtility.ConvertDpToPixels(this, 240));
                    _commentaryImageViewLayoutParam.SetMargins(0, _bufferSpace / 2, 0, _bufferSpace / 2);
                    _imageView.LayoutParameters = _commentaryImageViewLayoutParam;
                    m_imageViewList.Add(_imageView);
                    AddView(_imageView);

                    // Each image opens the viewer at its own QuestionImageID with the whole
                    // commentary set available for paging.
                    _imageView.Click += (object sender, EventArgs e) =>
                    {
                        // The foreach variable is a new variable on each pass, so every handler
                        // keeps the QuestionImageID of its own image rather than the last one.
                        HandleImageTapGesture(_commentaryImage.QuestionImageID, m_questionDetailItem.CommentaryImageList);
                    };
                }

                //Video
                m_videoViewList = new List<OasisCustomQuestionVideoView>();
                foreach (var _commentaryVideo in m_questionDetailItem.CommentaryVideoList)
                {
                    OasisCustomQuestionVideoView _videoView = new OasisCustomQuestionVideoView(context);

                    // Only a file already on disk becomes the video path. A missing file leaves
                    // VideoPath null, which HandleVideoTapGesture turns into a "cannot find video"
                    // alert, and starts its download.
                    string _videoPath = FileUtility.GetAbsoluteFilePath(_commentaryVideo.FilePath);
                    if (System.IO.File.Exists(_videoPath))
                    {
                        _videoView.VideoPath = _videoPath;

                        // The cover is set only when both the video and its icon file exist on
                        // disk. ImageCoverPath is given the stored relative path, not the absolute
                        // path that was checked.
                        if (System.IO.File.Exists(FileUtility.GetAbsoluteFilePath(_commentaryVideo.IconImageFilePath)))
                        {
                            _videoView.VideoCover.ImageCoverPath = _commentaryVideo.IconImageFilePath;
                        }
                    }
                    else
                    {
                        _videoView.VideoPath = null;
                        AppLogger.Warn("Video file is missing for video of MainSystemID " + _commentaryVideo.MainSystemID.ToString());
                        ExamAssetDownloadManager.Instance.DownloadAsset(_commentaryVideo.DownloadURL);
                    }

                    // A title or caption that is empty or just "video" is a placeholder and shown
                    // blank.
                    if (string.IsNullOrEmpty(_commentaryVideo.Title) || _commentaryVideo.Title.Trim().ToLower() == "video")
                    {
                        _videoView.VideoTitleTextView.Text = "";
                    }
                    else
                    {
                        _videoView.VideoTitleTextView.SetText(_commentaryVideo.Title, TextView.BufferType.Normal);
                    }

                    // The caption follows the same rule, independently of the title: a title
                    // "Intro" with the caption "video" shows only the title.
                    if (string.IsNullOrEmpty(_commentaryVideo.Caption) || _commentaryVideo.Caption.Trim().ToLower() == "video")
                    {
                        _videoView.VideoCaptionTextView.Text = "";
                    }
                    else
                    {
                        _videoView.VideoCaptionTextView.SetText(_commentaryVideo.Caption, TextView.BufferType.Normal);
                    }

                    LinearLayout.LayoutParams _commentaryVideoViewLayoutParam = new LinearLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
                    _commentaryVideoViewLayoutParam.SetMargins(0, _bufferSpace / 2, 0, _bufferSpace / 2);
                    _videoView.LayoutParameters = _commentaryVideoViewLayoutParam;
                    m_videoViewList.Add(_videoView);
                    AddView(_videoView);

                    _videoView.Click += (object sender, EventArgs e) =>
                    {
                        // VideoPath is read when the tap happens, not when the view is built, so
                        // the tap uses whatever path the view holds at that moment.
                        HandleVideoTapGesture(_videoView.VideoPath);
                    };
                }

                //Audio
                m_audioViewList = new List<OasisCustomQuestionAudioView>();
                foreach (var _commentaryAudio in m_questionDetailItem.CommentaryAudioList)
                {
                    OasisCustomQuestionAudioView _audioView = new OasisCustomQuestionAudioView(context);
                    // Unlike video, the audio path is set without first checking that the file
                    // exists.
                    _audioView.MediaUrl = FileUtility.GetAbsoluteFilePath(_commentaryAudio.FilePath);

                    LinearLayout.LayoutParams _commentaryAudioLayoutParam = new LinearLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
                    _commentaryAudioLayoutParam.SetMargins(0, _bufferSpace / 2, 0, _bufferSpace / 2);
                    _audioView.LayoutParameters = _commentaryAudioLayoutParam;

                    m_audioViewList.Add(_audioView);
                    AddView(_audioView);

                    // Commentary audio shows only its player controls.
                    _audioView.TitleTextView.Visibility = Android.Views.ViewStates.Gone;
                    _audioView.CaptionTextView.Visibility = Android.Views.ViewStates.Gone;
                }
            }

            public void PopulateText()
            {
                // The size is applied in dip units from the view model's PreferredTextSize, and
                // the text comes from the question's Commentary.
                m_commentaryTextView.SetTextSize(Android.Util.ComplexUnitType.Dip, m_questionDetailItem.ParentViewModel.PreferredTextSize);
                m_commentaryTextView.Text = m_questionDetailItem.Question.Commentary;
            }

            /// <summary>
            /// Only the audio players are paused here; the video views in this tab play nothing
            /// themselves and only open the video modal.
            /// </summary>
            public void StopAllMedia()
            {
                foreach (OasisCustomQuestionAudioView _audioView in m_audioViewList)
                {
                    _audioView.Pause();
                }
            }

            public void HandleImageTapGesture(int aQuestionImageToDisplayID, List<QuestionImage> aQuestionImageSet)
            {
                // The modal activity reads its view model from AndroidStateActivity, not from the
                // intent.
                var _currentViewModel = new ImageModalViewModel(aQuestionImageToDisplayID, aQuestionImageSet);

                Utility.InvokeOnMainThread(() =>
                {
                    // Audio is paused before the modal starts, so commentary audio does not keep
                    // playing behind it.
                    StopAllMedia();

                    var _imageModalIntent = new Intent(AppDelegateBase.CurrentActivity, typeof(ImageModalView));
                    // The view model is stored before StartActivity, so that the new activity
                    // already finds it when it starts.
                    AndroidStateActivity.Instance.ImageModalViewModel = _currentViewModel;
                    AppDelegateBase.CurrentActivity.StartActivity(_imageModalIntent);
                });
            }

            public void HandleVideoTapGesture(string aVideoPath)
            {
                Utility.InvokeOnMainThread(() =>
                {
                    // A null or empty path shows the alert and leaves any playing audio running.
                    if (!string.IsNullOrEmpty(aVideoPath))
                    {
                        StopAllMedia();

                        var _videoModalViewModel = new VideoQuestionModalViewModel(aVideoPath);
                        var _videoModalIntent = new Intent(AppDelegateBase.CurrentActivity, typeof(VideoQuestionModalView));
                        AndroidStateActivity.Instance.VideoQuestionModalViewModel = _videoModalViewModel;
                        AppDelegateBase.CurrentActivity.StartActivity(_videoModalIntent);
                    }
                    else
                    {
                        DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.Information, LanguageManager.LocalizedWord.CannotFindVideo, LanguageManager.LocalizedButton.OK);
                    }
                });
            }
        }
    }
}
