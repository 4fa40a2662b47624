/*
 * Builds the rows shown for one learning activity of one user. At activity level it shows a
 * learning-material row plus one row per module. When a module is given, it shows that module's
 * learning-material row plus one row per section. The constructor stores the user activity and the
 * optional module. ConstructViewModel then loads the activity, the user, the assets and the view
 * history, and fills CourseModulesList with ModulePartDetail rows, each with a status icon, a
 * finished fraction and a center color. Each row keeps a reference back to this view model, so its
 * button handler can mark progress as started, save it, flag it for sync and navigate. The delete
 * methods use the size computed in the constructor to confirm, remove local files and close the
 * screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelviTec.BusinessModel;

namespace MelviTec.ViewModel
{
    public class ModuleListViewModel
    {
        private const string c_BackgroundColor = "#E6E6E6";
        /// <summary>
        /// The center color of a row's progress view is dark grey by default and switches to this
        /// green once the row reaches Icon_Finish.
        /// </summary>
        private const string c_islandGreenColor = "#5DA909";
        private const string c_islandDarkGreyColor = "#616161";

        /// <summary>
        /// Not passed in: ConstructViewModel loads it from SelectedUserActivity.LearningActivityID,
        /// so it is null until that method has run.
        /// </summary>
        public LearningActivity SelectedActivity { get; private set; }
        public UserLearningActivity SelectedUserActivity { get; private set; }
        /// <summary>
        /// Null means the activity-level listing, and non-null means the listing inside this
        /// module. Every branch in ConstructViewModel and the learning-material row's button
        /// behavior depend on this.
        /// </summary>
        public LearningActivityModule SelectedActivityModule { get; private set; }
        public UserLearningActivityModule SelectedUserActivityModule { get; private set; }
        public User CurrentUser { get; private set; }

        /// <summary>
        /// Both module lists are filled only at activity level, when SelectedActivityModule is
        /// null. Inside a module they stay unset.
        /// </summary>
        public List<LearningActivityModule> ActivityModuleList { get; private set; }
        public List<UserLearningActivityModule> UserActivityModuleList { get; private set; }

        /// <summary>
        /// Both section lists are filled only inside a module, when SelectedActivityModule is set.
        /// </summary>
        public List<LearningActivityModuleSection> ActivityModuleSectionList { get; private set; }
        public List<UserLearningActivityModuleSection> UserActivityModuleSectionList { get; private set; }

        /// <summary>
        /// Only the assets that sit directly at the current level, not under a deeper module or
        /// section. Its count drives the learning-material row.
        /// </summary>
        public List<LearningActivityAsset> LearningActivityAssetList { get; private set; }
        /// <summary>
        /// Narrowed to the histories whose asset ID is in LearningActivityAssetList, so finished
        /// counts cover only this level's assets.
        /// </summary>
        public List<LearningActivityAssetViewHistory> LearningActivityAssetViewHistoryList { get; private set; }

        public string BackgroundColor { get; private set; }

        /// <summary>
        /// Recreated as a new list on every ConstructViewModel call, so a reload replaces the rows
        /// rather than appending to them.
        /// </summary>
        public List<ModulePartDetail> CourseModulesList { get; private set; }

        /// <summary>
        /// Set only in the constructor, so ReloadViewModel does not refresh it.
        /// </summary>
        public double ActivityDownloadedSizeInMB { get; private set; }

        /// <summary>
        /// Start is used while the record is not started, Continue once it is started, and Finish
        /// once it is completed. For learning-material rows, Finish is also used when every asset
        /// has a finished history.
        /// </summary>
        public enum PartActionButtonImageType
        {
            Icon_Start,
            Icon_Continue,
            Icon_Finish,
        }

        public enum PartType
        {
            LearningMaterial,
            Module,
            ModuleSection,
        }

        /// <summary>
        /// One row of the list. Which model references are set depends on the row kind. An
        /// activity-level learning-material row has none. A module-level learning-material row and
        /// a Module row have the module and the user module. A ModuleSection row has all four.
        /// </summary>
        public class ModulePartDetail
        {
            public ModuleListViewModel ParentViewModel { get; set; }
            public string PartName { get; set; }
            public PartActionButtonImageType PartStatus { get; set; }
            /// <summary>
            /// A fraction from 0 to 1, not a percentage. For example, 3 finished assets out of 4
            /// gives 0.75.
            /// </summary>
            public float PercentageFinishAsset { get; set; } 
            public string PartProgressViewCenterIslandImageViewColor { get; set; } // use hex color
            public PartType PartType { get; set; }
            /// <summary>
            /// True only for Module rows whose module has at least one section. Section rows set it
            /// to false.
            /// </summary>
            public bool HasSection { get; set; }

            public LearningActivityModule LearningActivityModule { get; set; }
            public LearningActivityModuleSection LearningActivityModuleSection { get; set; }
            public UserLearningActivityModule UserLearningActivityModule { get; set; }
            public UserLearningActivityModuleSection UserLearningActivityModuleSection { get; set; }

            /// <summary>
            /// Branches are tried in order. A module with sections opens a nested module list. A
            /// row with no module opens the activity's documents. A module without a section
            /// reference opens that module's documents. A section row opens that section's
            /// documents. Before navigating, the first click marks the matching progress record as
            /// started.
            /// </summary>
            public void HandleActionButton1Clicked()
            {
                // Must come first: a Module row with sections also has a module and no section, so
                // without this check it would fall into the third branch and open documents
                // instead of the section list.
                if (PartType == PartType.Module && HasSection)
                {
                    if (!UserLearningActivityModule.IsStarted)
                    {
                        // Update start date to server
                        UserLearningActivityModule.IsStarted = true;
                        // Start time is recorded in UTC, and DoSync is set before Save so the
                        // saved record carries the sync flag when the sync check runs on its ID.
                        UserLearningActivityModule.StartTime = DateTime.UtcNow;
                        UserLearningActivityModule.DoSync = true;
                        UserLearningActivityModule.Save();
                        ThreadSafeSyncMarker.UserActivityModule.CheckRequireSync(UserLearningActivityModule.UserLearningActivityModuleID);
                    }
                    // Opens another module list for this module, which builds a module-level view
                    // model that lists its sections.
                    NavigationUtility.NavigateToModuleListView(ParentViewModel.SelectedUserActivity, LearningActivityModule, false);
                }
                else if (LearningActivityModule == null)
                {
                    // Only the activity-level learning-material row has a null module. Its start
                    // time lives on the user activity, is set once, and is saved without a DoSync
                    // flag or sync check.
                    if (!ParentViewModel.SelectedUserActivity.LearningStartTime.HasValue)
                    {
                        ParentViewModel.SelectedUserActivity.LearningStartTime = DateTime.UtcNow;
                        ParentViewModel.SelectedUserActivity.Save();
                    }
                    NavigationUtility.NavigateToActivityDocumentListScreen(ParentViewModel.SelectedActivity, ParentViewModel.CurrentUser, ActivityDocumentListViewModel.ContentType.LearningContent, true, false);
                }
                else if (LearningActivityModule != null && LearningActivityModuleSection == null)
                {
                    // Reached by Module rows without sections and by module-level
                    // learning-material rows. Both carry a user module, because Module rows are
                    // only created when one exists.
                    if (!UserLearningActivityModule.IsStarted)
                    {
                        // Update start date to server
                        UserLearningActivityModule.IsStarted = true;
                        UserLearningActivityModule.StartTime = DateTime.UtcNow;
                        UserLearningActivityModule.DoSync = true;
                        UserLearningActivityModule.Save();
                        ThreadSafeSyncMarker.UserActivityModule.CheckRequireSync(UserLearningActivityModule.UserLearningActivityModuleID);
                    }
                    // The null section ID asks for the documents of the module as a whole.
                    NavigationUtility.NavigateToActivityDocumentListScreen(ParentViewModel.SelectedActivity, ParentViewModel.CurrentUser, LearningActivityModule.LearningActivityModuleID, null, ActivityDocumentListViewModel.ContentType.LearningContent, true, false);
                }
                else if (LearningActivityModule != null && LearningActivityModuleSection != null)
                {
                    // Section rows track their start on the user's section record, not on the
                    // module record, and flag that record for sync.
                    if (!UserLearningActivityModuleSection.IsStarted)
                    {
                        // Update start date to server
                        UserLearningActivityModuleSection.IsStarted = true;
                        UserLearningActivityModuleSection.StartTime = DateTime.UtcNow;
                        UserLearningActivityModuleSection.DoSync = true;
                        UserLearningActivityModuleSection.Save();
                        ThreadSafeSyncMarker.UserActivityModuleSection.CheckRequireSync(UserLearningActivityModuleSection.UserLearningActivityModuleSectionID);
                    }
                    NavigationUtility.NavigateToActivityDocumentListScreen(ParentViewModel.SelectedActivity, ParentViewModel.CurrentUser, LearningActivityModule.LearningActivityModuleID, LearningActivityModuleSection.LearningActivityModuleSectionID, ActivityDocumentListViewModel.ContentType.LearningContent, true, false);
                }
            }
        }

        /// <summary>
        /// Pass null as aLearningActivityModule for the activity-level listing. ConstructViewModel
        /// must run before the size calculation because it is what loads SelectedActivity.
        /// </summary>
        public ModuleListViewModel(UserLearningActivity aUserActivity, LearningActivityModule aLearningActivityModule)
        {
            SelectedUserActivity = aUserActivity;
            SelectedActivityModule = aLearningActivityModule;

            ConstructViewModel();

            BackgroundColor = c_BackgroundColor;

            // A downloaded activity whose streamable assets are not downloaded uses the streaming
            // size figure, which is not divided further here.
            if (SelectedActivity.IsDownloaded && !SelectedActivity.IsStreamableAssetsDownloaded)
            {
                ActivityDownloadedSizeInMB = SelectedActivity.CalculateStreamingDownloadSizeWithExam(null);
            }
            else
            {
                // The local size is divided by 1024² = 1,048,576 to get MB, so 5,242,880 becomes
                // 5.0.
                ActivityDownloadedSizeInMB = SelectedActivity.CalculateDownloadedLocalAssetSize(true) / Math.Pow(1024, 2);
            }

        }

        /// <summary>
        /// Loads every input fresh and rebuilds all rows. It is used by the constructor and by
        /// ReloadViewModel.
        /// </summary>
        void ConstructViewModel()
        {
            SelectedActivity = LearningActivity.GetLearningActivityByLearningActivityID(SelectedUserActivity.LearningActivityID);
            CurrentUser = User.GetUserByUserID(SelectedUserActivity.UserID);

            var allLearningActivityAssetList = LearningActivityAsset.GetLearningActivityAssetsByLearningActivityID(SelectedActivity.LearningActivityID);
            var allLearningActivityAssetViewHistoryList = LearningActivityAssetViewHistory.GetLearningActivityAssetViewHistorysByUserLearningActivityID(SelectedUserActivity.UserLearningActivityID);
            // Holds the asset IDs of the current level, so the view history can be filtered with
            // constant-time lookups.
            HashSet<int> _activityAssetIDSet = null;

            if (SelectedActivityModule != null)
            {
                // Inside a module, only the assets tied to this module and to no section belong to
                // the learning-material row.
                LearningActivityAssetList = allLearningActivityAssetList.Where((x) => (x.LearningActivityModuleSectionID == null && x.LearningActivityModuleID == SelectedActivityModule.LearningActivityModuleID)).ToList();
                _activityAssetIDSet = new HashSet<int>(LearningActivityAssetList.Select((x) => x.LearningActivityAssetID));
                
                // Inside a module, the user's module record is dereferenced below without a null
                // check, so it must exist.
                SelectedUserActivityModule = UserLearningActivityModule.GetFirstUserLearningActivityModuleByLearningModuleIDAndUserLearningActivityID(SelectedActivityModule.LearningActivityModuleID, SelectedUserActivity.UserLearningActivityID);

                var moduleSectionList = LearningActivityModuleSection.GetLearningActivityModuleSectionsByLearningActivityModuleID(SelectedActivityModule.LearningActivityModuleID);
                // Sections are ordered by Sequence, which sets the order of the section rows.
                ActivityModuleSectionList = moduleSectionList.OrderBy((x) => x.Sequence).ToList();
                UserActivityModuleSectionList = UserLearningActivityModuleSection.GetUserLearningActivityModuleSectionsByUserLearningActivityModuleID(SelectedUserActivityModule.UserLearningActivityModuleID);

            }
            else
            {
                // At activity level, only assets outside every module and section that are marked
                // IsInPhase1 belong to the learning-material row.
                LearningActivityAssetList = allLearningActivityAssetList.Where((x) => (x.LearningActivityModuleSectionID == null && x.LearningActivityModuleID == null && x.IsInPhase1)).ToList();
                _activityAssetIDSet = new HashSet<int>(LearningActivityAssetList.Select((x) => x.LearningActivityAssetID));

                var moduleList = LearningActivityModule.GetLearningActivityModulesByLearningActivityID(SelectedActivity.LearningActivityID);
                // Modules are ordered by Sequence, which sets the order of the module rows.
                ActivityModuleList = moduleList.OrderBy((x) => x.Sequence).ToList();
                UserActivityModuleList = UserLearningActivityModule.GetUserLearningActivityModulesByUserLearningActivityID(SelectedUserActivity.UserLearningActivityID);
            }

            LearningActivityAssetViewHistoryList = allLearningActivityAssetViewHistoryList.Where((x) => _activityAssetIDSet.Contains(x.LearningActivityAssetID)).ToList();

            CourseModulesList = new List<ModulePartDetail>();

            #region Parts: Adding Learning Material

            // The row is added only when this level has at least one asset, which also keeps the
            // divisions below from dividing by zero.
            if (LearningActivityAssetList.Count > 0)
            {
                ModulePartDetail learningMaterialPart = new ModulePartDetail();
                learningMaterialPart.ParentViewModel = this;
                learningMaterialPart.PartName = "Learning Material";
                
                learningMaterialPart.PartType = PartType.LearningMaterial;
                learningMaterialPart.PartProgressViewCenterIslandImageViewColor = c_islandDarkGreyColor;

                // Counts finished histories among this level's assets. This is the numerator of
                // the finished fraction.
                var doneLearningAssetCount = LearningActivityAssetViewHistoryList.Where((x) => x.HasFinished).Count();


                var allLearningAssetCount = LearningActivityAssetList.Count;

                if (SelectedActivityModule != null)
                {
                    learningMaterialPart.LearningActivityModule = SelectedActivityModule;
                    learningMaterialPart.UserLearningActivityModule = SelectedUserActivityModule;

                    // Finish when the user module is completed or every asset is done. For
                    // example, 4 of 4 gives Finish with 1.0. If the module is started and 2 of 4
                    // are done, the row shows Continue with 0.5. A completed module with 2 of 4
                    // done still shows Finish, but with 0.5.
                    if (SelectedUserActivityModule.IsCompleted || doneLearningAssetCount == allLearningAssetCount)
                    {
                        learningMaterialPart.PartStatus = PartActionButtonImageType.Icon_Finish;
                        learningMaterialPart.PercentageFinishAsset = (float)(doneLearningAssetCount) / (float)allLearningAssetCount;
                        learningMaterialPart.PartProgressViewCenterIslandImageViewColor = c_islandGreenColor;
                    }
                    else if (SelectedUserActivityModule.IsStarted)
                    {
                        learningMaterialPart.PartStatus = PartActionButtonImageType.Icon_Continue;
                        learningMaterialPart.PercentageFinishAsset = (float)(doneLearningAssetCount) / (float)allLearningAssetCount;
                    }
                    else
                    {
                        // A not-started row shows 0 even if some assets already have finished
                        // histories.
                        learningMaterialPart.PartStatus = PartActionButtonImageType.Icon_Start;
                        learningMaterialPart.PercentageFinishAsset = 0;
                    }
                }
                else
                {
                    // At activity level, completion and start come from the user activity's
                    // learning times rather than from a module record.
                    if (SelectedUserActivity.LearningCompletionTime.HasValue || doneLearningAssetCount == allLearningAssetCount)
                    {
                        learningMaterialPart.PartStatus = PartActionButtonImageType.Icon_Finish;
                        learningMaterialPart.PercentageFinishAsset = (float)(doneLearningAssetCount) / (float)allLearningAssetCount;
                        learningMaterialPart.PartProgressViewCenterIslandImageViewColor = c_islandGreenColor;
                    }
                    else if (SelectedUserActivity.LearningStartTime.HasValue)
                    {
                        learningMaterialPart.PartStatus = PartActionButtonImageType.Icon_Continue;
                        learningMaterialPart.PercentageFinishAsset = (float)(doneLearningAssetCount) / (float)allLearningAssetCount;
                    }
                    else
                    {
                        learningMaterialPart.PartStatus = PartActionButtonImageType.Icon_Start;
                        learningMaterialPart.PercentageFinishAsset = 0;
                    }
                }

                CourseModulesList.Add(learningMaterialPart);
            }

            #endregion

            if (SelectedActivityModule != null)
            {
                #region Part: Module Section
                // A section row is added only when the user has a matching section record.
                // Sections without one are left out of the list.
                foreach (var _section in ActivityModuleSectionList)
                {
                    ModulePartDetail modulePartDetail = new ModulePartDetail();
                    modulePartDetail.ParentViewModel = this;
                    modulePartDetail.PartName = _section.Title;

                    modulePartDetail.PartType = PartType.ModuleSection;
                    modulePartDetail.LearningActivityModule = SelectedActivityModule;                
                    modulePartDetail.UserLearningActivityModule = SelectedUserActivityModule;
                    modulePartDetail.LearningActivityModuleSection = _section;
                    // Takes the first record with this section ID. Any further records with the
                    // same ID are ignored.
                    modulePartDetail.UserLearningActivityModuleSection = UserActivityModuleSectionList.Where((x) => x.LearningActivityModuleSectionID == _section.LearningActivityModuleSectionID).FirstOrDefault();
                    if (modulePartDetail.UserLearningActivityModuleSection != null)
                    {
                        modulePartDetail.HasSection = false;
                        modulePartDetail.PartProgressViewCenterIslandImageViewColor = c_islandDarkGreyColor;

                        // Assets and histories are queried separately for each section, not taken
                        // from the lists loaded above.
                        var learningAssetList = LearningActivityAsset.GetLearningActivityAssetsByLearningActivityModuleSectionID(_section.LearningActivityModuleSectionID);
                        var learningAssetIDList = learningAssetList.Select((x) => x.LearningActivityAssetID).ToList();

                        var learningAssetViewHistoryList = LearningActivityAssetViewHistory.GetItemByUserLearningActivityIDAndLearningActivityAssetIDList(SelectedUserActivity.UserLearningActivityID, learningAssetIDList);
                        var doneLearningAssetCount = learningAssetViewHistoryList.Where((x) => x.HasFinished).Count();


                        // Section status follows only the record's flags. Unlike the
                        // learning-material row, finishing every asset does not by itself give
                        // Finish.
                        if (modulePartDetail.UserLearningActivityModuleSection.IsCompleted)
                        {
                            modulePartDetail.PartStatus = PartActionButtonImageType.Icon_Finish;
                            modulePartDetail.PartProgressViewCenterIslandImageViewColor = c_islandGreenColor;

                            modulePartDetail.PercentageFinishAsset = (float)(doneLearningAssetCount) / (float)learningAssetList.Count();
                        }
                        else if (modulePartDetail.UserLearningActivityModuleSection.IsStarted)
                        {
                            modulePartDetail.PartStatus = PartActionButtonImageType.Icon_Continue;
                            modulePartDetail.PercentageFinishAsset = (float)(doneLearningAssetCount) / (float)learningAssetList.Count;
                        }
                        else
                        {
                            modulePartDetail.PartStatus = PartActionButtonImageType.Icon_Start;
                            modulePartDetail.PercentageFinishAsset = 0;
                        }

                        CourseModulesList.Add(modulePartDetail);
                    }
                }



                #endregion
            }
            else
            {
                #region Part: Learning Module

                // Sections of the whole activity are loaded once, and their module IDs are
                // collected so each module's HasSection is a single set lookup.
                var moduleSectionOfActivity = LearningActivityModuleSection.GetLearningActivityModuleSectionsByLearningActivityID(SelectedActivity.LearningActivityID);
                var moduleIDForModuleSectionSet = new HashSet<int>(moduleSectionOfActivity.Select((x) => x.LearningActivityModuleID));

                // A module row is added only when the user has a record for that module. Modules
                // without one are skipped.
                foreach (var _module in ActivityModuleList)
                {
                    ModulePartDetail modulePartDetail = new ModulePartDetail();
                    modulePartDetail.ParentViewModel = this;
                    modulePartDetail.PartName = _module.Title;

                    modulePartDetail.PartType = PartType.Module;
                    modulePartDetail.LearningActivityModule = _module;
                    modulePartDetail.UserLearningActivityModule = UserActivityModuleList.Where((x) => x.LearningActivityModuleID == _module.LearningActivityModuleID).FirstOrDefault();

                    modulePartDetail.HasSection = moduleIDForModuleSectionSet.Contains(_module.LearningActivityModuleID);
                    modulePartDetail.PartProgressViewCenterIslandImageViewColor = c_islandDarkGreyColor;

                    if (modulePartDetail.UserLearningActivityModule != null)
                    {
                        // Completed takes precedence over started. Only these two states query
                        // assets and history to compute the fraction.
                        if (modulePartDetail.UserLearningActivityModule.IsStarted || modulePartDetail.UserLearningActivityModule.IsCompleted)
                        {
                            if (modulePartDetail.UserLearningActivityModule.IsCompleted)
                            {
                                modulePartDetail.PartStatus = PartActionButtonImageType.Icon_Finish;
                                modulePartDetail.PartProgressViewCenterIslandImageViewColor = c_islandGreenColor;
                            }
                            else
                            {
                                modulePartDetail.PartStatus = PartActionButtonImageType.Icon_Continue;
                            }

                            var learningAssetList = LearningActivityAsset.GetLearningActivityAssetsByLearningActivityModuleID(_module.LearningActivityModuleID);
                            var learningAssetIDList = learningAssetList.Select((x) => x.LearningActivityAssetID).ToList();

                            var learningAssetViewHistoryList = LearningActivityAssetViewHistory.GetItemByUserLearningActivityIDAndLearningActivityAssetIDList(SelectedUserActivity.UserLearningActivityID, learningAssetIDList);
                            var doneLearningAssetCount = learningAssetViewHistoryList.Where((x) => x.HasFinished).Count();

                            modulePartDetail.PercentageFinishAsset = (float)(doneLearningAssetCount) / (float)learningAssetList.Count;

                        }
                        else
                        {
                            // A not-started module gets Start and 0 without any asset or history
                            // queries.
                            modulePartDetail.PartStatus = PartActionButtonImageType.Icon_Start;
                            modulePartDetail.PercentageFinishAsset = 0;
                        }

                        CourseModulesList.Add(modulePartDetail);
                    }
                };

                #endregion
            }

        }

        /// <summary>
        /// Reloads the activity, the user and all progress, then rebuilds the rows. BackgroundColor
        /// and ActivityDownloadedSizeInMB are not recomputed.
        /// </summary>
        public void ReloadViewModel()
        {
            ConstructViewModel();
        }

        /// <summary>
        /// Size text rules: above 1024 MB it is shown in GB with one decimal, so 2048 gives "2.0".
        /// Below 1 it uses the fixed less-than-one-MB text. Below 10 it shows one decimal, so 5.42
        /// gives "5.4". Otherwise it shows a whole number, so 123.4 gives "123", and exactly 1024
        /// gives "1024".
        /// </summary>
        public void DeleteLocalAssetsConfirmation()
        { 
            string activitySizeStr = "";
            if (ActivityDownloadedSizeInMB > 1024)
            {
                activitySizeStr = LanguageManager.LocalizedWord.LearningActivitySizeInGB(string.Format("{0:0.0}", (ActivityDownloadedSizeInMB / 1024)));
            }
            else if (ActivityDownloadedSizeInMB < 1)
            {
                activitySizeStr = LanguageManager.LocalizedWord.LearningActivitySizeLessThanOneMB;
            }
            else if (ActivityDownloadedSizeInMB < 10)
            {
                activitySizeStr = LanguageManager.LocalizedWord.LearningActivitySizeInMB(string.Format("{0:0.0}", ActivityDownloadedSizeInMB));
            }
            else
            {
                activitySizeStr = LanguageManager.LocalizedWord.LearningActivitySizeInMB(string.Format("{0:0}", ActivityDownloadedSizeInMB));
            }

            // Literal "\n" sequences in the localized text become real line breaks, then the text
            // goes through string.Format with the argument 1. Only the destructive button deletes;
            // cancel does nothing.
            DialogUtility.ShowAlertDialogWithDestructiveButton(
                LanguageManager.LocalizedWord.DeleteConfirmation,
                string.Format(LanguageManager.LocalizedInstruction.DeleteCourse(activitySizeStr).Replace("\\n", "\n"), 1),
                LanguageManager.LocalizedWord.Delete,
                LanguageManager.LocalizedButton.Cancel,
                () =>
                {
                    DeleteLocalAssets();
                },
                () =>
                {
                    // Do nothing
                });

        }

        /// <summary>
        /// Deletes the activity's local files, clears the background download cache, closes the
        /// current screen, and then reports success using the activity's title.
        /// </summary>
        public void DeleteLocalAssets()
        {
            SelectedActivity.DeleteLocalAsset(true, false, true);

            // Clear all local background download cache
            Utility.ClearAllDownloadManagerCache();

            NavigationUtility.DismissCurrentController(true, null);

            DialogUtility.ShowAlertDialog(
                LanguageManager.LocalizedWord.DeleteSuccessful,
                LanguageManager.LocalizedInstruction.DeleteSuccessful(SelectedActivity.Title),
                LanguageManager.LocalizedButton.OK);
        }
    }
}
