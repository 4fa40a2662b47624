/*
 * Contract for a platform's exam download worker. It takes a map of exam parts to metadata plus
 * the ExamDownloadManager, and raises a completed, progress or failed event for each part. It also
 * offers cancel and resume of pending parts.
 */
namespace MelviTec
{
	using System;
	using System.Collections.Generic;
	using System.Threading.Tasks;

	public interface IPlatformExamDownloadManager
	{
		event EventHandler<ExamDownloadManager.ExamPartDownloadCompletedEventArgs> DownloadPartCompleted;
		event EventHandler<ExamDownloadManager.ExamPartDownloadProgressUpdatedEventArgs> DownloadPartProgressUpdated;
		event EventHandler<ExamDownloadManager.ExamPartDownloadProgressFailedEventArgs> DownloadPartFailed;

		Task<bool> StartDownload(Dictionary<ExamDownloadManager.ExamDownloadPart, ExamDownloadManager.ExamDownloadPartMetadata> aDownloadPartMap, ExamDownloadManager aExamDownloadManager);
		void CancelDownload();
		void ResumePendingDownloadParts();
	}
}
