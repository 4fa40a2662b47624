/*
 * Feeds the course-browse list from the owning ActivityCourseBrowseView's view model, showing
 * either the search criteria or the options of one criterion, depending on CourseBrowseType. Count
 * and updateView switch on the same mode, so the row count and row contents come from the same
 * list, and any other mode throws. Each row shows a name and a course count looked up in
 * IDOptionToCount.
 */
using System;
using System.Collections.Generic;
using Android.Widget;
using Android.Content;
using Android.App;
using Android.Views;
using MelviTec.ViewModel;

namespace MelviTec.DroidCore
{
    public class CourseBrowseAdapter : BaseAdapter
    {
        private ActivityCourseBrowseView m_courseListActivity;
        private BrowseCourseCriteriaViewModel m_viewModel;

        public CourseBrowseAdapter(ActivityCourseBrowseView activity)
        {
            m_courseListActivity = activity;
            // The view model is read once here, so the adapter keeps using this instance.
            m_viewModel = m_courseListActivity.ViewModel;
        }
        public override int Count
        {
            get
            {
                // The mode is read on every call, so the count follows whichever list is current.
                switch (m_viewModel.CourseBrowseType)
                {
                    case BrowseCourseCriteriaViewModel.BrowseCourse.SearchCriteria:
                        {
                            return m_viewModel.SearchCriteriaList.Count;
                        }

                    case BrowseCourseCriteriaViewModel.BrowseCourse.SearchCriteriaOption:
                        {
                            return m_viewModel.SearchCriteriaOptionList.Count;
                        }
                    default:
                        {
                            throw new Exception("Unrecognized Browse mode");
                        }
                }
            }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {
            // The row position doubles as the item id.
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Reuses a recycled row when one is given; otherwise it inflates
            // CatalogBrowseCourseCell without attaching it to the parent.
            View view = convertView ?? m_courseListActivity.LayoutInflater.Inflate(Resource.Layout.CatalogBrowseCourseCell, parent, false);

            // A new holder is filled on each call by looking up the row's views; updateView writes
            // only the title and the count.
            CourseBrowseViewHolder holder = new CourseBrowseViewHolder();
            holder.course_title_tv = (TextView)view.FindViewById(Resource.Id.course_title_tv);
            holder.course_count_tv = (TextView)view.FindViewById(Resource.Id.course_count_tv);
            holder.course_chevron_right_iv = (ImageView)view.FindViewById(Resource.Id.course_chevron_right_iv);

            updateView(position, holder);
            return view;
        }

        public void updateView(int position, CourseBrowseViewHolder holder)
        {
            switch (m_viewModel.CourseBrowseType)
            {
                case BrowseCourseCriteriaViewModel.BrowseCourse.SearchCriteria:
                    {
                        var criteria = m_viewModel.SearchCriteriaList[position];
                        holder.course_title_tv.Text = criteria.CriteriaName;
                        // The count is shown in parentheses and falls back to "(0)" when the
                        // criterion's id has no entry.
                        holder.course_count_tv.Text = "(" + m_viewModel.IDOptionToCount.GetValueOrDefault(criteria.SearchCriteriaID, 0) + ")";
                        break;
                    }

                case BrowseCourseCriteriaViewModel.BrowseCourse.SearchCriteriaOption:
                    {
                        var option = m_viewModel.SearchCriteriaOptionList[position];
                        holder.course_title_tv.Text = option.OptionName;
                        // Options are keyed by SearchCriteriaOptionID in the same IDOptionToCount
                        // dictionary that criteria use.
                        holder.course_count_tv.Text = "(" + m_viewModel.IDOptionToCount.GetValueOrDefault(option.SearchCriteriaOptionID, 0) + ")";
                        break;
                    }
                default:
                    {
                        throw new Exception("Unrecognized Browse mode");
                    }
            }

        }


        /// <summary>
        /// Holds the three views found in a row, so updateView can fill them.
        /// </summary>
        public class CourseBrowseViewHolder : Java.Lang.Object
        {
            public TextView course_title_tv { get; set; }
            public TextView course_count_tv { get; set; }
            public ImageView course_chevron_right_iv { get; set; }
        }
    }
}
