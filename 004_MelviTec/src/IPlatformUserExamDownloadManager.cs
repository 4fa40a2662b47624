/*
 * Contract a platform implements to download user exam data. It is handed each part with its
 * metadata plus the UserExamDownloadManager, and raises per-part completion, progress and failure
 * events. Outstanding parts can be cancelled or resumed.
 */
namespace MelviTec
{
	using System;
	using System.Collections.Generic;
	using System.Threading.Tasks;

	public interface IPlatformUserExamDownloadManager
	{
		event EventHandler<UserExamDownloadManager.UserExamPartDownloadCompletedEventArgs> DownloadPartCompleted;
		event EventHandler<UserExamDownloadManager.UserExamPartDownloadProgressUpdatedEventArgs> DownloadPartProgressUpdated;
		event EventHandler<UserExamDownloadManager.UserExamPartDownloadProgressFailedEventArgs> DownloadPartFailed;

		Task<bool> StartDownload(Dictionary<UserExamDownloadManager.UserExamDownloadPart, UserExamDownloadManager.UserExamDownloadPartMetadata> aDownloadPartMap, UserExamDownloadManager aUserExamDownloadManager);
		void CancelDownload();
		void ResumePendingDownloadParts();
	}
}
