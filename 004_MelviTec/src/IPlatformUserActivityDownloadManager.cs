/*
 * Contract a platform implements to download user activity data. StartDownload is given each part
 * paired with its metadata and the UserActivityDownloadManager instance, and returns a bool task.
 * Per-part outcomes arrive through the three events, and CancelDownload and
 * ResumePendingDownloadParts stop or continue the work.
 */
namespace MelviTec
{
	using System;
	using System.Collections.Generic;
	using System.Threading.Tasks;

	public interface IPlatformUserActivityDownloadManager
	{
		event EventHandler<UserActivityDownloadManager.UserActivityPartDownloadCompletedEventArgs> DownloadPartCompleted;
		event EventHandler<UserActivityDownloadManager.UserActivityPartDownloadProgressUpdatedEventArgs> DownloadPartProgressUpdated;
		event EventHandler<UserActivityDownloadManager.UserActivityPartDownloadProgressFailedEventArgs> DownloadPartFailed;

		Task<bool> StartDownload(Dictionary<UserActivityDownloadManager.UserActivityDownloadPart, UserActivityDownloadManager.UserActivityDownloadPartMetadata> aDownloadPartMap, UserActivityDownloadManager aUserActivityDownloadManager);
		void CancelDownload();
		void ResumePendingDownloadParts();
	}
}
