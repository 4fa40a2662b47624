/*
 * Full-screen pager activity for browsing a set of images, optionally after they are downloaded.
 * CreateViewModel builds or takes over an ImageModalViewModel from the shared AndroidStateActivity
 * state. OnCreate subscribes to its download events and either shows a loading overlay or attaches
 * an ImageModalAdapter at once, opening at the view model's current index. The download handlers
 * later dismiss the overlay and attach the adapter, a failed download shows an alert that closes
 * the activity, and page swipes keep the view model's current index in step.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.ViewPager.Widget;
using MelviTec.ViewModel;
using MelviTec.BusinessModel;
using Android.Graphics;
using Android.Views.Animations;
using Android.Content.PM;
using Android.Print;
using static MelviTec.DialogUtility;
using static MelviTec.StreamAssetManager;

namespace MelviTec.DroidXCore
{
    /// <summary>
    /// Rotation and screen-size changes do not recreate the activity, so the pager, its adapter and
    /// the view model survive them.
    /// </summary>
    [Activity(Label = "ImageModalView", Theme = "@style/OasisTheme.ActivityFullScreen"
        , ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class ImageModalView : OasisAppCompatActivityBase, ViewPager.IOnPageChangeListener
    {
        private ViewPager m_imageModalViewPager;
        private ImageModalAdapter m_imageModalViewPagerAdapter;
        private LearningActivityAsset m_learningActivityAsset;
        private UserLearningActivity m_userLearningActivity;
        private AndroidX.AppCompat.Widget.Toolbar toolbar;
        private CustomOverlayView vwOverlayView;
        private ProgressOverlayView vwFilterView;

        public ImageModalViewModel ViewModel { get; private set; }
        /// <summary>
        /// Start index handed over through shared state; set only on the first CreateViewModel
        /// path.
        /// </summary>
        private int m_displayIndex { get; set; }
        private List<KeyValuePair<string, string>> m_pathTitlePair { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                SetContentView(MelviTec.DroidXCore.Resource.Layout.ImageModalLayout);

                toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(MelviTec.DroidXCore.Resource.Id.toolbar);
                if (toolbar != null)
                {
                    SetSupportActionBar(toolbar);
                    SupportActionBar.Title = "";
                    SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                }

                m_imageModalViewPager = FindViewById<ViewPager>(MelviTec.DroidXCore.Resource.Id.imagemodal_viewpager);
                // Page changes arrive through this activity's IOnPageChangeListener methods at the
                // end of the class.
                m_imageModalViewPager.AddOnPageChangeListener(this);

                // Each subscription here is matched by an unsubscribe in OnDestroy.
                ViewModel.ImageDownloadFinished += HandleImageDownloadFinished;
                ViewModel.ImageDownloadFinishedDetail += HandleImageDownloadFinishedDetail;
                ViewModel.ImageDownloadFailed += HandleImageDownloadFailed;
                
                // With an asset still to download, no adapter is attached yet, because the adapter
                // reads the image list when it is constructed; a download handler attaches it
                // later.
                if (ViewModel.CurrentActivityAsset != null && !ViewModel.IsImageDownloaded)
                {
                    //show the loading indicator
                    if (vwOverlayView == null)
                    {
                        vwOverlayView = new CustomOverlayView(this);
                    }

                    if (vwFilterView == null)
                    {
                        vwFilterView = new ProgressOverlayView(this, LoadingProgressOverlayStyle.SemiTransparentBackground);
                    }

                    // The progress view fills the overlay so the whole screen is covered while
                    // loading.
                    FrameLayout.LayoutParams loadingLP = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                    vwFilterView.LayoutParameters = loadingLP;
                    vwOverlayView.OverlayIsland = vwFilterView;
                    vwOverlayView.ShowOverlay(this, true, null);
                }
                else
                {
                    m_imageModalViewPagerAdapter = new ImageModalAdapter(this);
                    m_imageModalViewPager.Adapter = m_imageModalViewPagerAdapter;
                    // smoothScroll false jumps straight to the start image without animating
                    // through earlier pages.
                    m_imageModalViewPager.SetCurrentItem(ViewModel.CurrentImageDisplayIndex, false);
                }
            }
        }

        protected override void CreateViewModel()
        {
            base.CreateViewModel();
            // Three sources are tried in order: an index with a path and title list, then an asset
            // with a user learning activity, then a ready view model. The values of the branch
            // used are cleared from the shared state, so each handover is consumed by one screen.
            if (AndroidStateActivity.Instance.DisplayIndex != null && AndroidStateActivity.Instance.ImageRelativePathAndTitlePairList != null)
            {
                m_displayIndex = (int)AndroidStateActivity.Instance.DisplayIndex;
                m_pathTitlePair = AndroidStateActivity.Instance.ImageRelativePathAndTitlePairList;

                ViewModel = new ImageModalViewModel(m_displayIndex, m_pathTitlePair);
                AndroidStateActivity.Instance.DisplayIndex = null;
                AndroidStateActivity.Instance.ImageRelativePathAndTitlePairList = null;
            }
            else if (AndroidStateActivity.Instance.LearningActivityAsset != null && AndroidStateActivity.Instance.UserLearningActivity != null)
            {
                m_learningActivityAsset = AndroidStateActivity.Instance.LearningActivityAsset;
                m_userLearningActivity = AndroidStateActivity.Instance.UserLearningActivity;

                ViewModel = new ImageModalViewModel(m_learningActivityAsset, m_userLearningActivity);
                AndroidStateActivity.Instance.LearningActivityAsset = null;
                AndroidStateActivity.Instance.UserLearningActivity = null;
            }
            else if (AndroidStateActivity.Instance.ImageModalViewModel != null)
            {
                ViewModel = AndroidStateActivity.Instance.ImageModalViewModel;
                AndroidStateActivity.Instance.ImageModalViewModel = null;
            }
            else
            {
                // Reached when no source is present, for example when the activity is created
                // again after the shared slots were already cleared.
                throw new Exception("Need DisplayIndex, PartTitlePair " +
                                    " to create ImageModalViewModel");
            }


        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Drops this activity's handlers so the view model's events no longer call into the
            // destroyed activity.
            ViewModel.ImageDownloadFinished -= HandleImageDownloadFinished;
            ViewModel.ImageDownloadFinishedDetail -= HandleImageDownloadFinishedDetail;
            ViewModel.ImageDownloadFailed -= HandleImageDownloadFailed;
            ViewModel.UnsubscribeAllEvent();
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
        }

        private void HandleImageDownloadFinished(object sender, EventArgs e)
        {
            // View work is posted to the main thread, since Android views may only be touched
            // there.
            Utility.InvokeOnMainThread(() => {
                vwOverlayView.DismissOverlay();

                // The adapter is created once; later calls reuse it.
                if (m_imageModalViewPagerAdapter == null)
                {
                    m_imageModalViewPagerAdapter = new ImageModalAdapter(this);
                }
                m_imageModalViewPager.Adapter = m_imageModalViewPagerAdapter;
                m_imageModalViewPager.SetCurrentItem(ViewModel.CurrentImageDisplayIndex, false);
            });

        }

        /// <summary>
        /// Does the same as HandleImageDownloadFinished; the download details in the event
        /// arguments are not read.
        /// </summary>
        private void HandleImageDownloadFinishedDetail(object sender, AssetDownloadEventArgs e)
        {
            Utility.InvokeOnMainThread(() => {
                vwOverlayView.DismissOverlay();

                if (m_imageModalViewPagerAdapter == null)
                {
                    m_imageModalViewPagerAdapter = new ImageModalAdapter(this);
                }
                m_imageModalViewPager.Adapter = m_imageModalViewPagerAdapter;
                m_imageModalViewPager.SetCurrentItem(ViewModel.CurrentImageDisplayIndex, false);
            });
        }

        private void HandleImageDownloadFailed(object sender, EventArgs e)
        {
            { DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.StreamFailed, LanguageManager.LocalizedInstruction.ProblemOnDownloading, LanguageManager.LocalizedButton.OK, () => { Finish(); }); };
        }

        public void OnPageScrollStateChanged(int state)
        {
        }

        public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
        {
        }

        public void OnPageSelected(int position)
        {
            // Only moves of one page are tracked: with index 3, selecting 4 increments it and
            // selecting 2 decrements it, while a jump to 6 leaves it unchanged.
            if (position == ViewModel.CurrentImageDisplayIndex + 1)
            {
                ViewModel.AddCurrentImageDisplayIndex();
            }
            else if (position == ViewModel.CurrentImageDisplayIndex - 1)
            {
                ViewModel.SubstractCurrentImageDisplayIndex();
            }
        }


    }
}
