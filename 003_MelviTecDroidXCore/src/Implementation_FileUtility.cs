/*
 * Supplies Android folder paths and a free-space figure for the shared file utility interface.
 */
using System;
using System.IO;
using Android.OS;
using Environment = System.Environment;

namespace MelviTec.DroidXCore
{
    public class Implementation_FileUtility : FileUtility.IFileUtility
    {
        public String AppLocalFolder
        {
            get
            {
                // Takes the parent directory of the Personal special folder. MainBundleFolder
                // computes the same path, so the localization folder also sits under it.
                return Path.GetDirectoryName(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal));
            }
        }

        public String MainBundleFolder
        {
            get
            {
                return Path.GetDirectoryName(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal));
            }
        }

        public String LanguageLocalizationFolderPath
        {
            get
            {
                return Path.Combine(MainBundleFolder, "Localization");
            }
        }

        public double CalculateFreeSpaceInMB()
        {
            StatFs statFs = new StatFs(FileUtility.AppLocalFolder);
            // Multiplies available blocks by block size in long arithmetic, then divides by
            // 1048576 using integer division before the result becomes a double. The figure is
            // therefore whole megabytes: 1,500,000 blocks of 4096 bytes gives 5859.
            return (statFs.AvailableBlocksLong * statFs.BlockSizeLong) / (1024L * 1024L);
        }

        public void SetSkipBackupAttribute(string aDirectoryOrFilePath, bool aDoSkipBackupAttribute)
        {
            
        }
    }
}
