/*
 * Holds the images of a swipeable image modal and the index of the one on screen. Three
 * constructors fill ImageList: from question images, from path/title pairs, or from learning
 * activity assets. The first two keep only files found on disk, while the asset constructor keeps
 * every sibling image asset, starts streaming for missing files and subscribes to
 * StreamAssetManager's static download events. The download handlers update a stored path or
 * append an entry and raise this class's own events. In asset mode, moving the index also records
 * a view on the user learning activity, and UnsubscribeAllEvent detaches the static handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelviTec;
using MelviTec.BusinessModel;
using System.IO;

namespace MelviTec.ViewModel
{
    public class ImageModalViewModel
    {
        public BusinessModel.LearningActivityAsset CurrentActivityAsset;
        public BusinessModel.UserLearningActivity CurrentUserLearningActivity;
        /// <summary>
        /// In asset mode this holds the filtered assets in the same order as ImageList, so one
        /// index addresses both lists.
        /// </summary>
        public List<BusinessModel.LearningActivityAsset> LearningActivityAssetList;
        /// <summary>
        /// Titles and relative paths in display order; null after ResetImageList.
        /// </summary>
        public List<ImageModalViewModel.ImageMetadata> ImageList { get; private set; }
        /// <summary>
        /// Zero-based position in ImageList. In asset mode it also indexes
        /// LearningActivityAssetList, so callers must keep it between 0 and ImageCount - 1.
        /// </summary>
        public int CurrentImageDisplayIndex { get; private set; }
        // Image count is needed to prevent page count from being updated constantly
        public int ImageCount { get; private set; }
        /// <summary>
        /// Only stored here; views set it through SetDoLockScrollEvent and read it back.
        /// </summary>
        public bool DoLockScrollEvent { get; private set; }

        // Get the image title bar background color
        private const string c_ImageTitleBarBackgroundColor = "#12000000";
        public string ImageTitleBarBackgroundColor
        {
            get
            {
                return c_ImageTitleBarBackgroundColor;
            }
        }

        public string CloseTitle
        {
            get
            {
                return LanguageManager.LocalizedWord.Close;
            }
        }

        /// <summary>
        /// Set for each asset inside the asset constructor's loop: true when that asset's file
        /// exists, false when a stream had to be started.
        /// </summary>
        public bool IsImageDownloaded { get; private set; }
        /// <summary>
        /// Raised only when IsUpdateViewHistory is false and the downloaded asset is
        /// CurrentActivityAsset.
        /// </summary>
        public event EventHandler<EventArgs> ImageDownloadFinished;
        /// <summary>
        /// Raised in asset mode, carrying the asset taken from LearningActivityAssetList.
        /// </summary>
        public event EventHandler<StreamAssetManager.AssetDownloadEventArgs> ImageDownloadFinishedDetail;
        public event EventHandler<EventArgs> ImageDownloadFailed;
        /// <summary>
        /// True only for the asset constructor; it turns on view-history recording and selects
        /// which branch the download handlers take.
        /// </summary>
        public bool IsUpdateViewHistory { get; private set; }

        public void SetDoLockScrollEvent(bool aDoLockScrollEvent)
        {
            this.DoLockScrollEvent = aDoLockScrollEvent;
        }

        /// <summary>
        /// ImageCount and CurrentImageDisplayIndex keep their values.
        /// </summary>
        public void ResetImageList()
        {
            this.ImageList = null;
        }

        /// <summary>
        /// Moves forward by one and, in asset mode, marks the asset now at that index as viewed.
        /// </summary>
        public void AddCurrentImageDisplayIndex()
        {
            this.CurrentImageDisplayIndex++;
            if (IsUpdateViewHistory)
                this.UpdateAssetViewHistory(LearningActivityAssetList[this.CurrentImageDisplayIndex]);
        }

        /// <summary>
        /// Moves back by one and, in asset mode, marks the asset now at that index as viewed.
        /// </summary>
        public void SubstractCurrentImageDisplayIndex()
        {
            this.CurrentImageDisplayIndex--;
            if (IsUpdateViewHistory)
                this.UpdateAssetViewHistory(LearningActivityAssetList[this.CurrentImageDisplayIndex]);
        }

        /// <summary>
        /// Image rows are loaded in one query by ID and then matched to each question image. After
        /// filtering, the list is sorted by title, so the display index is found afterwards by file
        /// path. For example, titles "B","A" with "B" requested give index 1. FindIndex yields -1
        /// if the requested image's file was missing.
        /// </summary>
        public ImageModalViewModel(int aQuestionImageToDisplayID, List<QuestionImage> aQuestionImageSet)
        {
            {
                this.DoLockScrollEvent = false;
                this.ImageList = new List<ImageModalViewModel.ImageMetadata>();

                var _imageIDList = aQuestionImageSet.Select(x => x.ImageID).ToList();
                var _imageSetForQuestion = BusinessModel.Image.GetImagesByImageIDs(_imageIDList);

                foreach (QuestionImage _questionImage in aQuestionImageSet)
                {
                    var _image = _imageSetForQuestion.Where(x => x.ImageID == _questionImage.ImageID).FirstOrDefault();
                    // Only images whose file exists at the absolute path are added; the title
                    // comes from the question image and the path from the image row.
                    if (FileUtility.CheckIsFileExists(FileUtility.GetAbsoluteFilePath(_image.FilePath)))
                    {
                        this.ImageList.Add(new ImageModalViewModel.ImageMetadata(_questionImage.Title, _image.FilePath));
                    }
                }

                // Make sure that the received list of images are sorted by said image title
                this.ImageList = this.ImageList.OrderBy(x => x.Title).ToList();

                // Get the displayed image ID
                var _questionImageToDisplay = aQuestionImageSet.Where(x => x.QuestionImageID == aQuestionImageToDisplayID).FirstOrDefault();
                var _imageToDisplay = _imageSetForQuestion.Where(x => x.ImageID == _questionImageToDisplay.ImageID).FirstOrDefault();

                // Find image to display using its ID
                CurrentImageDisplayIndex = this.ImageList.FindIndex(x => x.RelativeFilePath == _imageToDisplay.FilePath);
            }

            this.ImageCount = this.ImageList.Count;
        }

        /// <summary>
        /// Each pair is a relative path (Key) and a title (Value), kept in input order without
        /// sorting.
        /// </summary>
        public ImageModalViewModel(int aDisplayIndex, List<KeyValuePair<string, string>> aImageRelativePathAndTitlePairList)
        {
            // Prepare an empty list
            this.DoLockScrollEvent = false;
            this.ImageList = new List<ImageModalViewModel.ImageMetadata>();

            // Get the image of the exam
            int _inputIndex = 0;
            int _displayIndex = aDisplayIndex;
            foreach (var _imageRelativePathAndTitlePair in aImageRelativePathAndTitlePairList)
            {
                if (FileUtility.CheckIsFileExists(FileUtility.GetAbsoluteFilePath(_imageRelativePathAndTitlePair.Key)))
                {
                    this.ImageList.Add(new ImageModalViewModel.ImageMetadata(_imageRelativePathAndTitlePair.Value, _imageRelativePathAndTitlePair.Key));
                }
                else if (_inputIndex < aDisplayIndex)
                {
                    _displayIndex--;
                }
                _inputIndex++;
            }

            // The index refers to the input list, so it is shifted back by the number of earlier
            // images skipped for missing files.
            this.CurrentImageDisplayIndex = _displayIndex;
            this.ImageCount = this.ImageList.Count;
        }

        /// <summary>
        /// Asset mode, in which view history is recorded and missing files are streamed.
        /// </summary>
        public ImageModalViewModel(LearningActivityAsset aSelectedData, UserLearningActivity aManagedUserLearningActivity)
        {
            // Prepare an empty list
            this.DoLockScrollEvent = false;
            this.ImageList = new List<ImageModalViewModel.ImageMetadata>();

            this.CurrentActivityAsset = aSelectedData;
            this.CurrentUserLearningActivity = aManagedUserLearningActivity;
            this.IsUpdateViewHistory = true;

            var _learningActivityModuleSectionID = aSelectedData.LearningActivityModuleSectionID;
            var _learningActivityModuleID = aSelectedData.LearningActivityModuleID;
            int? _learningActivityID = aSelectedData.LearningActivityID;

            // Get the image of the learning activity
            if (_learningActivityModuleSectionID != null
                && _learningActivityModuleID != null
                && _learningActivityID != null)
            {
                this.LearningActivityAssetList = LearningActivityAsset
                    .GetLearningActivityAssetsByLearningActivityModuleSectionID((int)_learningActivityModuleSectionID);
            }
            else if (_learningActivityModuleSectionID == null
                && _learningActivityModuleID != null
                && _learningActivityID != null)
            {
                this.LearningActivityAssetList = LearningActivityAsset
                    .GetLearningActivityAssetsByLearningActivityModuleID((int)_learningActivityModuleID);
            }
            else
            {
                this.LearningActivityAssetList = LearningActivityAsset
                    .GetLearningActivityAssetsByLearningActivityID((int)_learningActivityID);
            }

            // Keeps only image assets that share the selected asset's module, section and parent,
            // so the modal pages through its siblings. Two null nullable IDs compare equal here.
            this.LearningActivityAssetList = LearningActivityAssetList
                .Where(x => x.LearningActivityAssetTypeID == Constant.LearningActivityAssetType.Image
                            && x.LearningActivityModuleID == CurrentActivityAsset.LearningActivityModuleID
                            && x.LearningActivityModuleSectionID == CurrentActivityAsset.LearningActivityModuleSectionID
                            && x.ParentLearningActivityAssetID == CurrentActivityAsset.ParentLearningActivityAssetID)
                .ToList();

            int i = 0;
            foreach (LearningActivityAsset _activityAsset in this.LearningActivityAssetList)
            {
                // Every filtered asset gets an entry with its ID, even before its file exists; the
                // path is replaced when its stream finishes.
                this.ImageList.Add(new ImageModalViewModel.ImageMetadata(_activityAsset.AssetName, _activityAsset.AssetPath, _activityAsset.LearningActivityAssetID));

                // Stream the asset if download is necessary
                if (!String.IsNullOrEmpty(_activityAsset.AssetPath) && FileUtility.CheckIsFileExists(FileUtility.GetAbsoluteFilePath(_activityAsset.AssetPath)))
                {
                    this.IsImageDownloaded = true;
                }
                // Start downloading images that haven't been downloaded yet
                else
                {
                    this.IsImageDownloaded = false;
                    // add event listener for foreground stream done, so if it's done
                    // add this image to the ImageList
                    StreamAssetManager.StreamAsset(_activityAsset);
                    System.Console.WriteLine("ImageModalViewModel Stream:"+ _activityAsset.LearningActivityAssetID);
                }

                // Find image to display using its ID
                if (aSelectedData.LearningActivityAssetID == _activityAsset.LearningActivityAssetID)
                {
                    // If no asset matches the selected one, the index stays at its default of 0.
                    CurrentImageDisplayIndex = i;
                }

                i++;
            }

            // These are static events, so the handlers stay attached and this instance stays
            // referenced until UnsubscribeAllEvent runs.
            StreamAssetManager.AssetDownloadFinished += HandleImageDownloadFinished;
            StreamAssetManager.AssetDownloadFailed += HandleImageDownloadFailed;

            // Matches the ImageList count here, since every asset added one entry.
            this.ImageCount = this.LearningActivityAssetList.Count();
        }

        public void UnsubscribeAllEvent()
        {
            // Once action is complete, unsubscribe from the event so that it won't be trigerred again
            // when downloading other images
            StreamAssetManager.AssetDownloadFinished -= HandleImageDownloadFinished;
            StreamAssetManager.AssetDownloadFailed -= HandleImageDownloadFailed;
        }

        /// <summary>
        /// In asset mode, the entry with the finished asset's ID gets that asset's new path, and
        /// ImageDownloadFinishedDetail is raised. Otherwise only a finish for CurrentActivityAsset
        /// appends an entry without an asset ID and raises ImageDownloadFinished.
        /// </summary>
        private void HandleImageDownloadFinished(object sender, StreamAssetManager.AssetDownloadEventArgs e)
        {
            if (IsUpdateViewHistory)
            {
                // The finished asset may not be in this list; the event is static,
                // so downloads started by other screens also arrive here and are ignored.
                LearningActivityAsset _asset = LearningActivityAssetList
                    .Where(x => x.LearningActivityAssetID == e.AssetToStream.LearningActivityAssetID)
                    .FirstOrDefault();
                if (_asset == null)
                    return;
                // Searches ImageList by asset ID rather than by position, and stops at the first
                // match.
                int i = 0;
                foreach (ImageModalViewModel.ImageMetadata _assetImage in ImageList)
                {
                    if (e.AssetToStream.LearningActivityAssetID == ImageList[i].AssetID)
                    {
                        UpdateRelativePathImage(i, e.AssetToStream.AssetPath);
                        break;
                    }
                    i++;
                }

                if (this.ImageDownloadFinishedDetail != null)
                {
                    this.ImageDownloadFinishedDetail(this, new StreamAssetManager.AssetDownloadEventArgs(_asset));
                }
            }
            else
            {
                // Only handle single image stream if the stream url is the same as expected
                // If not, then just ignore this event
                if (e.AssetToStream.LearningActivityAssetID == this.CurrentActivityAsset.LearningActivityAssetID)
                {
                    this.ImageList.Add(new ImageModalViewModel.ImageMetadata(this.CurrentActivityAsset.AssetName, this.CurrentActivityAsset.AssetPath, null));

                    // Notify whatever listening to this event
                    if (this.ImageDownloadFinished != null)
                    {
                        System.Console.WriteLine("ImageModalViewModel ImageDownloadFinishedDetail ImageDownloadFinished");
                        this.ImageDownloadFinished(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// In asset mode the failure goes straight to ImageDownloadFailed. Otherwise only a failure
        /// of CurrentActivityAsset appends its entry, using its stored path and no asset ID, and
        /// then raises the event.
        /// </summary>
        private void HandleImageDownloadFailed(object sender, StreamAssetManager.AssetDownloadEventArgs e)
        {
            if (IsUpdateViewHistory)
            {
                if (this.ImageDownloadFailed != null)
                {
                    this.ImageDownloadFailed(this, EventArgs.Empty);
                }
            }
            else if (e.AssetToStream.LearningActivityAssetID == this.CurrentActivityAsset.LearningActivityAssetID)
            {
                this.ImageList.Add(new ImageModalViewModel.ImageMetadata(this.CurrentActivityAsset.AssetName, this.CurrentActivityAsset.AssetPath));

                // Notify whatever listening to this event
                if (this.ImageDownloadFailed != null)
                {
                    this.ImageDownloadFailed(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Records a view of the given asset on the current user learning activity, with the three
        /// trailing arguments fixed.
        /// </summary>
        private void UpdateAssetViewHistory(BusinessModel.LearningActivityAsset aSelectedData)
        {

            this.CurrentUserLearningActivity.MarkAssetViewedTime(aSelectedData, null, null, true);
        }

        /// <summary>
        /// aIndexItem must be a valid ImageList position; the download handler passes the position
        /// it found by asset ID.
        /// </summary>
        public void UpdateRelativePathImage(int aIndexItem, string aNewPath)
        {
            this.ImageList[aIndexItem].UpdateRelativePath(aNewPath);
        }

        /// <summary>
        /// One displayable image with its title, relative path and an optional asset ID, which is
        /// set only in asset mode so that download events can be matched.
        /// </summary>
        public class ImageMetadata
        {
            public string Title { get; private set; }
            public string RelativeFilePath { get; private set; }
            public int? AssetID { get; private set; }

            public ImageMetadata(string aTitle, string aRelativeFilePath, int? assetID = null)
            {
                this.Title = aTitle;
                this.RelativeFilePath = aRelativeFilePath;
                this.AssetID = assetID;
            }

            /// <summary>
            /// The only mutator; the download handler uses it to point an entry at the newly
            /// streamed file.
            /// </summary>
            public void UpdateRelativePath(string aRelativeFilePath)
            {
                this.RelativeFilePath = aRelativeFilePath;
            }
        }
    }
}
