// Stand-in for the Android platform (no Android here): the web view clients and the request,
// response and error types their callbacks carry.
using System;
using Android.Graphics;
using Android.OS;
using Android.Runtime;

namespace Android.Webkit
{
    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
        {
            return ShouldOverrideUrlLoading(view, request.Url.ToString());
        }

        public virtual bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            return false;
        }

        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
        }

        public virtual void OnPageFinished(WebView view, string url)
        {
        }

        public virtual void OnReceivedError(WebView view, [GeneratedEnum] ClientError errorCode, string description, string failingUrl)
        {
        }

        public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
        {
            // Every error is passed on to the older overload here; Android passes it on only when
            // the request is for the main frame.
            OnReceivedError(view, (ClientError)error.ErrorCode, error.Description, request.Url.ToString());
        }

        public virtual void OnReceivedHttpError(WebView view, IWebResourceRequest request, WebResourceResponse errorResponse)
        {
        }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual void OnProgressChanged(WebView view, int newProgress)
        {
        }

        public virtual bool OnCreateWindow(WebView view, bool isDialog, bool isUserGesture, Message resultMsg)
        {
            return false;
        }

        public virtual void OnCloseWindow(WebView window)
        {
        }
    }

    public interface IWebResourceRequest : IJavaObject
    {
        string Method { get; }

        Android.Net.Uri Url { get; }
    }

    internal sealed class WebResourceRequest : Java.Lang.Object, IWebResourceRequest
    {
        internal WebResourceRequest(string url)
        {
            Url = Android.Net.Uri.Parse(url);
        }

        public string Method
        {
            get { return "GET"; }
        }

        public Android.Net.Uri Url { get; }
    }

    public abstract class WebResourceError : Java.Lang.Object
    {
        public abstract int ErrorCode { get; }

        public abstract string Description { get; }
    }

    public class WebResourceResponse : Java.Lang.Object
    {
        /// <summary>
        /// Keeps only the status code and reason phrase and checks neither; Android keeps the mime
        /// type, encoding, headers and data too, and throws for a status code outside 100 to 599 or
        /// a null or empty reason phrase.
        /// </summary>
        public WebResourceResponse(string mimeType, string encoding, int statusCode, string reasonPhrase, System.Collections.Generic.IDictionary<string, string> responseHeaders, System.IO.Stream data)
        {
            StatusCode = statusCode;
            ReasonPhrase = reasonPhrase;
        }

        public int StatusCode { get; }

        public string ReasonPhrase { get; }
    }

    public enum ClientError
    {
        Unknown = -1,
        HostLookup = -2,
        Connect = -6,
        Timeout = -8,
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : Attribute
    {
    }

    public class CookieManager : Java.Lang.Object
    {
        private CookieManager()
        {
        }

        public static CookieManager Instance { get; } = new CookieManager();

        public void SetAcceptThirdPartyCookies(WebView webview, bool accept)
        {
        }
    }

    public class MimeTypeMap : Java.Lang.Object
    {
        private MimeTypeMap()
        {
        }

        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

        public static string GetFileExtensionFromUrl(string url)
        {
            string lPath = (url ?? "").Split('?', '#')[0];
            int lSlash = lPath.LastIndexOf('/');
            int lDot = lPath.LastIndexOf('.');
            return lDot > lSlash ? lPath.Substring(lDot + 1) : "";
        }

        public string GetMimeTypeFromExtension(string extension)
        {
            // Knows only these extensions and gives null for any other; Android's map knows many
            // more types.
            switch ((extension ?? "").ToLowerInvariant())
            {
                case "pdf": return "application/pdf";
                case "htm":
                case "html": return "text/html";
                case "txt": return "text/plain";
                case "png": return "image/png";
                case "jpg":
                case "jpeg": return "image/jpeg";
                case "gif": return "image/gif";
                case "mp3": return "audio/mpeg";
                case "mp4": return "video/mp4";
                case "zip": return "application/zip";
                case "doc": return "application/msword";
                case "docx": return "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
                case "xls": return "application/vnd.ms-excel";
                case "xlsx": return "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                case "ppt": return "application/vnd.ms-powerpoint";
                case "pptx": return "application/vnd.openxmlformats-officedocument.presentationml.presentation";
                default: return null;
            }
        }
    }
}
