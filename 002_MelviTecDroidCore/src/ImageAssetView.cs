/*
 * Shows one learning-activity image asset full screen, with a Done action that leaves the screen.
 * CreateViewModel takes the asset and user that an earlier screen placed on the shared
 * AndroidStateActivity singleton, builds the view model and clears those slots. OnCreate then
 * reads that view model to set the toolbar title and to decode the image file into the scaling
 * image view.
 */
using System;

using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Net;
using Android.Content.PM;
using MelviTec.ViewModel;
using MelviTec.BusinessModel;

namespace MelviTec.DroidXCore
{
    /// <summary>
    /// ConfigurationChanges lists screen size and orientation, so Android keeps this activity alive
    /// on rotation instead of recreating it, and OnCreate with its file decode does not run again.
    /// </summary>
    [Activity(Label = "ImageAssetView", Theme = "@style/OasisTheme.ActivityFullScreen"
        , ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class ImageAssetView : OasisAppCompatActivityBase
    {
        private ScaleImageView m_imageAssetIV;
        private ProgressBar m_loadingIndicator;
        private AndroidX.AppCompat.Widget.Toolbar toolbar;
        /// <summary>
        /// Item id for the Done menu entry; OnOptionsItemSelected matches on it.
        /// </summary>
        private const int m_doneMenuId = 99;
        private IMenu m_menu;

        public ImageAssetViewModel ViewModel { get; private set; }
        private LearningActivityAsset SelectedData { get; set; }
        private User CurrentUser { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // When the shared state reports a crash, no layout is set and no view model fields are
            // read.
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                SetContentView(MelviTec.DroidXCore.Resource.Layout.ImageModalLayout);
                m_imageAssetIV = FindViewById<ScaleImageView>(MelviTec.DroidXCore.Resource.Id.imageasset_iv);
                m_loadingIndicator = FindViewById<ProgressBar>(MelviTec.DroidXCore.Resource.Id.loading_indicator);

                toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(MelviTec.DroidXCore.Resource.Id.toolbar);
                if (toolbar != null)
                {
                    SetSupportActionBar(toolbar);
                    // ViewModel is read right after base.OnCreate, so it must already exist at
                    // this point or this line throws.
                    SupportActionBar.Title = ViewModel.Title;
                    // No up arrow is shown; the Done menu entry is the way back.
                    SupportActionBar.SetDisplayHomeAsUpEnabled(false);
                    SupportActionBar.SetHomeButtonEnabled(false);
                }

                if (!string.IsNullOrEmpty(ViewModel.SelectedData.AssetPath))
                {
                    var options = new BitmapFactory.Options();
                    options.InJustDecodeBounds = false;
                    // A sample size of 2 returns a bitmap at half the width and height, so a
                    // 2000x1500 file becomes a 1000x750 bitmap using a quarter of the memory.
                    options.InSampleSize = 2;

                    Android.Graphics.Bitmap imageBitmap = Android.Graphics.BitmapFactory.DecodeFile(FileUtility.GetAbsoluteFilePath(ViewModel.SelectedData.AssetPath), options);
                    m_imageAssetIV.SetImageBitmap(imageBitmap);
                }
                else
                {
                    Android.Net.Uri imageUri = Android.Net.Uri.Parse(ViewModel.SelectedData.AssetDownloadURL);
                }
            }
        }

        protected override void CreateViewModel()
        {
            base.CreateViewModel();
            if (AndroidStateActivity.Instance.LearningActivityAsset != null && AndroidStateActivity.Instance.User != null)
            {
                SelectedData = AndroidStateActivity.Instance.LearningActivityAsset;
                CurrentUser = AndroidStateActivity.Instance.User;

                ViewModel = new ImageAssetViewModel(SelectedData, CurrentUser);
                // The shared slots are cleared once consumed, so a later screen cannot pick up
                // this asset; recreating this activity without refilling them reaches the throw
                // below.
                AndroidStateActivity.Instance.LearningActivityAsset = null;
                AndroidStateActivity.Instance.User = null;
            }
            else
            {
                throw new Exception("Need SelectedData, CurrentUser " +
                                    " to create ImageAssetViewModel");
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // Always shown as an action in the toolbar rather than in the overflow menu.
            menu.Add(0, m_doneMenuId, 0, LanguageManager.LocalizedWord.Done).SetShowAsAction(ShowAsAction.Always);
            m_menu = menu;
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == m_doneMenuId)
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
    }
}
