/*
 * Binds one list row per entry in the legal info view model's SourceData, read from the owning
 * activity on every call. The row title is the name looked up for the entry's property ID, and the
 * body is the entry's value. Both are rendered from HTML in compact mode and sized to the user's
 * preferred text size.
 */
using System;
using System.Linq;
using Android.Graphics;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using MelviTec.BusinessModel;
using MelviTec.ViewModel;

namespace MelviTec.DroidCore
{
    public class LegalInfoAdapter : BaseAdapter
    { 
        private ActivityLegalInfoView m_legalInfoActivity;

        public LegalInfoAdapter(ActivityLegalInfoView activity)
        {
            m_legalInfoActivity = activity;
        }

        public class LegalInfoHolder : Java.Lang.Object
        {
            public TextView legalInfoTitleTV { get; set; }
            public TextView legalInfoContentTV { get; set; }
        }

        public override int Count
        {
            get
            {
                // Uses the activity's current ViewModel each time, so it requires the view model
                // to be created before the list first asks for a count.
                return m_legalInfoActivity.ViewModel.SourceData.Count();
            }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            
            // Rows have a single layout, so a recycled convertView can be reused without checks.
            View view = convertView ?? ((Android.App.Activity)m_legalInfoActivity).LayoutInflater.Inflate(Resource.Layout.ActivityLegalInfoCell, parent, false);

            var holder = new LegalInfoHolder();
            holder.legalInfoTitleTV = view.FindViewById<TextView>(Resource.Id.legalinfo_title_tv);
            holder.legalInfoContentTV = view.FindViewById<TextView>(Resource.Id.legalinfo_content_tv);

            var data = m_legalInfoActivity.ViewModel.SourceData[position];
            // The entry's LearningActivityPropertyID has to be present in
            // ActivityPropertyIDToNameMap, because the title is taken from it by key.
            holder.legalInfoTitleTV.SetText(AndroidUtility.ConvertHTMLtoSpanned(m_legalInfoActivity.ViewModel.ActivityPropertyIDToNameMap[data.LearningActivityPropertyID], FromHtmlOptions.ModeCompact), TextView.BufferType.Normal);
            holder.legalInfoContentTV.SetText(AndroidUtility.ConvertHTMLtoSpanned(data.PropertyValue, FromHtmlOptions.ModeCompact), TextView.BufferType.Normal);
                 
            // The size is applied on every bind, so recycled rows pick up a changed text size
            // preference.
            float fontSize = Utility.GetPreferredFontSize(Utility.TextType.Academy, AppSettings.TextSizePreference);
            holder.legalInfoTitleTV.TextSize = fontSize;
            holder.legalInfoContentTV.TextSize = fontSize;

            return view;
        }
    }
}
