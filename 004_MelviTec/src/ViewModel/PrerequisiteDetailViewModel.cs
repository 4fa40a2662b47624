/*
 * Gathers, for one target learning activity and one user, the prerequisite data shown on a
 * prerequisite card. The constructor loads the completion-based prerequisites and the time-based
 * rules and splits each by the all-or-one flag. It then follows the rule IDs to their time-based
 * prerequisite entries and merges every prerequisite activity ID into one list, which it uses to
 * load the activities. ReloadProgress loads the user's progress for that merged list and can be
 * called again to refresh it. Two formatting methods turn minute and second counts into localized
 * hour-and-minute text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelviTec.BusinessModel;
using MelviTec.InterfaceModel;

namespace MelviTec.ViewModel
{
	public class PrerequisiteDetailViewModel
	{
		//CARD: Prerequisite
		public enum PrerequisiteType
		{
			CompleteAllCompletionBase,
			CompleteOneCompletionBase,
			CompleteAllTimeBased,
			CompleteOneTimeBased
		}

		/// <summary>
		/// Card colours in hex form; the white value carries a leading alpha byte, giving
		/// #AARRGGBB.
		/// </summary>
		private const String c_PrerequisiteCardBackground = "#5A5A5A";
		private const String c_WhiteColor = "#FFFFFFFF";

		//Target LearningActivity
		public String Title { get; private set; }
		public Int32 UserID { get; private set; }
		public LearningActivity TargetLearningActivity { get; private set; }

		//LearningActivityPrerequisite
		public List<LearningActivityPrerequisite> LearningActivityPrerequisiteList { get; private set; }
		/// <summary>
		/// One prerequisite activity ID per completion-based prerequisite row, in the order the
		/// query returned them.
		/// </summary>
		public List<Int32> LearningActivityIDPrerequisiteList { get; private set; }
		public List<ActivitySectionAndListData.ActivityData> ActivityDataPrerequisiteList { get; private set; }

		public List<ActivityPartDetailListData.ActivityDetailProgress> ActivityDetailProgressList { get; private set; }

		//LearningActivityPrerequisite - BaseOnCompletion
		public List<LearningActivityPrerequisite> LearningActivityPrerequisiteCompleteAllList { get; private set; }
		public List<LearningActivityPrerequisite> LearningActivityPrerequisiteCompleteOneList { get; private set; }

		//LearningActivityPrerequisite TimeBased
		//ALL
		public List<LearningActivityTimeBasedPrerequisiteRule> LearningActivityPrerequisiteTimeBasedRuleList { get; private set; }
		/// <summary>
		/// Rule IDs used as the key to load the time-based prerequisite entries below.
		/// </summary>
		public List<Int32> LearningActivityPrerequisiteTimeBasedRuleIDList { get; private set; }

		public List<LearningActivityTimeBasedPrerequisiteRule> LearningActivityPrerequisiteRuleSpentTimeCompleteAllList { get; private set; }
		public List<Int32> LearningActivityPrerequisiteRuleIDSpentTimeCompleteAllList { get; private set; }

		//ONE
		public List<LearningActivityTimeBasedPrerequisiteRule> LearningActivityPrerequisiteRuleSpentTimeCompleteOneList { get; private set; }
		public List<Int32> LearningActivityPrerequisiteRuleIDSpentTimeCompleteOneList { get; private set; }

		/// <summary>
		/// Entries for every rule, both modes together; the two lists that follow split them by the
		/// mode of their rule.
		/// </summary>
		public List<LearningActivityTimeBasedPrerequisite> LearningActivityPrerequisiteTimeBasedList { get; private set; }

		//ALL
		public List<LearningActivityTimeBasedPrerequisite> LearningActivityPrerequisiteSpentTimeCompleteAllList { get; private set; }
		public List<Int32> LearningActivityIDPrerequisiteSpentTimeCompleteAllList { get; private set; }

		//One
		public List<LearningActivityTimeBasedPrerequisite> LearningActivityPrerequisiteSpentTimeCompleteOneList { get; private set; }
		public List<Int32> LearningActivityIDPrerequisiteSpentTimeCompleteOneList { get; private set; }

		//Target LearningActivity Prerequisite

		public List<Int32> LearningActivityIDInPrerequisiteList { get; private set; }
		/// <summary>
		/// Activities loaded for the merged ID list; ReloadProgress passes this list to the
		/// progress lookup.
		/// </summary>
		public List<LearningActivity> LearningActivityInPrerequisiteList { get; private set; }
		public List<UserLearningActivity> UserLearningActivityInPrerequisiteList { get; private set; }


		//Prerequisite Card
		public String PrerequisiteCardTitle { get { return LanguageManager.LocalizedWord.Prerequisite; } }
		public String PrerequisiteCardBackground { get; private set; }
		public String WhiteColor { get; private set; }

		public PrerequisiteDetailViewModel(LearningActivity aTargetLearningActivity, Int32 aUserID)
		{
			//TargetLearningActivity
			TargetLearningActivity = aTargetLearningActivity;

			//UserID
			UserID = aUserID;

			//LearningActivityPrerequisite
			LearningActivityPrerequisiteList = LearningActivityPrerequisite.GetLearningActivityPrerequisitesByTargetLearningActivityID(TargetLearningActivity.LearningActivityID);
			// Rows with a true flag go to the CompleteAll list and rows with a false flag go to
			// the CompleteOne list.
			LearningActivityIDPrerequisiteList = LearningActivityPrerequisiteList.Select(x => x.PrerequisiteLearningActivityID).ToList();
			LearningActivityPrerequisiteCompleteAllList = LearningActivityPrerequisiteList.Where(x => x.WaitOnAllPrerequisites == true).ToList();
			LearningActivityPrerequisiteCompleteOneList = LearningActivityPrerequisiteList.Where(x => x.WaitOnAllPrerequisites == false).ToList();

			//LearningActivityTimeBasedPrerequisiteRule
			LearningActivityPrerequisiteTimeBasedRuleList = LearningActivityTimeBasedPrerequisiteRule.GetLearningActivityTimeBasedPrerequisiteRulesByTargetLearningActivityID(TargetLearningActivity.LearningActivityID);
			LearningActivityPrerequisiteTimeBasedRuleIDList = LearningActivityPrerequisiteTimeBasedRuleList.Select(x => x.LearningActivityTimeBasedPrerequisiteRuleID).ToList();
			LearningActivityPrerequisiteRuleSpentTimeCompleteAllList = LearningActivityPrerequisiteTimeBasedRuleList.Where(x => x.WaitOnAllPrerequisites == true).ToList();
			LearningActivityPrerequisiteRuleIDSpentTimeCompleteAllList = LearningActivityPrerequisiteRuleSpentTimeCompleteAllList.Select(x => x.LearningActivityTimeBasedPrerequisiteRuleID).ToList();
			LearningActivityPrerequisiteRuleSpentTimeCompleteOneList = LearningActivityPrerequisiteTimeBasedRuleList.Where(x => x.WaitOnAllPrerequisites == false).ToList();
			LearningActivityPrerequisiteRuleIDSpentTimeCompleteOneList = LearningActivityPrerequisiteRuleSpentTimeCompleteOneList.Select(x => x.LearningActivityTimeBasedPrerequisiteRuleID).ToList();

			//LearningActivityTimeBasedPrerequisite
			LearningActivityPrerequisiteTimeBasedList = LearningActivityTimeBasedPrerequisite.GetLearningActivityTimeBasedPrerequisitesByLearningActivityTimeBasedPrerequisiteRuleIDList(LearningActivityPrerequisiteTimeBasedRuleIDList);
			// An entry takes the mode of the rule it belongs to, found by checking its rule ID
			// against the rule-ID lists split above.
			LearningActivityPrerequisiteSpentTimeCompleteAllList = LearningActivityPrerequisiteTimeBasedList.Where(x => LearningActivityPrerequisiteRuleIDSpentTimeCompleteAllList.Contains(x.LearningActivityTimeBasedPrerequisiteRuleID)).ToList();
			LearningActivityIDPrerequisiteSpentTimeCompleteAllList = LearningActivityPrerequisiteSpentTimeCompleteAllList.Select(x => x.LearningActivityID).ToList();
			LearningActivityPrerequisiteSpentTimeCompleteOneList = LearningActivityPrerequisiteTimeBasedList.Where(x => LearningActivityPrerequisiteRuleIDSpentTimeCompleteOneList.Contains(x.LearningActivityTimeBasedPrerequisiteRuleID)).ToList();
			LearningActivityIDPrerequisiteSpentTimeCompleteOneList = LearningActivityPrerequisiteSpentTimeCompleteOneList.Select(x => x.LearningActivityID).ToList();

			// The title comes from the target's PrerequisiteName, not from its own name.
			Title = TargetLearningActivity.PrerequisiteName;

			// The merged list keeps duplicates and order: completion-based IDs first, then
			// time-based all, then time-based one. For example, prerequisites [3,5] with a
			// time-based-all entry for 5 give [3,5,5].
			LearningActivityIDInPrerequisiteList = new List<Int32>();
			LearningActivityIDInPrerequisiteList.AddRange(LearningActivityIDPrerequisiteList);
			LearningActivityIDInPrerequisiteList.AddRange(LearningActivityIDPrerequisiteSpentTimeCompleteAllList);
			LearningActivityIDInPrerequisiteList.AddRange(LearningActivityIDPrerequisiteSpentTimeCompleteOneList);

			// This must run before ReloadProgress, which reads LearningActivityInPrerequisiteList;
			// otherwise the progress lookup would get a null list.
			LearningActivityInPrerequisiteList = LearningActivity.GetLearningActivitysByLearningActivityIDList(LearningActivityIDInPrerequisiteList);
			ReloadProgress();
			PrerequisiteCardBackground = c_PrerequisiteCardBackground;
			WhiteColor = c_WhiteColor;
		}

		/// <summary>
		/// Only the three per-user lists are reassigned here; the prerequisite IDs and activities
		/// stay as the constructor loaded them.
		/// </summary>
		public void ReloadProgress()
		{
			UserLearningActivityInPrerequisiteList = UserLearningActivity.GetUserLearningActivitysByLearningActivityIDListAndUserID(LearningActivityIDInPrerequisiteList, UserID);

			ActivityDataPrerequisiteList = ActivitySectionAndListData.GetActivityDataByLearningActivityIDList(LearningActivityIDInPrerequisiteList, UserID);

			ActivityDetailProgressList = ActivityPartDetailListData.GetActivityDetailProgressList(LearningActivityInPrerequisiteList, UserID);
		}

		/// <summary>
		/// Takes minutes. For 125 the hours are 2 and the minute component is 5, giving "2h 5m";
		/// 120 gives "2h"; 45 gives "45m"; 0 gives an empty value. Each result is passed to
		/// RequiredTime.
		/// </summary>
		public String RequirementTimeText(Int32 aTotalEngagementTimeRequiredInMinutes)
		{
			var _result = "";

			// TotalHours is cast to Int32, which truncates, so any value under 60 minutes, and any
			// negative value, takes the minutes-only branch. Because TotalHours is used rather
			// than the Hours component, 1500 minutes yields "25h" rather than "1h".
			if ((Int32)TimeSpan.FromMinutes(aTotalEngagementTimeRequiredInMinutes).TotalHours > 0)
			{
				var _hourText = (Int32)TimeSpan.FromMinutes(aTotalEngagementTimeRequiredInMinutes).TotalHours > 0 ? $"{(Int32)TimeSpan.FromMinutes(aTotalEngagementTimeRequiredInMinutes).TotalHours}h" : "";
				var _minText = TimeSpan.FromMinutes(aTotalEngagementTimeRequiredInMinutes).Minutes > 0 ? $"{TimeSpan.FromMinutes(aTotalEngagementTimeRequiredInMinutes).Minutes}m" : "";

				_result = _hourText;

				// The minutes part is appended after a space only when it is non-empty, so whole
				// hours print without a minutes part.
				if (!String.IsNullOrEmpty(_minText))
				{
					if (!String.IsNullOrEmpty(_result))
						_result = $"{_result} {_minText}";
					else
						_result = _minText;
				}
			}
			else
			{
				// A negative input has a negative minute component, so it yields an empty value
				// here.
				var _min = TimeSpan.FromMinutes(aTotalEngagementTimeRequiredInMinutes).Minutes > 0 ? $"{TimeSpan.FromMinutes(aTotalEngagementTimeRequiredInMinutes).Minutes}m" : "";

				_result = _min;
			}

			return LanguageManager.LocalizedWord.RequiredTime(_result);
		}

		/// <summary>
		/// Works in seconds on the remaining time. Required 5400 and spent 2400 leave 3000, which
		/// is 50 minutes, giving "50m"; a remainder of zero or less gives Done.
		/// </summary>
		public String ProgressTimeRemainingText(Int32 aTotalTimeSpendInSeconds, Int32 aTotalEngagementTimeRequiredInSeconds)
		{
			var _rem = aTotalEngagementTimeRequiredInSeconds - aTotalTimeSpendInSeconds;
			var _result = "";

			if (_rem > 0)
			{
				// The seconds part is dropped, so a remainder under 60 seconds, such as 30, gives
				// an empty value that is still passed to ItemCountRemaining.
				if ((Int32)TimeSpan.FromSeconds(_rem).TotalHours > 0)
				{
					var _hourText = (Int32)TimeSpan.FromSeconds(_rem).TotalHours > 0 ? $"{(Int32)TimeSpan.FromSeconds(_rem).TotalHours}h" : "";
					var _minText = TimeSpan.FromSeconds(_rem).Minutes > 0 ? $"{TimeSpan.FromSeconds(_rem).Minutes}m" : "";

					// Unlike RequirementTimeText, the two parts are always joined with a space,
					// even when the minutes part is empty.
					_result = $"{_hourText} {_minText}";
				}
				else
				{
					var _min = TimeSpan.FromSeconds(_rem).Minutes > 0 ? $"{TimeSpan.FromSeconds(_rem).Minutes}m" : "";

					_result = _min;

				}

				_result = LanguageManager.LocalizedWord.ItemCountRemaining(_result);
			}
			else
			{
				_result = LanguageManager.LocalizedWord.Done;
			}

			return _result;
		}
	}
}
