/*
 * Feeds a ViewPager one question page per position and builds, in code, the views a question page
 * can show. The adapter asks the view model for the item at each position, wraps it in a
 * QuestionDetailView and re-raises that page's answer-selection and submit events as its own, with
 * itself as sender. The nested LinearLayout types are a colored status banner, two centered
 * notices (one giving the date a question becomes available, one saying it is not scored and
 * removed), and a question-series block with an optional stem WebView plus image, video and audio
 * documents. The series block keeps the image paths and audio views it creates, so a tap can pause
 * audio and then open a full-screen modal by handing a view model through
 * AndroidStateActivity.Instance. Text sizes come from the parent view model's preferred size, and
 * PopulateText re-renders the header and stem with it.
 */
using System;

using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using System.Collections.Generic;
using MelviTec.ViewModel;
using System.IO;
using MelviTec.BusinessModel;
using Android.Support.V4.View;

namespace MelviTec.DroidCore
{
    public partial class ExamQuestionDetailFragment : Android.App.Fragment
    {
        #region ViewPager Adapter
        public partial class QuestionPagerAdapter : PagerAdapter
        {
            /// <summary>
            /// Adapter-level copy of the page view's selection event data, so listeners on the
            /// adapter receive the chosen option in the adapter's own event args type.
            /// </summary>
            public class AnswerOptionSelectedEventArgs : EventArgs
            {
                /// <summary>
                /// The option the user picked, taken from the page view's event when
                /// HandleAnswerOptionSelected relays it.
                /// </summary>
                public UserAnswerOptionDetail SelectedUserAnswerOption { get; set; }

                public AnswerOptionSelectedEventArgs(UserAnswerOptionDetail selectedUserAsnwerOption)
                {
                    SelectedUserAnswerOption = selectedUserAsnwerOption;
                }
            }

            /// <summary>
            /// Builds the page for one position. It takes that position's item from the view model,
            /// creates a QuestionDetailView and wires both relay handlers to it. It tags the view
            /// with the position (position 3 gives "QuestionDetail_3") and adds it to the
            /// container. The returned view is the object ViewPager later hands back to
            /// DestroyItem.
            /// </summary>
            public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
            {
                var _questionDeatailItem = m_viewModel.GetQuestionDetailItem(position);

                var _questionView = new QuestionDetailView(container.Context, _questionDeatailItem);
                // These two subscriptions are undone in DestroyItem, so each page is wired to the
                // adapter only while it is attached.
                _questionView.AnswerOptionSelected += HandleAnswerOptionSelected;
                _questionView.SubmitAnswerButtonClicked += HandleSubmitAnswerButtonClicked;
                _questionView.Tag = "QuestionDetail_" + position;

                container.AddView(_questionView);
                return _questionView;
            }

            /// <summary>
            /// The object is the view InstantiateItem returned. Both relay handlers are removed
            /// before the view leaves the container, so a discarded page can no longer reach the
            /// adapter's listeners.
            /// </summary>
            public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
            {
                var _questionView = @object as QuestionDetailView;
                _questionView.AnswerOptionSelected -= HandleAnswerOptionSelected;
                _questionView.SubmitAnswerButtonClicked -= HandleSubmitAnswerButtonClicked;
                container.RemoveView(_questionView);
            }

            /// <summary>
            /// PositionNone marks every existing page as stale on NotifyDataSetChanged. ViewPager
            /// then destroys all pages and calls InstantiateItem again, so each page is rebuilt
            /// from the view model's current data instead of being reused.
            /// </summary>
            public override int GetItemPosition(Java.Lang.Object @object)
            {
                return PositionNone;
            }

            /// <summary>
            /// Re-raises a page's selection as the adapter's AnswerOptionSelected. It wraps the
            /// page's option in the adapter's own args type and uses the adapter as sender. With no
            /// subscriber the selection is dropped.
            /// </summary>
            void HandleAnswerOptionSelected(object sender, QuestionDetailView.AnswerOptionSelectedEventArgs e)
            {
                if (this.AnswerOptionSelected != null)
                {
                    this.AnswerOptionSelected(this, new QuestionPagerAdapter.AnswerOptionSelectedEventArgs(e.SelectedUserAnswerOption));
                }
            }

            /// <summary>
            /// Passes the submit click on with the page's EventArgs unchanged and the adapter as
            /// sender, only when something is subscribed.
            /// </summary>
            void HandleSubmitAnswerButtonClicked(object sender, EventArgs e)
            {
                if (this.SubmitAnswerButtonClicked != null)
                {
                    this.SubmitAnswerButtonClicked(this, e);
                }
            }
        }
        #endregion

        #region QuestionBannerView
        /// <summary>
        /// Horizontal strip with a tinted 24 dp icon on the left and the item's status text filling
        /// the rest. The strip's background color is parsed from the item's hex string.
        /// </summary>
        class QuestionBannerView : LinearLayout
        {
            ExamQuestionDetailViewModel.ExamQuestionDetailItem m_questionDetail = null;

            ImageView m_bannerIconIV = null;
            public ImageView BannerIconIV
            {
                get
                {
                    return m_bannerIconIV;
                }
            }

            TextView m_bannerTitleTV = null;
            public TextView BannerTitleTV
            {
                get
                {
                    return m_bannerTitleTV;
                }
            }

            public QuestionBannerView(Android.Content.Context context, ExamQuestionDetailViewModel.ExamQuestionDetailItem questionDetail) : base(context)
            {
                // 10 dp converted to pixels for the current screen density. The same value pads
                // all four sides of the strip and insets the title from the icon.
                var _padding = AndroidUtility.ConvertDpToPixels(this, 10.0f);
                Orientation = Android.Widget.Orientation.Horizontal;
                SetPadding(_padding, _padding, _padding, _padding);
                SetBackgroundColor(AndroidUtility.ParseHexStringToColor(questionDetail.BannerBackgroundColor));

                //Banner Icon
                m_bannerIconIV = new ImageView(context);
                var _bannerIconLP = new LinearLayout.LayoutParams(
                    AndroidUtility.ConvertDpToPixels(this, 24.0f),
                    AndroidUtility.ConvertDpToPixels(this, 24.0f));
                _bannerIconLP.Gravity = GravityFlags.CenterVertical;
                m_bannerIconIV.LayoutParameters = _bannerIconLP;
                // Mutate gives this drawable its own state, so the color filter set next does not
                // tint other places that load the same resource.
                var _questionIconDrawable = Resources.GetDrawable(Resource.Drawable.icon_activitytype_ondemand, null);
                _questionIconDrawable = _questionIconDrawable.Mutate();
                // SrcIn keeps the icon's shape from its alpha and paints it in the single fixed
                // color.
                _questionIconDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#A90004"), PorterDuff.Mode.SrcIn);
                m_bannerIconIV.SetImageDrawable(_questionIconDrawable);
                AddView(m_bannerIconIV);

                //Banner Title
                m_bannerTitleTV = new TextView(context);
                m_bannerTitleTV.TextAlignment = Android.Views.TextAlignment.Center;
                m_bannerTitleTV.SetPadding(_padding, 0, 0, 0);
                // MatchParent on both axes lets the title take all the width left after the 24 dp
                // icon, with its text centered inside that space.
                var _labelLP = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                _labelLP.Gravity = GravityFlags.CenterVertical;
                m_bannerTitleTV.LayoutParameters = _labelLP;
                AddView(m_bannerTitleTV);
                m_bannerTitleTV.SetText(questionDetail.StatusBannerText, TextView.BufferType.Normal);
            }
        }
        #endregion

        #region TimeReleaseLockView
        /// <summary>
        /// Vertical notice for a question that is not yet open. It stacks a 48 dp lock icon, a bold
        /// "not released" title and a subtitle with the localized date the question becomes
        /// available.
        /// </summary>
        class TimeReleaseLockView : LinearLayout
        {
            ExamQuestionDetailViewModel.ExamQuestionDetailItem m_questionDetail = null;

            ImageView m_bannerIconIV = null;
            public ImageView BannerIconIV
            {
                get
                {
                    return m_bannerIconIV;
                }
            }

            TextView m_bannerTitleTV = null;
            public TextView BannerTitleTV
            {
                get
                {
                    return m_bannerTitleTV;
                }
            }

            TextView m_bannerSubTitleTV = null;
            public TextView BannerSubTitleTV
            {
                get
                {
                    return m_bannerSubTitleTV;
                }
            }

            public TimeReleaseLockView(Android.Content.Context context, ExamQuestionDetailViewModel.ExamQuestionDetailItem questionDetail) : base(context)
            {
                var _padding = AndroidUtility.ConvertDpToPixels(this, 10.0f);

                Orientation = Android.Widget.Orientation.Vertical;
                // Top padding is 20 dp, twice the 10 dp used on the other sides, so the icon sits
                // lower from the top edge.
                SetPadding(_padding, AndroidUtility.ConvertDpToPixels(this, 20.0f), _padding, _padding);

                //Banner Icon
                m_bannerIconIV = new ImageView(context);
                var _bannerIconLP = new LinearLayout.LayoutParams(
                    AndroidUtility.ConvertDpToPixels(this, 48.0f),
                    AndroidUtility.ConvertDpToPixels(this, 48.0f));
                _bannerIconLP.Gravity = GravityFlags.CenterHorizontal;
                m_bannerIconIV.LayoutParameters = _bannerIconLP;
                // Mutated like the banner icon, so any later change to this drawable stays local
                // to this view.
                var _bannerIconDrawable = Resources.GetDrawable(Resource.Drawable.icon_lock, null);
                _bannerIconDrawable = _bannerIconDrawable.Mutate();
                m_bannerIconIV.SetImageDrawable(_bannerIconDrawable);

                AddView(m_bannerIconIV);

                //Banner Title
                m_bannerTitleTV = new TextView(context);
                // Phones get the smaller title size, 14 against 16 on other devices. The subtitle
                // below follows the same rule with 10 against 12.
                if (Utility.GetUserInterfaceIdiomIsPhone() == true)
                {
                    m_bannerTitleTV.TextSize = (float)AndroidUtility.ConvertSpToPixels(this, 14.0f);
                }
                else
                {
                    m_bannerTitleTV.TextSize = (float)AndroidUtility.ConvertSpToPixels(this, 16.0f);
                }
                m_bannerTitleTV.TextAlignment = Android.Views.TextAlignment.Center;
                m_bannerTitleTV.SetPadding(_padding, 0, 0, 0);
                m_bannerTitleTV.SetForegroundGravity(GravityFlags.CenterHorizontal);
                m_bannerTitleTV.SetTextColor(Android.Graphics.Color.Black);
                // Passing the current typeface keeps its family and only adds the bold style.
                m_bannerTitleTV.SetTypeface(m_bannerTitleTV.Typeface, Android.Graphics.TypefaceStyle.Bold);
                // WrapContent width plus CenterHorizontal gravity centers the title as a block
                // inside the vertical layout. TextAlignment then centers lines within it when the
                // text wraps.
                var _bannerTitleLP = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
                _bannerTitleLP.Gravity = GravityFlags.CenterHorizontal;
                m_bannerTitleTV.LayoutParameters = _bannerTitleLP;
                AddView(m_bannerTitleTV);

                //Banner Sub Title
                m_bannerSubTitleTV = new TextView(context);
                if (Utility.GetUserInterfaceIdiomIsPhone() == true)
                {
                    m_bannerSubTitleTV.TextSize = (float)AndroidUtility.ConvertSpToPixels(this, 10.0f);
                }
                else
                {
                    m_bannerSubTitleTV.TextSize = (float)AndroidUtility.ConvertSpToPixels(this, 12.0f);
                }
                m_bannerSubTitleTV.TextAlignment = Android.Views.TextAlignment.Center;
                m_bannerSubTitleTV.SetForegroundGravity(GravityFlags.CenterHorizontal);
                m_bannerSubTitleTV.SetPadding(_padding, 0, 0, 0);
                m_bannerSubTitleTV.SetTextColor(Android.Graphics.Color.Black);
                var _bannerSubTitleLP = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
                _bannerSubTitleLP.Gravity = GravityFlags.CenterHorizontal;
                m_bannerSubTitleTV.LayoutParameters = _bannerSubTitleLP;
                AddView(m_bannerSubTitleTV);

                m_bannerTitleTV.SetText(LanguageManager.LocalizedWord.NotReleased, TextView.BufferType.Normal);
                // Reads AvailableStartDate with .Value, so the item must carry a start date or
                // this throws InvalidOperationException. The date is converted to local time and
                // formatted as abbreviated month, day without a leading zero, then four-digit
                // year, and that string is passed into the localized sentence.
                m_bannerSubTitleTV.SetText(LanguageManager.LocalizedInstruction.QuestionAvailableOn(String.Format("{0:MMM d, yyyy}", questionDetail.UserQuestion.AvailableStartDate.Value.ToLocalTime())), TextView.BufferType.Normal);
            }
        }
        #endregion

        #region NotScoredLockView
        /// <summary>
        /// Same layout and sizing as TimeReleaseLockView, but with the restricted icon and fixed
        /// localized "not scored" and "question removed" texts. Nothing is read from the item.
        /// </summary>
        class NotScoredLockView : LinearLayout
        {
            ExamQuestionDetailViewModel.ExamQuestionDetailItem m_questionDetail = null;

            ImageView m_bannerIconIV = null;
            public ImageView BannerIconIV
            {
                get
                {
                    return m_bannerIconIV;
                }
            }

            TextView m_bannerTitleTV = null;
            public TextView BannerTitleTV
            {
                get
                {
                    return m_bannerTitleTV;
                }
            }

            TextView m_bannerSubTitleTV = null;
            public TextView BannerSubTitleTV
            {
                get
                {
                    return m_bannerSubTitleTV;
                }
            }

            public NotScoredLockView(Android.Content.Context context, ExamQuestionDetailViewModel.ExamQuestionDetailItem questionDetail) : base(context)
            {
                var _padding = AndroidUtility.ConvertDpToPixels(this, 10.0f);

                Orientation = Android.Widget.Orientation.Vertical;
                // 20 dp top padding, matching the time-release notice so both notices line up.
                SetPadding(_padding, AndroidUtility.ConvertDpToPixels(this, 20.0f), _padding, _padding);

                //Banner Icon
                m_bannerIconIV = new ImageView(context);
                var _bannerIconLP = new LinearLayout.LayoutParams(
                    AndroidUtility.ConvertDpToPixels(this, 48.0f),
                    AndroidUtility.ConvertDpToPixels(this, 48.0f));
                _bannerIconLP.Gravity = GravityFlags.CenterHorizontal;
                m_bannerIconIV.LayoutParameters = _bannerIconLP;
                var _bannerIconDrawable = Resources.GetDrawable(Resource.Drawable.icon_restricted, null);
                _bannerIconDrawable = _bannerIconDrawable.Mutate();
                m_bannerIconIV.SetImageDrawable(_bannerIconDrawable);

                AddView(m_bannerIconIV);

                //Banner Title
                m_bannerTitleTV = new TextView(context);
                if (Utility.GetUserInterfaceIdiomIsPhone() == true)
                {
                    m_bannerTitleTV.TextSize = (float)AndroidUtility.ConvertSpToPixels(this, 14.0f);
                }
                else
                {
                    m_bannerTitleTV.TextSize = (float)AndroidUtility.ConvertSpToPixels(this, 16.0f);
                }
                m_bannerTitleTV.TextAlignment = Android.Views.TextAlignment.Center;
                m_bannerTitleTV.SetPadding(_padding, 0, 0, 0);
                m_bannerTitleTV.SetForegroundGravity(GravityFlags.CenterHorizontal);
                m_bannerTitleTV.SetTextColor(Android.Graphics.Color.Black);
                m_bannerTitleTV.SetTypeface(m_bannerTitleTV.Typeface, Android.Graphics.TypefaceStyle.Bold);
                var _bannerTitleLP = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
                _bannerTitleLP.Gravity = GravityFlags.CenterHorizontal;
                m_bannerTitleTV.LayoutParameters = _bannerTitleLP;
                AddView(m_bannerTitleTV);

                //Banner Sub Title
                m_bannerSubTitleTV = new TextView(context);
                if (Utility.GetUserInterfaceIdiomIsPhone() == true)
                {
                    m_bannerSubTitleTV.TextSize = (float)AndroidUtility.ConvertSpToPixels(this, 10.0f);
                }
                else
                {
                    m_bannerSubTitleTV.TextSize = (float)AndroidUtility.ConvertSpToPixels(this, 12.0f);
                }
                m_bannerSubTitleTV.TextAlignment = Android.Views.TextAlignment.Center;
                m_bannerSubTitleTV.SetForegroundGravity(GravityFlags.CenterHorizontal);
                m_bannerSubTitleTV.SetPadding(_padding, 0, 0, 0);
                m_bannerSubTitleTV.SetTextColor(Android.Graphics.Color.Black);
                var _bannerSubTitleLP = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
                _bannerSubTitleLP.Gravity = GravityFlags.CenterHorizontal;
                m_bannerSubTitleTV.LayoutParameters = _bannerSubTitleLP;
                AddView(m_bannerSubTitleTV);

                // Both texts come from the language manager and do not depend on the question.
                m_bannerTitleTV.SetText(LanguageManager.LocalizedWord.NotScored, TextView.BufferType.Normal);
                m_bannerSubTitleTV.SetText(LanguageManager.LocalizedInstruction.QuestionRemoved, TextView.BufferType.Normal);
            }
        }
        #endregion


        #region QuestionSeriesView
        /// <summary>
        /// Block for a question series. A header title sits above a white container that holds an
        /// optional stem WebView and then, for each series document, a divider followed by an
        /// image, video or audio view. Image paths and audio views are kept in lists so tap
        /// handlers can open the image modal at the right index and pause audio first.
        /// </summary>
        class QuestionSeriesView : LinearLayout
        {
            ExamQuestionDetailViewModel.ExamQuestionDetailItem m_questionDetail = null;
            TextView m_questionSeriesTitleTV = null;
            public TextView QuestionSeriesTitleTV { get { return m_questionSeriesTitleTV; } }

            LinearLayout m_questionSeriesContainer;
            WebView m_questionSeriesStemTV = null;
            public WebView QuestionSeriesStemTV { get { return m_questionSeriesStemTV; } }

            /// <summary>
            /// Key is the document's relative path and value its title. Entries are added in
            /// document order among images only, so an image's index here is the start index passed
            /// to the image modal.
            /// </summary>
            List<KeyValuePair<string, string>> m_imageRelativePathAndTitlePairList = null;
            /// <summary>
            /// Every audio view created by the constructor, kept so StopAllMedia can pause them all
            /// before a modal opens.
            /// </summary>
            List<OasisCustomQuestionAudioView> m_audioViewList = null;

            public QuestionSeriesView(Android.Content.Context context, ExamQuestionDetailViewModel.ExamQuestionDetailItem questionDetail) : base(context)
            {
                // 10 dp in pixels. Half of it, by integer division (25 px gives 12), is the top
                // and bottom margin around the stem and each document.
                int _padding = AndroidUtility.ConvertDpToPixels(context, 10.0f);
                Orientation = Android.Widget.Orientation.Vertical;
                SetBackgroundColor(Android.Graphics.Color.Transparent);
                // Stored before PopulateText runs, since PopulateText reads the item, its stem and
                // the parent view model's text size.
                m_questionDetail = questionDetail;

                m_questionSeriesTitleTV = new TextView(context);
                m_questionSeriesTitleTV.TextAlignment = Android.Views.TextAlignment.Center;
                m_questionSeriesTitleTV.SetPadding(_padding, _padding, 0, 0);
                var _labelLP = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                _labelLP.Gravity = GravityFlags.CenterVertical;
                m_questionSeriesTitleTV.LayoutParameters = _labelLP;
                AddView(m_questionSeriesTitleTV);
                m_questionSeriesTitleTV.SetText(m_questionDetail.QuestionSeries_SeriesHeaderTitle, TextView.BufferType.Normal);

                //CONTAINER
                m_questionSeriesContainer = new LinearLayout(context);
                m_questionSeriesContainer.Orientation = Android.Widget.Orientation.Vertical;
                m_questionSeriesContainer.SetPadding(_padding, 0, _padding, 0); //Remove padding on top to eliminate extra white space above DOCTypes
                m_questionSeriesContainer.SetBackgroundColor(Android.Graphics.Color.White);
                var _questionSeriesContainerLP = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                m_questionSeriesContainer.LayoutParameters = _questionSeriesContainerLP;
                AddView(m_questionSeriesContainer);

                //Question Series Stem
                if (string.IsNullOrEmpty(m_questionDetail.QuestionSeries.Stem) == false)
                {
                    m_questionSeriesStemTV = new WebView(context);
                    m_questionSeriesStemTV.HorizontalScrollBarEnabled = false;
                    m_questionSeriesStemTV.VerticalScrollBarEnabled = false;
                    var _questionSeriesStemTVLP = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                    _questionSeriesStemTVLP.SetMargins(0, _padding / 2, 0, _padding / 2);
                    m_questionSeriesStemTV.LayoutParameters = _questionSeriesStemTVLP;
                    m_questionSeriesContainer.AddView(m_questionSeriesStemTV);
                }

                // Runs after the stem WebView is added, so the first render has a target. It also
                // sets the header's text size.
                PopulateText();

                // Created before the loop because the audio branch adds to it.
                m_audioViewList = new List<OasisCustomQuestionAudioView>();

                //Question Series Document List
                m_imageRelativePathAndTitlePairList = new List<KeyValuePair<string, string>>();
                foreach (var _seriesDoc in questionDetail.QuestionSeriesDocumentList)
                {

                    //Add Horizontal Divider
                    View _dividerView = new View(context);
                    _dividerView.SetBackgroundColor(Android.Graphics.Color.Gray);
                    LinearLayout.LayoutParams _dividerViewLP = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, AndroidUtility.ConvertDpToPixels(context, 1.0f));
                    _dividerViewLP.SetMargins(AndroidUtility.ConvertDpToPixels(context, 5.0f), AndroidUtility.ConvertDpToPixels(context, 5.0f), AndroidUtility.ConvertDpToPixels(context, 5.0f), AndroidUtility.ConvertDpToPixels(context, 5.0f));
                    _dividerView.LayoutParameters = _dividerViewLP;
                    m_questionSeriesContainer.AddView(_dividerView);

                    // Kinds are tested in the order image, video, audio, and the first flag that
                    // is true picks the branch.
                    if (_seriesDoc.IsImage == true)
                    {
                        var _questionDetailImageRelativePathAndTitlePairKeyValue = new KeyValuePair<string, string>(_seriesDoc.DocumentPath, _seriesDoc.Title);
                        m_imageRelativePathAndTitlePairList.Add(_questionDetailImageRelativePathAndTitlePairKeyValue);
                        var _documentView = new OasisCustomQuestionImageView(context);

                        //Load Image
                        var _bitmap = AndroidUtility.BitmapUtility.LoadScaledDownBitmapForDisplayAsync(
                            FileUtility.GetAbsoluteFilePath(_seriesDoc.DocumentPath),
                            AndroidUtility.ConvertDpToPixels(this, 360.0f),
                            AndroidUtility.ConvertDpToPixels(this, 240.0f)).Result;
                        _documentView.QuestionImageView.SetImageBitmap(_bitmap);

                        //Set Image Title
                        if (string.IsNullOrEmpty(_seriesDoc.Title) == true || _seriesDoc.Title.Trim().ToLower() == "image")
                        {
                            _documentView.QuestionImageTitleTV.Text = "";
                        }
                        else
                        {
                            _documentView.QuestionImageTitleTV.SetText(LanguageManager.LocalizedWord.Figure(_seriesDoc.Title), TextView.BufferType.Normal);
                        }

                        //Set Image Caption
                        string _caption = null;
                        if (string.IsNullOrEmpty(_caption) == true || _caption.Trim().ToLower() == "image")
                        {
                            _documentView.QuestionImageCaptionTV.Text = "";
                        }
                        else if (Utility.DoStringContainComplexHTML(_caption) == false)
                        {
                            _documentView.QuestionImageCaptionTV.SetText(_caption, Android.Widget.TextView.BufferType.Normal);
                        }
                        else
                        {
                            _documentView.QuestionImageCaptionTV.SetText(_caption, Android.Widget.TextView.BufferType.Normal);
                        }

                        var _documentViewLP = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                        _documentViewLP.SetMargins(0, _padding / 2, 0, _padding / 2);
                        _documentView.LayoutParameters = _documentViewLP;
                        m_questionSeriesContainer.AddView(_documentView);
                        // The index is looked up by path when the tap happens. FindIndex returns
                        // the first match, so two images with the same path both open the modal at
                        // the first one.
                        _documentView.Click += (sender, e) =>
                        {
                            int _displayIndex = m_imageRelativePathAndTitlePairList.FindIndex(x => x.Key == _seriesDoc.DocumentPath);
                            HandleImageTapGesture(_displayIndex, m_imageRelativePathAndTitlePairList);
                        };
                    }
                    else if (_seriesDoc.IsVideo == true)
                    {
                        var _documentView = new OasisCustomQuestionVideoView(context);
                        // The video path is resolved once here and captured by the click handler
                        // below.
                        var _videoFullPath = FileUtility.GetAbsoluteFilePath(_seriesDoc.DocumentPath);

                        // When the file is present, the view gets its full path and, if the cover
                        // file also exists, the cover image. When it is absent, the path is
                        // cleared, a warning with the document's MainSystemID is logged, and a
                        // download of the asset is requested by its URL.
                        if (File.Exists(_videoFullPath))
                        {
                            _documentView.VideoPath = _videoFullPath;

                            var _coverPath = FileUtility.GetAbsoluteFilePath(_seriesDoc.CoverPath);
                            if (File.Exists(_coverPath))
                            {
                                _documentView.VideoCover.ImageCoverPath = _coverPath;
                            };
                        }
                        else
                        {
                            _documentView.VideoPath = null;
                            AppLogger.Warn("Video file is missing for video of MainSystemID " + _seriesDoc.MainSystemID.ToString());
                            ExamAssetDownloadManager.Instance.DownloadAsset(_seriesDoc.DocumentDownloadURL);
                        }


                        //Set Video Title
                        if (string.IsNullOrEmpty(_seriesDoc.Title) == true || _seriesDoc.Title.Trim().ToLower() == "video")
                        {
                            _documentView.VideoTitleTextView.Text = "";
                        }
                        else
                        {
                            _documentView.VideoTitleTextView.SetText(_seriesDoc.Title, TextView.BufferType.Normal);
                        }

                        //Set Video Caption
                        string _videoCaption = null;
                        if (string.IsNullOrEmpty(_videoCaption) == true || _videoCaption.Trim().ToLower() == "video")
                        {
                            _documentView.VideoCaptionTextView.Text = "";
                        }
                        else if (Utility.DoStringContainComplexHTML(_videoCaption) == false)
                        {
                            _documentView.VideoCaptionTextView.SetText(_videoCaption, Android.Widget.TextView.BufferType.Normal);
                        }
                        else
                        {
                            _documentView.VideoCaptionTextView.SetText(_videoCaption, TextView.BufferType.Normal);
                        }

                        var _documentViewLP = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                        _documentViewLP.SetMargins(0, _padding / 2, 0, _padding / 2);
                        _documentView.LayoutParameters = _documentViewLP;
                        m_questionSeriesContainer.AddView(_documentView);
                        _documentView.Click += (sender, e) =>
                        {
                            // The tap passes the absolute path only when the file is on disk at
                            // tap time, otherwise null, so the tap handler shows the not-found alert.
                            HandleVideoTapGesture(File.Exists(_videoFullPath) ? _videoFullPath : null);
                        };
                    }
                    else if (_seriesDoc.IsAudio == true)
                    {
                        // The audio view gets the absolute file path as its media URL and is
                        // registered in m_audioViewList, so StopAllMedia will pause it.
                        OasisCustomQuestionAudioView _documentView = new OasisCustomQuestionAudioView(context);
                        _documentView.MediaUrl = FileUtility.GetAbsoluteFilePath(_seriesDoc.DocumentPath);

                        var _documentViewLP = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                        _documentViewLP.SetMargins(0, _padding / 2, 0, _padding / 2);
                        _documentView.LayoutParameters = _documentViewLP;
                        m_questionSeriesContainer.AddView(_documentView);

                        m_audioViewList.Add(_documentView);

                        //Set Audio Title
                        if (string.IsNullOrEmpty(_seriesDoc.Title) == true || _seriesDoc.Title.Trim().ToLower() == "audio")
                        {
                            _documentView.TitleTextView.Text = "";
                        }
                        else
                        {
                            _documentView.TitleTextView.SetText(_seriesDoc.Title, TextView.BufferType.Normal);
                        }

                        //Set Audio Caption
                        string _audioCaption = null;
                        if (string.IsNullOrEmpty(_audioCaption) == true || _audioCaption.Trim().ToLower() == "audio")
                        {
                            _documentView.CaptionTextView.Text = "";
                        }
                        else if (Utility.DoStringContainComplexHTML(_audioCaption) == false)
                        {
                            _documentView.CaptionTextView.SetText(_audioCaption, TextView.BufferType.Normal);
                        }
                        else
                        {
                            _documentView.CaptionTextView.SetText(_audioCaption, TextView.BufferType.Normal);
                        }

                        // The cover is shown only when CoverPath is set and the file exists at its
                        // absolute path. The view is given the relative path. In every other case
                        // the cover view is Gone and takes no space.
                        if (string.IsNullOrEmpty(_seriesDoc.CoverPath) == false)
                        {
                            if (FileUtility.CheckIsFileExists(FileUtility.GetAbsoluteFilePath(_seriesDoc.CoverPath)) == true)
                            {
                                _documentView.CoverImageFilePath = _seriesDoc.CoverPath;
                                _documentView.CoverImageView.Visibility = ViewStates.Visible;
                            }
                            else
                            {
                                _documentView.CoverImageView.Visibility = ViewStates.Gone;
                            }
                        }
                        else
                        {
                            _documentView.CoverImageView.Visibility = ViewStates.Gone;
                        }
                    }
                }
            }

            /// <summary>
            /// Builds the modal view model from the start index and the full image list. On the
            /// main thread it pauses all audio, stores the view model in
            /// AndroidStateActivity.Instance, and only then starts ImageModalView from the current
            /// activity.
            /// </summary>
            public void HandleImageTapGesture(int aDisplayIndex, List<KeyValuePair<string, string>> aImageRelativePathAndTitlePairList)
            {
                var _currentViewModel = new ImageModalViewModel(aDisplayIndex, aImageRelativePathAndTitlePairList);
                Utility.InvokeOnMainThread(() =>
                {
                    StopAllMedia();
                    var _intent = new Android.Content.Intent(AppDelegateBase.CurrentActivity, typeof(ImageModalView));
                    AndroidStateActivity.Instance.ImageModalViewModel = _currentViewModel;
                    AppDelegateBase.CurrentActivity.StartActivity(_intent);
                });
            }

            /// <summary>
            /// Runs on the main thread. A non-empty path pauses audio, stores a video view model in
            /// the shared state slot and starts VideoQuestionModalView. A null or empty path shows
            /// an information alert with an OK button.
            /// </summary>
            public void HandleVideoTapGesture(string aVideoPath)
            {
                Utility.InvokeOnMainThread(() =>
                {
                    if (string.IsNullOrEmpty(aVideoPath) == false)
                    {
                        StopAllMedia();
                        var _currentViewModel = new VideoQuestionModalViewModel(aVideoPath);
                        var _intent = new Android.Content.Intent(AppDelegateBase.CurrentActivity, typeof(VideoQuestionModalView));
                        AndroidStateActivity.Instance.VideoQuestionModalViewModel = _currentViewModel;
                        AppDelegateBase.CurrentActivity.StartActivity(_intent);
                    }
                    else
                    {
                        DialogUtility.ShowAlertDialog(
                            LanguageManager.LocalizedWord.Information,
                            LanguageManager.LocalizedWord.CannotFindVideo,
                            LanguageManager.LocalizedButton.OK);
                    }
                });
            }

            /// <summary>
            /// Pauses each audio view the constructor registered. The null check skips the loop
            /// when the list has not been created yet.
            /// </summary>
            public void StopAllMedia()
            {
                if (m_audioViewList != null)
                {
                    foreach (var aAudioView in m_audioViewList)
                    {
                        aAudioView.Pause();
                    }
                }
            }

            /// <summary>
            /// Applies the parent view model's preferred size: the header takes it directly in sp.
            /// The stem is rebuilt as HTML with the fragment's font family at that size and
            /// reloaded into the WebView.
            /// </summary>
            public void PopulateText()
            {
                m_questionSeriesTitleTV.SetTextSize(Android.Util.ComplexUnitType.Sp, m_questionDetail.ParentViewModel.PreferredTextSize);

                if (string.IsNullOrEmpty(m_questionDetail.QuestionSeries.Stem) == false)
                {
                    //----- Question Series Stem WebView
                    string _questionSeriesStemHTML = m_questionDetail.GenerateTextSizeAwareHTML(m_questionDetail.QuestionSeries.Stem, ExamQuestionDetailFragment.FontFamily, m_questionDetail.ParentViewModel.PreferredTextSize);
                    // LoadDataWithBaseURL takes the HTML as a plain string with a null base URL
                    // and no history URL, as text/html in UTF-8.
                    m_questionSeriesStemTV.LoadDataWithBaseURL(null, _questionSeriesStemHTML, "text/html", "UTF-8", null);
                }
            }
        }
        #endregion

        #region QuestionStemView
        partial class QuestionStemView : LinearLayout
        {
            ExamQuestionDetailViewModel.ExamQuestionDetailItem m_questionDetail = null;

            TextView m_questionSeriesTitleTV = null;

            LinearLayout m_questionSeriesContainer;
            /// <summary>
            /// Separate WebViews hold the stem and lead-in HTML. Both start as null, like the lists
            /// below.
            /// </summary>
            WebView m_stemWebView = null;
            WebView m_leadInWebView = null;

            List<ImageView> m_imageViewList = null;
            List<OasisCustomQuestionAudioView> m_audioViewList = null;
            List<OasisCustomQuestionVideoView> m_videoViewList = null;

            /// <summary>
            /// Returns the list object held in the field itself, not a copy, so callers see every
            /// later change to it.
            /// </summary>
            public List<OasisCustomQuestionAudioView> AudioViewList { get { return m_audioViewList; } }
        }
        #endregion
    }
}
