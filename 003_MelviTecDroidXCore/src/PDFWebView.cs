/*
 * Displays a PDF learning asset in a WebView through a viewer page bundled in the app's assets.
 * The view model comes from the shared AndroidStateActivity hand-off. If the asset file is already
 * on disk, OnCreate loads it at once. Otherwise it covers the screen with a loading overlay, asks
 * StreamAssetManager to fetch the asset, and waits for the finished or failed event. Success
 * dismisses the overlay and loads the file, while failure shows an alert and closes the activity.
 * OnDestroy tears the WebView down and drops the download subscriptions.
 */
using System;
using System.IO;
using System.Linq;
using AndroidX.AppCompat.Widget;
using Android.Content.PM;
using AndroidX.RecyclerView.Widget;
using Java.IO;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using MelviTec.ViewModel;
using Application = Android.App.Application;
using File = Java.IO.File;


namespace MelviTec.DroidXCore
{
    /// <summary>
    /// The activity handles orientation and screen size changes itself, so the loaded document
    /// survives rotation without the activity being recreated.
    /// </summary>
    [global::Android.App.Activity(Label = "PDFWebView", Theme = "@style/OasisTheme.Activity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class PDFWebView : OasisAppCompatActivityBase
    {
        /// <summary>
        /// The WebView shows the viewer page, and the RecyclerView in the same layout is hidden
        /// whenever LoadPDF runs.
        /// </summary>
        private WebView m_pdfViewWebView;
        private AndroidX.RecyclerView.Widget.RecyclerView m_pdfView;
        AndroidX.AppCompat.Widget.Toolbar toolbar;
        /// <summary>
        /// Id of the Done entry, which OnOptionsItemSelected turns into a back press.
        /// </summary>
        const int m_doneMenuId = 99;
        public PDFWebViewModel ViewModel { get; private set; }
        const int m_defaultStartPage = 0;
        const int m_defaultEndPage = 10;
        const int m_defaultNextPage = 10;

        const int requestCodeWriteStorage = 98;

        /// <summary>
        /// SelectedData and CurrentUser are kept from the hand-off, but the rest of the class reads
        /// the asset through ViewModel.SelectedData.
        /// </summary>
        private MelviTec.BusinessModel.LearningActivityAsset SelectedData { get; set; }

        private MelviTec.BusinessModel.User CurrentUser { get; set; }

        IMenu m_menu;

        /// <summary>
        /// Deleted in OnDestroy when it is set and present on disk.
        /// </summary>
        File _tempFile;

        private CustomOverlayView vwOverlayView;

        private ProgressOverlayView vwLoadingView;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {

                SetContentView(Resource.Layout.PDFViewLayout);

                toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
                if (toolbar != null)
                {
                    SetSupportActionBar(toolbar);
                    // ViewModel.Title is read here, so the view model must already exist when
                    // OnCreate reaches this line. Both navigation arrows are turned off, so the
                    // user leaves through the Done entry.
                    SupportActionBar.Title = ViewModel.Title;
                    SupportActionBar.SetDisplayHomeAsUpEnabled(false);
                    SupportActionBar.SetHomeButtonEnabled(false);
                }


                m_pdfView = FindViewById<AndroidX.RecyclerView.Widget.RecyclerView>(Resource.Id.pdfviewer);
                m_pdfViewWebView = FindViewById<WebView>(Resource.Id.pdfviewer_webview);

                // JavaScript is enabled, and pages loaded from file URLs may read other file URLs,
                // which lets the asset viewer open the PDF path passed in its query. Universal
                // access from file URLs stays off.
                m_pdfViewWebView.SetWebViewClient(new PDFWebViewClient());
                m_pdfViewWebView.SetWebChromeClient(new PDFWebChromeViewClient(this));
                m_pdfViewWebView.Settings.JavaScriptEnabled = true;
                m_pdfViewWebView.Settings.AllowFileAccessFromFileURLs = true;
                m_pdfViewWebView.Settings.AllowUniversalAccessFromFileURLs = false;
                m_pdfViewWebView.Settings.BuiltInZoomControls = true;

                try
                {
                    // A non-empty asset path whose file exists is shown straight away. Anything
                    // else, including an empty path, falls through to streaming.
                    if (!String.IsNullOrEmpty(ViewModel.SelectedData.AssetPath) && FileUtility.CheckIsFileExists(FileUtility.GetAbsoluteFilePath(ViewModel.SelectedData.AssetPath)))
                    {
                        LoadPDF();
                    }
                    else
                    {

                        // initialize the main area view if it isn't already shown
                        if (vwOverlayView == null)
                        {
                            vwOverlayView = new CustomOverlayView(this);
                        }

                        // initialize the loading view if it isn't already shown
                        if (vwLoadingView == null)
                        {
                            vwLoadingView = new ProgressOverlayView(this, DialogUtility.LoadingProgressOverlayStyle.SemiTransparentBackground);
                        }
                        // The loading view fills the overlay. The overlay is shown before
                        // streaming starts, so the screen is covered while the user waits.
                        FrameLayout.LayoutParams loadingViewLayoutParams = new FrameLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent);
                        vwLoadingView.LayoutParameters = loadingViewLayoutParams;

                        vwOverlayView.OverlayIsland = vwLoadingView;
                        vwOverlayView.ShowOverlay(this, true);

                        // Starts the stream, then subscribes to the finished and failed events.
                        // Both subscriptions are removed in OnDestroy.
                        StreamAssetManager.StreamAsset(this.ViewModel.SelectedData);
                        StreamAssetManager.AssetDownloadFinished += HandlePDFDownloadFinished;
                        StreamAssetManager.AssetDownloadFailed += HandlePDFDownloadFailed;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception while checking the file or starting the stream is only logged,
                    // and the activity stays open.
                    System.Console.WriteLine("PDF View: " + ex);
                }
            }
        }

        protected override void CreateViewModel()
        {
            base.CreateViewModel();

            // Both the asset and the user are required from the hand-off. Both are cleared after
            // use so a later screen cannot reuse them, and a missing one aborts with an exception.
            if (AndroidStateActivity.Instance.LearningActivityAsset != null && AndroidStateActivity.Instance.User != null)
            {
                SelectedData = AndroidStateActivity.Instance.LearningActivityAsset;
                CurrentUser = AndroidStateActivity.Instance.User;

                ViewModel = new PDFWebViewModel(SelectedData, CurrentUser);

                AndroidStateActivity.Instance.LearningActivityAsset = null;
                AndroidStateActivity.Instance.User = null;
            }
            else
            {
                throw new Exception("Need SelectedData, CurrentUser  to create PDFWebViewModel");
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

        }


        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The temporary file is deleted only when the asset path is non-blank and the file
            // exists on disk.
            if (!String.IsNullOrEmpty(ViewModel.SelectedData.AssetPath) && !String.IsNullOrWhiteSpace(ViewModel.SelectedData.AssetPath) && _tempFile != null && FileUtility.CheckIsFileExists(_tempFile.AbsolutePath))
            {
                _tempFile.Delete();
            }

            DestroyWebView();
            // StreamAssetManager's events are static, so unsubscribing stops them from calling
            // into this destroyed activity or holding a reference to it.
            StreamAssetManager.AssetDownloadFinished -= HandlePDFDownloadFinished;
            StreamAssetManager.AssetDownloadFailed -= HandlePDFDownloadFailed;

        }
        private void DestroyWebView()
        {
            // Because the reference is cleared at the end, a second call does nothing.
            if (m_pdfViewWebView != null)
            {
                // Make sure you remove the WebView from its parent view before doing anything.
                m_pdfViewWebView.RemoveAllViews();
                m_pdfViewWebView.ClearHistory();
                // NOTE: clears RAM cache, if you pass true, it will also clear the disk cache.
                // Probably not a great idea to pass true if you have other WebViews still alive.
                m_pdfViewWebView.ClearCache(false);

                // Loading a blank page is optional, but will ensure that the WebView isn't doing anything when you destroy it.
                m_pdfViewWebView.LoadUrl("about:blank");
                // Pausing first halts ongoing work such as animations before Destroy releases the
                // view.
                m_pdfViewWebView.OnPause();
                m_pdfViewWebView.RemoveAllViews();
                m_pdfViewWebView.DestroyDrawingCache();

                // NOTE: This can occasionally cause a segfault below API 17 (4.2)
                m_pdfViewWebView.Destroy();

                // Null out the reference so that you don't end up re-using it.
                m_pdfViewWebView = null;
            }
        }

        private void LoadPDF()
        {

            // Resolves the stored relative asset path to an absolute path. The existence check
            // below only logs, and loading continues either way.
            var entireFileAbsolutePath = FileUtility.GetAbsoluteFilePath(ViewModel.SelectedData.AssetPath);

            if (System.IO.File.Exists(entireFileAbsolutePath)) 
            { 
                System.Console.WriteLine("File Exist"); 
            } 
            else { 
                System.Console.WriteLine("File Not Exist"); 
            }
            var file = new File(entireFileAbsolutePath);

            var tempFile = new File(Android.OS.Environment.ExternalStorageDirectory, file.Name);
            var _tempFilePath = tempFile.AbsolutePath;

            // The WebView replaces the RecyclerView as the visible viewer.
            m_pdfViewWebView.Visibility = ViewStates.Visible;
            m_pdfView.Visibility = ViewStates.Gone;
            
            var baseDir = Path.Combine(FileUtility.MainBundleFolder, "PdfWebView");
            var pathToJavascriptInDocumentsFolder = "file:///android_asset/PdfWebView/web/viewer.html?file=" + file.AbsolutePath;
            m_pdfViewWebView.LoadUrl(pathToJavascriptInDocumentsFolder);
        }

        void HandlePDFDownloadFinished(object sender, StreamAssetManager.AssetDownloadEventArgs e)
        {
            // Dismissing the overlay and loading the page both touch views, so both run on the
            // main thread.
            Utility.InvokeOnMainThread(() =>
            {
                vwOverlayView.DismissOverlay();
                LoadPDF();
            });
        }

        void HandlePDFDownloadFailed(object sender, StreamAssetManager.AssetDownloadEventArgs e)
        {
            // A failed stream ends the screen once the user dismisses the alert with OK.
            DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.StreamFailed, LanguageManager.LocalizedInstruction.ProblemOnDownloading, LanguageManager.LocalizedButton.OK, () =>
            {
                this.Finish();
            });
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // The Done entry is added every time the menu is created, and its id is matched in
            // OnOptionsItemSelected.
            menu.Add(0, m_doneMenuId, 0, LanguageManager.LocalizedWord.Done).SetShowAsAction(ShowAsAction.IfRoom);
            var retVal = base.OnCreateOptionsMenu(menu);

            //this is the menu object required for dynamically changing the menu title and its visibility
            m_menu = menu;

            return retVal;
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

        /// <summary>
        /// Loads each requested URL in this same WebView instead of handing it to another app. It
        /// then returns false, which lets the WebView carry on with the request as well.
        /// </summary>
        public class PDFWebViewClient : WebViewClient
        {
            public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
            {
                view.LoadUrl(request.Url.ToString());
                return false;
            }
        }
        /// <summary>
        /// Keeps the parent activity but only forwards progress to the base implementation.
        /// </summary>
        public class PDFWebChromeViewClient : WebChromeClient
        {
            PDFWebView m_parentActivity;
            public PDFWebChromeViewClient(PDFWebView aParentActivity)
            {
                this.m_parentActivity = aParentActivity;
            }

            public override void OnProgressChanged(WebView view, int newProgress)
            {
                base.OnProgressChanged(view, newProgress);
            }
        }
    }
}
