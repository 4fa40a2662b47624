/*
 * Feeds the list on the assessment detail screen, whose rows depend on which segment button is
 * selected. Count, GetItemViewType and GetView each read the selected segment's info type and
 * state again on every call, so all three agree only while the segment list and selected index
 * stay the same between calls. A detail tab gives one row per detail info row. A bookmark tab
 * gives one row per bookmarked question, or a single placeholder row in any other state. A topic
 * tab gives one row per exam category, one placeholder row when viewing is not permitted, and none
 * otherwise. Placeholder rows for both tabs share one layout and one view type.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using MelviTec.BusinessModel;
using MelviTec.ViewModel;

namespace MelviTec.DroidCore
{
    public class AssessmentDetailActivityListAdapter : BaseAdapter
    {
        ActivityAssessmentDetailView m_activityDetailList;
        ActivityAssessmentDetailViewModel m_viewModel;

        /// <summary>
        /// The view model is read once here, so if the activity later replaces its ViewModel this
        /// adapter keeps reading the old one.
        /// </summary>
        public AssessmentDetailActivityListAdapter(ActivityAssessmentDetailView activity)
        {
            m_activityDetailList = activity;
            m_viewModel = m_activityDetailList.ViewModel;
        }

        /// <summary>
        /// The holder classes are filled on every GetView call and not attached to the view, so
        /// they only group the looked-up child views for that call.
        /// </summary>
        public class CellDetailsHolder : Java.Lang.Object
        {
            public TextView detailTitleTV { get; set; }
            public TextView detailValueTV { get; set; }
        }

        public class CellBookmarkHolder : Java.Lang.Object
        {
            public TextView assessmentTitleTV { get; set; }
            public ImageView courseChevronRightIV { get; set; }
        }

        public class CellBookmarkEmptyHolder : Java.Lang.Object
        {
            public ImageView iconCellIV { get; set; }
            public TextView labelCellTV { get; set; }
        }

        public class CellTopicsHolder : Java.Lang.Object
        {
            public TextView course_title_tv { get; set; }
            public TextView course_count_tv { get; set; }
            public ProgressBar course_progressbartv { get; set; }
            public ImageView course_chevron_right_iv { get; set; }
        }

        /// <summary>
        /// The numeric values double as ListView view type ids. CellBookMarkEmpty also covers the
        /// restricted placeholder of both tabs, because those rows use the same layout.
        /// </summary>
        enum CellType
        {
            CellBookmark = 0,
            CellBookMarkEmpty = 1,
            CellDetails = 2,
            CellTopics = 3
        }

        public override int Count
        {
            get
            {
                // The selected index must be a valid position in the segment list, or this indexer
                // throws.
                var SelectedButtonSegment = m_viewModel.AssessmentExamInfoTypeButtonSegmentList[m_viewModel.AssessmentExamInfoTypeButtonSegmentSelectedIndex];
                var InfoType = SelectedButtonSegment.ButtonInfoType;
                var InfoState = SelectedButtonSegment.InfoState;

                if (InfoType == ActivityAssessmentDetailViewModel.AssessmentExamInfoType.detail)
                {
                    return m_viewModel.AssessmentExamDetailInfoRowList.Count;
                }
                else if (InfoType == ActivityAssessmentDetailViewModel.AssessmentExamInfoType.bookmark)
                {
                    // For bookmarks, every state other than Content yields one row: the "no
                    // bookmark" or "cannot be reviewed" placeholder.
                    if (InfoState == ActivityAssessmentDetailViewModel.AssessmentExamInfoState.Content)
                        return m_viewModel.BookmarkedUserQuestionList.Count;
                    else
                        return 1;
                }
                else if (InfoType == ActivityAssessmentDetailViewModel.AssessmentExamInfoType.topic)
                {
                    // Example: a topic tab in NoContent returns 0, so the list shows no rows at
                    // all, unlike the bookmark tab.
                    if (InfoState == ActivityAssessmentDetailViewModel.AssessmentExamInfoState.Content)
                        return m_viewModel.ExamCategoryProgressList.Count;
                    else if (InfoState == ActivityAssessmentDetailViewModel.AssessmentExamInfoState.NoPermissionToSee)
                        return 1;
                    else
                        return 0;
                }
                else
                    return 0;
            }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            // No item object is exposed; rows are bound straight from the view model by position.
            return null;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override int GetItemViewType(int position)
        {
            var SelectedButtonSegment = m_viewModel.AssessmentExamInfoTypeButtonSegmentList[m_viewModel.AssessmentExamInfoTypeButtonSegmentSelectedIndex];
            var InfoType = SelectedButtonSegment.ButtonInfoType;
            var InfoState = SelectedButtonSegment.InfoState;

            if (InfoType == ActivityAssessmentDetailViewModel.AssessmentExamInfoType.detail)
            {
                return (int)CellType.CellDetails;
            }
            else if (InfoType == ActivityAssessmentDetailViewModel.AssessmentExamInfoType.bookmark)
            {
                if (InfoState == ActivityAssessmentDetailViewModel.AssessmentExamInfoState.Content)
                    return (int)CellType.CellBookmark;
                if (InfoState == ActivityAssessmentDetailViewModel.AssessmentExamInfoState.NoContent)
                    return (int)CellType.CellBookMarkEmpty;
                if (InfoState == ActivityAssessmentDetailViewModel.AssessmentExamInfoState.NoPermissionToSee)
                    return (int)CellType.CellBookMarkEmpty;
            }
            else if (InfoType == ActivityAssessmentDetailViewModel.AssessmentExamInfoType.topic)
            {
                if (InfoState == ActivityAssessmentDetailViewModel.AssessmentExamInfoState.Content)
                    return (int)CellType.CellTopics;
                if (InfoState == ActivityAssessmentDetailViewModel.AssessmentExamInfoState.NoPermissionToSee)
                    return (int)CellType.CellBookMarkEmpty;
            }
            // Reached for a topic tab in NoContent or any unlisted state; Count reports no topic
            // rows there, so it is not called for them.
            return base.GetItemViewType(position);
        }

        public override int ViewTypeCount
        {
            get
            {
                // Evaluates to 4, one per CellType member, so every value GetItemViewType returns
                // has to stay within 0 to 3.
                return Enum.GetValues(typeof(CellType)).Length;
            }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = default(View);
            var SelectedButtonSegment = m_viewModel.AssessmentExamInfoTypeButtonSegmentList[m_viewModel.AssessmentExamInfoTypeButtonSegmentSelectedIndex];
            var InfoType = SelectedButtonSegment.ButtonInfoType;
            var InfoState = SelectedButtonSegment.InfoState;

            if (InfoType == ActivityAssessmentDetailViewModel.AssessmentExamInfoType.detail)
            {
                // A recycled convertView is reused as is. ListView only passes back views of the
                // same view type, and that type maps to exactly one layout, so it already holds
                // the details layout.
                view =  convertView ?? ((Activity)m_activityDetailList).LayoutInflater.Inflate(Resource.Layout.ActivityAssessmentCellPartDetails, parent, false);

                CellDetailsHolder holder = new CellDetailsHolder();
                holder.detailTitleTV = view.FindViewById<TextView>(Resource.Id.detail_title_tv);
                holder.detailValueTV = view.FindViewById<TextView>(Resource.Id.detail_value_tv);
                // Position indexes the list directly and is valid only while Count still reflects
                // the same list.
                holder.detailTitleTV.Text = m_viewModel.AssessmentExamDetailInfoRowList[position].QuestionDetailInfoName;
                holder.detailValueTV.Text = m_viewModel.AssessmentExamDetailInfoRowList[position].QuestionDetailInfoValue;


                return view;
            }
            else if (InfoType == ActivityAssessmentDetailViewModel.AssessmentExamInfoType.bookmark)
            {
                if (InfoState == ActivityAssessmentDetailViewModel.AssessmentExamInfoState.Content)
                {
                    view = convertView ?? ((Activity)m_activityDetailList).LayoutInflater.Inflate(Resource.Layout.ActivityAssessmentCellPartBookmarks, parent, false);

                    var holder = new CellBookmarkHolder();
                    holder.assessmentTitleTV = view.FindViewById<TextView>(Resource.Id.assessment_title_tv);
                    // The bookmarked question's sequence number is inserted into the localized
                    // label; the chevron field of the holder is never looked up.
                    holder.assessmentTitleTV.Text = LanguageManager.LocalizedInstruction.BookmarkQuestionAssessmentDetail(m_viewModel.BookmarkedUserQuestionList[position].Sequence.ToString());

                    return view;
                }
                else if (InfoState == ActivityAssessmentDetailViewModel.AssessmentExamInfoState.NoContent)
                {
                    view = convertView ?? ((Activity)m_activityDetailList).LayoutInflater.Inflate(Resource.Layout.ActivityAssessmentCellPartBookmarksEmpty, parent, false);

                    CellBookmarkEmptyHolder holder = new CellBookmarkEmptyHolder();
                    holder.iconCellIV = view.FindViewById<ImageView>(Resource.Id.icon_cell_iv);
                    holder.labelCellTV = view.FindViewById<TextView>(Resource.Id.label_cell_tv);
                    // The empty and restricted placeholders differ only in icon and text, which
                    // are set on every bind, so a recycled placeholder view shows the right state.
                    holder.iconCellIV.SetImageResource(Resource.Drawable.icon_bookmark);
                    holder.labelCellTV.Text = LanguageManager.LocalizedWord.NoBookmark;

                    return view;
                }
                else if (InfoState == ActivityAssessmentDetailViewModel.AssessmentExamInfoState.NoPermissionToSee)
                {
                    view = convertView ?? ((Activity)m_activityDetailList).LayoutInflater.Inflate(Resource.Layout.ActivityAssessmentCellPartBookmarksEmpty, parent, false);

                    CellBookmarkEmptyHolder holder = new CellBookmarkEmptyHolder();
                    holder.iconCellIV = view.FindViewById<ImageView>(Resource.Id.icon_cell_iv);
                    holder.labelCellTV = view.FindViewById<TextView>(Resource.Id.label_cell_tv);
                    holder.iconCellIV.SetImageResource(Resource.Drawable.icon_restricted);
                    holder.labelCellTV.Text = LanguageManager.LocalizedInstruction.ThisExamCannotBeReviewed;

                    return view;
                }
            }
            else if (InfoType == ActivityAssessmentDetailViewModel.AssessmentExamInfoType.topic)
            {
                if (InfoState == ActivityAssessmentDetailViewModel.AssessmentExamInfoState.Content)
                {
                    var topic = m_viewModel.ExamCategoryProgressList[position];

                    view = convertView ?? ((Activity)m_activityDetailList).LayoutInflater.Inflate(Resource.Layout.ActivityAssessmentCellPartTopics, parent, false);

                    CellTopicsHolder holder = new CellTopicsHolder();
                    holder.course_title_tv = view.FindViewById<TextView>(Resource.Id.course_title_tv);
                    holder.course_count_tv = view.FindViewById<TextView>(Resource.Id.course_count_tv);
                    holder.course_progressbartv = view.FindViewById<ProgressBar>(Resource.Id.course_progressbar);
                    holder.course_chevron_right_iv = view.FindViewById<ImageView>(Resource.Id.course_chevron_right_iv);
                    holder.course_title_tv.Text = topic.CategoryName;
                    holder.course_count_tv.Text = LanguageManager.LocalizedInstruction.TopicProgress(topic.AnsweredQuestionCount.ToString(), topic.TotalQuestionCount.ToString());
                    // Integer percent of answered questions: 7 answered of 20 gives 7*100/20 = 35.
                    // A total of zero gives 0 instead of dividing by zero.
                    holder.course_progressbartv.Progress = topic.TotalQuestionCount > 0 ? topic.AnsweredQuestionCount * 100 / topic.TotalQuestionCount : 0;

                    return view;
                }
                else if (InfoState == ActivityAssessmentDetailViewModel.AssessmentExamInfoState.NoPermissionToSee)
                {
                    view = convertView ?? ((Activity)m_activityDetailList).LayoutInflater.Inflate(Resource.Layout.ActivityAssessmentCellPartBookmarksEmpty, parent, false);

                    CellBookmarkEmptyHolder holder = new CellBookmarkEmptyHolder();
                    holder.iconCellIV = view.FindViewById<ImageView>(Resource.Id.icon_cell_iv);
                    holder.labelCellTV = view.FindViewById<TextView>(Resource.Id.label_cell_tv);
                    holder.iconCellIV.SetImageResource(Resource.Drawable.icon_restricted);
                    holder.labelCellTV.Text = LanguageManager.LocalizedInstruction.ThisExamCannotBeReviewed;

                    return view;
                }
            }
            // Reached only for type and state pairs without a branch above, where view is still
            // null.
            return view;
        }
    }
}
