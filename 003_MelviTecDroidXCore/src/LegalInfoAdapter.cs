/*
 * Feeds a list with one row per legal-info entry in the activity's view model. Each row shows the
 * entry's name, looked up by property ID and rendered from HTML, and its value, rendered as HTML
 * in a WebView. Link taps in that WebView go to a nested client that hands web addresses to an
 * external viewer.
 */
using System;
using Android.Runtime;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using Java.Lang;
using System.Linq;
using MelviTec.BusinessModel;
using Android.Net;
using Android.Text;

namespace MelviTec.DroidXCore
{
	public class LegalInfoAdapter : BaseAdapter
	{
		private ActivityLegalInfoView m_activityLegalInfoView;

		public LegalInfoAdapter (ActivityLegalInfoView activity) 
		{
			m_activityLegalInfoView = activity;
		}

		public override int Count {
			get {
				// The row count follows the view model's SourceData, and GetView reads the entry
				// by the same position.
				return m_activityLegalInfoView.ViewModel.SourceData.Count();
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

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			// Recycled rows are reused, but the view lookups and a new WebView client are redone
			// on every call because the holder is not stored on the view.
			View view = convertView ?? m_activityLegalInfoView.LayoutInflater.Inflate (Resource.Layout.ActivityLegalInfoCell, parent, false);
			LegalInfoAdapter.OverviewCellHoler holder = new LegalInfoAdapter.OverviewCellHoler 
			{
				legalInfoTitleTV = view.FindViewById<TextView> (Resource.Id.legalinfo_title_tv),
				legalInfoContentTV = view.FindViewById<TextView> (Resource.Id.legalinfo_content_tv),
			
			};
			// Hide TextView
			holder.legalInfoContentTV.Visibility = ViewStates.Gone;

			// Show Webview
			holder.legalInfoContentWV = view.FindViewById<WebView>(Resource.Id.legalinfo_content_wv);
			// The plain content TextView is hidden and the WebView shown instead, so the value's
			// HTML is rendered as a web page.
			holder.legalInfoContentWV.Visibility = ViewStates.Visible;
			holder.legalInfoContentWV.VerticalScrollBarEnabled = false;
			holder.legalInfoContentWV.HorizontalScrollBarEnabled = false;
			holder.legalInfoContentWV.SetWebViewClient(new LegalInfoContentWebViewClient(m_activityLegalInfoView, position));

			// Show legal content
			LearningActivityPropertyValue legalInfo = m_activityLegalInfoView.ViewModel.SourceData[position];
			// The title is not stored on the entry itself; it comes from the view model's
			// ID-to-name map keyed by the entry's property ID.
			holder.legalInfoTitleTV.SetText(AndroidUtility.ConvertHTMLtoSpanned(m_activityLegalInfoView.ViewModel.ActivityPropertyIDToNameMap[legalInfo.LearningActivityPropertyID], FromHtmlOptions.ModeCompact), TextView.BufferType.Normal);
			// A null base URL means the HTML is loaded with no page origin, so relative links in
			// it have nothing to resolve against.
			holder.legalInfoContentWV.LoadDataWithBaseURL(null, legalInfo.PropertyValue, "text/html; charset=utf-8", "UTF-8", null);

			return view;
		}

		public class OverviewCellHoler : Java.Lang.Object
		{
			public TextView legalInfoTitleTV { get; set; }
			public TextView legalInfoContentTV { get; set; }
			public WebView legalInfoContentWV { get; set; }
		}

		// Handles link click in webview
		public class LegalInfoContentWebViewClient : WebViewClient 
		{
			ActivityLegalInfoView m_parentActivity;
			int m_currentIndex;
			public LegalInfoContentWebViewClient(ActivityLegalInfoView aParentActivity, int aIndex) {
				m_parentActivity = aParentActivity;
				m_currentIndex = aIndex;
			}

			public override bool ShouldOverrideUrlLoading(WebView view, string url) {
				if (!string.IsNullOrEmpty(url)) {
					// Addresses beginning with "http" or "www" open in an external app, and
					// returning true keeps the WebView from navigating itself; any other address
					// returns false and loads inside the WebView.
					if (url.StartsWith("http") || url.StartsWith("www")) {
						view.Context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)));
						return true;
					}
				}
				return false;
			}
		}
	}
}
