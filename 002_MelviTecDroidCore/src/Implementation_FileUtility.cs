using System;
using System.IO;

using MelviTec.StandardCore;

namespace MelviTec.DroidCore
{
	/// <summary>
	/// Android implementation of FileUtility.IFileUtility, giving folder paths and free-space
	/// figures for this platform.
	/// </summary>
	public class Implementation_FileUtility : FileUtility.IFileUtility
	{

		// Readonly property (no need for a setter method)
		public string AppLocalFolder
		{
			get
			{
				// Takes the parent of the Personal folder, one level above it, not the Personal
				// folder itself.
				var appDir = System.IO.Path.GetDirectoryName(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal));
				return appDir;
			}
		}

		// Readonly property (no need for a setter method)
		public string MainBundleFolder
		{
			get
			{
				// Same path as AppLocalFolder; on this platform the bundle folder and the local
				// folder are the same directory.
				var appDir = System.IO.Path.GetDirectoryName(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal));

				return appDir;
			}
		}

		// Readonly property (no need for a setter method)
		public string LanguageLocalizationFolderPath
		{
			get
			{
				return System.IO.Path.Combine(MainBundleFolder, "Localization");
			}
		}

		// calculate free space (android only)
		public double CalculateFreeSpaceInMB()
		{
			// free space calculated in MB
			double freeSpace = 0; // in mb;

			Android.OS.StatFs stat = new Android.OS.StatFs(FileUtility.AppLocalFolder);
			// Both operands are long, so the division truncates before the result becomes a
			// double. Example: 4096 * 300000 / 1048576 = 1171, not 1171.875.
			freeSpace = stat.BlockSizeLong * stat.AvailableBlocksLong / 1048576L;

			return freeSpace;
		}

		// Specifies whether a directory or file should be explicitly included or excluded from a local database backup.
		// This can be used to exclude a directory from being backuped or to have writable documents directory (default is readonly).
		public void SetSkipBackupAttribute(string aDirectoryOrFilePath, bool aDoSkipBackupAttribute)
		{
			// placeholder code for any future implementation
		}


	}
}
