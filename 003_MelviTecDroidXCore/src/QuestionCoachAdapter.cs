/*
 * Supplies a ViewPager with coaching pages, each a RelativeLayout built entirely in code. Their
 * texts, page count and button color come from the ViewModel of the Question_CoachOverlay given to
 * the constructor. The adapter creates each page once, on first request, keeps it in a field,
 * attaches it to the pager in InstantiateItem and only detaches it in DestroyItem, so the page
 * view itself is the key object the pager compares. The first page walks the overlay's toolbar
 * button list, places an arrow and a label for each recognised button, and adds swipe hints around
 * a centred label. The last page's button raises the adapter's ItemClicked event.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.ViewPager.Widget;


namespace MelviTec.DroidXCore
{
    /// <summary>
    /// Pager adapter whose pages are plain views rather than fragment instances; positions 0, 1 and
    /// 2 map to PageOneFragment, PageTwoFragment and PageThreeFragment in that order.
    /// </summary>
    public class QuestionCoachAdapter : PagerAdapter
    {
        /// <summary>
        /// Raised only by PageThreeFragment's button click, with the page view as sender and a
        /// fresh EventArgs; nothing else in this adapter fires it.
        /// </summary>
        public event EventHandler<EventArgs> ItemClicked;

        /// <summary>
        /// Keeps the overlay for the adapter's lifetime; every page reads its texts and colors
        /// through this reference, so it must have a ViewModel before the pager asks for Count or
        /// any page.
        /// </summary>
        public QuestionCoachAdapter(Question_CoachOverlay aQuestionLayout)
        {
            questionCoachLayout = aQuestionLayout;
        }

        /// <summary>
        /// Exposed so the nested page classes, which hold the adapter rather than the overlay, can
        /// reach the ViewModel and the toolbar button list.
        /// </summary>
        public Question_CoachOverlay questionCoachLayout { get; private set; }

        /// <summary>
        /// Cached page views, null until their position is first instantiated and then reused for
        /// the rest of the adapter's life, including after DestroyItem has detached them.
        /// </summary>
        private PageOneFragment m_pageOneFragment;
        private PageTwoFragment m_pageTwoFragment;
        private PageThreeFragment m_pageThreeFragment;

        /// <summary>
        /// Read from the ViewModel on every call; InstantiateItem only knows positions 0 to 2, so a
        /// PageCount above 3 leads to an exception when the pager reaches position 3.
        /// </summary>
        public override int Count
        {
            get { return questionCoachLayout.ViewModel.PageCount; }
        }

        /// <summary>
        /// Creates the page for the position if it is not cached yet, adds it as a child of the
        /// pager and returns the same view as the key object, which IsViewFromObject then matches
        /// by identity.
        /// </summary>
        public override Java.Lang.Object InstantiateItem(View container, int position)
        {
            // The container arrives as a plain View, so it is cast to ViewPager to reach AddView
            // and RemoveView.
            ViewPager viewPager = container.JavaCast<ViewPager>();
            switch (position)
            {
                // Each case builds its page with the container's Context and this adapter, so the
                // page can read the ViewModel and, for page three, raise ItemClicked.
                case 0:
                    if (m_pageOneFragment == null)
                        m_pageOneFragment = new PageOneFragment(container.Context, this);
                    // The cached instance is reattached here each time the pager instantiates this
                    // position again, so state built in the constructor, including ViewModel
                    // texts, is not refreshed.
                    viewPager.AddView(m_pageOneFragment);
                    return m_pageOneFragment;
                case 1:
                    if (m_pageTwoFragment == null)
                        m_pageTwoFragment = new PageTwoFragment(container.Context, this);
                    viewPager.AddView(m_pageTwoFragment);
                    return m_pageTwoFragment;
                case 2:
                    if (m_pageThreeFragment == null)
                        m_pageThreeFragment = new PageThreeFragment(container.Context, this);
                    viewPager.AddView(m_pageThreeFragment);
                    return m_pageThreeFragment;
                // Any position outside 0 to 2 ends here, for example when PageCount reports more
                // pages than this switch covers.
                default:
                    throw new Exception("Unrecognized Position");
            }
        }

        /// <summary>
        /// Only detaches the view from the pager; the cached field still refers to the page, so a
        /// later InstantiateItem adds the same object back instead of building a new one.
        /// </summary>
        public override void DestroyItem(View container, int position, Java.Lang.Object obj)
        {
            container.JavaCast<ViewPager>().RemoveView((obj as View));
        }

        /// <summary>
        /// The key object returned by InstantiateItem is the page view itself, so reference
        /// equality is the whole test.
        /// </summary>
        public override bool IsViewFromObject(View view, Java.Lang.Object obj)
        {
            return view == obj;
        }

        /// <summary>
        /// First coaching page: one arrow and label per recognised toolbar button along the top
        /// right, plus a centred swipe hint with an arrow image on each side.
        /// </summary>
        public class PageOneFragment : RelativeLayout
        {
            /// <summary>
            /// Static, so all instances of this page share the one color built from Rgb(234, 0, 0)
            /// for every coaching label.
            /// </summary>
            private static Android.Graphics.Color m_coachTextColor = Android.Graphics.Color.Rgb(234, 0, 0);

            private ImageView ivBookmarkArrow;
            private ImageView ivQuestionNotesArrow;
            private ImageView ivQuestionFeedbackArrow;
            private ImageView ivTextSizeArrow;
            private ImageView ivToolsArrow;
            private ImageView ivSwipeLeftArrow;
            private ImageView ivSwipeRightArrow;

            private TextView lblBookmarkDescription;
            private TextView lblQuestionNotesDescription;
            private TextView lblQuestionFeedbackDescription;
            private TextView lblTextSizeDescription;
            private TextView lblToolsDescription;
            private TextView lblQuestionNavDescription;

            private QuestionCoachAdapter m_parentAdapter;
            private Context m_context;

            /// <summary>
            /// Holds the button description labels in the order they were added; the last entry is
            /// the anchor the next label is placed to the left of.
            /// </summary>
            private List<TextView> textDescriptionList;

            /// <summary>
            /// The list is created before the toolbar loop because each Add*Tutorial call reads its
            /// last entry to chain the next label.
            /// </summary>
            public PageOneFragment(Context context, QuestionCoachAdapter parentAdapter) : base(context)
            {
                this.m_parentAdapter = parentAdapter;
                this.m_context = context;
                this.textDescriptionList = new List<TextView>();

                // Walks the toolbar buttons in list order, and the list index fixes each arrow's
                // horizontal slot. Entries that match no case still use up an index, so a button
                // after them lands one slot further left. A type listed twice gets two arrows and
                // labels, and its fields keep only the later views.
                for (int index = 0; index < parentAdapter.questionCoachLayout.parentToolbarButtonList.Count; index++)
                {
                    // These five checks are independent ifs, but since one entry equals one enum
                    // value at most one of them runs per index.
                    if (parentAdapter.questionCoachLayout.parentToolbarButtonList[index] == ExamQuestionDetailFragment.ToolbarButton.bookmarkButton)
                    {
                        this.AddBookmarkButtonTutorial(index);
                    }
                    if (parentAdapter.questionCoachLayout.parentToolbarButtonList[index] == ExamQuestionDetailFragment.ToolbarButton.questionNotesButton)
                    {
                        this.AddNotesButtonTutorial(index);
                    }
                    if (parentAdapter.questionCoachLayout.parentToolbarButtonList[index] == ExamQuestionDetailFragment.ToolbarButton.feedbackButton)
                    {
                        this.AddFeedBackButtonTutorial(index);
                    }
                    if (parentAdapter.questionCoachLayout.parentToolbarButtonList[index] == ExamQuestionDetailFragment.ToolbarButton.textSizeButton)
                    {
                        this.AddTextSizeButtonTutorial(index);
                    }
                    if (parentAdapter.questionCoachLayout.parentToolbarButtonList[index] == ExamQuestionDetailFragment.ToolbarButton.toolsButton)
                    {
                        this.AddToolsButtonTutorial(index);
                    }
                }

                // The centred navigation label is built before the swipe arrows because their
                // LeftOf and RightOf rules need its generated Id.
                this.lblQuestionNavDescription = new TextView(context);
                this.lblQuestionNavDescription.Id = View.GenerateViewId();
                this.lblQuestionNavDescription.SetTextColor(m_coachTextColor);
                this.lblQuestionNavDescription.TextAlignment = TextAlignment.Center;
                this.lblQuestionNavDescription.Gravity = GravityFlags.Center;
                this.lblQuestionNavDescription.SetText(this.m_parentAdapter.questionCoachLayout.ViewModel.SwipeToNavigateText, TextView.BufferType.Normal);
                this.lblQuestionNavDescription.SetTextSize(ComplexUnitType.Sp, 20);
                RelativeLayout.LayoutParams questionNavDescriptionParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                // CenterInParent puts the swipe hint in the middle of the page, independent of how
                // many toolbar labels were added above.
                questionNavDescriptionParams.AddRule(LayoutRules.CenterInParent);
                this.lblQuestionNavDescription.LayoutParameters = questionNavDescriptionParams;
                this.AddView(this.lblQuestionNavDescription);

                // The two swipe arrows sit on the label's vertical centre, one on each side, each
                // kept 20 dp away from the label by its margin.
                this.ivSwipeLeftArrow = new ImageView(context);
                this.ivSwipeLeftArrow.Id = View.GenerateViewId();
                this.ivSwipeLeftArrow.SetScaleType(ImageView.ScaleType.FitCenter);
                this.ivSwipeLeftArrow.SetImageResource(Resource.Drawable.coaching_swipe_left);
                RelativeLayout.LayoutParams swipeLeftParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                swipeLeftParams.RightMargin = AndroidUtility.ConvertDpToPixels(context, 20.0f);
                swipeLeftParams.AddRule(LayoutRules.CenterVertical);
                swipeLeftParams.AddRule(LayoutRules.LeftOf, this.lblQuestionNavDescription.Id);
                this.ivSwipeLeftArrow.LayoutParameters = swipeLeftParams;
                this.AddView(this.ivSwipeLeftArrow);

                this.ivSwipeRightArrow = new ImageView(context);
                this.ivSwipeRightArrow.Id = View.GenerateViewId();
                this.ivSwipeRightArrow.SetScaleType(ImageView.ScaleType.FitCenter);
                this.ivSwipeRightArrow.SetImageResource(Resource.Drawable.coaching_swipe_right);
                RelativeLayout.LayoutParams swipeRightParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                swipeRightParams.LeftMargin = AndroidUtility.ConvertDpToPixels(context, 20.0f);
                swipeRightParams.AddRule(LayoutRules.CenterVertical);
                swipeRightParams.AddRule(LayoutRules.RightOf, this.lblQuestionNavDescription.Id);
                this.ivSwipeRightArrow.LayoutParameters = swipeRightParams;
                this.AddView(this.ivSwipeRightArrow);
            }

            /// <summary>
            /// Adds an arrow under the bookmark button's toolbar slot and a description label below
            /// it. The label is chained to the left of the previously added label, or against the
            /// right edge when it is the first.
            /// </summary>
            private void AddBookmarkButtonTutorial(int indexButton)
            {
                this.ivBookmarkArrow = new ImageView(this.m_context);
                this.ivBookmarkArrow.Id = View.GenerateViewId();
                this.ivBookmarkArrow.SetScaleType(ImageView.ScaleType.FitCenter);
                // The bookmark, feedback and tools arrows use the short arrow drawable while the
                // notes and text size arrows use the long one, so neighbouring labels, which sit
                // below their arrows, start at different heights.
                this.ivBookmarkArrow.SetImageResource(Resource.Drawable.tutorial_arrow_short);
                RelativeLayout.LayoutParams bookmarkParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                // Every arrow starts 56 dp below the top edge of the page, under the toolbar row.
                bookmarkParams.TopMargin = AndroidUtility.ConvertDpToPixels(this.m_context, 56.0f);
                // Each toolbar slot is taken as 48 dp wide (2 × 24), with the first arrow 28 dp in
                // from the right. Examples: index 0 gives 28 dp, index 1 gives 76 dp, index 2
                // gives 124 dp.
                float rightMargin = 28f + indexButton * 2 * 24f;
                bookmarkParams.RightMargin = AndroidUtility.ConvertDpToPixels(this.m_context, rightMargin);
                // Both the top and right margins act from the parent's top right corner, so a
                // larger index moves the arrow further left.
                bookmarkParams.AddRule(LayoutRules.AlignParentTop);
                bookmarkParams.AddRule(LayoutRules.AlignParentRight);
                this.ivBookmarkArrow.LayoutParameters = bookmarkParams;
                this.AddView(this.ivBookmarkArrow);

                // Description labels use 14 sp text against 20 sp for the centred page messages.
                this.lblBookmarkDescription = new TextView(this.m_context);
                this.lblBookmarkDescription.Id = View.GenerateViewId();
                this.lblBookmarkDescription.SetTextColor(m_coachTextColor);
                this.lblBookmarkDescription.TextAlignment = TextAlignment.Center;
                this.lblBookmarkDescription.Gravity = GravityFlags.Center;
                this.lblBookmarkDescription.SetText(this.m_parentAdapter.questionCoachLayout.ViewModel.BookmarkText, TextView.BufferType.Normal);
                this.lblBookmarkDescription.SetTextSize(ComplexUnitType.Sp, 14);
                RelativeLayout.LayoutParams bookmarkDescriptionParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                // Below sets only the label's vertical position from its own arrow; its horizontal
                // position comes from the chain rule that follows, not from the arrow.
                bookmarkDescriptionParams.AddRule(LayoutRules.Below, this.ivBookmarkArrow.Id);
                bookmarkDescriptionParams.RightMargin = AndroidUtility.ConvertDpToPixels(this.m_context, 5.0f);
                // Chains labels right to left in toolbar order. For example, with [bookmark,
                // notes, tools] the bookmark label aligns to the parent's right edge, the notes
                // label goes left of it and the tools label left of the notes label, each with a 5
                // dp right margin.
                if (this.textDescriptionList != null && this.textDescriptionList.Count > 0)
                    bookmarkDescriptionParams.AddRule(LayoutRules.LeftOf, this.textDescriptionList[this.textDescriptionList.Count - 1].Id);
                else
                    bookmarkDescriptionParams.AddRule(LayoutRules.AlignParentRight);
                this.lblBookmarkDescription.LayoutParameters = bookmarkDescriptionParams;
                this.AddView(this.lblBookmarkDescription);
                // Appended only after its layout rules are set, so this label becomes the anchor
                // for the next button's label.
                this.textDescriptionList.Add(this.lblBookmarkDescription);
            }

            /// <summary>
            /// Same construction as the bookmark tutorial, with the long arrow drawable and the
            /// ViewModel's NotesText.
            /// </summary>
            private void AddNotesButtonTutorial(int indexButton)
            {
                this.ivQuestionNotesArrow = new ImageView(this.m_context);
                this.ivQuestionNotesArrow.Id = View.GenerateViewId();
                this.ivQuestionNotesArrow.SetScaleType(ImageView.ScaleType.FitCenter);
                this.ivQuestionNotesArrow.SetImageResource(Resource.Drawable.tutorial_arrow_long);
                RelativeLayout.LayoutParams questionNotesParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                questionNotesParams.TopMargin = AndroidUtility.ConvertDpToPixels(this.m_context, 56.0f);
                // Same slot formula as the bookmark arrow: 28 dp plus 48 dp per toolbar index,
                // measured from the right edge.
                float rightMargin = 28f + indexButton * 2 * 24f;
                questionNotesParams.RightMargin = AndroidUtility.ConvertDpToPixels(this.m_context, rightMargin);
                questionNotesParams.AddRule(LayoutRules.AlignParentTop);
                questionNotesParams.AddRule(LayoutRules.AlignParentRight);
                this.ivQuestionNotesArrow.LayoutParameters = questionNotesParams;
                this.AddView(this.ivQuestionNotesArrow);

                this.lblQuestionNotesDescription = new TextView(this.m_context);
                this.lblQuestionNotesDescription.Id = View.GenerateViewId();
                this.lblQuestionNotesDescription.SetTextColor(m_coachTextColor);
                this.lblQuestionNotesDescription.TextAlignment = TextAlignment.Center;
                this.lblQuestionNotesDescription.Gravity = GravityFlags.Center;
                this.lblQuestionNotesDescription.SetText(this.m_parentAdapter.questionCoachLayout.ViewModel.NotesText, TextView.BufferType.Normal);
                this.lblQuestionNotesDescription.SetTextSize(ComplexUnitType.Sp, 14);
                RelativeLayout.LayoutParams questionNotesDescriptionParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                questionNotesDescriptionParams.AddRule(LayoutRules.Below, this.ivQuestionNotesArrow.Id);
                questionNotesDescriptionParams.RightMargin = AndroidUtility.ConvertDpToPixels(this.m_context, 5.0f);
                if (this.textDescriptionList != null && this.textDescriptionList.Count > 0)
                    questionNotesDescriptionParams.AddRule(LayoutRules.LeftOf, this.textDescriptionList[this.textDescriptionList.Count - 1].Id);
                else
                    questionNotesDescriptionParams.AddRule(LayoutRules.AlignParentRight);
                this.lblQuestionNotesDescription.LayoutParameters = questionNotesDescriptionParams;
                this.AddView(this.lblQuestionNotesDescription);
                this.textDescriptionList.Add(this.lblQuestionNotesDescription);
            }

            /// <summary>
            /// Same construction as the bookmark tutorial, with the short arrow and the ViewModel's
            /// FeedbackText, joining the same label chain.
            /// </summary>
            private void AddFeedBackButtonTutorial(int indexButton)
            {
                this.ivQuestionFeedbackArrow = new ImageView(this.m_context);
                this.ivQuestionFeedbackArrow.Id = View.GenerateViewId();
                this.ivQuestionFeedbackArrow.SetScaleType(ImageView.ScaleType.FitCenter);
                this.ivQuestionFeedbackArrow.SetImageResource(Resource.Drawable.tutorial_arrow_short);
                RelativeLayout.LayoutParams feedbackParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                feedbackParams.TopMargin = AndroidUtility.ConvertDpToPixels(this.m_context, 56.0f);
                float rightMargin = 28f + indexButton * 2 * 24f;
                feedbackParams.RightMargin = AndroidUtility.ConvertDpToPixels(this.m_context, rightMargin);
                feedbackParams.AddRule(LayoutRules.AlignParentTop);
                feedbackParams.AddRule(LayoutRules.AlignParentRight);
                this.ivQuestionFeedbackArrow.LayoutParameters = feedbackParams;
                this.AddView(this.ivQuestionFeedbackArrow);

                this.lblQuestionFeedbackDescription = new TextView(this.m_context);
                this.lblQuestionFeedbackDescription.Id = View.GenerateViewId();
                this.lblQuestionFeedbackDescription.SetTextColor(m_coachTextColor);
                this.lblQuestionFeedbackDescription.TextAlignment = TextAlignment.Center;
                this.lblQuestionFeedbackDescription.Gravity = GravityFlags.Center;
                this.lblQuestionFeedbackDescription.SetText(this.m_parentAdapter.questionCoachLayout.ViewModel.FeedbackText, TextView.BufferType.Normal);
                this.lblQuestionFeedbackDescription.SetTextSize(ComplexUnitType.Sp, 14);
                RelativeLayout.LayoutParams feedbackDescriptionParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                feedbackDescriptionParams.AddRule(LayoutRules.Below, this.ivQuestionFeedbackArrow.Id);
                feedbackDescriptionParams.RightMargin = AndroidUtility.ConvertDpToPixels(this.m_context, 5.0f);
                if (this.textDescriptionList != null && this.textDescriptionList.Count > 0)
                    feedbackDescriptionParams.AddRule(LayoutRules.LeftOf, this.textDescriptionList[this.textDescriptionList.Count - 1].Id);
                else
                    feedbackDescriptionParams.AddRule(LayoutRules.AlignParentRight);
                this.lblQuestionFeedbackDescription.LayoutParameters = feedbackDescriptionParams;
                this.AddView(this.lblQuestionFeedbackDescription);
                this.textDescriptionList.Add(this.lblQuestionFeedbackDescription);
            }

            /// <summary>
            /// Same construction as the bookmark tutorial, with the long arrow and the ViewModel's
            /// TextSizeText, joining the same label chain.
            /// </summary>
            private void AddTextSizeButtonTutorial(int indexButton)
            {
                this.ivTextSizeArrow = new ImageView(this.m_context);
                this.ivTextSizeArrow.Id = View.GenerateViewId();
                this.ivTextSizeArrow.SetScaleType(ImageView.ScaleType.FitCenter);
                this.ivTextSizeArrow.SetImageResource(Resource.Drawable.tutorial_arrow_long);
                RelativeLayout.LayoutParams textSizeParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                textSizeParams.TopMargin = AndroidUtility.ConvertDpToPixels(this.m_context, 56.0f);
                float rightMargin = 28f + indexButton * 2 * 24f;
                textSizeParams.RightMargin = AndroidUtility.ConvertDpToPixels(this.m_context, rightMargin);
                textSizeParams.AddRule(LayoutRules.AlignParentTop);
                textSizeParams.AddRule(LayoutRules.AlignParentRight);
                this.ivTextSizeArrow.LayoutParameters = textSizeParams;
                this.AddView(this.ivTextSizeArrow);

                this.lblTextSizeDescription = new TextView(this.m_context);
                this.lblTextSizeDescription.Id = View.GenerateViewId();
                this.lblTextSizeDescription.SetTextColor(m_coachTextColor);
                this.lblTextSizeDescription.TextAlignment = TextAlignment.Center;
                this.lblTextSizeDescription.Gravity = GravityFlags.Center;
                this.lblTextSizeDescription.SetText(this.m_parentAdapter.questionCoachLayout.ViewModel.TextSizeText, TextView.BufferType.Normal);
                this.lblTextSizeDescription.SetTextSize(ComplexUnitType.Sp, 14);
                RelativeLayout.LayoutParams textSizeDescriptionParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                textSizeDescriptionParams.AddRule(LayoutRules.Below, this.ivTextSizeArrow.Id);
                textSizeDescriptionParams.RightMargin = AndroidUtility.ConvertDpToPixels(this.m_context, 5.0f);
                if (this.textDescriptionList != null && this.textDescriptionList.Count > 0)
                    textSizeDescriptionParams.AddRule(LayoutRules.LeftOf, this.textDescriptionList[this.textDescriptionList.Count - 1].Id);
                else
                    textSizeDescriptionParams.AddRule(LayoutRules.AlignParentRight);
                this.lblTextSizeDescription.LayoutParameters = textSizeDescriptionParams;
                this.AddView(this.lblTextSizeDescription);
                this.textDescriptionList.Add(this.lblTextSizeDescription);
            }

            /// <summary>
            /// Same construction as the bookmark tutorial, with the short arrow and the ViewModel's
            /// ToolsText; if tools comes first in the toolbar list its label takes the right edge.
            /// </summary>
            private void AddToolsButtonTutorial(int indexButton)
            {
                this.ivToolsArrow = new ImageView(this.m_context);
                this.ivToolsArrow.Id = View.GenerateViewId();
                this.ivToolsArrow.SetScaleType(ImageView.ScaleType.FitCenter);
                this.ivToolsArrow.SetImageResource(Resource.Drawable.tutorial_arrow_short);
                RelativeLayout.LayoutParams toolsParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                toolsParams.TopMargin = AndroidUtility.ConvertDpToPixels(this.m_context, 56.0f);
                float rightMargin = 28f + indexButton * 2 * 24f;
                toolsParams.RightMargin = AndroidUtility.ConvertDpToPixels(this.m_context, rightMargin);
                toolsParams.AddRule(LayoutRules.AlignParentTop);
                toolsParams.AddRule(LayoutRules.AlignParentRight);
                this.ivToolsArrow.LayoutParameters = toolsParams;
                this.AddView(this.ivToolsArrow);

                this.lblToolsDescription = new TextView(this.m_context);
                this.lblToolsDescription.Id = View.GenerateViewId();
                this.lblToolsDescription.SetTextColor(m_coachTextColor);
                this.lblToolsDescription.TextAlignment = TextAlignment.Center;
                this.lblToolsDescription.Gravity = GravityFlags.Center;
                this.lblToolsDescription.SetText(this.m_parentAdapter.questionCoachLayout.ViewModel.ToolsText, TextView.BufferType.Normal);
                this.lblToolsDescription.SetTextSize(ComplexUnitType.Sp, 14);
                RelativeLayout.LayoutParams toolsDescriptionParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                toolsDescriptionParams.AddRule(LayoutRules.Below, this.ivToolsArrow.Id);
                toolsDescriptionParams.RightMargin = AndroidUtility.ConvertDpToPixels(this.m_context, 5.0f);
                if (this.textDescriptionList != null && this.textDescriptionList.Count > 0)
                    toolsDescriptionParams.AddRule(LayoutRules.LeftOf, this.textDescriptionList[this.textDescriptionList.Count - 1].Id);
                else
                    toolsDescriptionParams.AddRule(LayoutRules.AlignParentRight);
                this.lblToolsDescription.LayoutParameters = toolsDescriptionParams;
                this.AddView(this.lblToolsDescription);
                this.textDescriptionList.Add(this.lblToolsDescription);
            }
        }

        /// <summary>
        /// Second coaching page: a centred message with a gesture picture below it on each side,
        /// one for double tap and one for pinch.
        /// </summary>
        public class PageTwoFragment : RelativeLayout
        {
            private static Android.Graphics.Color m_coachTextColor = Android.Graphics.Color.Rgb(234, 0, 0);

            private TextView lblZoomGestureDescription;
            private ImageView ivPinchGesturePicture;
            private ImageView ivDoubleTapGesturePicture;

            private QuestionCoachAdapter m_parentAdapter;

            /// <summary>
            /// The centred label is created first because both pictures reference its Id in their
            /// Below and alignment rules.
            /// </summary>
            public PageTwoFragment(Context context, QuestionCoachAdapter parentAdapter) : base(context)
            {
                m_parentAdapter = parentAdapter;
                lblZoomGestureDescription = new TextView(context);
                lblZoomGestureDescription.Id = View.GenerateViewId();
                lblZoomGestureDescription.SetTextColor(m_coachTextColor);
                lblZoomGestureDescription.TextAlignment = TextAlignment.Center;
                lblZoomGestureDescription.Gravity = GravityFlags.Center;
                lblZoomGestureDescription.SetText(m_parentAdapter.questionCoachLayout.ViewModel.PinchOrDoubleTapToChangeTextSizeText, TextView.BufferType.Normal);
                lblZoomGestureDescription.SetTextSize(ComplexUnitType.Sp, 20);

                RelativeLayout.LayoutParams zoomGestureDescriptionParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                zoomGestureDescriptionParams.AddRule(LayoutRules.CenterInParent);
                lblZoomGestureDescription.LayoutParameters = zoomGestureDescriptionParams;
                this.AddView(lblZoomGestureDescription);

                // The double tap picture sits below the label with its left edge aligned to the
                // label's left edge, then pushed 20 dp inward by its left margin.
                this.ivDoubleTapGesturePicture = new ImageView(context);
                this.ivDoubleTapGesturePicture.Id = View.GenerateViewId();
                this.ivDoubleTapGesturePicture.SetScaleType(ImageView.ScaleType.FitCenter);
                this.ivDoubleTapGesturePicture.SetImageResource(Resource.Drawable.finger_double_tap);
                RelativeLayout.LayoutParams doubleTapGestureParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                doubleTapGestureParams.LeftMargin = AndroidUtility.ConvertDpToPixels(context, 20.0f);
                doubleTapGestureParams.AddRule(LayoutRules.Below, this.lblZoomGestureDescription.Id);
                doubleTapGestureParams.AddRule(LayoutRules.AlignLeft, this.lblZoomGestureDescription.Id);
                this.ivDoubleTapGesturePicture.LayoutParameters = doubleTapGestureParams;
                this.AddView(this.ivDoubleTapGesturePicture);

                // The pinch picture mirrors the double tap one: below the label, right edges
                // aligned, moved 20 dp inward by its right margin.
                this.ivPinchGesturePicture = new ImageView(context);
                this.ivPinchGesturePicture.Id = View.GenerateViewId();
                this.ivPinchGesturePicture.SetScaleType(ImageView.ScaleType.FitCenter);
                this.ivPinchGesturePicture.SetImageResource(Resource.Drawable.finger_zoom_out);
                RelativeLayout.LayoutParams pinchGestureParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                pinchGestureParams.RightMargin = AndroidUtility.ConvertDpToPixels(context, 20.0f);
                pinchGestureParams.AddRule(LayoutRules.Below, this.lblZoomGestureDescription.Id);
                pinchGestureParams.AddRule(LayoutRules.AlignRight, this.lblZoomGestureDescription.Id);
                this.ivPinchGesturePicture.LayoutParameters = pinchGestureParams;
                this.AddView(this.ivPinchGesturePicture);
            }
        }

        /// <summary>
        /// Last coaching page: a centred completion message with a checkmark below it and a
        /// full-width-style button near the bottom that reports completion through the adapter.
        /// </summary>
        public class PageThreeFragment : RelativeLayout
        {
            private static Android.Graphics.Color m_coachTextColor = Android.Graphics.Color.Rgb(234, 0, 0);

            private TextView lblTutorialEndNotification;
            private ImageView ivTutorialEndCheckmark;

            private Button btnCompleteCoaching;

            private QuestionCoachAdapter m_parentAdapter;

            /// <summary>
            /// The checkmark depends on the message label's Id and the button depends only on the
            /// parent, so the label must get its Id before the checkmark rules are added.
            /// </summary>
            public PageThreeFragment(Context context, QuestionCoachAdapter parentAdapter) : base(context)
            {

                this.m_parentAdapter = parentAdapter;
                lblTutorialEndNotification = new TextView(context);
                lblTutorialEndNotification.Id = View.GenerateViewId();
                lblTutorialEndNotification.SetTextColor(m_coachTextColor);
                lblTutorialEndNotification.TextAlignment = TextAlignment.Center;
                lblTutorialEndNotification.Gravity = GravityFlags.Center;
                lblTutorialEndNotification.SetText(m_parentAdapter.questionCoachLayout.ViewModel.GoodToGoText, TextView.BufferType.Normal);
                lblTutorialEndNotification.SetTextSize(ComplexUnitType.Sp, 20);
                RelativeLayout.LayoutParams msgParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                msgParams.AddRule(LayoutRules.CenterInParent);
                lblTutorialEndNotification.LayoutParameters = msgParams;
                this.AddView(lblTutorialEndNotification);

                this.ivTutorialEndCheckmark = new ImageView(context);
                this.ivTutorialEndCheckmark.Id = View.GenerateViewId();
                this.ivTutorialEndCheckmark.SetScaleType(ImageView.ScaleType.FitCenter);
                this.ivTutorialEndCheckmark.SetImageResource(Resource.Drawable.coaching_icon_checkbox_checked);

                // The checkmark is 20 dp below the message and centred horizontally on the page,
                // not on the label.
                RelativeLayout.LayoutParams checkmarkParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                checkmarkParams.TopMargin = AndroidUtility.ConvertDpToPixels(context, 20.0f);
                checkmarkParams.AddRule(LayoutRules.Below, this.lblTutorialEndNotification.Id);
                checkmarkParams.AddRule(LayoutRules.CenterHorizontal);
                this.ivTutorialEndCheckmark.LayoutParameters = checkmarkParams;
                this.AddView(this.ivTutorialEndCheckmark);

                // The background comes from the ViewModel's BlueColor string, converted by
                // AndroidUtility.ParseHexStringToColor, and the caption from ContinueText.
                this.btnCompleteCoaching = new Button(context);
                this.btnCompleteCoaching.Id = View.GenerateViewId();
                this.btnCompleteCoaching.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(m_parentAdapter.questionCoachLayout.ViewModel.BlueColor));
                this.btnCompleteCoaching.SetTextColor(Android.Graphics.Color.White);
                this.btnCompleteCoaching.Text = m_parentAdapter.questionCoachLayout.ViewModel.ContinueText;
                // Removing the handler before adding it keeps exactly one subscription, so one tap
                // raises ItemClicked once.
                this.btnCompleteCoaching.Click -= this.btnCompleteCoaching_Click;
                this.btnCompleteCoaching.Click += this.btnCompleteCoaching_Click;
                // Fixed size of 300 by 40 dp, converted to pixels for this context, placed 60 dp
                // above the bottom edge and centred horizontally.
                RelativeLayout.LayoutParams btnCompleteCoachingParams = new RelativeLayout.LayoutParams(AndroidUtility.ConvertDpToPixels(context, 300.0f), AndroidUtility.ConvertDpToPixels(context, 40.0f));
                btnCompleteCoachingParams.BottomMargin = AndroidUtility.ConvertDpToPixels(context, 60.0f);
                btnCompleteCoachingParams.AddRule(LayoutRules.AlignParentBottom);
                btnCompleteCoachingParams.AddRule(LayoutRules.CenterHorizontal);
                this.btnCompleteCoaching.LayoutParameters = btnCompleteCoachingParams;
                this.AddView(this.btnCompleteCoaching);
            }

            /// <summary>
            /// Forwards the tap to the adapter's ItemClicked with this page as the sender, so
            /// listeners subscribe on the adapter rather than on the page.
            /// </summary>
            private void btnCompleteCoaching_Click(object sender, EventArgs e)
            {
                // With no subscribers the event field is null and the click does nothing.
                if (m_parentAdapter.ItemClicked != null)
                {
                    EventArgs eventArgs = new EventArgs();
                    m_parentAdapter.ItemClicked(this, eventArgs);
                }
            }
        }
    }
}
