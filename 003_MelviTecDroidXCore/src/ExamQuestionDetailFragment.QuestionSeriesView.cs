/*
 * Builds two vertical Android layouts for the exam question detail screen. The first shows a
 * question series: a header title, an optional HTML stem, and the series documents as image, video
 * or audio entries. The second shows a single question: an optional series header, an optional
 * stem and lead-in, then the question's images, videos and audio in that order. Each constructor
 * builds a title and a white padded container, creates WebViews only for non-empty text, calls
 * PopulateText, and then appends media views with separator lines. Tapping an image or a playable
 * video pauses the view's audio, stores a modal view model on AndroidStateActivity.Instance and
 * starts a modal activity from AppDelegateBase.CurrentActivity.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Webkit;
using Android.Widget;
using MelviTec.BusinessModel;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelviTec.ViewModel;

namespace MelviTec.DroidXCore {

	public partial class ExamQuestionDetailFragment : Android.App.Fragment {

    private partial class QuestionSeriesView : LinearLayout {

      /// <summary>
      /// Builds the series view in a fixed order: title, container with the optional stem, text
      /// population, then one entry for each series document. PopulateText has to run after the
      /// title TextView and the stem WebView exist, because it writes to both of them.
      /// </summary>
      public QuestionSeriesView(Context context, ExamQuestionDetailViewModel.ExamQuestionDetailItem questionDetail) : base(context) {

        // Pixel value for 10 dp. It is used whole as padding and halved as the vertical margin
        // around the stem and each media view. Integer division truncates, so 25 px halves to 12
        // px.
        var margins = AndroidUtility.ConvertDpToPixels(context, 10);

        this.Orientation = Orientation.Vertical;
        // With a transparent root, the white container is the only filled background, and the
        // title sits over whatever lies behind the view.
        this.SetBackgroundColor(Android.Graphics.Color.Transparent);

        m_questionDetail = questionDetail;

        # region question title
        {
          m_questionSeriesTitleTV = new TextView(context);
          m_questionSeriesTitleTV.TextAlignment = TextAlignment.Center;
          // Padding goes on the left and top only, so the centred title sits slightly right of
          // true centre.
          m_questionSeriesTitleTV.SetPadding(margins, margins, 0, 0);
          LayoutParams _LP_questionSeriesTitleTV = new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
          _LP_questionSeriesTitleTV.Gravity = GravityFlags.CenterVertical;
          m_questionSeriesTitleTV.LayoutParameters = _LP_questionSeriesTitleTV;
          this.AddView(m_questionSeriesTitleTV);

          // Only the text is set here. Its size comes from PopulateText, which can be called again
          // later to resize it.
          m_questionSeriesTitleTV.SetText(m_questionDetail.QuestionSeries_SeriesHeaderTitle, TextView.BufferType.Normal);

        }
        # endregion

        # region question container
        {
          m_questionSeriesContainer = new LinearLayout(context);
          m_questionSeriesContainer.Orientation = Orientation.Vertical;
          // Horizontal padding only, so the first and last children of the container meet its top
          // and bottom edges.
          m_questionSeriesContainer.SetPadding(margins, 0, margins, 0);
          m_questionSeriesContainer.SetBackgroundColor(Android.Graphics.Color.White);
          LayoutParams _LP_questionSeriesContainer = new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
          m_questionSeriesContainer.LayoutParameters = _LP_questionSeriesContainer;
          this.AddView(m_questionSeriesContainer);

          # region stem
          // The stem WebView exists only when the stem is non-empty. PopulateText repeats the same
          // check before it loads HTML into this field.
          if (!String.IsNullOrEmpty(m_questionDetail.QuestionSeries.Stem)) {
            m_questionSeriesStemTV = new WebView(context);
            // Scrollbars are disabled, and the WebView uses a wrap-content height inside the
            // parent's scrolling layout.
            m_questionSeriesStemTV.HorizontalScrollBarEnabled = false;
            m_questionSeriesStemTV.VerticalScrollBarEnabled = false;
            LayoutParams _LP_questionSeriesStemTV = new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            _LP_questionSeriesStemTV.SetMargins(0, margins / 2, 0, margins / 2);
            m_questionSeriesStemTV.LayoutParameters = _LP_questionSeriesStemTV;
            m_questionSeriesContainer.AddView(m_questionSeriesStemTV);
          }
          # endregion

        }
        # endregion

        // Applies the preferred text size and loads the stem HTML now that both target views
        // exist.
        PopulateText();

        // Created before the media loop so that every audio view built below can be registered for
        // StopAllMedia.
        m_audioViewList = new List<OasisCustomQuestionAudioView>();

        # region media items
        {
          // Holds one (DocumentPath, Title) pair for each image document, in document order. The
          // whole list goes to the image modal so it can page through every series image.
          m_imageRelativePathAndTitlePairList = new List<KeyValuePair<string, string>>();

          // A 1 dp gray separator with 5 dp margins on all sides is added before every document. A
          // document that is not an image, video or audio still leaves a separator and nothing
          // else.
          foreach (var _seriesDoc in questionDetail.QuestionSeriesDocumentList) {

            var spacerLine = new View(context);
            spacerLine.SetBackgroundColor(Android.Graphics.Color.Gray);
            var LP_spacer = new LayoutParams(LayoutParams.MatchParent, AndroidUtility.ConvertDpToPixels(context, 1));
            LP_spacer.SetMargins(AndroidUtility.ConvertDpToPixels(context, 5), AndroidUtility.ConvertDpToPixels(context, 5), AndroidUtility.ConvertDpToPixels(context, 5), AndroidUtility.ConvertDpToPixels(context, 5));
            spacerLine.LayoutParameters = LP_spacer;
            m_questionSeriesContainer.AddView(spacerLine);

            if (_seriesDoc.IsImage) {

              var pair = new KeyValuePair<string, string>(_seriesDoc.DocumentPath, _seriesDoc.Title);
              m_imageRelativePathAndTitlePairList.Add(pair);

              var _imageView = new OasisCustomQuestionImageView(context);

              // The target size is 360 x 240 dp in pixels. The loading task's Result is taken
              // before the bitmap is assigned, so the constructor waits for each image in turn.
              Bitmap bitmap = AndroidUtility.BitmapUtility.LoadScaledDownBitmapForDisplayAsync(FileUtility.GetAbsoluteFilePath(_seriesDoc.DocumentPath), AndroidUtility.ConvertDpToPixels(this, 360), AndroidUtility.ConvertDpToPixels(this, 240)).Result;
              _imageView.QuestionImageView.SetImageBitmap(bitmap);

              // A title that is empty, or that reads "image" after trimming and lower-casing (for
              // example " Image "), is shown blank. Any other title is passed through
              // LanguageManager.LocalizedWord.Figure.
              if (String.IsNullOrEmpty(_seriesDoc.Title) || (_seriesDoc.Title.Trim().ToLower() == "image")) {
                _imageView.QuestionImageTitleTV.Text = "";
              }
              else {
                _imageView.QuestionImageTitleTV.SetText(LanguageManager.LocalizedWord.Figure(_seriesDoc.Title), TextView.BufferType.Normal);
              }

              String caption = null;
              if (String.IsNullOrEmpty(caption) || (caption.Trim().ToLower() == "image")) {
                _imageView.QuestionImageCaptionTV.Text = "";
              }
              else if (!Utility.DoStringContainComplexHTML(caption)) {
                _imageView.QuestionImageCaptionTV.SetText(caption, TextView.BufferType.Normal);
              }
              else {
                _imageView.QuestionImageCaptionTV.SetText(caption, TextView.BufferType.Normal);
              }

              // Each media view fills the width and gets half of margins above and below it.
              LayoutParams param = new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
              param.SetMargins(0, margins / 2, 0, margins / 2);
              _imageView.LayoutParameters = param;
              m_questionSeriesContainer.AddView(_imageView);

              // The lambda captures this iteration's document. On a tap, FindIndex returns the
              // first pair with the same path, so two documents that share a path both open at the
              // first one's index.
              _imageView.Click += (sender, e) => {

                Int32 displayIndex = m_imageRelativePathAndTitlePairList.FindIndex(x => x.Key == _seriesDoc.DocumentPath);

                HandleImageTapGesture(displayIndex, m_imageRelativePathAndTitlePairList);

              };

            }
            else if (_seriesDoc.IsVideo) {

              var _videoView = new OasisCustomQuestionVideoView(context);

              // The video path is set only when the file exists on disk. The cover is then set
              // only if its file also exists, and ImageCoverPath receives the stored relative
              // CoverPath.
              var path = FileUtility.GetAbsoluteFilePath(_seriesDoc.DocumentPath);
              if (File.Exists(path)) {
                _videoView.VideoPath = path;
                
                if (File.Exists(FileUtility.GetAbsoluteFilePath(_seriesDoc.CoverPath))) {
                  _videoView.VideoCover.ImageCoverPath = _seriesDoc.CoverPath;
                }
              }
              else {
                // A null path makes a later tap show the cannot-find-video alert. The missing file
                // is logged with its MainSystemID and a download is requested from
                // DocumentDownloadURL.
                _videoView.VideoPath = null;
                AppLogger.Warn("Video file is missing for video of MainSystemID " + _seriesDoc.MainSystemID.ToString());
                ExamAssetDownloadManager.Instance.DownloadAsset(_seriesDoc.DocumentDownloadURL);
              }

              // Same placeholder rule as for images, with "video" as the word that blanks the
              // title, and without the Figure wrapping.
              if (String.IsNullOrEmpty(_seriesDoc.Title) || (_seriesDoc.Title.Trim().ToLower() == "video")) {
                _videoView.VideoTitleTextView.Text = "";
              }
              else {
                _videoView.VideoTitleTextView.SetText(_seriesDoc.Title, TextView.BufferType.Normal);
              }

              String caption = null;
              if (String.IsNullOrEmpty(caption) || (caption.Trim().ToLower() == "video")) {
                _videoView.VideoCaptionTextView.Text = "";
              }
              else if (!Utility.DoStringContainComplexHTML(caption)) {
                _videoView.VideoCaptionTextView.SetText(caption, TextView.BufferType.Normal);
              }
              else {
                _videoView.VideoCaptionTextView.SetText(caption, TextView.BufferType.Normal);
              }

              LayoutParams param = new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
              param.SetMargins(0, margins / 2, 0, margins / 2);
              _videoView.LayoutParameters = param;
              m_questionSeriesContainer.AddView(_videoView);

              // VideoPath is read when the tap happens, not when the view is built.
              _videoView.Click += (sender, e) => {

                HandleVideoTapGesture(_videoView.VideoPath);

              };

            }
            else if (_seriesDoc.IsAudio) {

              var _audioView = new OasisCustomQuestionAudioView(context);
              // MediaUrl is set to the absolute path without checking that the file exists, unlike
              // the video branch.
              _audioView.MediaUrl = FileUtility.GetAbsoluteFilePath(_seriesDoc.DocumentPath);

              LayoutParams param = new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
              param.SetMargins(0, margins / 2, 0, margins / 2);
              _audioView.LayoutParameters = param;
              m_questionSeriesContainer.AddView(_audioView);

              // Registering the view here is what lets StopAllMedia pause it when a modal opens.
              m_audioViewList.Add(_audioView);

              // The cover file path is assigned only when the file exists, so a missing cover
              // leaves the property untouched.
              var path = FileUtility.GetAbsoluteFilePath(_seriesDoc.CoverPath);
              if (File.Exists(path)) {
                _audioView.CoverImageFilePath = path;
              }

              if (String.IsNullOrEmpty(_seriesDoc.Title) || (_seriesDoc.Title.Trim().ToLower() == "audio")) {
                _audioView.TitleTextView.Text = "";
              }
              else {
                _audioView.TitleTextView.SetText(_seriesDoc.Title, TextView.BufferType.Normal);
              }

              String caption = null;
              if (String.IsNullOrEmpty(caption) || (caption.Trim().ToLower() == "audio")) {
                _audioView.CaptionTextView.Text = "";
              }
              else {
                _audioView.CaptionTextView.SetText(Android.Text.Html.FromHtml(caption, Android.Text.FromHtmlOptions.ModeCompact), TextView.BufferType.Normal);
              }

              // The cover image is visible only when CoverPath is non-empty and CheckIsFileExists
              // finds the file; otherwise it is Gone and takes no space.
              if (!String.IsNullOrEmpty(_seriesDoc.CoverPath) && FileUtility.CheckIsFileExists(FileUtility.GetAbsoluteFilePath(_seriesDoc.CoverPath))) {
                _audioView.CoverImageView.Visibility = ViewStates.Visible;
              }
              else {
                _audioView.CoverImageView.Visibility = ViewStates.Gone;
              }
            }

          }

        }
        # endregion

      }

      /// <summary>
      /// The view model is built on the calling thread. The work on the main thread pauses audio,
      /// stores the view model on AndroidStateActivity.Instance and only then starts the activity,
      /// so the modal can read its model when it opens.
      /// </summary>
      public void HandleImageTapGesture(Int32 aDisplayIndex, List<KeyValuePair<string, string>> aImageRelativePathAndTitlePairList) {

        var _currentViewModel = new ImageModalViewModel(aDisplayIndex, aImageRelativePathAndTitlePairList);

        Utility.InvokeOnMainThread(() => {

          StopAllMedia();

          var intent = new Intent(AppDelegateBase.CurrentActivity, typeof(ImageModalView));
          AndroidStateActivity.Instance.ImageModalViewModel = _currentViewModel;
          AppDelegateBase.CurrentActivity.StartActivity(intent);

        });

      }

      /// <summary>
      /// Everything runs on the main thread. When the path is null or empty, nothing is paused and
      /// a localized information alert with an OK button is shown instead of opening the player.
      /// </summary>
      public void HandleVideoTapGesture(string aVideoPath) {

        Utility.InvokeOnMainThread(() => {

          if (!String.IsNullOrEmpty(aVideoPath)) {

            StopAllMedia();

            // The view model carries the absolute video path set on the video view when it was
            // built.
            var _currentViewModel = new VideoQuestionModalViewModel(aVideoPath);
            var intent = new Intent(AppDelegateBase.CurrentActivity, typeof(VideoQuestionModalView));
            AndroidStateActivity.Instance.VideoQuestionModalViewModel = _currentViewModel;
            AppDelegateBase.CurrentActivity.StartActivity(intent);
          }
          else {
            DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.Information, LanguageManager.LocalizedWord.CannotFindVideo, LanguageManager.LocalizedButton.OK);
          }
        });
      }

      /// <summary>
      /// Pauses only the audio views in this instance's list. Video views are not touched here.
      /// </summary>
      public void StopAllMedia() {

        foreach (OasisCustomQuestionAudioView _audioView in m_audioViewList) {

          _audioView.Pause();

        }

      }

      /// <summary>
      /// Safe to call again after the preferred size changes. The title size is set in sp from
      /// PreferredTextSize, and the stem HTML is regenerated with
      /// ExamQuestionDetailFragment.FontFamily at that size.
      /// </summary>
      public void PopulateText() {

        m_questionSeriesTitleTV.SetTextSize(ComplexUnitType.Sp, m_questionDetail.ParentViewModel.PreferredTextSize);
        if (!string.IsNullOrEmpty(m_questionDetail.QuestionSeries.Stem)) {
          String _stemHTML = m_questionDetail.GenerateTextSizeAwareHTML(m_questionDetail.QuestionSeries.Stem, ExamQuestionDetailFragment.FontFamily, m_questionDetail.ParentViewModel.PreferredTextSize);
          // The HTML is loaded as UTF-8 text/html with a null base URL.
          m_questionSeriesStemTV.LoadDataWithBaseURL(null, _stemHTML, "text/html", "UTF-8", null);
        }

      }

    }


    private partial class QuestionStemView : LinearLayout {

      /// <summary>
      /// Returns the live list, so callers see, and can change, the same views this class pauses.
      /// </summary>
      public List<OasisCustomQuestionAudioView> AudioViewList { get { return m_audioViewList; } }

      /// <summary>
      /// Question item that supplies the text, the series header and the media lists for this view.
      /// </summary>
      private ExamQuestionDetailViewModel.ExamQuestionDetailItem m_questionDetail;

      private TextView m_questionSeriesTitleTV;
      private LinearLayout m_questionSeriesContainer;

      /// <summary>
      /// Null when the question stem is empty.
      /// </summary>
      private WebView m_stemWebView;
      /// <summary>
      /// Null when the question lead-in is empty.
      /// </summary>
      private WebView m_leadInWebView;

      /// <summary>
      /// Image views in the order of QuestionImageList. They are filled during construction.
      /// </summary>
      private List<ImageView> m_imageViewList;
      private List<OasisCustomQuestionAudioView> m_audioViewList;
      private List<OasisCustomQuestionVideoView> m_videoViewList;


      /// <summary>
      /// Unlike the series view, the header appears only when QuestionSeries is non-null. Media are
      /// added in three passes, so every image comes before every video and every video before
      /// every audio item, whatever their source order.
      /// </summary>
      public QuestionStemView(Context context, ExamQuestionDetailViewModel.ExamQuestionDetailItem questionDetail) : base(context) {

        m_questionDetail = questionDetail;
        // The root is not focusable in touch mode, so a tap does not pull focus onto this layout.
        this.FocusableInTouchMode = false;

        var margins = AndroidUtility.ConvertDpToPixels(context, 10);

        this.Orientation = Orientation.Vertical;
        this.SetBackgroundColor(Android.Graphics.Color.Transparent);

        # region question title
        if (m_questionDetail.QuestionSeries != null) {

          m_questionSeriesTitleTV = new TextView(context);
          m_questionSeriesTitleTV.SetPadding(margins, margins, margins, margins);
          m_questionSeriesTitleTV.TextAlignment = TextAlignment.Center;
          // After this call the title keeps padding only on the left and top.
          m_questionSeriesTitleTV.SetPadding(margins, margins, 0, 0);
          LayoutParams _LP_questionSeriesTitleTV = new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
          // Bottom gravity keeps the header close to the container that follows it.
          _LP_questionSeriesTitleTV.Gravity = GravityFlags.Bottom;
          m_questionSeriesTitleTV.LayoutParameters = _LP_questionSeriesTitleTV;
          this.AddView(m_questionSeriesTitleTV);

          m_questionSeriesTitleTV.SetText(m_questionDetail.QuestionSeries_QuestionHeaderTitle, TextView.BufferType.Normal);

        }
        # endregion

        # region question container
        {
          m_questionSeriesContainer = new LinearLayout(context);
          m_questionSeriesContainer.Orientation = Orientation.Vertical;
          // This container is padded on all four sides, unlike the series container.
          m_questionSeriesContainer.SetPadding(margins, margins, margins, margins);
          m_questionSeriesContainer.SetBackgroundColor(Android.Graphics.Color.White);
          var LP_questionSeriesContainer = new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
          m_questionSeriesContainer.LayoutParameters = LP_questionSeriesContainer;
          this.AddView(m_questionSeriesContainer);

          # region stem
          if (!String.IsNullOrEmpty(questionDetail.Question.Stem)) {
            m_stemWebView = new WebView(context);
            m_stemWebView.HorizontalScrollBarEnabled = false;
            m_stemWebView.VerticalScrollBarEnabled = false;
            var LP_stemWebView = new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            m_stemWebView.LayoutParameters = LP_stemWebView;
            m_questionSeriesContainer.AddView(m_stemWebView);
          }
          # endregion

          # region leadin
          // The lead-in WebView is added after the stem, so it appears below it when both are
          // present.
          if (!String.IsNullOrEmpty(questionDetail.Question.LeadIn)) {
            m_leadInWebView = new WebView(context);
            var LP_leadInWebView = new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            m_leadInWebView.LayoutParameters = LP_leadInWebView;
            m_questionSeriesContainer.AddView(m_leadInWebView);
          }
          # endregion

        }
        # endregion

        // Runs after both optional WebViews are created and before any media is added.
        PopulateText();

        # region media items
        {
          m_imageViewList = new List<ImageView>();

          // Each question image adds, in order, a separator, the picture, a title, a thin divider
          // and a caption.
          foreach (var _questionImage in questionDetail.QuestionImageList) {

            var spacerLine = new View(context);
            spacerLine.SetBackgroundColor(Android.Graphics.Color.LightGray);
            // This separator is 1 raw pixel high, whereas the video and audio separators are 1 dp.
            var LP_spacer = new LayoutParams(LayoutParams.MatchParent, 1);
            LP_spacer.SetMargins(AndroidUtility.ConvertDpToPixels(context, 5), 0, AndroidUtility.ConvertDpToPixels(context, 5), 0);
            spacerLine.LayoutParameters = LP_spacer;
            m_questionSeriesContainer.AddView(spacerLine);

            // Finds the image record with the same ImageID. If several match, the first one is
            // used.
            var _image = questionDetail.ImageList.Where(x => x.ImageID == _questionImage.ImageID).FirstOrDefault();

            var _imageView = new ImageView(context);
            _imageView.SetScaleType(ImageView.ScaleType.FitCenter);

            var bitmap = AndroidUtility.BitmapUtility.LoadScaledDownBitmapForDisplayAsync(FileUtility.GetAbsoluteFilePath(_image.FilePath), AndroidUtility.ConvertDpToPixels(this, 360), AndroidUtility.ConvertDpToPixels(this, 240)).Result;
            _imageView.SetImageBitmap(bitmap);

            // The image has a fixed height of 240 dp and FitCenter scaling, so wide or tall images
            // are letterboxed inside it.
            LayoutParams param = new LayoutParams(LayoutParams.MatchParent, AndroidUtility.ConvertDpToPixels(this, 240));
            param.SetMargins(0, AndroidUtility.ConvertDpToPixels(context, 5), 0, AndroidUtility.ConvertDpToPixels(context, 5));
            _imageView.LayoutParameters = param;

            m_imageViewList.Add(_imageView);

            m_questionSeriesContainer.AddView(_imageView);


            // Passes the tapped QuestionImageID and the whole QuestionImageList, so the modal can
            // find the chosen image within the full set.
            _imageView.Click += (sender, e) => {

              HandleImageTapGesture(_questionImage.QuestionImageID, questionDetail.QuestionImageList);
            };


            var _titleTextView = new TextView(context);
            _titleTextView.SetTextColor(Color.Black);
            _titleTextView.Gravity = Android.Views.GravityFlags.Center;

            var LP = new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            _titleTextView.LayoutParameters = LP;
            m_questionSeriesContainer.AddView(_titleTextView);

            // divider for title vs caption
            var _TitleCaptionLineView = new View(context);
            _TitleCaptionLineView.SetBackgroundColor(Android.Graphics.Color.LightGray);
            var LP_spacer_TitleCaption = new LayoutParams(LayoutParams.MatchParent, 1);
            _TitleCaptionLineView.LayoutParameters = LP_spacer_TitleCaption;
            m_questionSeriesContainer.AddView(_TitleCaptionLineView);

            var _captionTextView = new TextView(context);
            _captionTextView.Gravity = Android.Views.GravityFlags.CenterHorizontal;
            var param2 = new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            param2.SetMargins(0, AndroidUtility.ConvertDpToPixels(context, 5), 0, AndroidUtility.ConvertDpToPixels(context, 5));
            _captionTextView.LayoutParameters = param2;
            m_questionSeriesContainer.AddView(_captionTextView);

            // The blanking word here is "figure", and any real title is wrapped by
            // LocalizedWord.Figure.
            if (String.IsNullOrEmpty(_questionImage.Title) || (_questionImage.Title.Trim().ToLower() == "figure")) {
              _titleTextView.Text = "";
            }
            else {
              _titleTextView.SetText(LanguageManager.LocalizedWord.Figure(_questionImage.Title), TextView.BufferType.Normal);
            }

            // The caption comes from the matched image record and is rendered as compact HTML.
            if (String.IsNullOrEmpty(_image.Caption) || (_image.Caption.Trim().ToLower() == "figure")) {
              _captionTextView.Text = "";
            }
            else {
              _captionTextView.SetText(Android.Text.Html.FromHtml(_image.Caption, Android.Text.FromHtmlOptions.ModeCompact), TextView.BufferType.Normal);
            }

          }

          // The video list is started only after every image has been added.
          m_videoViewList = new List<OasisCustomQuestionVideoView>();

          foreach (Video _questionVideo in questionDetail.QuestionVideoList) {

            var spacerLine = new View(context);
            spacerLine.SetBackgroundColor(Android.Graphics.Color.Gray);
            var LP_spacer = new LayoutParams(LayoutParams.MatchParent, AndroidUtility.ConvertDpToPixels(context, 1));
            LP_spacer.SetMargins(AndroidUtility.ConvertDpToPixels(context, 5), AndroidUtility.ConvertDpToPixels(context, 5), AndroidUtility.ConvertDpToPixels(context, 5), AndroidUtility.ConvertDpToPixels(context, 5));
            spacerLine.LayoutParameters = LP_spacer;
            m_questionSeriesContainer.AddView(spacerLine);


            var _videoView = new OasisCustomQuestionVideoView(context);
            var path = FileUtility.GetAbsoluteFilePath(_questionVideo.FilePath);
            // When the file is missing, VideoPath is left null, a warning is logged and a download
            // is requested from DownloadURL, so a tap shows the alert instead of the player.
            if (File.Exists(path)) {
              _videoView.VideoPath = path;
              // Set cover image
              if (File.Exists(FileUtility.GetAbsoluteFilePath(_questionVideo.IconImageFilePath))) {
                _videoView.VideoCover.ImageCoverPath = _questionVideo.IconImageFilePath;
              }
            }
            else {
              _videoView.VideoPath = null;
              AppLogger.Warn("Video file is missing for video of MainSystemID " + _questionVideo.MainSystemID.ToString());
              ExamAssetDownloadManager.Instance.DownloadAsset(_questionVideo.DownloadURL);
            }

            if (String.IsNullOrEmpty(_questionVideo.Title) || (_questionVideo.Title.Trim().ToLower() == "video")) {
              _videoView.VideoTitleTextView.Text = "";
            }
            else {
              _videoView.VideoTitleTextView.SetText(_questionVideo.Title, TextView.BufferType.Normal);
            }

            // Captions that are not placeholders are rendered as compact HTML here, whereas video
            // titles stay plain text.
            if (String.IsNullOrEmpty(_questionVideo.Caption) || (_questionVideo.Caption.Trim().ToLower() == "video")) {
              _videoView.VideoCaptionTextView.Text = "";
            }
            else {
              _videoView.VideoCaptionTextView.SetText(Android.Text.Html.FromHtml(_questionVideo.Caption, Android.Text.FromHtmlOptions.ModeCompact), TextView.BufferType.Normal);
            }


            LayoutParams param = new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            param.SetMargins(0, margins / 2, 0, margins / 2);
            _videoView.LayoutParameters = param;
            _videoView.SetGravity(GravityFlags.CenterHorizontal); // center contents
            m_questionSeriesContainer.AddView(_videoView);


            // VideoPath is read when the tap happens, so a null path leads to the alert branch of
            // HandleVideoTapGesture.
            _videoView.Click += (sender, e) => {

              HandleVideoTapGesture(_videoView.VideoPath);

            };

          }

          // The audio list is created just before the last media pass, so AudioViewList is null
          // until construction reaches this point.
          m_audioViewList = new List<OasisCustomQuestionAudioView>();

          foreach (Audio _questionAudio in questionDetail.QuestionAudioList) {

            var spacerLine = new View(context);
            spacerLine.SetBackgroundColor(Android.Graphics.Color.Gray);
            var LP_spacer = new LayoutParams(LayoutParams.MatchParent, AndroidUtility.ConvertDpToPixels(context, 1));
            LP_spacer.SetMargins(AndroidUtility.ConvertDpToPixels(context, 5), AndroidUtility.ConvertDpToPixels(context, 5), AndroidUtility.ConvertDpToPixels(context, 5), AndroidUtility.ConvertDpToPixels(context, 5));
            spacerLine.LayoutParameters = LP_spacer;
            m_questionSeriesContainer.AddView(spacerLine);

            var _audioView = new OasisCustomQuestionAudioView(context);
            _audioView.MediaUrl = FileUtility.GetAbsoluteFilePath(_questionAudio.FilePath);

            LayoutParams param = new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            param.SetMargins(0, margins / 2, 0, margins / 2);
            _audioView.LayoutParameters = param;

            // Every audio view is registered before it is added, so StopAllMedia can reach it.
            m_audioViewList.Add(_audioView);

            m_questionSeriesContainer.AddView(_audioView);

            var path = FileUtility.GetAbsoluteFilePath(_questionAudio.IconImageFilePath);
            if (File.Exists(path)) {
              _audioView.CoverImageFilePath = path;
            }

            if (String.IsNullOrEmpty(_questionAudio.Title) || (_questionAudio.Title.Trim().ToLower() == "audio")) {
              _audioView.TitleTextView.Text = "";
            }
            else {
              _audioView.TitleTextView.SetText(_questionAudio.Title, TextView.BufferType.Normal);
            }

            if (String.IsNullOrEmpty(_questionAudio.Caption) || (_questionAudio.Caption.Trim().ToLower() == "audio")) {
              _audioView.CaptionTextView.Text = "";
            }
            else {
              _audioView.CaptionTextView.SetText(Android.Text.Html.FromHtml(_questionAudio.Caption, Android.Text.FromHtmlOptions.ModeCompact), TextView.BufferType.Normal);
            }

            // The cover is shown only when the icon path is non-empty and the file exists.
            if (!String.IsNullOrEmpty(_questionAudio.IconImageFilePath) && FileUtility.CheckIsFileExists(FileUtility.GetAbsoluteFilePath(_questionAudio.IconImageFilePath))) {
              _audioView.CoverImageView.Visibility = ViewStates.Visible;
            }
            else {
              _audioView.CoverImageView.Visibility = ViewStates.Gone;
            }
          }

        }
        # endregion

      }


      /// <summary>
      /// The series view passes an index and a list of path and title pairs, but this overload
      /// passes a QuestionImageID and a list of QuestionImage records to ImageModalViewModel. The
      /// rest of the flow matches the series view: on the main thread it pauses audio, stores the
      /// view model and starts ImageModalView.
      /// </summary>
      public void HandleImageTapGesture(Int32 aQuestionImageToDisplayID, List<QuestionImage> aQuestionImageSet) {

        var _currentViewModel = new ImageModalViewModel(aQuestionImageToDisplayID, aQuestionImageSet);

        Utility.InvokeOnMainThread(() => {

          StopAllMedia();

          var intent = new Intent(AppDelegateBase.CurrentActivity, typeof(ImageModalView));
          AndroidStateActivity.Instance.ImageModalViewModel = _currentViewModel;
          AppDelegateBase.CurrentActivity.StartActivity(intent);

        });

      }

    }


  }

}
