/*
 * Android implementations of general platform helpers: the app's background state, a cached
 * phone-or-tablet check, dispatch to the UI thread or the thread pool, zip extraction, the store
 * review prompt and HttpClient creation. Zip extraction runs on the thread pool and checks every
 * entry path against the destination directory before writing it.
 */
using Android.OS;
using Android.Util;
using Android.Views;
using MelviTec.Resources;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Utility;

namespace MelviTec.DroidCore
{
	public class Implementation_Utility : IUtility
	{
		public bool CheckIsAppBackgrounded()
		{
			return AppDelegateBase.Instance.AppIsBackgrounded;
		}

		/// <summary>
		/// Computed on the first call and cached for the life of this instance.
		/// </summary>
		private bool? m_userInterfaceIdiomIsPhone;
		public bool GetUserInterfaceIdiomIsPhone()
		{
			if (!m_userInterfaceIdiomIsPhone.HasValue)
			{
				Display display = AppDelegateBase.CurrentActivity.WindowManager.DefaultDisplay;
				DisplayMetrics displayMetrics = new DisplayMetrics();
				display.GetMetrics(displayMetrics);

				// Computes the screen diagonal in inches from pixel sizes divided by dpi. For
				// example, 1080 by 1920 pixels at 480 dpi gives 2.25 and 4 inches and a diagonal
				// of about 4.59, which is under the 7 inch threshold, so the device counts as a
				// phone.
				double x = Math.Pow((double)displayMetrics.WidthPixels / (int)displayMetrics.DensityDpi, 2);
				double y = Math.Pow((double)displayMetrics.HeightPixels / (int)displayMetrics.DensityDpi, 2);
				double screenInches = Math.Sqrt(x + y);

				m_userInterfaceIdiomIsPhone = screenInches < 7;
			}

			return m_userInterfaceIdiomIsPhone.Value;
		}

		public void InvokeOnMainThread(Action action)
		{
			// Runs the action inline when already on the main looper. Otherwise it posts the
			// action to the current activity and returns without waiting.
			if (Looper.MyLooper() == Looper.MainLooper)
			{
				action();
			}
			else
			{
				AppDelegateBase.CurrentActivity.RunOnUiThread(() => { action(); });
			}
		}

		public void InvokeOnMainThread(Func<Task> action)
		{
			if (Looper.MyLooper() == Looper.MainLooper)
			{
				// Starts the task without blocking the UI thread, so continuations that need the
				// UI thread can still run.
				Action run = async () => await action();
				run();
			}
			else
			{
				AppDelegateBase.CurrentActivity.RunOnUiThread(async () => { await action(); });
			}
		}

		public void RunBackgroundTask(Action action)
		{
			// The task is started and discarded, so the caller cannot await it or observe its
			// exceptions.
			Task.Run(() => action());
		}

		public void RunBackgroundTask(Func<Task> action)
		{
			Task.Run(async () => await action());
		}

		public Task ExtractToDirectoryAsync(string aSourceZipPath, string aDestinationDirectoryPath, bool aOverwrite, ProgressHandler aProgressHandler = null)
		{
			return Task.Run(() =>
			{
				using (var zipFile = new Java.Util.Zip.ZipFile(aSourceZipPath))
				{
					var zipEnum = zipFile.Entries();

					var buffer = new byte[4096];

					// The entry count includes directory entries and is used as the denominator
					// for progress.
					var totalEntry = zipFile.Size();
					var counter = 0;

					while (zipEnum.HasMoreElements)
					{
						var entry = zipEnum.NextElement();

						var entryPath = GetEntryPathWithinDirectory(aDestinationDirectoryPath, ((Java.Util.Zip.ZipEntry)entry).Name);

						if (((Java.Util.Zip.ZipEntry)entry).IsDirectory)
						{
							FileUtility.EnsureDirectoryExist(entryPath);
						}
						else
						{
							if (File.Exists(entryPath))
							{
								// Without overwrite, an existing file throws and aborts the whole
								// extraction, leaving the entries already written in place.
								if (aOverwrite)
								{
									File.Delete(entryPath);
								}
								else
								{
									throw new Exception($"File already exist on target path [{entryPath}]");
								}
							}

							FileUtility.EnsureDirectoryExist(Path.GetDirectoryName(entryPath));

							using (var streamInput = zipFile.GetInputStream((Java.Util.Zip.ZipEntry)entry))
							{

								using (var fileOutput = new Java.IO.FileOutputStream(entryPath))
								{
									bool isDoCopy = true;

									while (isDoCopy)
									{
										var outputLength = streamInput.Read(buffer, 0, buffer.Length);

										// The copy stops when Read returns 0, which marks the end
										// of the entry stream.
										if (outputLength == 0)
										{
											isDoCopy = false;
										}
										else
										{
											fileOutput.Write(buffer, 0, outputLength);
										}
									}
								}
							}
						}

						counter++;
						if (aProgressHandler != null)
						{
							// Progress is a fraction from 0 to 1, not a percentage: after the 3rd
							// of 4 entries the handler receives 0.75.
							var progressPercentage = (double)counter / totalEntry;
							aProgressHandler(progressPercentage);
						}
					}
				}
			});
		}

		/// <summary>
		/// Resolves the entry against the destination and throws if the full path falls outside it.
		/// With destination /data/out, an entry named ../x.txt resolves to /data/x.txt and is
		/// rejected. The separator is appended to the base so that a sibling such as /data/outside
		/// fails the prefix test. The combined, unnormalised path is what gets returned.
		/// </summary>
		private static string GetEntryPathWithinDirectory(string aDirectoryPath, string aEntryName)
		{
			var entryPath = Path.Combine(aDirectoryPath, aEntryName);
			// An empty destination is treated as the current directory.
			var basePath = Path.GetFullPath(string.IsNullOrEmpty(aDirectoryPath) ? "." : aDirectoryPath);
			var basePrefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal) ? basePath : basePath + Path.DirectorySeparatorChar;
			var fullEntryPath = Path.GetFullPath(entryPath);

			if (!fullEntryPath.StartsWith(basePrefix, StringComparison.Ordinal) && !string.Equals(fullEntryPath, basePath, StringComparison.Ordinal))
			{
				throw new IOException($"Archive entry [{aEntryName}] resolves outside of target directory");
			}

			return entryPath;
		}

		public void ShowReviewPrompt()
		{
			AndroidUtility.LaunchMarketToReview();
		}

		public HttpClient CreateBackgroundCompatibleHttpClient()
		{
			// The client is created with default settings; the caller owns the instance and its
			// disposal.
			var httpClient = new HttpClient();

			return httpClient;
		}
	}
}
