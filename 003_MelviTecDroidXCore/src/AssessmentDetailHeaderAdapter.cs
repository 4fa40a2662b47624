/*
 * Fills a list with detail name/value rows from the activity's view model, one row per entry in
 * AssessmentExamDetailInfoRowList. It inflates the same details cell layout as the main list
 * adapter's Details segment and recycles convertView. Each view's subviews are cached in a holder,
 * kept in a dictionary keyed by the view, so FindViewById runs only once per inflated view.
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
using Android.Widget;
using Java.Interop;
using MelviTec.ViewModel;

namespace MelviTec.DroidXCore
{
    public class AssessmentDetailHeaderAdapter : BaseAdapter
    {
        private ActivityAssessmentDetailView m_activityDetailList;
        private ActivityAssessmentDetailViewModel m_viewModel;
        /// <summary>
        /// Entries are added when a view is first inflated and remain for the adapter's lifetime.
        /// </summary>
        private Dictionary<View, Java.Lang.Object> m_viewToViewHolderMap;

        public AssessmentDetailHeaderAdapter(ActivityAssessmentDetailView activity)
        {
            m_activityDetailList = activity;
            m_viewModel = m_activityDetailList.ViewModel;
            m_viewToViewHolderMap = new Dictionary<View, Java.Lang.Object>();
        }

        public override int Count {
            get {
                return m_viewModel.AssessmentExamDetailInfoRowList.Count;
            }
        }

        /// <summary>
        /// Rows are bound directly from the view model by position, so no item object is returned.
        /// </summary>
        public override Java.Lang.Object GetItem (int position)
        {
            return null;
        }

        public override long GetItemId (int position)
        {
            return position;
        }

        public override View GetView (int position, View convertView, ViewGroup parent)
        {
            View view = null;

            view = convertView ?? m_activityDetailList.LayoutInflater.Inflate(Resource.Layout.ActivityAssessmentCellPartDetails, parent, false);

            // A recycled view already has a holder, so only a fresh inflation reaches the creation
            // block.
            var holder = GetViewHolderFromView<CellDetailsHolder>(view);
            if (holder == null)
            {
                holder = new CellDetailsHolder();
                m_viewToViewHolderMap.Add(view, holder);
                holder.detailTitleTV = view.FindViewById<TextView>(Resource.Id.detail_title_tv);
                holder.detailValueTV = view.FindViewById<TextView>(Resource.Id.detail_value_tv);
            }

            holder.detailTitleTV.Text = m_viewModel.AssessmentExamDetailInfoRowList[position].QuestionDetailInfoName;
            holder.detailValueTV.Text = m_viewModel.AssessmentExamDetailInfoRowList[position].QuestionDetailInfoValue;

            return view;
        }

        /// <summary>
        /// Returns the cached holder for view, or null for a view not yet registered.
        /// </summary>
        private T GetViewHolderFromView<T>(View view)
        {
            if (m_viewToViewHolderMap.ContainsKey(view))
            {
                return (T)Convert.ChangeType(m_viewToViewHolderMap[view], typeof(T));
            }

            return default(T);
        }

        public class CellDetailsHolder : Java.Lang.Object
        {
            public TextView detailTitleTV { get; set; }
            public TextView detailValueTV { get; set; }
        }
    }
}
