/*
 * Builds asset and stream-cache paths under the configured asset folder, and hands
 * platform-specific file work (app and bundle folders, free space, backup exclusion) to an
 * IFileUtility taken from the Unity container. Relative paths become absolute by joining them to
 * AppLocalFolder.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

using Unity;

namespace MelviTec
{
	public class FileUtility {
        public static string ConvertRemotePathToLocalRelativePath(string aRemotePath)
        {
            // Each run of slashes or backslashes becomes one underscore. So "a//b\c" gives the
            // flat name "a_b_c", placed directly in the asset folder with no subfolders.
            return Path.Combine(AppConfig.AssetFolderRelativePath, Regex.Replace(aRemotePath, @"[/\\]+", "_"));
        }
        public static string StreamCacheRelativePath()
        {
            return Path.Combine(AppConfig.AssetFolderRelativePath, "streamed");
        }

        public static string GenerateStreamCacheRelativePath(string aFolderOrFilePath)
        {
            return Path.Combine(StreamCacheRelativePath(), aFolderOrFilePath);
        }

        /// <summary>
        /// If aRelativePath is rooted, Path.Combine returns it unchanged rather than under
        /// AppLocalFolder.
        /// </summary>
        public static string GetAbsoluteFilePath(string aRelativePath)
        {
            return Path.Combine(AppLocalFolder, aRelativePath);
        }

        public static void EnsureDirectoryExist(string aDirectoryPath, bool aDoSkipBackupAttribute = true)
        {
            if (!Directory.Exists(aDirectoryPath))
            {
                Directory.CreateDirectory(aDirectoryPath);
                // The backup attribute is set only when this call creates the folder, so an
                // existing folder keeps its current setting.
                SetSkipBackupAttribute(aDirectoryPath, aDoSkipBackupAttribute);
            }
        }

        public static bool CheckIsFileExists(string aPath)
        {
            if (File.Exists(aPath))
            {
                return true;
            }
            return false;
        }


        public static void SetSkipBackupAttribute(string aTargetPath, bool aDoSkipBackupAttribute = true)
        {
            m_fileUtilityInterface.SetSkipBackupAttribute(aTargetPath, aDoSkipBackupAttribute);
        }

        public static string StreamAssetCacheFolderRelativePath
        {
            get
            {
                // Yields the same path as StreamCacheRelativePath().
                return Path.Combine(AppConfig.AssetFolderRelativePath, "streamed");
            }
        }

        public static string AppLocalFolder
        {
            get
            {
                return m_fileUtilityInterface.AppLocalFolder;
            }
        }

        public static string MainBundleFolder
        {
            get
            {
                return m_fileUtilityInterface.MainBundleFolder;
            }
        }

        public static double CalculateFreeSpaceInMB()
        {
            return m_fileUtilityInterface.CalculateFreeSpaceInMB();
        }

        public static string LanguageLocalizationFolderPath
        {
            get
            {
                return m_fileUtilityInterface.LanguageLocalizationFolderPath;
            }
        }

        /// <summary>
        /// This is resolved once, during type initialization. The container must therefore hold an
        /// IFileUtility registration before any member of this class is first used.
        /// </summary>
        private static IFileUtility m_fileUtilityInterface = UnityDependencyInjector.Container.Resolve<IFileUtility>();

        public interface IFileUtility
        {
            string AppLocalFolder { get; }
            string MainBundleFolder { get; }
            string LanguageLocalizationFolderPath { get; }

            void SetSkipBackupAttribute(string aDirectoryOrFilePath, bool aDoSkipBackupAttribute);
            double CalculateFreeSpaceInMB();
        }
	}
}
