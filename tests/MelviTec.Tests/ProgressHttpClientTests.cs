/*
 * Runs ProgressHttpClient.DownloadFileAsync against a loopback socket that answers one request
 * with a 404. The test expects a status exception that carries the response, and that the response
 * gets disposed. It also expects that no file is left at the target path.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

using Xunit;

namespace MelviTec.Tests
{
    /// <summary>
    /// File downloads through ProgressHttpClient from a local socket that answers as a server would.
    /// In the database collection for the platform stand-ins that its logging needs.
    /// </summary>
    [Collection(DatabaseCollection.Name)]
    public class ProgressHttpClientTests
    {
        public ProgressHttpClientTests(DatabaseFixture aFixture)
        {
            aFixture.UseNewDatabase();
        }

        [Fact]
        public async Task ADownloadTheServerAnswersWithNotFoundFailsAndReleasesItsResponse()
        {
            // Port 0 lets the system pick a free port, and the URL below reads that port back.
            TcpListener lServer = new TcpListener(IPAddress.Loopback, 0);
            lServer.Start();
            // The server task accepts one connection and reads the request headers up to the blank
            // line. It then writes a 404 whose Content-Length matches the nine-byte body.
            Task lAnswer = Task.Run(() =>
            {
                using (TcpClient lClient = lServer.AcceptTcpClient())
                using (StreamReader lReader = new StreamReader(lClient.GetStream()))
                {
                    while (lReader.ReadLine() != "")
                    {
                    }
                    byte[] lResponse = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 404 Not Found\r\nContent-Length: 9\r\n\r\nNot found");
                    lClient.GetStream().Write(lResponse, 0, lResponse.Length);
                }
            });
            string lUrl = "http://127.0.0.1:" + ((IPEndPoint)lServer.LocalEndpoint).Port + "/cover.png";
            // A unique file name, so the check that the file does not exist cannot be met by an
            // earlier file.
            string lPath = Path.Combine(TestFileUtility.RootFolder, Guid.NewGuid().ToString("N") + ".png");

            var lError = await Assert.ThrowsAsync<HttpClientExtension.HttpStatusCodeException>(() => new ProgressHttpClient().DownloadFileAsync(lUrl, lPath));
            // Awaiting the server task surfaces any error it raised.
            await lAnswer;
            lServer.Stop();

            Assert.Equal(HttpStatusCode.NotFound, lError.Response.StatusCode);
            // Disposal is polled for up to 5000 ms rather than checked once.
            Assert.True(SpinWait.SpinUntil(() => IsDisposed(lError.Response), 5000));
            Assert.False(File.Exists(lPath));
        }

        /// <summary>
        /// Reading the content of a disposed response throws ObjectDisposedException, which counts
        /// as disposed here; a read that succeeds means the response is still open.
        /// </summary>
        private static bool IsDisposed(HttpResponseMessage aResponse)
        {
            try
            {
                aResponse.Content.ReadAsStringAsync().Wait();
                return false;
            }
            catch (ObjectDisposedException)
            {
                return true;
            }
        }
    }
}
