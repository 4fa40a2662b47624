/*
 * Feeds a ListView on the assessment detail screen with rows that depend on which info-type
 * segment the view model marks as selected. Count, GetItemViewType and GetView each re-read that
 * segment, treating a negative selected index as 0. From it they choose an HTML overview row,
 * detail name/value rows, bookmarked-question rows, topic progress rows, or one placeholder row
 * for an empty or restricted state. Rows are inflated once and then recycled through convertView.
 * A holder per inflated view is kept in a dictionary, so subviews are found only on first
 * inflation. After the overview WebView loads, its client resizes it and asks the activity's list
 * to redraw its rows.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Java.Interop;
using MelviTec.ViewModel;
using static MelviTec.ViewModel.ActivityAssessmentDetailViewModel;
using Java.Text;
using MelviTec;

namespace MelviTec.DroidXCore
{
    public class AssessmentDetailActivityListAdapter : BaseAdapter
    {
        private ActivityAssessmentDetailView m_parentActivity;
        private ActivityAssessmentDetailViewModel m_viewModel;
        /// <summary>
        /// Maps each row view this adapter has inflated to the holder created for it. A view gets
        /// its entry on first inflation and keeps it for the adapter's lifetime, so a recycled view
        /// reuses its cached subviews.
        /// </summary>
        private Dictionary<View, Java.Lang.Object> m_viewToViewHolderMap;

        public AssessmentDetailActivityListAdapter(ActivityAssessmentDetailView activity)
        {
            m_parentActivity = activity;
            // The view model is read from the activity once here, and every later call goes
            // through this reference.
            m_viewModel = m_parentActivity.ViewModel;
            m_viewToViewHolderMap = new Dictionary<View, Java.Lang.Object>();
        }

        /// <summary>
        /// Row count per segment: Overview is 1, one WebView row. Details uses the detail row list
        /// size. Bookmarks gives the bookmark count when it has content, else 1 placeholder row.
        /// Topics gives the category count with content, 1 placeholder when Restricted, and 0 for
        /// any other state.
        /// </summary>
        public override int Count {
            get {
                int assessmentExamInfoSelectedIndex = 0;

                // With no segment selected (negative index) the first segment is used, matching
                // the Math.Max(0, …) in GetItemViewType and GetView.
                if (m_viewModel.AssessmentExamInfoTypeButtonSegmentSelectedIndex >= 0)
                {
                    assessmentExamInfoSelectedIndex = m_viewModel.AssessmentExamInfoTypeButtonSegmentSelectedIndex;
                }

                var selectedSegment = m_viewModel.AssessmentExamInfoTypeButtonSegmentList[assessmentExamInfoSelectedIndex];

                if (selectedSegment.ButtonInfoType == AssessmentExamInfoType.OverviewInfo)
                {
                    return 1;
                }
                else if (selectedSegment.ButtonInfoType == AssessmentExamInfoType.Details)
                {
                    return m_viewModel.AssessmentExamDetailInfoRowList.Count;
                }
                else if (selectedSegment.ButtonInfoType == AssessmentExamInfoType.Bookmarks)
                {
                    // Every state other than HasContent maps to a single row, which GetView fills
                    // with a state-specific icon and message.
                    if (selectedSegment.InfoState == AssessmentExamInfoState.HasContent)
                    {
                        return m_viewModel.BookmarkedUserQuestionList.Count;
                    }
                    else
                    {
                        // show an empty item telling the user about the Exam state
                        return 1;
                    }
                }
                else if (selectedSegment.ButtonInfoType == AssessmentExamInfoType.Topics)
                {
                    if (selectedSegment.InfoState == AssessmentExamInfoState.HasContent)
                    {
                        return m_viewModel.ExamCategoryProgressList.Count;
                    }
                    else if (selectedSegment.InfoState == AssessmentExamInfoState.Restricted)
                    {
                        // show an empty item telling the user about the Exam state
                        return 1;
                    }
                }

                // Reached for Topics states other than HasContent and Restricted, and for any
                // segment type not tested above, so the list shows no rows.
                return 0;
            }
        }

        /// <summary>
        /// GetView binds rows straight from view-model lists by position, so no item object is
        /// exposed here.
        /// </summary>
        public override Java.Lang.Object GetItem (int position)
        {
            return null;
        }

        /// <summary>
        /// The id is the row position, so the same id refers to different data once the selected
        /// segment or its lists change.
        /// </summary>
        public override long GetItemId (int position)
        {
            return position;
        }

        /// <summary>
        /// Row kinds reported to the ListView. Their ordinals 0 to 4 are the values GetItemViewType
        /// returns, and ViewTypeCount counts these members, so adding a member keeps both in step.
        /// </summary>
        private enum CellType
        {
            CellBookmark,
            CellBookMarkEmpty,
            CellDetails,
            CellTopics,
            CellOverview,
        }

        /// <summary>
        /// Lets the ListView pass back as convertView only a view made for the same type, which
        /// keeps recycling type-correct. The empty-bookmark type is shared by the Bookmarks Empty
        /// and Restricted rows and the Topics Restricted row, since all three inflate the same
        /// layout and use CellBookmarkEmptyHolder.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            var selectedSegment = m_viewModel.AssessmentExamInfoTypeButtonSegmentList[Math.Max(0, m_viewModel.AssessmentExamInfoTypeButtonSegmentSelectedIndex)];

            if (selectedSegment.ButtonInfoType == AssessmentExamInfoType.OverviewInfo)
            {
                return (int)CellType.CellOverview;
            }
            else if (selectedSegment.ButtonInfoType == AssessmentExamInfoType.Details)
            {
                return (int)CellType.CellDetails;
            }
            else if (selectedSegment.ButtonInfoType == AssessmentExamInfoType.Bookmarks)
            {
                if (selectedSegment.InfoState == AssessmentExamInfoState.HasContent)
                {
                    return (int)CellType.CellBookmark;
                }
                else if (selectedSegment.InfoState == AssessmentExamInfoState.Empty)
                {
                    return (int)CellType.CellBookMarkEmpty;
                }
                else if (selectedSegment.InfoState == AssessmentExamInfoState.Restricted)
                {
                    // show an empty item telling the user about the Exam state
                    return (int)CellType.CellBookMarkEmpty;
                }
            }
            else if (selectedSegment.ButtonInfoType == AssessmentExamInfoType.Topics)
            {
                if (selectedSegment.InfoState == AssessmentExamInfoState.HasContent)
                {
                    return (int)CellType.CellTopics;
                }
                else if (selectedSegment.InfoState == AssessmentExamInfoState.Restricted)
                {
                    // show an empty item telling the user about the Exam state
                    return (int)CellType.CellBookMarkEmpty;
                }
            }

            // Bookmarks and Topics states not handled above fall back to BaseAdapter's default
            // type.
            return base.GetItemViewType(position);
        }

        public override int ViewTypeCount {
            get {
                // Five members give a count of 5, and every value GetItemViewType returns from the
                // enum lies in the 0 to 4 range that Android requires.
                return Enum.GetValues(typeof(CellType)).Length; 
            }
        }

        /// <summary>
        /// Each branch inflates its layout only when no recycled convertView is given, then fetches
        /// or creates the holder and binds the row at position. The holder lookup depends on
        /// GetItemViewType routing only views of the same layout into convertView, because each
        /// layout is paired with exactly one holder type.
        /// </summary>
        public override View GetView (int position, View convertView, ViewGroup parent)
        {
            View view = null;
            var selectedSegment = m_viewModel.AssessmentExamInfoTypeButtonSegmentList[Math.Max(0, m_viewModel.AssessmentExamInfoTypeButtonSegmentSelectedIndex)];

            if (selectedSegment.ButtonInfoType == AssessmentExamInfoType.OverviewInfo)
            {
                view = convertView ?? m_parentActivity.LayoutInflater.Inflate(Resource.Layout.ActivityAssessmentCellPartOverview, parent, false);

                var holder = GetViewHolderFromView<CellOverviewHolder>(view);
                if (holder == null)
                {
                    holder = new CellOverviewHolder();
                    m_viewToViewHolderMap.Add(view, holder);
                    holder.overviewContentWV = view.FindViewById<WebView>(Resource.Id.overview_content_wv);
                    // The client is attached once per WebView, on first inflation, and runs after
                    // every load into it.
                    holder.overviewContentWV.SetWebViewClient(new OverviewContentWebViewClient(m_parentActivity));
                }

                // The combined HTML is reloaded on every bind, with a null base URL and history
                // URL. So each GetView call for this row fires OnPageFinished again, including
                // calls caused by the client's InvalidateViews.
                holder.overviewContentWV.LoadDataWithBaseURL(null, m_viewModel.ActivityInformationCombinedHtml, "text/html", "UTF-8", null);
            }
            else if (selectedSegment.ButtonInfoType == AssessmentExamInfoType.Details)
            {
                view = convertView ?? m_parentActivity.LayoutInflater.Inflate(Resource.Layout.ActivityAssessmentCellPartDetails, parent, false);

                var holder = GetViewHolderFromView<CellDetailsHolder>(view);
                if (holder == null)
                {
                    holder = new CellDetailsHolder();
                    m_viewToViewHolderMap.Add(view, holder);
                    holder.detailTitleTV = view.FindViewById<TextView>(Resource.Id.detail_title_tv);
                    holder.detailValueTV = view.FindViewById<TextView>(Resource.Id.detail_value_tv);
                }

                // position indexes AssessmentExamDetailInfoRowList directly, so it stays valid
                // only while Count reported that list's size for the Details segment.
                holder.detailTitleTV.Text = m_viewModel.AssessmentExamDetailInfoRowList[position].QuestionDetailInfoName;
                holder.detailValueTV.Text = m_viewModel.AssessmentExamDetailInfoRowList[position].QuestionDetailInfoValue;
            }
            else if (selectedSegment.ButtonInfoType == AssessmentExamInfoType.Bookmarks)
            {
                if (selectedSegment.InfoState == AssessmentExamInfoState.HasContent)
                {
                    view = convertView ?? m_parentActivity.LayoutInflater.Inflate(Resource.Layout.ActivityAssessmentCellPartBookmarks, parent, false);

                    var holder = GetViewHolderFromView<CellBookmarkHolder>(view);
                    if (holder == null)
                    {
                        holder = new CellBookmarkHolder();
                        m_viewToViewHolderMap.Add(view, holder);
                        holder.assessmentTitleTV = view.FindViewById<TextView>(Resource.Id.assessment_title_tv);
                    }

                    // The row text is a localized instruction built from the bookmarked question's
                    // Sequence number.
                    holder.assessmentTitleTV.Text = LanguageManager.LocalizedInstruction.BookmarkQuestionAssessmentDetail(m_viewModel.BookmarkedUserQuestionList[position].Sequence.ToString());
                }
                else if (selectedSegment.InfoState == AssessmentExamInfoState.Empty)
                {
                    view = convertView ?? m_parentActivity.LayoutInflater.Inflate(Resource.Layout.ActivityAssessmentCellPartBookmarksEmpty, parent, false);

                    var holder = GetViewHolderFromView<CellBookmarkEmptyHolder>(view);
                    if (holder == null)
                    {
                        holder = new CellBookmarkEmptyHolder();
                        m_viewToViewHolderMap.Add(view, holder);
                        holder.iconCellIV = view.FindViewById<ImageView>(Resource.Id.icon_cell_iv);
                        holder.labelCellTV = view.FindViewById<TextView>(Resource.Id.label_cell_tv);
                    }

                    // Empty and Restricted placeholders share one layout and holder and differ
                    // only in icon and label. Both are set on every bind to overwrite whatever a
                    // recycled view last showed.
                    holder.iconCellIV.SetImageResource(Resource.Drawable.icon_bookmark);
                    holder.labelCellTV.Text = LanguageManager.LocalizedWord.NoBookmark;
                }
                else if (selectedSegment.InfoState == AssessmentExamInfoState.Restricted)
                {
                    // show an empty item telling the user about the Exam state
                    view = convertView ?? m_parentActivity.LayoutInflater.Inflate(Resource.Layout.ActivityAssessmentCellPartBookmarksEmpty, parent, false);

                    var holder = GetViewHolderFromView<CellBookmarkEmptyHolder>(view);
                    if (holder == null)
                    {
                        holder = new CellBookmarkEmptyHolder();
                        m_viewToViewHolderMap.Add(view, holder);
                        holder.iconCellIV = view.FindViewById<ImageView>(Resource.Id.icon_cell_iv);
                        holder.labelCellTV = view.FindViewById<TextView>(Resource.Id.label_cell_tv);
                    }

                    holder.iconCellIV.SetImageResource(Resource.Drawable.icon_restricted);
                    holder.labelCellTV.Text = LanguageManager.LocalizedInstruction.ThisExamCannotBeReviewed;
                }
            }
            else if (selectedSegment.ButtonInfoType == AssessmentExamInfoType.Topics)
            {
                if (selectedSegment.InfoState == AssessmentExamInfoState.HasContent)
                {
                    // Read before inflating. position must be within ExamCategoryProgressList,
                    // whose size Count reported for this state.
                    var categoryProgress = m_viewModel.ExamCategoryProgressList[position];

                    view = convertView ?? m_parentActivity.LayoutInflater.Inflate(Resource.Layout.ActivityAssessmentCellPartTopics, parent, false);

                    var holder = GetViewHolderFromView<CellTopicsHolder>(view);
                    if (holder == null)
                    {
                        holder = new CellTopicsHolder();
                        m_viewToViewHolderMap.Add(view, holder);
                        holder.course_title_tv = view.FindViewById<TextView>(Resource.Id.course_title_tv);
                        holder.course_count_tv = view.FindViewById<TextView>(Resource.Id.course_count_tv);
                        holder.course_progressbartv = view.FindViewById<ProgressBar>(Resource.Id.course_progressbar);
                        holder.course_chevron_right_iv = view.FindViewById<ImageView>(Resource.Id.course_chevron_right_iv);
                    }

                    holder.course_title_tv.Text = categoryProgress.CategoryName;
                    holder.course_count_tv.Text = LanguageManager.LocalizedInstruction.TopicProgress(categoryProgress.AnsweredQuestionCount.ToString(), categoryProgress.TotalQuestionCount.ToString());
                    // Answered share as a percentage for the progress bar, e.g. 3 answered of 4
                    // total gives 3 * 100 / 4 = 75. Multiplying before dividing keeps the result
                    // from collapsing to 0 when the counts are integers.
                    holder.course_progressbartv.Progress = (int)(categoryProgress.AnsweredQuestionCount * 100 / categoryProgress.TotalQuestionCount);
                }
                else if (selectedSegment.InfoState == AssessmentExamInfoState.Restricted)
                {
                    // show an empty item telling the user about the Exam state
                    view = convertView ?? m_parentActivity.LayoutInflater.Inflate(Resource.Layout.ActivityAssessmentCellPartBookmarksEmpty, parent, false);

                    var holder = GetViewHolderFromView<CellBookmarkEmptyHolder>(view);
                    if (holder == null)
                    {
                        holder = new CellBookmarkEmptyHolder();
                        m_viewToViewHolderMap.Add(view, holder);
                        holder.iconCellIV = view.FindViewById<ImageView>(Resource.Id.icon_cell_iv);
                        holder.labelCellTV = view.FindViewById<TextView>(Resource.Id.label_cell_tv);
                    }

                    // Same icon and label as the Restricted bookmarks branch, so a recycled
                    // placeholder row looks the same whichever segment produced it.
                    holder.iconCellIV.SetImageResource(Resource.Drawable.icon_restricted);
                    holder.labelCellTV.Text = LanguageManager.LocalizedInstruction.ThisExamCannotBeReviewed;
                }
            }

            // Stays null if no branch matched. For the Topics states that match no branch, Count
            // is 0, so no such row is requested.
            return view;
        }

        /// <summary>
        /// Returns the holder cached for view, or default(T), which is null for the holder classes,
        /// when the view has just been inflated. Convert.ChangeType hands back the stored object
        /// unchanged when it is already of type T.
        /// </summary>
        private T GetViewHolderFromView<T>(View view)
        {
            if (m_viewToViewHolderMap.ContainsKey(view))
            {
                return (T)Convert.ChangeType(m_viewToViewHolderMap[view], typeof(T));
            }

            return default(T);
        }

        /// <summary>
        /// Each holder caches subview references for one inflated row and derives from
        /// Java.Lang.Object to fit the dictionary's value type.
        /// </summary>
        public class CellOverviewHolder : Java.Lang.Object
        {
            public WebView overviewContentWV { get; set; }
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

        public class CellDetailsHolder : Java.Lang.Object
        {
            public TextView detailTitleTV { get; set; }
            public TextView detailValueTV { get; set; }
        }

        public class CellTopicsHolder : Java.Lang.Object
        {
            public TextView course_title_tv { get; set; }
            public TextView course_count_tv { get; set; }
            public ProgressBar course_progressbartv { get; set; }
            public ImageView course_chevron_right_iv { get; set; }
        }

        /// <summary>
        /// Fits the overview WebView's height to its rendered content once a page finishes loading.
        /// </summary>
        public class OverviewContentWebViewClient : WebViewClient
        {
            private ActivityAssessmentDetailView m_parentActivity;

            public OverviewContentWebViewClient(ActivityAssessmentDetailView aParentActivity)
            {
                m_parentActivity = aParentActivity;
            }

            public override void OnPageFinished(WebView view, string url)
            {
                base.OnPageFinished(view, url);
                Console.WriteLine("OnPageFinished view content height: " + view.ContentHeight);
                Console.WriteLine("OnPageFinished view height: " + view.Height);
                Console.WriteLine("OnPageFinished view height: " + AndroidUtility.ConvertDpToPixels(m_parentActivity, view.ContentHeight));
                // ContentHeight is converted from dp to pixels before it is compared with Height.
                // A zero Height, before layout, also forces a resize. Once the heights match, the
                // reload caused by InvalidateViews leaves the layout alone, which ends the resize
                // cycle.
                if (view.Height != AndroidUtility.ConvertDpToPixels(m_parentActivity, view.ContentHeight) || view.Height == 0)
                {
                    // Keeps the current width and sets the height to the converted content height.
                    // InvalidateViews then makes the activity's list rebuild its visible rows, so
                    // the resized row is measured again.
                    view.LayoutParameters = (new LinearLayout.LayoutParams(view.Width, AndroidUtility.ConvertDpToPixels(m_parentActivity, view.ContentHeight)));
                    view.Invalidate();
                    m_parentActivity.AssessmentDetailListView.InvalidateViews();
                }
            }
        }
    }
}
