using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace MelviTec
{
    /// <summary>
    /// Writes responses for the local web server (LocalWebServer.WebServer) that serves SCORM
    /// packages and the bundled viewer pages to the web view. The server closes each response
    /// after its handler returns.
    /// </summary>
    public static class WebServerUtility
    {
        /// <summary>
        /// Content types of the files a SCORM package or viewer page links to; any other extension
        /// is sent as binary data.
        /// </summary>
        private static readonly Dictionary<string, string> m_contentTypeMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".html", "text/html; charset=utf-8" },
            { ".htm", "text/html; charset=utf-8" },
            { ".js", "application/javascript" },
            { ".css", "text/css" },
            { ".json", "application/json" },
            { ".xml", "text/xml" },
            { ".txt", "text/plain; charset=utf-8" },
            { ".png", "image/png" },
            { ".jpg", "image/jpeg" },
            { ".jpeg", "image/jpeg" },
            { ".gif", "image/gif" },
            { ".svg", "image/svg+xml" },
            { ".pdf", "application/pdf" },
            { ".mp3", "audio/mpeg" },
            { ".mp4", "video/mp4" },
            { ".woff", "font/woff" },
            { ".woff2", "font/woff2" },
            { ".ttf", "font/ttf" },
            { ".swf", "application/x-shockwave-flash" },
        };

        /// <summary>
        /// Sends the file at aFilePath with the content type of its extension; a missing file gets
        /// a 404 with a short text.
        /// </summary>
        public static void ProcessFileRequest(HttpListenerContext aContext, string aFilePath)
        {
            HttpListenerResponse lResponse = aContext.Response;
            if (!File.Exists(aFilePath))
            {
                lResponse.StatusCode = (int)HttpStatusCode.NotFound;
                WriteResponse(lResponse, "File not found");
                return;
            }

            string lContentType;
            lResponse.ContentType = m_contentTypeMap.TryGetValue(Path.GetExtension(aFilePath), out lContentType) ? lContentType : "application/octet-stream";
            using (FileStream lFileStream = File.OpenRead(aFilePath))
            {
                lResponse.ContentLength64 = lFileStream.Length;
                lFileStream.CopyTo(lResponse.OutputStream);
            }
        }

        /// <summary>
        /// Sends aText as a UTF-8 plain text body.
        /// </summary>
        public static void WriteResponse(HttpListenerResponse aResponse, string aText)
        {
            byte[] lBuffer = Encoding.UTF8.GetBytes(aText);
            aResponse.ContentType = "text/plain; charset=utf-8";
            aResponse.ContentLength64 = lBuffer.Length;
            aResponse.OutputStream.Write(lBuffer, 0, lBuffer.Length);
        }
    }
}
