/*
 * Adapter that gives an Android list one cell per entry in the view model's learning activity
 * information list, showing each entry's section title and description converted from HTML at the
 * user's preferred text size. Count and GetView both read that list through the
 * ActivityOverviewView passed to the constructor, so its view model must be set before the list
 * asks for rows.
 */
using Android.Text;
using Android.Views;
using Android.Widget;
using MelviTec.BusinessModel;
using System;
using System.Linq;

namespace MelviTec.DroidCore
{
    public class ActivityOverviewAdapter : BaseAdapter {
        ActivityOverviewView m_activityOverviewView;


        public override int Count
        {
            get
            {
                return m_activityOverviewView.ViewModel.LearningActivityInformationList.Count();
            }

        }

        public ActivityOverviewAdapter(ActivityOverviewView activity)
        {
            m_activityOverviewView = activity;
        }




        /// <summary>
        /// Returns null for every position; rows are identified only by their position through
        /// GetItemId.
        /// </summary>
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
            // Reuses a recycled cell when one is passed in; otherwise inflates a new one without
            // attaching it, since the list attaches returned views itself.
            var view = convertView ?? m_activityOverviewView.LayoutInflater.Inflate(Resource.Layout.ActivityLegalInfoCell, parent, false);


            // A new holder is built on every call and not stored on the view, so lookups repeat
            // even for recycled cells.
            var holder = new LegalInfoHolder();
            holder.legalInfoTitleTV = view.FindViewById<TextView>(Resource.Id.legalinfo_title_tv);
            holder.legalInfoContentTV = view.FindViewById<TextView>(Resource.Id.legalinfo_content_tv);
            

            var learingActivityInformation = m_activityOverviewView.ViewModel.LearningActivityInformationList[position];

            holder.legalInfoTitleTV.SetText(AndroidUtility.ConvertHTMLtoSpanned(learingActivityInformation.SectionTitle, FromHtmlOptions.ModeCompact), TextView.BufferType.Normal);
            holder.legalInfoContentTV.SetText(AndroidUtility.ConvertHTMLtoSpanned(learingActivityInformation.SectionDescription, FromHtmlOptions.ModeCompact), TextView.BufferType.Normal);
            // Makes links in the converted description respond to taps.
            holder.legalInfoContentTV.MovementMethod = Android.Text.Method.LinkMovementMethod.Instance;

            // Title and content share one size, taken from the normal text type and the stored
            // preference.
            var textSize = Utility.GetPreferredFontSize(Utility.TextType.Normal, AppSettings.TextSizePreference);
            holder.legalInfoTitleTV.TextSize = textSize;
            holder.legalInfoContentTV.TextSize = textSize;

            return view;
        }


        public class LegalInfoHolder : Java.Lang.Object {
            public TextView legalInfoTitleTV { get; set; }
            public TextView legalInfoContentTV { get; set; }

        }

    }
}
