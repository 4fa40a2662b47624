/*
 * Contract for a platform's activity download worker. StartDownload receives every part mapped to
 * its metadata together with the ActivityDownloadManager instance. Progress, completion and
 * failure are reported per part through the three events, and pending parts can be cancelled or
 * resumed.
 */
namespace MelviTec
{
	using System;
	using System.Collections.Generic;
	using System.Threading.Tasks;

	public interface IPlatformActivityDownloadManager
	{
		event EventHandler<ActivityDownloadManager.ActivityPartDownloadCompletedEventArgs> DownloadPartCompleted;
		event EventHandler<ActivityDownloadManager.ActivityPartDownloadProgressUpdatedEventArgs> DownloadPartProgressUpdated;
		event EventHandler<ActivityDownloadManager.ActivityPartDownloadProgressFailedEventArgs> DownloadPartFailed;

		Task<bool> StartDownload(Dictionary<ActivityDownloadManager.ActivityDownloadPart, ActivityDownloadManager.ActivityDownloadPartMetadata> aDownloadPartMap, ActivityDownloadManager aActivityDownloadManager);
		void CancelDownload();
		void ResumePendingDownloadParts();
	}
}
