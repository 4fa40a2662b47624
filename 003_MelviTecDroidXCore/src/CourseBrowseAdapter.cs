/*
 * Shows the rows of a course-browse list, taking its content from the activity's view model
 * according to CourseBrowseType. The list view asks for Count and then calls GetView for each
 * visible position. GetView inflates a row or reuses one, collects its views into a new holder and
 * passes it to updateView. updateView fills the title and count from either the criteria list or
 * the options list. Both Count and updateView throw on any other browse mode.
 */
namespace MelviTec.DroidXCore {
    using System.Collections.Generic;
    using Android.App;
    using Android.Content;
    using Android.OS;
    using Android.Runtime;
    using Android.Util;
    using Android.Views;
    using Android.Widget;

    using MelviTec.BusinessModel;
    using MelviTec.ViewModel;

    using Java.Lang;
    using Toolbar = Android.Widget.Toolbar;
    using Android.Content.PM;

    #region CourseBrowseAdapter Class
    public class CourseBrowseAdapter : BaseAdapter {
        #region Fields
        private ActivityCourseBrowseView m_courseListActivity;
        /// <summary>
        /// Read once in the constructor, so every later read uses this field rather than the
        /// activity's property.
        /// </summary>
        private BrowseCourseCriteriaViewModel m_viewModel;
        #endregion

        #region Constructor
        public CourseBrowseAdapter(ActivityCourseBrowseView activity) {
            m_courseListActivity = activity;
            m_viewModel = m_courseListActivity.ViewModel;
        }
        #endregion

        #region Override function
        /// <summary>
        /// CourseCriteria mode lists the criteria and CourseCriteriaOption mode lists one criterion's options, so the
        /// count must come from the same list that updateView indexes.
        /// </summary>
        public override int Count {
            get {
                switch (m_viewModel.CourseBrowseType) {
                    case BrowseCourseCriteriaViewModel.BrowseCourse.CourseCriteria:
                        return m_viewModel.SearchCriteriaList.Count;
                    case BrowseCourseCriteriaViewModel.BrowseCourse.CourseCriteriaOption:
                        return m_viewModel.SearchCriteriaOptionList.Count;
                    default:
                        throw new System.Exception("Unrecognized Browse mode");
                }
            }
        }

        /// <summary>
        /// Returns null for every position, so items cannot be fetched through the adapter; rows
        /// are bound by index in updateView instead.
        /// </summary>
        public override Java.Lang.Object GetItem (int position) {
            return null;
        }

        /// <summary>
        /// The ID is the position itself, e.g. the third row (position 2) gets ID 2.
        /// </summary>
        public override long GetItemId (int position) {
            // position has the same size as the course.
            // so, just returing the position
            return position;
        }

        public override View GetView (int position, View convertView, ViewGroup parent) {
            // inflate if the row view is unavailable
            View row = convertView ?? m_courseListActivity.LayoutInflater.Inflate (Resource.Layout.CatalogBrowseCourseCell, parent, false);

            // fill in the data
            CourseBrowseViewHolder holder = new CourseBrowseViewHolder ();

            // These lookups run on every call, even for a recycled row, because the holder is
            // created fresh each time and is not kept on the row.
            holder.course_title_tv = row.FindViewById<TextView> (Resource.Id.course_title_tv);
            holder.course_count_tv = row.FindViewById<TextView> (Resource.Id.course_count_tv);
            // The chevron is looked up, but updateView never sets it, so it keeps whatever the
            // layout defines.
            holder.course_chevron_right_iv = row.FindViewById<ImageView> (Resource.Id.course_chevron_right_iv);
            updateView (position, holder);

            // return the row for the list view
            return row;
        }
        #endregion

        #region Defined function
        public void updateView (int position, CourseBrowseViewHolder holder) {
            if (m_viewModel.CourseBrowseType == BrowseCourseCriteriaViewModel.BrowseCourse.CourseCriteria) {
                SearchCriteria searchCriteria = m_viewModel.SearchCriteriaList[position];
                holder.course_title_tv.Text = searchCriteria.CriteriaName;
                // GetValueOrDefault yields 0 for an ID with no entry, so such a row shows "(0)";
                // criterion IDs and option IDs are both looked up in this one dictionary.
                holder.course_count_tv.Text = string.Format ("({0})", m_viewModel.IDOptionToCount.GetValueOrDefault (searchCriteria.SearchCriteriaID));
            } else if (m_viewModel.CourseBrowseType == BrowseCourseCriteriaViewModel.BrowseCourse.CourseCriteriaOption) {
                SearchCriteriaOption courseSearchCriteria = m_viewModel.SearchCriteriaOptionList[position];
                holder.course_title_tv.Text = courseSearchCriteria.OptionName;
                holder.course_count_tv.Text = string.Format ("({0})", m_viewModel.IDOptionToCount.GetValueOrDefault (courseSearchCriteria.SearchCriteriaOptionID));
            } else {
                throw new System.Exception("Unrecognized Browse mode");
            }
        }
        #endregion

        #region Inner Class - CourseBrowseViewHolder
        /// <summary>
        /// Derives from Java.Lang.Object, the type Android's View.Tag accepts; GetView uses it only
        /// for the span of one call.
        /// </summary>
        public class CourseBrowseViewHolder : Java.Lang.Object {
            // each view hold this holder,
            // then user can access views by holder
            public TextView course_title_tv { get; set; }
            public TextView course_count_tv { get; set; }
            public ImageView course_chevron_right_iv { get; set; }
        }
        #endregion

    }
    #endregion
}
