/*
 * Wraps the WebView client so that page-load completion is published as a C# event carrying the
 * WebView and the URL.
 */
using System;

using Android.Content;
using Android.Graphics;
using Android.Webkit;

namespace MelviTec.DroidCore
{
	public class OasisWebViewClient : WebViewClient
	{
		public OasisWebViewClient()
		{
		}

		public override void OnPageFinished(WebView view, string url) {
			base.OnPageFinished(view, url);
			// The base handling runs first; with no subscribers, nothing is raised.
			if (PageFinished != null)  {
				PageFinished.Invoke( this, new OnPageFinishedEventArgs( view, url ) );
			}
		}

		public class OnPageFinishedEventArgs : EventArgs
		{
			public WebView View { get; private set; }
			public string Url   { get; private set; }
			public OnPageFinishedEventArgs( WebView aView, string aUrl)
			{
				View = aView;
				Url = aUrl;
			}
		}
		public event EventHandler<OnPageFinishedEventArgs> PageFinished;
	}
}
