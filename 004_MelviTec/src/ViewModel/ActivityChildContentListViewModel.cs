/*
 * Backs a screen that lists the child activities of one parent learning activity for one user. The
 * constructor loads the user, the child sections and the user's progress data. RefreshData reloads
 * the sections and progress data, then reapplies the last chosen filter. IsMultipartCompleted
 * reloads the sections and checks that every child is completed. AllChildActivityList holds the
 * loaded sections, and FilteredChildActivityList holds the subset the screen shows.
 */
using System.Collections.Generic;
using System.Linq;
using MelviTec.BusinessModel;
using MelviTec.Constant;
using MelviTec.InterfaceModel;

namespace MelviTec.ViewModel
{
	public class ActivityChildContentListViewModel
	{
		private const string c_evaluationBlueColor = "#0080FF";

		public string Title { get; private set; }

		public User CurrentUser { get; set; }

		public LearningActivity ParentLearningActivity { get; set; }

		public List<ActivitySectionAndListData> AllChildActivityList { get; private set; }

		public List<ActivitySectionAndListData> FilteredChildActivityList { get; private set; }

		public List<LearningActivityProgressData> ActivityProgressDataList { get; private set; }

		public string ButtonEvaluationColor { get; private set; }

		public string ButtonEvaluationTitle {
			get {
				return LanguageManager.LocalizedWord.Evaluation;
			}
		}

		public ActivitySectionAndListData.ActivityData ParentActivityData { get; private set; }

		public CourseCatalogFilterType SelectedFilter { get; private set; }

		public ActivityChildContentListViewModel(int aUserID, ActivitySectionAndListData.ActivityData aParentActivityData)
		{
			CurrentUser = User.GetUserByUserID(aUserID);
			ParentActivityData = aParentActivityData;
			ParentLearningActivity = ParentActivityData.LearningActivity;
			AllChildActivityList = ActivitySectionAndListData.GetActivityChildSections(aUserID, ParentLearningActivity.LearningActivityID);
			// Sections are loaded by the parent's LearningActivityID. The filtered list starts as
			// a separate list holding the same section objects, which matches what the AllCourse
			// filter produces.
			FilteredChildActivityList = AllChildActivityList.ToList();
			ButtonEvaluationColor = c_evaluationBlueColor;
			Title = ParentLearningActivity.Title;
			ActivityProgressDataList = LearningActivityProgressData.GetLearningActivityProgressData(aUserID);
		}

		/// <summary>
		/// Reloads the sections, resets the filtered list to all of them, and returns true only
		/// when each section's recalculated CompletedCourseCount equals its ActivityDataListCount.
		/// Sections counting 2 of 2 and 1 of 3 give false. No sections at all gives true, because
		/// the loop never runs.
		/// </summary>
		public bool IsMultipartCompleted()
		{
			AllChildActivityList = ActivitySectionAndListData.GetActivityChildSections(CurrentUser.UserID, ParentLearningActivity.LearningActivityID);
			FilteredChildActivityList = AllChildActivityList.ToList();
			bool multipartCompleted = true;
			foreach (var childItem in AllChildActivityList)
			{
				childItem.RecalculateCourseCount();
				if (childItem.CompletedCourseCount != childItem.ActivityDataListCount)
				{
					multipartCompleted = false;
				}
			}
			return multipartCompleted;
		}

		/// <summary>
		/// Marks the user's record for the parent activity as completed at the current UTC time,
		/// sets DoSync, and only then saves, so all three changes are written together.
		/// </summary>
		public void CompleteParentActivity()
		{
			UserLearningActivity userLearningActivity = UserLearningActivity.GetFirstUserLearningActivityByUserIDAndLearningActivityID(CurrentUser.UserID, ParentLearningActivity.LearningActivityID);
			userLearningActivity.ActivityCompletionTime = System.DateTime.UtcNow;
			userLearningActivity.IsActivityCompleted = true;
			userLearningActivity.DoSync = true;
			userLearningActivity.Save();
		}

		public void RefreshData()
		{
			AllChildActivityList = ActivitySectionAndListData.GetActivityChildSections(CurrentUser.UserID, ParentLearningActivity.LearningActivityID);
			// Reapplies the last chosen filter so the displayed list keeps that filter after the
			// reload.
			ApplyCourseListFilter(SelectedFilter);
			ActivityProgressDataList = LearningActivityProgressData.GetLearningActivityProgressData(CurrentUser.UserID);
		}

		public void HandleItemClicked(ActivitySectionAndListData.ActivityData aActivitySelected)
		{
			aActivitySelected.AccessActivity(CurrentUser, null, null);
		}

		/// <summary>
		/// AllCourse gives a new list of the same section objects. Any other filter clones each
		/// section, keeps only the matching activities in the clone's ActivityDataList, and drops
		/// sections left empty. For example, a section of three activities with one not started
		/// appears under NotStarted with just that activity. A filter value that matches none of
		/// the branches leaves the list empty.
		/// </summary>
		public void ApplyCourseListFilter(CourseCatalogFilterType aSelectedFilter)
		{
			SelectedFilter = aSelectedFilter;
			FilteredChildActivityList = AllChildActivityList;
			if (SelectedFilter == CourseCatalogFilterType.AllCourse)
			{
				FilteredChildActivityList = AllChildActivityList.ToList();
			}
			else
			{
				FilteredChildActivityList = new List<ActivitySectionAndListData>();
				foreach (var section in AllChildActivityList)
				{
					ActivitySectionAndListData resultItem = section.Clone();
					if (SelectedFilter == CourseCatalogFilterType.NotStarted)
					{
						resultItem.ActivityDataList = resultItem.ActivityDataList.Where(x => !x.IsActivityStarted).ToList();
						if (resultItem.ActivityDataList.Count > 0)
						{
							FilteredChildActivityList.Add(resultItem);
						}
					}
					else if (SelectedFilter == CourseCatalogFilterType.InProgress)
					{
						resultItem.ActivityDataList = resultItem.ActivityDataList.Where(x => x.IsActivityStarted && !x.IsActivityCompleted).ToList();
						if (resultItem.ActivityDataList.Count > 0)
						{
							FilteredChildActivityList.Add(resultItem);
						}
					}
					else if (SelectedFilter == CourseCatalogFilterType.Completed)
					{
						resultItem.ActivityDataList = resultItem.ActivityDataList.Where(x => x.IsActivityCompleted).ToList();
						if (resultItem.ActivityDataList.Count > 0)
						{
							FilteredChildActivityList.Add(resultItem);
						}
					}
				}
			}
		}
	}
}
