/*
 * Draws a horizontally scrolling row of boxed text labels whose edges fade out. The constructors
 * build the fixed structure once: a HorizontalScrollView filling the frame, a horizontal
 * LinearLayout inside it, and two 20dp gradient views laid over the left and right edges.
 * Assigning LabelStringList clears and rebuilds every label box. A label that contains the
 * checkmark keyword shows its text with the keyword removed, followed by a green checkmark icon.
 * ViewList holds the built boxes in the same order as the strings, so a caller can match a tapped
 * box to its label.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;

namespace MelviTec.DroidXCore
{
    public class CustomScrollListLabelInBox : FrameLayout
    {
        #region Private Variable

        private HorizontalScrollView m_scrollViewContainer;
        private LinearLayout m_contentContainerLinearLayout;

        private View m_leftBlurView;
        private View m_rightBlurView;

        //The view list created for user to check with when implement their tapEvent.
        private List<LinearLayout> m_viewList;


        private Context m_context;

        /// <summary>
        /// Alpha steps down from E6 to 4D, so the fade is most opaque at the outer edge and clears
        /// toward the content.
        /// </summary>
        private int[] _leftColor = new int[] { AndroidUtility.ParseHexStringToIntColor("#E6FFFFFF"),
                                               AndroidUtility.ParseHexStringToIntColor("#99FFFFFF"),
                                               AndroidUtility.ParseHexStringToIntColor("#4DFFFFFF") };

        private int[] _rightColor = new int[] { AndroidUtility.ParseHexStringToIntColor("#4DFFFFFF"),
                                                AndroidUtility.ParseHexStringToIntColor("#99FFFFFF"),
                                                AndroidUtility.ParseHexStringToIntColor("#E6FFFFFF") };

        #endregion Private Variable

        #region Public Property

        /// <summary>
        /// This is the same list instance every time; each rebuild clears and refills it rather
        /// than replacing it.
        /// </summary>
        public List<LinearLayout> ViewList
        {
            get { return m_viewList; }
        } 

        private List<string> m_labelStringList;
        public List<string> LabelStringList
        {
            get { return m_labelStringList; }
            // Every assignment rebuilds all labels; changing the list's contents afterwards does
            // not, and assigning null makes ConstructElement throw in its foreach.
            set 
            { 
                m_labelStringList = value;
                ConstructElement();
            }
        }

        private int m_labelCount
        {
            get
            {
                // Until a list has been assigned, m_labelStringList is null, so LabelCount throws.
                return m_labelStringList.Count;
            }
        }
        public int LabelCount
        {
            get { return m_labelCount; }
        }

        private string m_checkmarkKeyword;
        public string CheckmarkKeyword
        {
            get
            {
                // A null or empty keyword falls back to "Claimed"; setting the keyword does not
                // rebuild existing labels, so it must be set before LabelStringList.
                if(string.IsNullOrEmpty(m_checkmarkKeyword))
                {
                    return "Claimed";
                }
                return m_checkmarkKeyword;
            }
            set
            {
                m_checkmarkKeyword = value;
            }
        } 

        #endregion Public Property

        #region Constructor

        /// <summary>
        /// All three constructors build the same container, so the view works from code and from
        /// XML layouts.
        /// </summary>
        public CustomScrollListLabelInBox(Context context) : base(context) 
        {
            ConstructContainer(context);
        }
        public CustomScrollListLabelInBox(Context context, IAttributeSet attrs) : base(context, attrs) 
        {
            ConstructContainer(context);
        }
        public CustomScrollListLabelInBox(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) 
        {
            ConstructContainer(context);
        }

        #endregion Constructor

        #region Declare Element in Scroll List

        /// <summary>
        /// Children are added scroll view first, then the two fade views; a FrameLayout draws later
        /// children on top, so the fades cover the scrolling content's edges.
        /// </summary>
        private void ConstructContainer(Context aContext)
        {
            m_viewList = new List<LinearLayout>();

            m_context = aContext;

            m_scrollViewContainer = new HorizontalScrollView(m_context);
            m_scrollViewContainer.Id = Android.Views.View.GenerateViewId();
            m_scrollViewContainer.HorizontalScrollBarEnabled = false;

            LayoutParams layoutParams1 = new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
            m_scrollViewContainer.LayoutParameters = layoutParams1;

            AddView(m_scrollViewContainer);

            // make left Blur View
            GradientDrawable leftDrawable = new GradientDrawable(GradientDrawable.Orientation.LeftRight, _leftColor);

            m_leftBlurView = new View(m_context);
            m_leftBlurView.Id = Android.Views.View.GenerateViewId();
            m_leftBlurView.Background = leftDrawable;

            // Both fade strips are 20dp wide, converted to pixels for the current screen density.
            int blurArea = 20; //dp
            LayoutParams layoutParams2 = new LayoutParams(AndroidUtility.ConvertDpToPixels(m_context, blurArea), LayoutParams.MatchParent);
            layoutParams2.Gravity = GravityFlags.Left;
            m_leftBlurView.LayoutParameters = layoutParams2;

            AddView(m_leftBlurView);

            // make right Blur view
            GradientDrawable rightDrawable = new GradientDrawable(GradientDrawable.Orientation.RightLeft, _leftColor);

            m_rightBlurView = new View(m_context);
            m_rightBlurView.Id = Android.Views.View.GenerateViewId();
            m_rightBlurView.Background = rightDrawable;

            LayoutParams layoutParams3 = new LayoutParams(AndroidUtility.ConvertDpToPixels(m_context, blurArea), LayoutParams.MatchParent);
            layoutParams3.Gravity = GravityFlags.Right;
            m_rightBlurView.LayoutParameters = layoutParams3;

            AddView(m_rightBlurView);

            // add container on scrollView
            m_contentContainerLinearLayout = new LinearLayout(m_context);
            m_contentContainerLinearLayout.Id = Android.Views.View.GenerateViewId();
            m_contentContainerLinearLayout.Orientation = Orientation.Horizontal;
            
            ViewGroup.LayoutParams layoutParams4 = new ViewGroup.LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
            m_contentContainerLinearLayout.LayoutParameters = layoutParams4;

            // Labels go into this LinearLayout, since a HorizontalScrollView holds a single direct
            // child.
            m_scrollViewContainer.AddView(m_contentContainerLinearLayout);
        }
        private void ConstructElement()
        {
            // Both the drawn views and ViewList are cleared so they stay index-aligned with the
            // new strings.
            m_contentContainerLinearLayout.RemoveAllViews();
            m_viewList.Clear();

            int tempCounter = 0;
            foreach (string content in m_labelStringList)
            {
                LinearLayout label_view = new LinearLayout(m_context);
                label_view.Background = Resources.GetDrawable(Resource.Drawable.border_blue);
                label_view.Orientation = Orientation.Horizontal;

                LinearLayout.LayoutParams layoutParams0 = new LinearLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.MatchParent);
                layoutParams0.Weight = 1;
                // Outer labels get a 20dp outer margin and 5dp between boxes; with three labels
                // the margins are 20/5, 5/5 and 5/20, and a single label takes the first branch
                // and gets 20/5.
                if (tempCounter == 0)
                {
                    layoutParams0.SetMargins(AndroidUtility.ConvertDpToPixels(m_context, 20), 0, AndroidUtility.ConvertDpToPixels(m_context, 5), 0);
                }
                else if (tempCounter == m_labelStringList.Count - 1)
                {
                    layoutParams0.SetMargins(AndroidUtility.ConvertDpToPixels(m_context, 5), 0, AndroidUtility.ConvertDpToPixels(m_context, 20), 0);
                }
                else
                {
                    layoutParams0.SetMargins(AndroidUtility.ConvertDpToPixels(m_context, 5), 0, AndroidUtility.ConvertDpToPixels(m_context, 5), 0);
                }
                
                label_view.LayoutParameters = layoutParams0;

                m_contentContainerLinearLayout.AddView(label_view);

                // add text first
                TextView labelButton_textView = new TextView(m_context);
                // Replace removes every case-sensitive occurrence of the keyword, so "Quiz
                // Claimed" shows as "Quiz " when the keyword is "Claimed".
                labelButton_textView.Text = m_labelStringList[tempCounter].Replace(CheckmarkKeyword, "");
                labelButton_textView.TextAlignment = TextAlignment.Center;
                // The value is in scaled pixels, so it follows the user's font size setting.
                labelButton_textView.TextSize = 10;
                labelButton_textView.SetMaxLines(1);
                labelButton_textView.SetTextColor(Color.Black);

                LinearLayout.LayoutParams layoutParams1 = new LinearLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.MatchParent);
                layoutParams1.SetMargins(AndroidUtility.ConvertDpToPixels(m_context, 10), AndroidUtility.ConvertDpToPixels(m_context, 5), 
                                         AndroidUtility.ConvertDpToPixels(m_context, 10), AndroidUtility.ConvertDpToPixels(m_context, 5));
                
                layoutParams1.Weight = 1;
                labelButton_textView.LayoutParameters = layoutParams1;

                label_view.AddView(labelButton_textView);

                // add imageview if marked "Claimed"
                if (m_labelStringList[tempCounter].Contains(CheckmarkKeyword))
                {
                    ImageView checkmarkView = new ImageView(m_context);
                    checkmarkView.SetBackgroundColor(AndroidUtility.ParseHexStringToColor("#5DA909"));
                    checkmarkView.SetImageResource(Resource.Drawable.icon_checkmark);
                    checkmarkView.SetScaleType(ImageView.ScaleType.FitCenter);
                    checkmarkView.SetAdjustViewBounds(true);

                    // Fixed 24dp square with weight 0, so the icon keeps its size while the
                    // weighted text takes the remaining width.
                    LinearLayout.LayoutParams layoutParams2 = new LinearLayout.LayoutParams(AndroidUtility.ConvertDpToPixels(m_context, 24),AndroidUtility.ConvertDpToPixels(m_context, 24));
                    layoutParams2.SetMargins(0, 0, 0, 0);
                    layoutParams2.Weight = 0;
                    checkmarkView.LayoutParameters = layoutParams2;

                    label_view.AddView(checkmarkView);
                }
  

                //add to viewList
                this.m_viewList.Add(label_view);

                tempCounter++;
            }
        }

        #endregion Declare Element in Scroll List
    }
}
