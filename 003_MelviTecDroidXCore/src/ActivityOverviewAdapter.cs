/*
 * Supplies list rows for ActivityOverviewView, one for each entry in its view model's
 * LearningActivityInformationList. GetView reuses or inflates a row and fills its title TextView
 * with the section title converted from HTML. It loads the section description HTML into the row's
 * WebView, then sizes the title from the user's text size preference. Rows read the list by
 * position, so Count and the list must stay in step.
 */
using System;
using System.Linq;

using Android.Widget;
using Android.Views;
using Android.Content;

using Android.Net;
using Android.Webkit;
using Java.Lang;
using MelviTec.BusinessModel;


namespace MelviTec.DroidXCore
{
    public class ActivityOverviewAdapter : BaseAdapter
    {
        private ActivityOverviewView m_activityOverviewView;

        public ActivityOverviewAdapter(ActivityOverviewView activity)
        {
            m_activityOverviewView = activity;
        }



        public override int Count
        {
            get
            {
                // Count is read from the view model on each call, so it follows the list's current
                // length.
                return m_activityOverviewView.ViewModel.LearningActivityInformationList.Count();

            }
        }

        public override Java.Lang.Object GetItem (int position)
        {
            // Row data is read straight from the view model in GetView, so no item object is
            // returned here.
            return null;
        }

        public override long GetItemId(int position)
        {
            // The position doubles as the row id, e.g. the third row has id 2.
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
        
            // A recycled row is reused as is; otherwise the cell is inflated with attachToRoot
            // false because the list attaches the row itself.
            var convertItemView = convertView ?? m_activityOverviewView.LayoutInflater.Inflate (Resource.Layout.ActivityOverviewCell, parent, false);


            // The title and content views are looked up again on every bind, whether the row is
            // new or recycled.
            var holder = new OverviewCellHoler 
            {
                overviewTitleTV = convertItemView.FindViewById<TextView>(Resource.Id.everview_title_tv),
                overviewContentWV =  convertItemView.FindViewById<WebView>(Resource.Id.overview_content_wv)
            };


            // A new client carrying this row's position is set each time the row is bound.
            holder.overviewContentWV.SetWebViewClient (new OverviewContentWebViewClient (m_activityOverviewView, position));

            var _learningActivityInformation = m_activityOverviewView.ViewModel.LearningActivityInformationList[position];

            //Setup Section Title
            holder.overviewTitleTV.SetText (AndroidUtility.ConvertHTMLtoSpanned(_learningActivityInformation.SectionTitle, Android.Text.FromHtmlOptions.ModeLegacy), TextView.BufferType.Normal);

            System.Console.WriteLine ("GetView position: " + position.ToString ());

            //Setup Section Content HTML in Webview
            holder.overviewContentWV.LoadData (_learningActivityInformation.SectionDescription, "text/html; charset=utf-8", "UTF-8");

            float _titleFontSize = Utility.GetPreferredFontSize (Utility.TextType.ContentHeader, AppSettings.TextSizePreference);
            // The size is applied on every bind, so recycled and new rows both pick up the current
            // preference.
            holder.overviewTitleTV.TextSize = _titleFontSize;

            return convertItemView;
        }

        public class OverviewCellHoler : Java.Lang.Object
        {
            public TextView overviewTitleTV {get;set;}

            public WebView overviewContentWV {get;set;}
        }

        public class OverviewContentWebViewClient : WebViewClient
        {
            private ActivityOverviewView m_parentActivity;
            private int m_currentIndex; 

            public OverviewContentWebViewClient(ActivityOverviewView aParentActivity, int aIndex)
            {
                m_parentActivity = aParentActivity;
                m_currentIndex = aIndex;
            }
        }
    }
}
