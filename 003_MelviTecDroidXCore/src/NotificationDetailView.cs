/*
 * Shows a download prompt for a time-released exam: cover image, title, subtitle, download size
 * and credit labels, plus a button that dismisses the screen and then calls AccessActivity.
 * CreateViewModel reads the user exam and question IDs and any local exam objects from the shared
 * AndroidStateActivity instance, builds the view model and clears those slots. OnCreate binds the
 * layout views, shows a loading overlay, decodes a default cover and subscribes to cover downloads
 * and button clicks. OnResume syncs user data when needed, then fills the views through
 * LoadTimeReleaseExamDownloadView, which also runs again after each completed cover download.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Widget;
using Android.Util;
using Android.Views;
using Android.Graphics;
using Android.Graphics.Drawables;
using Java.IO;
using AndroidX.AppCompat.Widget;
using AndroidX.AppCompat.Graphics.Drawable;
using AndroidX.RecyclerView.Widget;
using AndroidX.CardView.Widget;

using MelviTec.BusinessModel;
using MelviTec.ViewModel;

namespace MelviTec.DroidXCore
{
    /// <summary>
    /// Configuration changes are handled in place, so rotation keeps the bound views and the loaded
    /// data.
    /// </summary>
    [Activity(Label = "NotificationDetailView", Theme = "@style/OasisTheme.Activity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class NotificationDetailView : OasisAppCompatActivityBase
    {
        private AndroidX.AppCompat.Widget.Toolbar toolbar;

        /// <summary>
        /// Taken from the shared state in CreateViewModel and passed to the view model; m_exam and
        /// m_userExam may be null.
        /// </summary>
        private int m_userExamMainSystemID;
        private int m_selectedUserQuestionMainSystemID;
        private Exam m_exam;
        private UserExam m_userExam;

        public TimeReleaseExamDownloadViewModel TimeReleaseExamDownloadViewModel { get; private set; }

        /// <summary>
        /// Item id of the single Close action added in OnCreateOptionsMenu and checked in
        /// OnOptionsItemSelected.
        /// </summary>
        private const int m_closeMenuId = 99;
        private IMenu m_menu;

        private CustomOverlayView vwOverlayView;
        private ProgressOverlayView vwProgressOverlayView;

        private CardView downloadInfoContainer;
        private TextView downloadInfoTV;
        private TextView activityTitleTV;
        private TextView activitySubtitleTV;
        private TextView activitySizeTV;
        private Button downloadBtn;
        private ImageView activityCoverIV;
        private CustomScrollListLabelInBox activityCreditList;

        /// <summary>
        /// Each side of the cover box is 100 dp in pixels, for example 300 px at a density factor
        /// of 3, computed with the application context when the fields are initialized.
        /// </summary>
        int courseCoverIVHeight = AndroidUtility.ConvertDpToPixels(Android.App.Application.Context, 100);
        int courseCoverIVWidth = AndroidUtility.ConvertDpToPixels(Android.App.Application.Context, 100);

        /// <summary>
        /// One setting reads only the bounds and the other decodes pixels with a sample size;
        /// m_drawableDefaultActivityCover holds the decoded default cover, reused whenever no cover
        /// file is available.
        /// </summary>
        BitmapFactory.Options optionsGetDefaultCoverSize;
        Bitmap m_drawableDefaultActivityCover;
        BitmapFactory.Options optionsResizeDefaultCoverImage;

        /// <summary>
        /// Holds the last cover decoded from a file and is replaced each time
        /// LoadTimeReleaseExamDownloadView finds one.
        /// </summary>
        Bitmap myBitmap;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // TimeReleaseExamDownloadViewModel.Title is read below, so the view model must exist
            // by the time base.OnCreate returns.
            base.OnCreate(savedInstanceState);

            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                this.SetContentView(Resource.Layout.NotificationDetailView);

                //Instantiate ui control to be able to access it later
                downloadInfoContainer = this.FindViewById<CardView>(Resource.Id.downloadInfoContainer);
                downloadInfoTV = this.FindViewById<TextView>(Resource.Id.downloadInfoTV);
                activityTitleTV = this.FindViewById<TextView>(Resource.Id.activityTitleTV);
                activitySubtitleTV = this.FindViewById<TextView>(Resource.Id.activitySubtitleTV);
                activitySizeTV = this.FindViewById<TextView>(Resource.Id.activitySizeTV);
                downloadBtn = this.FindViewById<Button>(Resource.Id.downloadBtn);
                activityCoverIV = this.FindViewById<ImageView>(Resource.Id.activityCoverIV);
                activityCreditList = this.FindViewById<CustomScrollListLabelInBox>(Resource.Id.activityCreditList);

                toolbar = this.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
                // The title is set only when the layout has a toolbar; home/up is turned off, so
                // the Close action is the toolbar's only way out.
                if (toolbar != null)
                {
                    SetSupportActionBar(toolbar);
                    SupportActionBar.Title = this.TimeReleaseExamDownloadViewModel.Title;

                    SupportActionBar.SetDisplayHomeAsUpEnabled(false);
                    SupportActionBar.SetHomeButtonEnabled(false);
                }

                //Set up download info ui design
                downloadInfoTV.Text = TimeReleaseExamDownloadViewModel.DownloadNotificationText;

                // The notice box gets a fill colour, 5 dp rounded corners and a 1 dp border in a
                // second colour.
                GradientDrawable layoutBorder = new GradientDrawable();
                layoutBorder.SetColor(AndroidUtility.ParseHexStringToIntColor("#CFE5FA"));
                layoutBorder.SetCornerRadius(AndroidUtility.ConvertDpToPixels(this, 5f));
                layoutBorder.SetStroke(AndroidUtility.ConvertDpToPixels(this, 1f), AndroidUtility.ParseHexStringToColor("#003469"));

                downloadInfoContainer.Background = layoutBorder;

                //Set size text size
                if (Utility.GetUserInterfaceIdiomIsPhone() == true)
                {
                    activityTitleTV.SetTextSize(ComplexUnitType.Dip, 17);
                    activitySubtitleTV.SetTextSize(ComplexUnitType.Dip, 12);
                }
                else
                {
                    activityTitleTV.SetTextSize(ComplexUnitType.Dip, 22);
                    activitySubtitleTV.SetTextSize(ComplexUnitType.Dip, 20);
                }

                if (vwOverlayView == null)
                {
                    vwOverlayView = new CustomOverlayView(this);
                }

                if (vwProgressOverlayView == null)
                {
                    vwProgressOverlayView = new ProgressOverlayView(this, DialogUtility.LoadingProgressOverlayStyle.SemiTransparentBackground);
                }

                FrameLayout.LayoutParams progressViewLayoutParams = new FrameLayout.LayoutParams(ActionBar.LayoutParams.MatchParent, ActionBar.LayoutParams.MatchParent);
                vwProgressOverlayView.LayoutParameters = progressViewLayoutParams;
                vwOverlayView.OverlayIsland = vwProgressOverlayView;
            }

            // When a crash was encountered, vwOverlayView and downloadBtn stay null, so nothing
            // below runs.
            if (AndroidStateActivity.Instance.IsCrashEncounter)
            {
                return;
            }

            // The overlay stays up until LoadTimeReleaseExamDownloadView, or a failed sync in
            // OnResume, dismisses it.
            vwOverlayView.ShowOverlay(this);

            // Removing before adding means each handler is attached only once even if this code
            // runs again; OnDestroy removes both, so a closed screen is no longer called.
            ActivityAssetDownloadManager.CoverDownloadComplete -= HandleCoverImageDownloadComplete;
            ActivityAssetDownloadManager.CoverDownloadComplete += HandleCoverImageDownloadComplete;

            downloadBtn.Click -= HandleDownloadCourseClicked;
            downloadBtn.Click += HandleDownloadCourseClicked;

            // The default cover is decoded once here from the thumbnail resource and reused by
            // LoadTimeReleaseExamDownloadView.
            optionsGetDefaultCoverSize = new BitmapFactory.Options();
            optionsGetDefaultCoverSize.InJustDecodeBounds = true;
            optionsResizeDefaultCoverImage = new BitmapFactory.Options();
            optionsResizeDefaultCoverImage.InJustDecodeBounds = false;
            optionsResizeDefaultCoverImage.InSampleSize = AndroidUtility.BitmapUtility.CalculateInSampleSize(optionsGetDefaultCoverSize, courseCoverIVWidth, courseCoverIVHeight);
            m_drawableDefaultActivityCover = BitmapFactory.DecodeResource(Android.App.Application.Context.Resources, Resource.Drawable.defaultactivitycover_thumbnail, optionsResizeDefaultCoverImage);

            // AppConfig.DoDisplayCredit also controls filling the list in
            // LoadTimeReleaseExamDownloadView, so the list is shown and filled only when it is
            // true.
            if (AppConfig.DoDisplayCredit)
            {
                activityCreditList.Visibility = ViewStates.Visible;
            }
            else
            {
                activityCreditList.Visibility = ViewStates.Gone;
            }
        }

        protected override void CreateViewModel()
        {
            base.CreateViewModel();

            // The exam and the user exam are null when they are not yet on the device; the view model
            // then fetches them from the server.
            if (AndroidStateActivity.Instance.UserExamMainSystemID != null
                  && AndroidStateActivity.Instance.SelectedUserQuestionMainSystemID != null)
            {
                m_userExamMainSystemID = (int)AndroidStateActivity.Instance.UserExamMainSystemID;
                m_selectedUserQuestionMainSystemID = (int)AndroidStateActivity.Instance.SelectedUserQuestionMainSystemID;
                m_exam = AndroidStateActivity.Instance.Exam;
                m_userExam = AndroidStateActivity.Instance.UserExam;

                this.TimeReleaseExamDownloadViewModel = new TimeReleaseExamDownloadViewModel(m_userExamMainSystemID,
                    m_selectedUserQuestionMainSystemID,
                    m_exam,
                    m_userExam);

                // Clearing the shared slots means the values are used once, so another screen
                // cannot pick them up again.
                AndroidStateActivity.Instance.UserExamMainSystemID = null;
                AndroidStateActivity.Instance.SelectedUserQuestionMainSystemID = null;
                AndroidStateActivity.Instance.Exam = null;
                AndroidStateActivity.Instance.UserExam = null;
            }
            else
            {
                // Opening this activity without both IDs set fails here.
                throw new Exception("Need UserLearningActivity, and SCORMModule to create SCORMViewerViewModel");
            }
        }

        /// <summary>
        /// Because of async void, the UI thread keeps running while user data syncs, with the
        /// overlay covering the screen in the meantime.
        /// </summary>
        protected override async void OnResume()
        {
            base.OnResume();

            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                // When the view model already has the user data, later resumes skip the sync and
                // only refill the views.
                if (this.TimeReleaseExamDownloadViewModel.HasRetrievedUserDataInfo == false)
                {
                    bool syncUserDataSuccess = await this.TimeReleaseExamDownloadViewModel.SyncUserDataByExamMainSystemID();

                    if (syncUserDataSuccess == true)
                    {
                        // When the sync fails, the overlay shown in OnCreate is dismissed in the
                        // else branch.
                        this.TimeReleaseExamDownloadViewModel.CoverImageIsDownloaded();

                        if (syncUserDataSuccess == true)
                        {
                            LoadTimeReleaseExamDownloadView();
                        }
                    }
                    else
                    {
                        vwOverlayView.DismissOverlay();
                    }
                }
                else
                {
                    LoadTimeReleaseExamDownloadView();
                }
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // Adds the one Close action, always shown in the toolbar, under m_closeMenuId.
            menu.Add(0, m_closeMenuId, 0, LanguageManager.LocalizedWord.Close).SetShowAsAction(Android.Views.ShowAsAction.Always);
            m_menu = menu;

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == m_closeMenuId)
            {
                // Close dismisses the screen with no callback, unlike the download button.
                NavigationUtility.DismissCurrentController(false);
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            ActivityAssetDownloadManager.CoverDownloadComplete -= HandleCoverImageDownloadComplete;
            // Detaches the handlers attached in OnCreate.
            downloadBtn.Click -= HandleDownloadCourseClicked;
        }

        /// <summary>
        /// Fills every view from the view model on the main thread and dismisses the overlay; it
        /// can run several times, after the sync, on each resume once data exists and after each
        /// cover download, overwriting the earlier values each time.
        /// </summary>
        private void LoadTimeReleaseExamDownloadView()
        {
            Utility.InvokeOnMainThread(() =>
            {
                vwOverlayView.DismissOverlay();

                //Load Cover Image
                if (!string.IsNullOrEmpty(TimeReleaseExamDownloadViewModel.CurrentLearningActivity.CoverImageFilePath))
                {
                    String filePath = FileUtility.GetAbsoluteFilePath(TimeReleaseExamDownloadViewModel.CurrentLearningActivity.CoverImageFilePath);
                    if (System.IO.File.Exists(filePath))
                    {
                        myBitmap = AndroidUtility.GenerateResizedImage(filePath, courseCoverIVWidth, courseCoverIVHeight);

                        activityCoverIV.SetImageBitmap(myBitmap);
                    }
                    else
                    {
                        activityCoverIV.SetImageBitmap(m_drawableDefaultActivityCover);
                    }
                }
                else
                {
                    activityCoverIV.SetImageBitmap(m_drawableDefaultActivityCover);
                }

                activityTitleTV.Text = TimeReleaseExamDownloadViewModel.CurrentLearningActivity.Title;
                activitySubtitleTV.Text = TimeReleaseExamDownloadViewModel.CurrentLearningActivity.Subtitle;

                double fileSize = TimeReleaseExamDownloadViewModel.CurrentLearningActivity.CalculateFullDownloadSizeWithExam(null);
                string fileSizeTextToDisplay = LanguageManager.LocalizedWord.LearningActivitySizeInMB(string.Format("{0:0.#}", fileSize));

                // The size is in MB. Above 1024 it is shown in GB with one decimal, for example
                // 1500 gives "1.5"; above 10 it is whole MB, for example 35.6 gives "36"; below 1
                // it uses the less-than-one-MB text; from 1 to 10 the first format stays, for
                // example 3.7 gives "3.7".
                if (fileSize > 1024)
                {
                    fileSizeTextToDisplay = LanguageManager.LocalizedWord.LearningActivitySizeInGB(string.Format("{0:0.0}", fileSize / 1024));
                }
                else if (fileSize > 10)
                {
                    fileSizeTextToDisplay = LanguageManager.LocalizedWord.LearningActivitySizeInMB(string.Format("{0:0}", fileSize));
                }
                else if (fileSize < 1)
                {
                    fileSizeTextToDisplay = LanguageManager.LocalizedWord.LearningActivitySizeLessThanOneMB;
                }

                activitySizeTV.Text = fileSizeTextToDisplay;

                if (AppConfig.DoDisplayCredit)
                {
                    // Credits are split on commas and slashes and then trimmed, so "Video,
                    // Quiz/Exam" gives "Video", "Quiz" and "Exam"; two separators next to each
                    // other leave an empty label.
                    string[] creditNameStrList = TimeReleaseExamDownloadViewModel.CurrentActivityData.ActivityTypeInfo.Split(new char[] { ',', '/' });
                    activityCreditList.LabelStringList = creditNameStrList.Select(x => x.Trim()).ToList();
                }
            });
        }

        void HandleCoverImageDownloadComplete(object sender, ActivityAssetDownloadManager.CoverDownloadCompletedEventArgs e)
        {
            // The event may arrive on any thread; posting to the main thread keeps the view
            // updates on the UI thread.
            Utility.InvokeOnMainThread(() =>
            {
                LoadTimeReleaseExamDownloadView();
            });
        }

        public void HandleDownloadCourseClicked(object sender, EventArgs e)
        {
            // AccessActivity is passed as the callback of the dismissal, with the current user,
            // selected question ID and user exam taken from the view model.
            NavigationUtility.DismissCurrentController(false, () =>
            {
                TimeReleaseExamDownloadViewModel.CurrentActivityData.AccessActivity(TimeReleaseExamDownloadViewModel.CurrentUser, TimeReleaseExamDownloadViewModel.SelectedUserQuestionMainSystemID, TimeReleaseExamDownloadViewModel.CurrentUserExam);
            });
        }
    }
}
