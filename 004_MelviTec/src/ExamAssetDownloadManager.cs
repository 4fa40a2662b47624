/*
 * Downloads exam asset files in the background, with at most two transfers running at once, and
 * records where each file was saved. DownloadAsset hands a URL to QueueAssetDownload. That method
 * ignores a URL that is already waiting or running, starts it if a slot is free, and otherwise
 * appends it to a waiting list. Each download runs on a task that saves the file under the asset
 * folder and sets the path on matching image, video or audio records. Whether the download
 * succeeds or fails, the task then frees its slot and starts the oldest waiting URL. All three
 * lists are guarded by a lock on the master list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using MelviTec.BusinessModel;

namespace MelviTec
{
    public class ExamAssetDownloadManager
    {
		private static ExamAssetDownloadManager m_managerInstance; 

        public static ExamAssetDownloadManager Instance
        {
            get
            {
                if (m_managerInstance == null)
                {
                    m_managerInstance = new ExamAssetDownloadManager();
                }
                return m_managerInstance;
            }
        }

		/// <summary>
		/// Holds every URL that is running or waiting, which is how duplicate requests are
		/// rejected.
		/// </summary>
		private List<string> m_masterDownloadURLList;
		private List<string> m_currentlyDownloadingURLList;
		/// <summary>
		/// URLs waiting for a slot; they are taken from the front, first in, first out.
		/// </summary>
		private List<string> m_queuedDownloadURLList;

        private const int m_maximumConcurrentDownload = 2;

        private ExamAssetDownloadManager()
        {
            m_masterDownloadURLList = new List<string>();
            m_currentlyDownloadingURLList = new List<string>();
            m_queuedDownloadURLList = new List<string>();

        }


        private void QueueAssetDownload(string aAssetURL)
        {
			// Each branch releases the lock itself before it returns, so the download below is
			// started outside the lock.
			Monitor.Enter(m_masterDownloadURLList);
			if (!m_masterDownloadURLList.Contains(aAssetURL))
			{
				m_masterDownloadURLList.Add(aAssetURL);

				if (m_currentlyDownloadingURLList.Count < m_maximumConcurrentDownload)
				{
					m_currentlyDownloadingURLList.Add(aAssetURL);

					Monitor.Exit(m_masterDownloadURLList);
				}
				else
				{
					m_queuedDownloadURLList.Add(aAssetURL);
					Monitor.Exit(m_masterDownloadURLList);
					return;
				}
			}
			else
			{
				Monitor.Exit(m_masterDownloadURLList);
				return;
			}

            DownloadAssetAsync(aAssetURL);
        }



     

        private void DownloadAssetAsync(string aAssetURL)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    Uri assetUri = new Uri(aAssetURL);
                    // The file name comes from the URL's path query parameter, and each run of
                    // slashes or backslashes becomes one underscore, so ?path=img/a.png is saved
                    // as img_a.png.
                    string assetFileName = System.Web.HttpUtility.ParseQueryString(assetUri.Query).Get("path");

					string relativeFilePath = Path.Combine(AppConfig.AssetFolderRelativePath,
                        System.Text.RegularExpressions.Regex.Replace(assetFileName, @"[/\\]+", "_"));

                    string absoluteFilePath = FileUtility.GetAbsoluteFilePath(relativeFilePath);

                    var webClient = new WebClient();
                    // This download blocks the task's thread, and the slot stays occupied until it
                    // finishes or throws.
                    webClient.DownloadFile(aAssetURL, absoluteFilePath);

					Monitor.Enter(m_masterDownloadURLList);
					m_currentlyDownloadingURLList.Remove(aAssetURL);
					m_masterDownloadURLList.Remove(aAssetURL);
					string escapedAssetURL = aAssetURL.Replace("'", "''");
					// The handler name in the URL chooses which table's records receive the
					// relative path. A URL that matches none of them is downloaded but updates no
					// record.
					if (aAssetURL.Contains("ImageHandler"))
                    {
						var imagesFound = BusinessModel.Image.GetImagesBySQL(String.Format("SELECT * FROM tblImage WHERE DownloadURL='{0}'", escapedAssetURL));
						foreach (var image in imagesFound)
						{
							image.FilePath = relativeFilePath;
							image.Save();
						}
					}
					else if (aAssetURL.Contains("VideoHandler"))
					{
						var videosFound = Video.GetVideosBySQL(String.Format("SELECT * FROM tblVideo WHERE DownloadURL='{0}'", escapedAssetURL));
						foreach (var video in videosFound)
						{
							video.FilePath = relativeFilePath;
							video.Save();
						}
					}
					else if (aAssetURL.Contains("AudioHandler"))
					{
						var audiosFound = Audio.GetAudiosBySQL(String.Format("SELECT * FROM tblAudio WHERE DownloadURL='{0}'", escapedAssetURL));
						foreach (var audio in audiosFound)
						{
							audio.FilePath = relativeFilePath;
							audio.Save();
						}
					}

					
					// While the lock is still held, the oldest waiting URL takes the freed slot.
					// The lock is released before that URL's download is started.
					if (m_queuedDownloadURLList.Count > 0)
					{
						string urlToDownload = m_queuedDownloadURLList[0];
						m_queuedDownloadURLList.Remove(urlToDownload);
						m_currentlyDownloadingURLList.Add(urlToDownload);

						Monitor.Exit(m_masterDownloadURLList);
						DownloadAssetAsync(urlToDownload);
					}
					else
					{
						Monitor.Exit(m_masterDownloadURLList);
					}
                }
                catch (Exception ex)
                {
                    AppLogger.Warn(String.Format("Failed downloading asset from URL {0} because of:{1}", aAssetURL, ex.ToString()));
					// An exception may be thrown after the lock was taken above, so the lock is
					// entered only if this thread does not already hold it.
					if (!Monitor.IsEntered(m_masterDownloadURLList))
					{
						Monitor.Enter(m_masterDownloadURLList);
					}
					m_currentlyDownloadingURLList.Remove(aAssetURL);
					// Removing the URL from the master list lets the same URL be requested again
					// later.
					m_masterDownloadURLList.Remove(aAssetURL);

					if (m_queuedDownloadURLList.Count > 0)
					{
						string urlToDownload = m_queuedDownloadURLList[0];
						m_queuedDownloadURLList.Remove(urlToDownload);
						m_currentlyDownloadingURLList.Add(urlToDownload);

						Monitor.Exit(m_masterDownloadURLList);
						DownloadAssetAsync(urlToDownload);
					}
					else
					{
						Monitor.Exit(m_masterDownloadURLList);
					}
				}
			
            });
        }

        /// <summary>
        /// Returns right away, and the download finishes on a background task.
        /// </summary>
        public void DownloadAsset(string aAssetURL)
        {
            QueueAssetDownload(aAssetURL);
        }
    }
}
