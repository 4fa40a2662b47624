/*
 * Feeds a ListView with one row per entry of the view model's AssessmentExamDetailInfoRowList,
 * each row showing a name and a value. The adapter takes the view model from the activity when it
 * is constructed, so the activity's ViewModel must already be set. Rows are inflated once and
 * reused when the ListView passes a recycled view.
 */
using System;

using Android.Widget;
using Android.Content;
using Android.Views;
using Android.Support.V4.View;
using Android.Graphics;

using MelviTec.BusinessModel;
using MelviTec.ViewModel;
using Android.Runtime;
using Java.Interop;
using Java.Lang;


namespace MelviTec.DroidCore
{
    public class AssessmentDetailHeaderAdapter : BaseAdapter
    {
        private ActivityAssessmentDetailView m_activityDetailList;
        private MelviTec.ViewModel.ActivityAssessmentDetailViewModel m_viewModel;

        public AssessmentDetailHeaderAdapter(ActivityAssessmentDetailView activity)
        {
            m_activityDetailList = activity;
            // The view model reference is captured once here; a later replacement of the
            // activity's ViewModel is not seen.
            m_viewModel = m_activityDetailList.ViewModel;
        }

        /// <summary>
        /// The row count follows the list's current size, so the list must not be null when the
        /// ListView asks.
        /// </summary>
        public override int Count { get { return m_viewModel.AssessmentExamDetailInfoRowList.Count; } }

        public override Java.Lang.Object GetItem(int position)
        {
            // No item object is exposed; GetView reads the row data by position directly.
            return null;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View rowView = null;

            if (convertView == null)
            {
                // A new row is inflated only when the ListView has no recycled view to offer.
                rowView = m_activityDetailList.LayoutInflater.Inflate(Resource.Layout.ActivityAssessmentCellPartDetails, parent, false);
            }
            else
            {
                rowView = convertView;
            }

            // The holder is created anew on every call and not stored on the row, so the two view
            // lookups run each time.
            var holder = new CellDetailsHolder();
            holder.detailTitleTV = rowView.FindViewById <TextView>(Resource.Id.detail_title_tv);
            holder.detailValueTV = rowView.FindViewById <TextView>(Resource.Id.detail_value_tv);

            holder.detailTitleTV.Text = m_viewModel.AssessmentExamDetailInfoRowList[position].QuestionDetailInfoName;
            holder.detailValueTV.Text = m_viewModel.AssessmentExamDetailInfoRowList[position].QuestionDetailInfoValue;

            return rowView;
        }

        public class CellDetailsHolder : Java.Lang.Object
        {
            public TextView detailTitleTV { get; set; }
            public TextView detailValueTV { get; set; }
        }

    }
}
