// Stand-in for the Android platform (no Android here): WebView. There is no browser engine: the view
// records what it is asked to load or run, and reports each load to its clients (page started,
// progress 100, page finished) after the current message, as a quick page load would. A loaded page
// has a nominal content height (nothing is laid out). A host may play the page's part in calling the
// objects the app gives it (CallFromPage).
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace Android.Webkit
{
    public class WebView : AbsoluteLayout
    {
        private readonly List<string> m_loaded = new List<string>();
        private readonly List<string> m_scripts = new List<string>();
        private readonly Dictionary<string, Java.Lang.Object> m_javascriptInterfaces = new Dictionary<string, Java.Lang.Object>();
        private readonly Dictionary<string, (ICollection<string> Origins, AndroidX.WebKit.WebViewCompat.IWebMessageListener Listener)> m_webMessageListeners =
            new Dictionary<string, (ICollection<string>, AndroidX.WebKit.WebViewCompat.IWebMessageListener)>();
        private WebViewClient m_client;
        private WebChromeClient m_chromeClient;

        public WebView(Context context) : base(context)
        {
        }

        public WebView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public WebSettings Settings { get; } = new WebSettingsImpl();

        public string Url { get; private set; }

        public string Title { get; private set; }

        public int ContentHeight
        {
            get { return Url == null ? 0 : 100; }
        }

        // Every URL (or data: URL) loaded, and every script run, in order.
        internal IReadOnlyList<string> Loaded
        {
            get { return m_loaded; }
        }

        internal IReadOnlyList<string> Scripts
        {
            get { return m_scripts; }
        }

        public static void SetWebContentsDebuggingEnabled(bool enabled)
        {
        }

        public void SetWebViewClient(WebViewClient client)
        {
            m_client = client;
        }

        public void SetWebChromeClient(WebChromeClient client)
        {
            m_chromeClient = client;
        }

        public void LoadUrl(string url)
        {
            Load(url);
        }

        public void LoadData(string data, string mimeType, string encoding)
        {
            Load("data:" + mimeType + "," + data);
        }

        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            LoadData(data, mimeType, encoding);
        }

        // A navigation from inside the page (a link, a redirect): the client may take it over.
        internal void Navigate(string url)
        {
            if (m_client != null && m_client.ShouldOverrideUrlLoading(this, new WebResourceRequest(url)))
            {
                return;
            }
            Load(url);
        }

        private void Load(string url)
        {
            Url = url;
            Title = null;
            m_loaded.Add(url);
            Looper.MainLooper.Post(() =>
            {
                m_client?.OnPageStarted(this, url, null);
                m_chromeClient?.OnProgressChanged(this, 100);
                m_client?.OnPageFinished(this, url);
            });
        }

        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            m_scripts.Add(script);
            if (resultCallback != null)
            {
                Looper.MainLooper.Post(() => resultCallback.OnReceiveValue(new Java.Lang.String("null")));
            }
        }

        public void AddJavascriptInterface(Java.Lang.Object @object, string name)
        {
            m_javascriptInterfaces[name] = @object;
        }

        // AndroidX WebViewCompat.AddWebMessageListener: the object is given only to pages of the allowed origins.
        internal void AddWebMessageListener(string name, ICollection<string> allowedOriginRules, AndroidX.WebKit.WebViewCompat.IWebMessageListener listener)
        {
            m_webMessageListeners[name] = (allowedOriginRules, listener);
        }

        // The loaded page calling a method of an object the app gave it with AddJavascriptInterface, on a
        // background thread as on Android, or the postMessage of a web message listener's object, on the main
        // thread, if the page's origin is an allowed one; false when the page has no such object or method.
        internal bool CallFromPage(string objectName, string method, string argument)
        {
            if (Url != null && method == "postMessage" && m_webMessageListeners.TryGetValue(objectName, out var lListener)
                && System.Uri.TryCreate(Url, System.UriKind.Absolute, out System.Uri lPage) && lListener.Origins.Contains(lPage.GetLeftPart(System.UriPartial.Authority)))
            {
                Looper.MainLooper.Post(() => lListener.Listener.OnPostMessage(this, new AndroidX.WebKit.WebMessageCompat(argument),
                    Android.Net.Uri.Parse(lPage.GetLeftPart(System.UriPartial.Authority)), true, new AndroidX.WebKit.PageReplyProxy()));
                return true;
            }
            if (Url == null || !m_javascriptInterfaces.TryGetValue(objectName, out Java.Lang.Object lObject))
            {
                return false;
            }
            System.Reflection.MethodInfo lMethod = lObject.GetType().GetMethods().FirstOrDefault(m =>
                (System.Reflection.CustomAttributeExtensions.GetCustomAttribute<Java.Interop.ExportAttribute>(m)?.Name ?? m.Name) == method && m.GetParameters().Length == 1);
            if (lMethod == null)
            {
                return false;
            }
            System.Threading.Tasks.Task.Run(() => lMethod.Invoke(lObject, new object[] { argument }));
            return true;
        }

        public void RemoveJavascriptInterface(string name)
        {
            m_javascriptInterfaces.Remove(name);
        }

        public void ClearCache(bool includeDiskFiles)
        {
        }

        public void ClearHistory()
        {
        }

        public void OnPause()
        {
        }

        public void Destroy()
        {
            m_client = null;
            m_chromeClient = null;
        }

        public class WebViewTransport : Java.Lang.Object
        {
            public WebView WebView { get; set; }
        }

        private sealed class WebSettingsImpl : WebSettings
        {
        }
    }

    public abstract class WebSettings : Java.Lang.Object
    {
        public bool AllowContentAccess { get; set; } = true;

        public bool AllowFileAccess { get; set; } = true;

        public bool AllowFileAccessFromFileURLs { get; set; }

        public bool AllowUniversalAccessFromFileURLs { get; set; }

        public bool BuiltInZoomControls { get; set; }

        public bool DatabaseEnabled { get; set; }

        public bool DomStorageEnabled { get; set; }

        public bool JavaScriptCanOpenWindowsAutomatically { get; set; }

        public bool JavaScriptEnabled { get; set; }

        public bool SaveFormData { get; set; }

        public bool UseWideViewPort { get; set; }

        public void SetPluginState(PluginState state)
        {
        }

        public void SetSupportMultipleWindows(bool support)
        {
        }

        public enum PluginState
        {
            On = 0,
            OnDemand = 1,
            Off = 2,
        }
    }

    public interface IValueCallback : IJavaObject
    {
        void OnReceiveValue(Java.Lang.Object value);
    }
}
