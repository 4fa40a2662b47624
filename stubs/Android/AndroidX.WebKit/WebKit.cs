// Stand-in for the AndroidX WebKit library of the Android platform (no Android here): a web message
// listener, the script object a web view gives only to pages of the allowed origins.
using System.Collections.Generic;
using Android.Webkit;

namespace AndroidX.WebKit
{
    public class WebViewCompat : Java.Lang.Object
    {
        public interface IWebMessageListener
        {
            void OnPostMessage(WebView view, WebMessageCompat message, Android.Net.Uri sourceOrigin, bool isMainFrame, JavaScriptReplyProxy replyProxy);
        }

        public static void AddWebMessageListener(WebView webView, string jsObjectName, ICollection<string> allowedOriginRules, IWebMessageListener listener)
        {
            webView.AddWebMessageListener(jsObjectName, allowedOriginRules, listener);
        }
    }

    public class WebViewFeature : Java.Lang.Object
    {
        public const string WebMessageListener = "WEB_MESSAGE_LISTENER";

        public static bool IsFeatureSupported(string feature)
        {
            return feature == WebMessageListener;
        }
    }

    public class WebMessageCompat : Java.Lang.Object
    {
        public WebMessageCompat(string data)
        {
            Data = data;
        }

        public string Data { get; }
    }

    public abstract class JavaScriptReplyProxy : Java.Lang.Object
    {
    }

    // The reply proxy a message comes with (the app makes no reply through it).
    internal sealed class PageReplyProxy : JavaScriptReplyProxy
    {
    }
}
