/*
 * Builds the list of document assets that sit beside a selected asset (same learning activity,
 * module, section and parent asset) and whose download URL has a listed extension. It also starts
 * streaming the selected asset when no local copy of it exists. The constructor attaches handlers
 * to StreamAssetManager's static finished and failed events, and UnsubcribeAllEvent detaches them;
 * until then the static events keep referencing this instance and its handlers keep running.
 * Download results reach the view through this class's own three events, and NeedToDownloadFiles
 * tells whether a stream started here is still pending.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelviTec.BusinessModel;

namespace MelviTec.ViewModel
{
    public class DownloadableAssetDetailViewModel
    {
        /// <summary>
        /// Carries a streamed asset together with its position in SupportedDownloadableAssetList,
        /// as counted by HandleImageDownloadFinished.
        /// </summary>
        public class FinishDownloadEventArgs : EventArgs
        {
            public LearningActivityAsset FinishDownloadedAsset { get; set; }

            public int IndexInAssetList { get; set; }

            public FinishDownloadEventArgs(LearningActivityAsset aFinishDownloadedAsset, int aIndex)
            {
                FinishDownloadedAsset = aFinishDownloadedAsset;
                IndexInAssetList = aIndex;
            }
        }

        /// <summary>
        /// Raised for every finish reported by StreamAssetManager, not only for assets this
        /// instance asked to stream.
        /// </summary>
        public event EventHandler<FinishDownloadEventArgs> AssetDownloadFinished;

        public event EventHandler<EventArgs> AssetDownloadFailed;

        /// <summary>
        /// Raised after the user picks Try Again in the failure dialog and a new stream of the same
        /// asset has started.
        /// </summary>
        public event EventHandler<EventArgs> AssetRedownloadEvent;

        /// <summary>
        /// The m_need to download files.
        /// </summary>
        public bool NeedToDownloadFiles = false;

        /// <summary>
        /// Gets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title { get; private set; }

        /// <summary>
        /// Gets the selected asset.
        /// </summary>
        /// <value>The selected asset.</value>
        public LearningActivityAsset SelectedAsset { get; private set; }

        /// <summary>
        /// Gets the user learning activity.
        /// </summary>
        /// <value>The user learning activity.</value>
        public UserLearningActivity UserLearningActivity { get; private set; }

        /// <summary>
        /// Gets the downloadable asset list.
        /// </summary>
        /// <value>The downloadable asset list.</value>
        public List<LearningActivityAsset> DownloadableAssetList { get; private set; }

        /// <summary>
        /// Gets the supported downloadable asset list.
        /// </summary>
        /// <value>The supported downloadable asset list.</value>
        public List<LearningActivityAsset> SupportedDownloadableAssetList { get; private set; }

        /// <summary>
        /// Gets the index of the selected asset.
        /// </summary>
        /// <value>The index of the selected asset.</value>
        public int SelectedAssetIndex { get; private set; }

        /// <summary>
        /// The supported extension.
        /// </summary>
        public static List<string> SupportedExtension = new List<string>() { ".doc", ".docx", ".xls", ".xlsx", ".csv", ".ppt", ".pptx", ".mp3", ".mp4" , ".jpg", ".jpeg", ".png", ".pdf" };

        /// <summary>
        /// Initializes a new instance of the <see cref="MelviTec.ViewModel.DownloadableAssetDetailViewModel"/> class.
        /// </summary>
        /// <param name="aSelectedAsset">A selected asset.</param>
        /// <param name="aUserLearningActivity">A user learning activity.</param>
        public DownloadableAssetDetailViewModel(LearningActivityAsset aSelectedAsset, UserLearningActivity aUserLearningActivity)
        {
            SelectedAsset = aSelectedAsset;
            UserLearningActivity = aUserLearningActivity;
            // Loads every asset of the activity; the next line keeps only Document-type assets
            // that share module, section and parent with the selected asset.
            List<LearningActivityAsset> learningActivityAssetList = LearningActivityAsset.GetLearningActivityAssetsByLearningActivityID(UserLearningActivity.LearningActivityID);
            DownloadableAssetList = learningActivityAssetList.Where(x => x.LearningActivityAssetTypeID == (int)LearningActivityAsset.EnumiLearningActivityAssetType.Document && x.LearningActivityModuleID == SelectedAsset.LearningActivityModuleID && x.LearningActivityModuleSectionID == SelectedAsset.LearningActivityModuleSectionID && x.ParentLearningActivityAssetID == SelectedAsset.ParentLearningActivityAssetID).ToList();
            SupportedDownloadableAssetList = new List<LearningActivityAsset>();
            NeedToDownloadFiles = false;
            // Filters by extension, lowercased first, so a URL ending in "report.PDF" yields
            // ".pdf" and is kept, while one ending in "clip.mov" is dropped.
            foreach (LearningActivityAsset asset in DownloadableAssetList)
            {
                if (SupportedExtension.Contains(Path.GetExtension(asset.AssetDownloadURL).ToLower()))
                {
                    SupportedDownloadableAssetList.Add(asset);
                    if (asset.LearningActivityAssetID == SelectedAsset.LearningActivityAssetID)
                    {
                        // The index counts only supported assets: with supported assets A, B, C
                        // and B selected, it is 1. If the selected asset has an unsupported
                        // extension it never matches here, and SelectedAssetIndex keeps its
                        // default of 0.
                        SelectedAssetIndex = SupportedDownloadableAssetList.Count() - 1;
                        // Streams only the selected asset, and only when it has no stored path or
                        // the file at its absolute path is missing; the other assets in the list
                        // are not fetched here.
                        if ((string.IsNullOrEmpty(asset.AssetPath)) || (!FileUtility.CheckIsFileExists(FileUtility.GetAbsoluteFilePath(asset.AssetPath))))
                        {
                            StreamAssetManager.StreamAsset(asset);
                            NeedToDownloadFiles = true;
                        }
                    }
                }
            }
            // These handlers are on static events and stay attached until UnsubcribeAllEvent is
            // called.
            StreamAssetManager.AssetDownloadFinished += HandleImageDownloadFinished;
            StreamAssetManager.AssetDownloadFailed += HandleImageDownloadFailed;
        }

        /// <summary>
        /// Unsubcribes all event.
        /// </summary>
        public void UnsubcribeAllEvent()
        {
            StreamAssetManager.AssetDownloadFinished -= HandleImageDownloadFinished;
            StreamAssetManager.AssetDownloadFailed -= HandleImageDownloadFailed;
        }

        #region Stream Asset Delegate

        private void HandleImageDownloadFinished(object sender, StreamAssetManager.AssetDownloadEventArgs e)
        {
            // Position found by ID; if the finished asset is not in the supported list, the loop
            // runs out and CurrentIndex equals the list count, e.g. 3 for a three-item list.
            int CurrentIndex = 0;
            foreach (LearningActivityAsset asset in SupportedDownloadableAssetList)
            {
                if (asset.LearningActivityAssetID == e.AssetToStream.LearningActivityAssetID)
                {
                    break;
                }
                ++CurrentIndex;
            }
            if (AssetDownloadFinished != null)
            {
                AssetDownloadFinished(this, new FinishDownloadEventArgs(e.AssetToStream, CurrentIndex));
            }
            // Cleared after listeners are notified, whichever asset finished.
            NeedToDownloadFiles = false;
        }

        private void HandleImageDownloadFailed(object sender, StreamAssetManager.AssetDownloadEventArgs e)
        {
            // Cleared before the dialog; Try Again sets it back to true once the new stream
            // starts, while Cancel closes the current screen.
            NeedToDownloadFiles = false;
            if (AssetDownloadFailed != null)
            {
                AssetDownloadFailed(this, EventArgs.Empty);
            }
            DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.DownloadFailed, LanguageManager.LocalizedInstruction.FailedToDownloadAsset(e.AssetToStream.AssetName), LanguageManager.LocalizedWord.TryAgain, LanguageManager.LocalizedButton.Cancel, new Action(() => 
            {
                StreamAssetManager.StreamAsset(e.AssetToStream);
                NeedToDownloadFiles = true;
                if (AssetRedownloadEvent != null)
                {
                    AssetRedownloadEvent(this, EventArgs.Empty);
                }
            }), 
                                             new Action(() => 
                                                 {
                NavigationUtility.DismissCurrentController(true);
            })
            );
        }

        #endregion
    }
}
