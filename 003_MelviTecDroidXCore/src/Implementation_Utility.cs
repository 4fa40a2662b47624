/*
 * Provides the Android versions of general utilities: the app's background state, a cached
 * phone-or-tablet decision, dispatch onto the UI thread, fire-and-forget background work, zip
 * extraction with progress, the review prompt and an HttpClient factory. UI-thread dispatch runs
 * the work inline when already on the main looper. Otherwise it posts the work through the current
 * activity, which must exist at that moment. Zip extraction runs on a thread-pool task and refuses
 * entries that resolve outside the destination directory.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using MelviTec.BusinessModel;
using Android.App;
using Android.OS;
using Android.Util;

using System.IO;
using Java.IO;
using Java.Util.Zip;

namespace MelviTec.DroidXCore
{
    public class Implementation_Utility : Utility.IUtility
    {
        public Implementation_Utility()
        {
            
        }

        public bool CheckIsAppBackgrounded()
        {
            return MelviTec.AppDelegateBase.Instance.AppIsBackgrounded;
        }

        private bool? m_userInterfaceIdiomIsPhone = null;

        /// <summary>
        /// Computed once and cached in m_userInterfaceIdiomIsPhone. Later calls return the cached
        /// answer even if the display changes.
        /// </summary>
        public bool GetUserInterfaceIdiomIsPhone()
        {
            if (m_userInterfaceIdiomIsPhone == null)
            {

                var display = AppDelegateBase.CurrentActivity.WindowManager.DefaultDisplay;
                DisplayMetrics metrics = new DisplayMetrics();
                display.GetMetrics(metrics);
                // Pixels divided by density give inches, and a diagonal under 7 counts as a phone.
                // For 1080 by 1920 at 480 the sides are 2.25 and 4, the diagonal is about 4.59, so
                // the result is phone.
                double x = (double)metrics.WidthPixels / (int)metrics.DensityDpi;
                double y = (double)metrics.HeightPixels / (int)metrics.DensityDpi;
                double screenDiagonal = Math.Sqrt(Math.Pow(x, 2) + Math.Pow(y, 2));

                m_userInterfaceIdiomIsPhone = screenDiagonal < 7;
            }

            return (bool)m_userInterfaceIdiomIsPhone;
        }

        public void InvokeOnMainThread(Action action)
        {
            // Comparing loopers detects the main thread. Running inline there keeps the call
            // synchronous instead of deferring it to a later message.
            if (Looper.MyLooper() == Looper.MainLooper)
            {
                action.Invoke();
            }
            else
            {
                AppDelegateBase.CurrentActivity.RunOnUiThread(() =>
                { 
                    action.Invoke();
                });
            }
        }

        public void InvokeOnMainThread(Func<Task> action)
        {
            if (Looper.MyLooper() == Looper.MainLooper)
            {
                // Starts the task without blocking the main thread, so continuations that need
                // the main thread can still run.
                Action run = async () => await action.Invoke();
                run();
            }
            else
            {
                // RunOnUiThread takes an Action, so the caller returns without waiting for the
                // posted task to finish.
                AppDelegateBase.CurrentActivity.RunOnUiThread(async () =>
                {
                    await action.Invoke();
                });
            }
        }

        public void RunBackgroundTask(Action action)
        {
            // The started task is not returned, so callers cannot await completion or observe
            // failures of the action.
            Task.Run(() =>
            {
                action.Invoke();
            });
        }

        public void RunBackgroundTask(Func<Task> action)
        {
            Task.Run(async () =>
            {
                await action.Invoke();
            });
        }

        public Task ExtractToDirectoryAsync(String aSourceZipPath, String aDestinationDirectoryPath, Boolean aOverwrite, Utility.ProgressHandler aProgressHandler = null)
        {
            return Task.Run(() =>
            {
                using (var zip = new ZipFile(aSourceZipPath))
                {
                    var entries = zip.Entries();
                    byte[] buff = new byte[4096];
                    // The entry count is taken up front for progress. Progress is the fraction of
                    // entries handled so far, directories included: the third of four entries
                    // reports 0.75.
                    int iEntryTotalCount = zip.Size();
                    int iEntryCounter = 0;

                    // The destination is made a full path without trailing separators, and a null
                    // or empty argument means the current directory. This lets the prefix test
                    // below compare paths in the same form.
                    String destinationRoot = System.IO.Path.GetFullPath(String.IsNullOrEmpty(aDestinationDirectoryPath) ? "." : aDestinationDirectoryPath)
                        .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
                    String destinationPrefix = destinationRoot + System.IO.Path.DirectorySeparatorChar;

                    while (entries.HasMoreElements)
                    {
                        var currentEntry = (ZipEntry)entries.NextElement();
                        String targetPath = System.IO.Path.Combine(destinationRoot, currentEntry.Name);
                        String fullTargetPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(destinationRoot, currentEntry.Name));

                        // Each entry's resolved path must start with the root plus a separator, or
                        // equal the root itself. A name such as ../x resolves above the root and
                        // stops the whole extraction with an exception; files already extracted
                        // stay in place.
                        if (!fullTargetPath.StartsWith(destinationPrefix, StringComparison.Ordinal)
                            && !String.Equals(fullTargetPath.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar), destinationRoot, StringComparison.Ordinal))
                        {
                            throw new Exception($"Zip entry [{currentEntry.Name}] is outside of the target directory");
                        }

                        targetPath = fullTargetPath;

                        if (currentEntry.IsDirectory)
                        {
                            FileUtility.EnsureDirectoryExist(targetPath, true);
                        }
                        else
                        {
                            // Prevent overwrite if needed
                            if (System.IO.File.Exists(targetPath))
                            {
                                // With aOverwrite false an existing file aborts extraction. With
                                // true it is deleted first and written again.
                                if (aOverwrite)
                                    System.IO.File.Delete(targetPath);
                                else
                                    throw new Exception($"File already exist on target path [{targetPath}]");
                            }

                            // Creates parent folders for files whose directory entries are missing
                            // or come later in the archive.
                            FileUtility.EnsureDirectoryExist(System.IO.Path.GetDirectoryName(targetPath), true);

                            using (var zipStream = zip.GetInputStream(currentEntry))
                            using (FileOutputStream outputStream = new FileOutputStream(targetPath))
                            {
                                // Copies in 4096-byte chunks until Read returns zero or less at
                                // the end of the entry.
                                while (true)
                                {
                                    int size = zipStream.Read(buff, 0, buff.Length);

                                    if (size > 0)
                                    {
                                        outputStream.Write(buff, 0, size);
                                    }
                                    else break;
                                }
                            }
                        }
                        iEntryCounter++;

                        if (aProgressHandler != null)
                        {
                            var progress = (double)iEntryCounter / (double)iEntryTotalCount;
                            aProgressHandler(progress);
                        }
                    }
                }
            });
        }

        public void ShowReviewPrompt()
        {
            AndroidUtility.LaunchMarketToReview();
        }

        public HttpClient CreateBackgroundCompatibleHttpClient()
        {
            return new HttpClient();
        }
    }
}
