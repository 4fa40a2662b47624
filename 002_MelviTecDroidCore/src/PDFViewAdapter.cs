/*
 * RecyclerView adapter that shows a PDF as a vertical list of page bitmaps with an optional
 * page-number label. The bitmaps come from the list passed in by the owning PDFView, and
 * LoadMorePage appends further pages, so the list can grow while the total page count stays fixed.
 */
using System.Collections.Generic;

using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Android.Gestures;
using static Android.Support.V7.Widget.RecyclerView;
using static Android.Support.V7.Widget.LinearLayoutManager;
using MelviTec.ViewModel;
using MelviTec.BusinessModel;
using Android.Graphics;
using Android.Graphics.Pdf;

namespace MelviTec.DroidCore
{
    public class PDFViewAdapter : Adapter {

        private List<Bitmap> mDataset;
        private PDFView mParentPDFView;
        private int mPageContainerHeight;
        private int mPageCount;
        /// <summary>
        /// A page count or container height of 0 turns off the page label or the fixed page height
        /// respectively.
        /// </summary>
        public PDFViewAdapter(PDFView aParentPDFView, List<Bitmap> pageDataset, int aPageCount = 0, int aPageContainerHeight = 0) {
            mParentPDFView = aParentPDFView;
            mDataset = pageDataset;
            mPageContainerHeight = aPageContainerHeight;
            mPageCount = aPageCount;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Clears the list object passed to the constructor, so the caller's list is emptied
            // too.
            mDataset.Clear();
        }

        public override int ItemCount {
            get {
                return mDataset.Count;
            }
        }


        public override void OnBindViewHolder(ViewHolder holder, int position) {
            PDFPageHolder pdfHolder = holder as PDFPageHolder;
            // A positive height gives every page the same fixed container height; otherwise the
            // cell layout's own height is kept.
            if (mPageContainerHeight > 0)
            {
                LinearLayout.LayoutParams layoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, mPageContainerHeight);
                pdfHolder.pageContainer.LayoutParameters = layoutParams;
            }
            pdfHolder.pagePDF.SetImageBitmap(mDataset[position]);
            if (mPageCount > 0)
            {
                // Labels use the full page count, not the loaded count: position 0 of a 12-page
                // document shows "1/12".
                pdfHolder.pageNumberPDF.Text = (position + 1).ToString() + "/" + mPageCount.ToString();
            }
            else
            {
                pdfHolder.pageNumberPDF.Visibility = ViewStates.Gone;
            }
        }     

        public override ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType) {

            View pageCellView = LayoutInflater.From(parent.Context).Inflate(MelviTec.DroidCore.Resource.Layout.PDFViewCell, parent, false);

            PDFPageHolder holder = new PDFPageHolder(pageCellView);
            return holder;
        }

        public void LoadMorePage(List<Bitmap> pageDataset)
        {
            foreach (Bitmap bitmap in pageDataset)
            {
                mDataset.Add(bitmap);
            }
            // NotifyDataSetChanged rebinds every visible row, not just the new ones.
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Caches the container, page image and page number views of one cell so binding avoids
        /// repeated lookups.
        /// </summary>
        public class PDFPageHolder : ViewHolder {

            public LinearLayout pageContainer { get; private set; }
            public ImageView pagePDF { get; private set; }
            public TextView pageNumberPDF { get; private set; }
            public PDFPageHolder(View itemView) : base(itemView) {
                pageContainer = itemView.FindViewById<LinearLayout>(MelviTec.DroidCore.Resource.Id.pagecontainer);
                pagePDF = itemView.FindViewById<ImageView>(MelviTec.DroidCore.Resource.Id.pdfpage);
                pageNumberPDF = itemView.FindViewById<TextView>(MelviTec.DroidCore.Resource.Id.pdfpagenumber);
            }
        }
    }
}
