using System;
using System.Linq;

using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.WebKit;
using Java.Interop;
using MelviTec.BusinessModel;
using MelviTec.ViewModel;

namespace MelviTec.DroidCore
{
	[Activity(Label = "ScormViewer", Theme = "@style/OasisTheme.Activity", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
	public class ScormViewer : OasisAppCompatActivityBase
	{
		private Android.Support.V7.Widget.Toolbar toolbar;

		public SCORMViewerViewModel ViewModel { get; private set; }



		private WebView wvScormViewer;

		private UserLearningActivity m_userLearningActivity;
		private SCORMModule m_scormModule;

		private const int m_closeMenuId = 99;
		private IMenu m_menu;

		private System.Collections.Generic.List<WebView> PopupWebviewList { get; set; }

		private CustomOverlayView vwOverlayView;
		private ProgressOverlayView vwProgressOverlayView;

		ScormWebViewClient m_scormWebViewClient;
		private ScormWebChromeViewClient m_scormWebChromeViewClient;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			PopupWebviewList = new System.Collections.Generic.List<WebView>();
			if (!AndroidStateActivity.Instance.IsCrashEncounter)
			{
				// Create your application here
				SetContentView(Resource.Layout.ActivityPurchaseCourseLayout);

				wvScormViewer = FindViewById<WebView>(Resource.Id.purchase_webview);
				m_scormWebViewClient = new ScormWebViewClient(this);
				m_scormWebChromeViewClient = new ScormWebChromeViewClient(this);
				wvScormViewer.SetWebViewClient(m_scormWebViewClient);
				wvScormViewer.SetWebChromeClient(m_scormWebChromeViewClient);

				// For debugging in Chrome > about:inspect
#if DEBUG
				WebView.SetWebContentsDebuggingEnabled(true);
#endif

				wvScormViewer.Settings.JavaScriptEnabled = true;
				wvScormViewer.Settings.DomStorageEnabled = true;
				wvScormViewer.Settings.DatabaseEnabled = true;
				wvScormViewer.Settings.AllowContentAccess = true;
				wvScormViewer.Settings.AllowFileAccess = true;
				wvScormViewer.ClearCache(true);
				wvScormViewer.Settings.UseWideViewPort = true;
				wvScormViewer.ClearHistory();

				// https://developer.android.com/reference/android/webkit/WebView.html#addJavascriptInterface(java.lang.Object,%20java.lang.String)
				wvScormViewer.AddJavascriptInterface(new JSObjectHandle(this), "scormBridge");

				wvScormViewer.Settings.SetPluginState(WebSettings.PluginState.On);
				wvScormViewer.Settings.AllowFileAccessFromFileURLs = false;
				wvScormViewer.Settings.AllowUniversalAccessFromFileURLs = false;
				wvScormViewer.Settings.SaveFormData = true;
				wvScormViewer.Settings.JavaScriptCanOpenWindowsAutomatically = true;
				wvScormViewer.Settings.SetSupportMultipleWindows(true);

				toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
				if (toolbar != null)
				{
					SetSupportActionBar(toolbar);
					SupportActionBar.Title = ViewModel.Title;
					SupportActionBar.SetDisplayHomeAsUpEnabled(false);
					SupportActionBar.SetHomeButtonEnabled(false);
				}
				if (vwOverlayView == null) { vwOverlayView = new CustomOverlayView(this); }
				if (vwProgressOverlayView == null) { vwProgressOverlayView = new ProgressOverlayView(this); }
				FrameLayout.LayoutParams lFrameLayoutParam = new FrameLayout.LayoutParams(FrameLayout.LayoutParams.MatchParent, FrameLayout.LayoutParams.MatchParent);
				vwProgressOverlayView.LayoutParameters = lFrameLayoutParam;
				vwOverlayView.OverlayIsland = vwProgressOverlayView;
			}
		}

		protected override void CreateViewModel()
		{
			base.CreateViewModel();
			if (AndroidStateActivity.Instance.UserLearningActivity != null && AndroidStateActivity.Instance.SCORMModule != null)
			{
				m_userLearningActivity = AndroidStateActivity.Instance.UserLearningActivity;
				m_scormModule = AndroidStateActivity.Instance.SCORMModule;

				var lLocalIPAddress = GetLocalIPAddress();
				ViewModel = new SCORMViewerViewModel(m_userLearningActivity, m_scormModule, lLocalIPAddress);
				AndroidStateActivity.Instance.UserLearningActivity = null;
				AndroidStateActivity.Instance.SCORMModule = null;
			}
			else
			{
				throw new Exception("Need UserLearningActivity, and SCORMModule to create SCORMViewerViewModel");
			}
		}
		private void UpdateProgressView(int aNewProgress)
		{
			if (aNewProgress < 100) { vwOverlayView.ShowOverlay(this); }
			else { vwOverlayView.DismissOverlay(); }
		}

		protected override void OnResume()
		{
			base.OnResume();
			if (!AndroidStateActivity.Instance.IsCrashEncounter)
			{
				StreamAssetManager.AssetDownloadFinished -= HandleScormModuleDownloadFinished;
				StreamAssetManager.AssetDownloadFailed -= HandleScormModuleDownloadFailed;
				StreamAssetManager.AssetDownloadFinished += HandleScormModuleDownloadFinished;
				StreamAssetManager.AssetDownloadFailed += HandleScormModuleDownloadFailed;

				if (ViewModel.IsScormModuleDownloaded)
				{
					StartWebserverAndLoadScormCourse();
				}
				else
				{
					if (vwOverlayView == null) { vwOverlayView = new CustomOverlayView(this); }
					if (vwProgressOverlayView == null) { vwProgressOverlayView = new ProgressOverlayView(this); }
					FrameLayout.LayoutParams lFrameLayoutParam = new FrameLayout.LayoutParams(FrameLayout.LayoutParams.MatchParent, FrameLayout.LayoutParams.MatchParent);
					vwProgressOverlayView.LayoutParameters = lFrameLayoutParam;
					vwOverlayView.OverlayIsland = vwProgressOverlayView;
					vwOverlayView.ShowOverlay(this);
				}

				ToggleToolbarVisibility();
			}
		}

		private void ToggleToolbarVisibility()
		{
			if (PopupWebviewList.Count > 0 || ViewModel.ScormModule.RequiresExitButtonFromLMS)
			{
				toolbar.Visibility = ViewStates.Visible;
			}
			else
			{
				toolbar.Visibility = ViewStates.Gone;
			}
		}

		private void HandleScormModuleDownloadFinished(object sender, StreamAssetManager.AssetDownloadEventArgs e)
		{
			if (e.AssetToStream.LearningActivityAssetID == ViewModel.AssociatedAsset.LearningActivityAssetID)
			{
				Utility.InvokeOnMainThread(() =>
				{
					vwOverlayView.DismissOverlay();
					StartWebserverAndLoadScormCourse();
				});
			}
		}

		private void StartWebserverAndLoadScormCourse()
		{
			ViewModel.StartWebserver();
			if (wvScormViewer.Url == null)
			{
				wvScormViewer.LoadUrl($"{ViewModel.LocalIPAddress}:8080/scorm/ScormViewer.html");
			}
		}

		private void HandleScormModuleDownloadFailed(object sender, StreamAssetManager.AssetDownloadEventArgs e)
		{
			if (e.AssetToStream.LearningActivityAssetID == ViewModel.AssociatedAsset.LearningActivityAssetID)
			{
				DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.StreamFailed, LanguageManager.LocalizedInstruction.ProblemOnDownloading, LanguageManager.LocalizedButton.OK, () =>
				{
					NavigationUtility.DismissCurrentController(true);
				});
			}
		}


		protected override void OnPause()
		{
			base.OnPause();
			ViewModel.StopWebserver();
		}
		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			menu.Add(Menu.None, m_closeMenuId, Menu.None, LanguageManager.LocalizedWord.Close).SetShowAsAction(ShowAsAction.Always);
			m_menu = menu;
			return base.OnCreateOptionsMenu(menu);
		}
		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			if (item.ItemId == m_closeMenuId)
			{
				HandleCloseButtonClicked();
				return true;
			}
			return base.OnOptionsItemSelected(item);
		}
		public override void OnBackPressed()
		{
			HandleCloseButtonClicked();
		}
		private void HandleCloseButtonClicked()
		{
			if (PopupWebviewList.Count > 0)
			{
				//close webview
				var lWebViewToClose = PopupWebviewList.Last();

				lWebViewToClose.EvaluateJavascript("window.dispatchEvent(new Event('unload'));", null);

				//Close webview after a delay to wait for the javascript to finish
				System.Threading.Tasks.Task.Run(async () =>
				{
					await System.Threading.Tasks.Task.Delay(500);
					Utility.InvokeOnMainThread(() =>
					{
						if (lWebViewToClose != null && PopupWebviewList.Contains(lWebViewToClose))
						{
							PopupWebviewList.Remove(lWebViewToClose);
							((ViewGroup)lWebViewToClose.Parent).RemoveView(lWebViewToClose);
							ToggleToolbarVisibility();
						}
					});
				});
			}
			else if (ViewModel.IsScormModuleDownloaded)
			{
				wvScormViewer.EvaluateJavascript("LMSControl.returnToLMS();", null);
			}
			else
			{
				NavigationUtility.DismissCurrentController(false);
			}
		}

		private void InitializeScormCourse()
		{
			var lJavaScript = ViewModel.InitializeScormCourse();
			wvScormViewer.EvaluateJavascript(lJavaScript, null);
		}


		private class JSObjectHandle : Java.Lang.Object, WebViewCompat.IWebMessageListener
		{
			public JSObjectHandle(ScormViewer aParentActivity)
			{
				m_parentActivity = aParentActivity;
			}

			private ScormViewer m_parentActivity;

#pragma warning disable CS0618 // Type or member is obsolete
			[JavascriptInterface]
			[Export("postMessage")]
			public void postMessage(string aReturn)
			{
				try
				{
					var lReturnString = aReturn;
					var lReturnJSON = Newtonsoft.Json.Linq.JObject.Parse(lReturnString);
					var lJavascriptToExecute = m_parentActivity.ViewModel.HandleScriptMessage(lReturnJSON);
					if (!string.IsNullOrEmpty(lJavascriptToExecute))
					{
						Utility.InvokeOnMainThread(() =>
						{
							m_parentActivity.wvScormViewer.EvaluateJavascript(lJavascriptToExecute, null);
						});
					}
				}
				catch (Exception aEx)
				{
					System.Console.WriteLine("Error in scormviewer: " + aEx);
				}
			}
		
			[Android.Webkit.JavascriptInterface]
			[Export("scormBridge")]
			public void scormBridge(string aReturn)
			{
				try
				{
					var lReturnString = aReturn;
					var lReturnJSON = Newtonsoft.Json.Linq.JObject.Parse(lReturnString);
					var lJavascriptToExecute = m_parentActivity.ViewModel.HandleScriptMessage(lReturnJSON);
					if (!string.IsNullOrEmpty(lJavascriptToExecute))
					{
                        Utility.InvokeOnMainThread(() =>
                        {
                            m_parentActivity.wvScormViewer.EvaluateJavascript(lJavascriptToExecute, null);
                        });
                    }
				}
				catch (Exception aEx)
				{
					System.Console.WriteLine("Error in scormviewer: " + aEx);
				}
			}
#pragma warning restore CS0618 // Type or member is obsolete

			// A popup's scormBridge.postMessage, received on the main thread from an allowed origin.
			public void OnPostMessage(WebView view, WebMessageCompat message, Android.Net.Uri sourceOrigin, bool isMainFrame, JavaScriptReplyProxy replyProxy)
			{
				postMessage(message.Data);
			}
		}

		public class ScormWebViewClient : WebViewClient
		{
			public ScormWebViewClient(ScormViewer aParentActivity)
				: base()
			{
				m_parentActivity = aParentActivity;
			}

			private ScormViewer m_parentActivity;

			public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
			{
				Console.WriteLine("ShouldOverrideUrlLoading " + view + " - " + request);
				if (view != m_parentActivity.wvScormViewer && request.Url?.ToString()?.Contains(".pdf") == true)
				{
					view.LoadUrl(m_parentActivity.ViewModel.LocalIPAddress + ":8080/scorm/pdfviewer/web/viewer.html?file=" + request.Url);
					return true;
				}
				return false;
			}
#pragma warning disable CS0672 // Member overrides obsolete member
			[Obsolete]
			public override bool ShouldOverrideUrlLoading(WebView view, string url)
			{
				Console.WriteLine("ShouldOverrideUrlLoading " + view + " - " + url);
				if (view != m_parentActivity.wvScormViewer && url.Contains(".pdf"))
				{
					view.LoadUrl(m_parentActivity.ViewModel.LocalIPAddress + ":8080/scorm/pdfviewer/web/viewer.html?file=" + url);
					return true;
				}
				return false;
			}
#pragma warning restore CS0672

			public override void OnPageFinished(WebView view, string url)
			{
				base.OnPageFinished(view, url);
				if (view == m_parentActivity.wvScormViewer)
				{
					m_parentActivity.InitializeScormCourse();
				}
			}

			public override void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
			{
				base.OnReceivedError(view, request, error);
				Console.WriteLine("-=-=-=-=-= ScormViewer WebViewClient OnReceivedError =-=-=-=-=-=-");
				Console.WriteLine("view.Title: " + view.Title);
				Console.WriteLine("view.Url: " + view.Url);
				Console.WriteLine("request.Url: " + request.Url);
				Console.WriteLine("request.Method: " + request.Method);
				Console.WriteLine("error: " + error.ErrorCode);
				Console.WriteLine("-=-=-=-=-= ScormViewer WebViewClient OnReceivedError =-=-=-=-=-=-");
			}
			public override void OnReceivedHttpError(WebView view, IWebResourceRequest request, WebResourceResponse errorResponse)
			{
				base.OnReceivedHttpError(view, request, errorResponse);
				Console.WriteLine("-=-=-=-=-= ScormViewer WebViewClient OnReceivedHttpError =-=-=-=-=-=-");
				Console.WriteLine("view.Title: " + view.Title);
				Console.WriteLine("view.Url: " + view.Url);
				Console.WriteLine("request.Url: " + request.Url);
				Console.WriteLine("request.Method: " + request.Method);
				Console.WriteLine("error: " + errorResponse.ReasonPhrase);
				Console.WriteLine("error: " + errorResponse.StatusCode);
				Console.WriteLine("-=-=-=-=-= ScormViewer WebViewClient OnReceivedHttpError =-=-=-=-=-=-");
			}

#pragma warning disable CS0672 // Member overrides obsolete member

			public override void OnReceivedError(WebView view, [GeneratedEnum] ClientError errorCode, string description, string failingUrl)
			{
#pragma warning restore CS0672
				base.OnReceivedError(view, errorCode, description, failingUrl);
				Console.WriteLine("-=-=-=-=-= ScormViewer WebViewClient OnReceivedError =-=-=-=-=-=-");
				Console.WriteLine("view.Title: " + view.Title);
				Console.WriteLine("view.Url: " + view.Url);
				Console.WriteLine("errorCode: " + errorCode);
				Console.WriteLine("description: " + description);
				Console.WriteLine("failingUrl: " + failingUrl);
				Console.WriteLine("-=-=-=-=-= ScormViewer WebViewClient OnReceivedError =-=-=-=-=-=-");
			}
		}

		public class ScormWebChromeViewClient : WebChromeClient
		{
			public ScormWebChromeViewClient(ScormViewer aParentActivity)
				: base()
			{
				m_parentActivity = aParentActivity;
			}

			private ScormViewer m_parentActivity;

			public override void OnProgressChanged(WebView view, int newProgress)
			{
				base.OnProgressChanged(view, newProgress);
				m_parentActivity.UpdateProgressView(newProgress);
			}

			public override void OnCloseWindow(WebView window)
			{
				base.OnCloseWindow(window);
			}

			public override bool OnCreateWindow(WebView view, bool isDialog, bool isUserGesture, Message resultMsg)
			{
				WebView childView = new WebView(view.Context);

				childView.SetBackgroundColor(Android.Graphics.Color.Red);

				childView.Settings.JavaScriptEnabled = true;
				childView.Settings.DomStorageEnabled = true;
				childView.Settings.DatabaseEnabled = true;
				childView.Settings.AllowContentAccess = true;
				childView.Settings.AllowFileAccess = true;
				childView.ClearCache(true);
				childView.Settings.UseWideViewPort = true;
				childView.ClearHistory();

				// A popup may load any page, so its bridge answers only pages of the local web server.
				if (WebViewFeature.IsFeatureSupported(WebViewFeature.WebMessageListener))
				{
					WebViewCompat.AddWebMessageListener(childView, "scormBridge", new System.Collections.Generic.HashSet<string> { m_parentActivity.ViewModel.LocalIPAddress + ":8080" }, new JSObjectHandle(m_parentActivity));
				}

				childView.Settings.SetPluginState(WebSettings.PluginState.On);
				childView.Settings.AllowFileAccessFromFileURLs = false;
				childView.Settings.AllowUniversalAccessFromFileURLs = false;
				childView.Settings.SaveFormData = true;
				childView.Settings.JavaScriptCanOpenWindowsAutomatically = true;
				childView.Settings.SetSupportMultipleWindows(true);

				view.AddView(childView, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent,
				  ViewGroup.LayoutParams.MatchParent));
				WebView.WebViewTransport transport = (WebView.WebViewTransport)resultMsg.Obj;
				transport.WebView = childView;
				resultMsg.SendToTarget();
				childView.SetWebViewClient(m_parentActivity.m_scormWebViewClient);
				childView.SetWebChromeClient(m_parentActivity.m_scormWebChromeViewClient);

				m_parentActivity.PopupWebviewList.Add(childView);
				m_parentActivity.ToggleToolbarVisibility();

				return true;
			}
		}

		/// gets the loopback IP address as an http base address
		private static string GetLocalIPAddress()
		{
			var lListener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			try
			{
				lListener.Start();
				var lEndPoint = ((System.Net.IPEndPoint)lListener.LocalEndpoint).Address.ToString();
				return $"http://{lEndPoint}";
			}
			finally
			{
				lListener.Stop();
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			DestroyWebView();
			StreamAssetManager.AssetDownloadFinished -= HandleScormModuleDownloadFinished;
			StreamAssetManager.AssetDownloadFailed -= HandleScormModuleDownloadFailed;
		}
		private void DestroyWebView()
		{
		}
	}
}
