using System;
using System.Collections.Generic;
using System.Linq;

using MelviTec.BusinessModel;

namespace MelviTec.ViewModel
{
  public class CourseAssetListViewModel
  {
    #region Member Data
    private List<ActivityAssetDisplay> m_modelAssetList;
    #endregion

    #region Additional Properties
    /// <summary>
    /// Gets the User Learning Activity object that is tied to this View Model object.
    /// </summary>
    public UserLearningActivity UserLearningActivity { get; private set; }

    /// <summary>
    /// Gets the Learning Activity object that is tied to this View Model object.
    /// </summary>
    public LearningActivity LearningActivity { get; private set; }

    /// <summary>
    /// This reads the stored flag directly and is not recomputed from the asset list.
    /// </summary>
    public bool IsLearningCompleted { get { return UserLearningActivity.IsLearningCompleted; } }
    public bool DoShowPostTestButton
    {
      get
      {
        // The button shows only while a post exam exists, all learning is done, and the exam has
        // not yet been completed.
        if (LearningActivity.PostExamID.HasValue && !UserLearningActivity.PostExamCompletionTime.HasValue && UserLearningActivity.LearningCompletionTime.HasValue)
          return true;
        return false;
      }
    }
    public List<ActivityAssetDisplay> ModelAssetList { get { return m_modelAssetList; } }
    #endregion

    #region Constructors
    /// <summary>
    /// The constructor of the course asset list view model.
    /// </summary>
    /// <param name="userID">The user whose learning activity is being displayed here.</param>
    /// <param name="learningActivityID">The learning activity being displayed here.</param>
    public CourseAssetListViewModel(int userID, int learningActivityID)
    {
      this.UserLearningActivity = UserLearningActivity.GetFirstUserLearningActivityByUserIDAndLearningActivityID(userID, learningActivityID);
      this.ConstructViewModel();
    }
    public CourseAssetListViewModel(UserLearningActivity aUserLearningActivity)
    {
      this.UserLearningActivity = aUserLearningActivity;
      this.ConstructViewModel();
    }

    /// <summary>
    /// The common routine in order to construct the View Model object, to be used by the constructors.
    /// </summary>
    private void ConstructViewModel()
    {
      this.LearningActivity = LearningActivity.GetLearningActivityByLearningActivityID(this.UserLearningActivity.LearningActivityID);

      List<LearningActivityAssetViewHistory> userAssetViewHistoryList = LearningActivityAssetViewHistory.GetLearningActivityAssetViewHistorysByUserLearningActivityID(this.UserLearningActivity.UserLearningActivityID);
      List<LearningActivityAsset> modelAssetList = LearningActivityAsset.GetLearningActivityAssetsByLearningActivityID(this.UserLearningActivity.LearningActivityID);
      // Display order follows Sequence rather than the order the store returns. Completion does
      // not depend on this order.
      modelAssetList = modelAssetList.OrderBy(x => x.Sequence).ToList();

      this.m_modelAssetList = new List<ActivityAssetDisplay>();
      foreach (LearningActivityAsset _asset in modelAssetList)
      {
        ActivityAssetDisplay aad = new ActivityAssetDisplay();
        aad.ActivityAsset = _asset;
        // Assets with no history row get null here, and IsSeen then reports false for them.
        aad.AssetViewHistory = (from x in userAssetViewHistoryList where x.LearningActivityAssetID == _asset.LearningActivityAssetID select x).FirstOrDefault();
        this.m_modelAssetList.Add(aad);
      }
    }

    /// <summary>
    /// This method marks the asset as seen and checks if all the contents are seen.
    /// </summary>
    public void MarkAssetAsSeen(Int32 learningActivityAssetID)
    {
      // If the ID is not in the list, FirstOrDefault returns null and the next line throws.
      // Callers must pass an asset that belongs to this activity.
      ActivityAssetDisplay aad = (from x in this.m_modelAssetList where x.ActivityAsset.LearningActivityAssetID == learningActivityAssetID select x).FirstOrDefault();

      LearningActivityAssetViewHistory lavh = aad.AssetViewHistory;

      // Create a new one if it's not existing.
      if (lavh == null)
      {
        lavh = new LearningActivityAssetViewHistory();

        lavh.LearningActivityAssetID = learningActivityAssetID;
        lavh.UserLearningActivityID = this.UserLearningActivity.UserLearningActivityID;
        aad.AssetViewHistory = lavh;
      }

      // Revisiting an already seen asset only refreshes its time and marks it for sync again. It
      // never creates a second history row.
      lavh.LastViewedTime = DateTime.UtcNow;
      lavh.DoSync = true;
      lavh.Save();

      // Now let us see if we need to mark this activity as complete.
      if (!this.UserLearningActivity.LearningCompletionTime.HasValue)
      {
        // The count runs after the view history above is saved and attached to the display, so the
        // asset just marked already counts as seen. Moving this count before that step would leave
        // one asset unseen and the module would never complete on its last view.
        int iNonViewedCount = (from x in this.m_modelAssetList where !x.IsSeen select x).Count();

        // If we have nothing left to view, we can say this module is complete.
        if (iNonViewedCount == 0)
          this.MarkModuleAsComplete();
      }
    }

    public void MarkModuleAsComplete()
    {
      this.UserLearningActivity.LearningCompletionTime = DateTime.UtcNow;
      this.UserLearningActivity.IsLearningCompleted = true;

      // If this course contains neither a post exam nor evaluation questions, this course will also be marked as complete.
      Int32 evalCount = EvaluationQuestion.GetLearningActivityEvaluationQuestionCount(this.UserLearningActivity.LearningActivityID);

      // Full completion needs both conditions: no post exam and zero evaluation questions. If
      // either exists, only learning completion is recorded and the activity stays open.
      if (!this.LearningActivity.PostExamID.HasValue && evalCount == 0)
      {
        this.UserLearningActivity.ActivityCompletionTime = DateTime.UtcNow;
        this.UserLearningActivity.IsActivityCompleted = true;
      }

      this.UserLearningActivity.DoSync = true;
      this.UserLearningActivity.Save();

      // This runs after the save, so the sync marker always refers to a record that has already
      // been persisted with DoSync set.
      ThreadSafeSyncMarker.UserActivity.SetRequireSync(this.UserLearningActivity.UserLearningActivityID);
    }

    public void StartPostTest()
    {
      // Only the first start time is kept. Later calls leave it unchanged and do not save.
      if(UserLearningActivity.PostExamStartTime == null) //Only set start time  for 1st time
      {
        UserLearningActivity.PostExamStartTime = DateTime.UtcNow;
        UserLearningActivity.Save();
      }
    }

    #endregion

    #region Activity Asset Display
    public class ActivityAssetDisplay
    {
      #region Constructor
      public LearningActivityAsset ActivityAsset { get; set; }
      public LearningActivityAssetViewHistory AssetViewHistory { get; set; }
      #endregion

      #region Additional Properties
      public DateTime? LastViewedTime { get { return this.AssetViewHistory?.LastViewedTime; } }
      public Boolean IsSeen { get { return this.LastViewedTime.HasValue; } }
      public Int32 Sequence { get { return this.ActivityAsset.Sequence; } }
      public String AssetName { get { return this.ActivityAsset.AssetName; } }
      public String AssetIsSeenMarkerText
      {
        get
        {
          if (this.IsSeen)
          {
            // Assets of type ID 3 read "Watched"; every other type reads "Viewed".
            if (this.ActivityAsset.LearningActivityAssetTypeID == (int)LearningActivityAsset.EnumiLearningActivityAssetType.Video)
              return "Watched";
            return "Viewed";
          }
          return "";
        }
      }
      public String AssetDurationText
      {
        get
        {
          if(this.ActivityAsset.Duration != null)
          {
            TimeSpan ts = TimeSpan.FromSeconds(this.ActivityAsset.Duration.Value);
            // Minutes are cast from TotalMinutes, so they can exceed 59 and hours are never shown;
            // 3725 seconds gives "62:05". Fractional seconds are dropped by the casts.
            return String.Format("{0:00}:{1:00}", (Int32)ts.TotalMinutes, ts.Seconds);
          }
          return "";
        }
      }
      #endregion
    }
    #endregion
  }
}
