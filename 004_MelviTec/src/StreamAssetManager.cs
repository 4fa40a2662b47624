/*
 * Downloads a learning-activity asset into a stream cache folder, records where it landed, and
 * trims that cache. StreamAsset checks connectivity and picks a unique target path by asset type.
 * A background task then downloads through SyncManager, unpacks SCORM zips into a folder of the
 * same base name, saves the relative path on the SCORM module or the asset, and raises the static
 * finished or failed event. CleanupOldStreamAsset ranks cache entries by their newest timestamp
 * and deletes those beyond a keep count, emptying folders through
 * DeleteFilesAndFoldersInDirectoryRecursively.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MelviTec.BusinessModel;
using Plugin.Connectivity;


namespace MelviTec
{
    public class StreamAssetManager
    {
        public StreamAssetManager()
        {
        }

		/// <summary>
		/// Raised on a thread-pool thread from the Task.Run body, only after the new path has been
		/// saved, with a null sender, so handlers read the asset from the event args.
		/// </summary>
		public static event EventHandler<AssetDownloadEventArgs> AssetDownloadFinished;
		/// <summary>
		/// Raised when the download reports false or when any step after a successful download
		/// throws.
		/// </summary>
		public static event EventHandler<AssetDownloadEventArgs> AssetDownloadFailed;        

		/// <summary>
		/// Returns before the download starts, so the outcome is known only through the events.
		/// When offline it shows an alert, dismisses the current controller once OK is tapped, and
		/// raises neither event. An unknown asset type throws here, on the caller's thread, before
		/// any download.
		/// </summary>
		public static void StreamAsset(LearningActivityAsset AssetToStream)
		{
			if (!CrossConnectivity.Current.IsConnected)
			{
				DialogUtility.ShowAlertDialog("No Connection", "Please connect to the internet to stream asset", "OK", () => {

					NavigationUtility.DismissCurrentController();

				});

				return;
			}                       

			// The relative path is what gets persisted; the absolute path is used only for file
			// access on this device.
			string _targetRelativePath = "";
			string _targetAbsolutePath = "";                        

			switch (AssetToStream.LearningActivityAssetTypeID)
			{
				case Constant.LearningActivityAssetType.SCORM:
					// The zip name is only a GUID, so its base name becomes the folder it is
					// unpacked into.
					_targetRelativePath = FileUtility.GenerateStreamCacheRelativePath(Guid.NewGuid().ToString() + ".zip");
					_targetAbsolutePath = FileUtility.GetAbsoluteFilePath(_targetRelativePath);					
					break;

				case Constant.LearningActivityAssetType.Image:													
					// Path.GetExtension keeps the leading dot, and gives an empty string when the
					// URL has no extension, leaving the cached file without one.
					string extensionImage = Path.GetExtension(AssetToStream.AssetDownloadURL);					
					_targetRelativePath = FileUtility.GenerateStreamCacheRelativePath(AppConfig.ClientName + "_image_" + Guid.NewGuid().ToString() + extensionImage);
					_targetAbsolutePath = FileUtility.GetAbsoluteFilePath(_targetRelativePath);										
					break;

				case Constant.LearningActivityAssetType.PDF:					
					_targetRelativePath = FileUtility.GenerateStreamCacheRelativePath(AppConfig.ClientName + "_pdf_" + Guid.NewGuid().ToString() + ".pdf");
					_targetAbsolutePath = FileUtility.GetAbsoluteFilePath(_targetRelativePath);					
					break;

				case Constant.LearningActivityAssetType.DownloadableFile:										
					string extensionFile = Path.GetExtension(AssetToStream.AssetDownloadURL);										
					_targetRelativePath = FileUtility.GenerateStreamCacheRelativePath(AppConfig.ClientName + "_downloadablefile_" + Guid.NewGuid().ToString() + extensionFile);
					_targetAbsolutePath = FileUtility.GetAbsoluteFilePath(_targetRelativePath);
					break;

				default:
					throw new Exception("Unrecognized LearningActivityAssetTypeID : (" + AssetToStream.LearningActivityAssetTypeID + ")");
			}

			Task.Run(async () =>
			{				
				// The switch runs again because the type decides where the downloaded result is
				// recorded.
				if (await SyncManager.DownloadLearningActivityAsset(AssetToStream, _targetAbsolutePath))
				{
					try
					{
						switch (AssetToStream.LearningActivityAssetTypeID)
						{
							case Constant.LearningActivityAssetType.SCORM:
								// Strips the extension from the zip's relative path, so for
								// example cache/abc.zip unpacks into cache/abc.
								string _targetSCORMModuleRelativePath = Path.Combine(Path.GetDirectoryName(_targetRelativePath), Path.GetFileNameWithoutExtension(_targetRelativePath));
								string _targetSCORMModuleAbsolutePath = FileUtility.GetAbsoluteFilePath(_targetSCORMModuleRelativePath);
							
								await Utility.ExtractToDirectoryAsync(_targetAbsolutePath, _targetSCORMModuleAbsolutePath, true);

								// Only the unpacked folder stays, so cleanup later counts this
								// asset as one directory entry.
								File.Delete(_targetAbsolutePath);

								// Any exception in this block, from extraction, deletion or
								// saving, lands in the catch and is reported through
								// AssetDownloadFailed.
								SCORMModule _scromModule = SCORMModule.GetScormModuleByLearningActivityAssetID(AssetToStream.LearningActivityAssetID);
								_scromModule.RelativePackageFolderPath = _targetSCORMModuleRelativePath;
								_scromModule.Save();
								break;

							case Constant.LearningActivityAssetType.Image:
								// Image, PDF and downloadable-file assets keep their cache path on
								// the asset record itself.
								AssetToStream.AssetPath = _targetRelativePath;
								AssetToStream.Save();
								break;

							case Constant.LearningActivityAssetType.PDF:
								AssetToStream.AssetPath = _targetRelativePath;
								AssetToStream.Save();
								break;

							case Constant.LearningActivityAssetType.DownloadableFile:
								AssetToStream.AssetPath = _targetRelativePath;
								AssetToStream.Save();
								break;

							default:
								throw new Exception("Unrecognized LearningActivityAssetTypeID : (" + AssetToStream.LearningActivityAssetTypeID + ")");
						}

						AssetDownloadFinished?.Invoke(null, new AssetDownloadEventArgs(AssetToStream));
					}
					catch (Exception e)
					{
						// The full exception text is logged before subscribers are told about the
						// failure.
						AppLogger.Error(e.ToString(), "StreamAsset");
						AssetDownloadFailed?.Invoke(null, new AssetDownloadEventArgs(AssetToStream));
					}
				} 
				else
				{
					AssetDownloadFailed?.Invoke(null, new AssetDownloadEventArgs(AssetToStream));
				}
			});
		}

		/// <summary>
		/// A count of zero or less falls back to keeping 10 entries; passing 3 keeps the 3 newest.
		/// </summary>
		public static void CleanupOldStreamAsset(int aNumberAssetToKeep = 0)
		{
			int _numberOfDirectoryToKeep = 10;
			if(aNumberAssetToKeep > 0)
			{
				_numberOfDirectoryToKeep = aNumberAssetToKeep;
			}

			var _absoluteStreamCacheDirectory = FileUtility.GetAbsoluteFilePath(FileUtility.StreamCacheRelativePath());                       

			if (Directory.Exists(_absoluteStreamCacheDirectory))
			{
                var _filesInStreamCacheFolder = Directory.GetFiles(_absoluteStreamCacheDirectory);                
                var _directoriesInStreamCacheFolder = Directory.GetDirectories(_absoluteStreamCacheDirectory);

                List<string> _listFileInStreamCacheFolder = new List<string>();
                _listFileInStreamCacheFolder.AddRange(_filesInStreamCacheFolder);
                _listFileInStreamCacheFolder.AddRange(_directoriesInStreamCacheFolder);
                
                // Files and folders count together, so with a limit of 10 and 10 entries, nothing
                // is deleted.
                if(_listFileInStreamCacheFolder.Count > _numberOfDirectoryToKeep) {

					Dictionary<string, DateTime> _dictDateTimeWithFileLocalURL = new Dictionary<string, DateTime>();

                    foreach(string _fileLocalURL in _listFileInStreamCacheFolder) {

                        List<DateTime> _listCreatedDateTime = new List<DateTime>();
                        // An entry's age is the latest of its creation, write and access times, so
                        // a recently opened old entry counts as recent.
                        _listCreatedDateTime.Add(File.GetCreationTimeUtc(_fileLocalURL));
                        _listCreatedDateTime.Add(File.GetLastWriteTimeUtc(_fileLocalURL));
                        _listCreatedDateTime.Add(File.GetLastAccessTimeUtc(_fileLocalURL));

                        // Descending sort puts the newest of the three times at index 0.
                        _listCreatedDateTime.Sort((a, b) => b.CompareTo(a));
                        // Paths from GetFiles and GetDirectories are distinct, so Add never meets
                        // a duplicate key.
                        _dictDateTimeWithFileLocalURL.Add(_fileLocalURL, _listCreatedDateTime[0]);
					}

                    List<KeyValuePair<string, DateTime>> _listDateTimeWithFileLocalURL = _dictDateTimeWithFileLocalURL.ToList();

					// Newest first, so entries from index keep-count onward are the oldest. With
					// 12 entries and a limit of 10, indexes 10 and 11 are deleted.
					_listDateTimeWithFileLocalURL.Sort((a, b) => b.Value.CompareTo(a.Value));
                    
                    for(int _indexRemoveFileAndFolder = _numberOfDirectoryToKeep; _indexRemoveFileAndFolder < _listDateTimeWithFileLocalURL.Count; _indexRemoveFileAndFolder++) {

                        FileAttributes _fileAttributesFile = File.GetAttributes(_listDateTimeWithFileLocalURL[_indexRemoveFileAndFolder].Key);

                        if (_fileAttributesFile == FileAttributes.Directory)
                        {                           

                            // Folders are emptied first because the non-recursive Directory.Delete
                            // call only succeeds on an empty directory.
                            DeleteFilesAndFoldersInDirectoryRecursively(_listDateTimeWithFileLocalURL[_indexRemoveFileAndFolder].Key);

                        } else {
                            File.Delete(_listDateTimeWithFileLocalURL[_indexRemoveFileAndFolder].Key);
						}
					}
                }
			}
			else
			{
                Console.WriteLine("Directory Stream Not Exist, We Do Nothing");
			}
		}                

        /// <summary>
        /// Works depth-first: deletes the directory's files, recurses into each subfolder, then
        /// deletes the now-empty directory.
        /// </summary>
        public static void DeleteFilesAndFoldersInDirectoryRecursively(string path_directory) {

            Console.WriteLine("-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-");
            Console.WriteLine("Directory to delete: " + path_directory);
            Console.WriteLine("*_*_*_*_*_*_*_*_*_*_*_*_*_*_*_*_*_*");
            Console.WriteLine("Delete File In directory: " + path_directory);

            // Both listings are taken before anything is deleted, so the loops walk a fixed
            // snapshot.
            var _subDirectoriesInsideFolder = Directory.GetDirectories(path_directory);
            var _filesInsideFolder = Directory.GetFiles(path_directory);

            foreach (string _filePath in _filesInsideFolder)
            {
                Console.WriteLine("Delete Current File: " + _filePath);
                File.Delete(_filePath);
            }
            Console.WriteLine("Delete File Success " + path_directory);
            Console.WriteLine("*_*_*_*_*_*_*_*_*_*_*_*_*_*_*_*_*_*");
                    
            Console.WriteLine("*_*_*_*_*_*_*_*_*_*_*_*_*_*_*_*_*_*");
            Console.WriteLine("Delete Sub Directory Directory in: " + path_directory);
            foreach (string _subPathDirectory in _subDirectoriesInsideFolder)
            {
                Console.WriteLine("Current Sub Directory: " + _subPathDirectory);
                DeleteFilesAndFoldersInDirectoryRecursively(_subPathDirectory);
            }
            Console.WriteLine("Delete Sub Directory Success " + path_directory);
            Console.WriteLine("*_*_*_*_*_*_*_*_*_*_*_*_*_*_*_*_*_*");

            System.Threading.Thread.Sleep(1);

            Console.WriteLine("*_*_*_*_*_*_*_*_*_*_*_*_*_*_*_*_*_*");
            Console.WriteLine("Delete Directory: " + path_directory);
            // By this point every file and subfolder has been removed, which the non-recursive
            // Directory.Delete requires.
            Directory.Delete(path_directory);
            Console.WriteLine("Delete Directory Success " + path_directory);
            Console.WriteLine("*_*_*_*_*_*_*_*_*_*_*_*_*_*_*_*_*_*");
            Console.WriteLine("-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-");
        }

        /// <summary>
        /// Carries the streamed asset to event subscribers, since both events are raised with a
        /// null sender.
        /// </summary>
        public class AssetDownloadEventArgs : EventArgs
		{
			public AssetDownloadEventArgs(LearningActivityAsset aAssetToStream)
			{
				AssetToStream = aAssetToStream;
			}

			public LearningActivityAsset AssetToStream { get; set; }
		}
	}
}
