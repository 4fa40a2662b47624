/*
 * Lays out a horizontal row of at most two bordered label boxes built from a list of strings.
 * Assigning LabelStringList removes the boxes built from the previous list and builds new ones.
 * The first box shows the first string. When more strings follow, the second box shows either the
 * single remaining string or a localized count of the others. A string containing "Claimed" has
 * that word removed and gains a green checkmark, while "Waived" is swapped for its localized word.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;


namespace MelviTec.DroidXCore
{
    public class CustomListLabelInBox : LinearLayout
    {
        /// <summary>
        /// Holds only the boxes added by ConstructElement, so the next rebuild removes exactly
        /// those and leaves any other child views alone.
        /// </summary>
        List<LinearLayout> m_viewList;
        Context m_context;
        List<string> m_labelStringList;

        public List<LinearLayout> ViewList
        {
            get
            {
                return m_viewList;
            }
        }

        public List<string> LabelStringList
        {
            get
            {
                return m_labelStringList;
            }
            set
            {
                // The list must be non-null, because the rebuild reads its Count right away.
                m_labelStringList = value;
                ConstructElement();
            }
        }

        /// <summary>
        /// Reads Count directly, so LabelCount throws if LabelStringList has never been set.
        /// </summary>
        int m_labelCount
        {
            get
            {
                return m_labelStringList.Count;
            }
        }

        public int LabelCount
        {
            get
            {
                return m_labelCount;
            }
        }

        public CustomListLabelInBox(Context context) : base(context)
        {
            this.Orientation = Orientation.Horizontal;
            this.m_viewList = new List<LinearLayout>();
            this.m_context = context;
        }

        public CustomListLabelInBox(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            this.Orientation = Orientation.Horizontal;
            this.m_viewList = new List<LinearLayout>();
            this.m_context = context;
        }

        public CustomListLabelInBox(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            this.Orientation = Orientation.Horizontal;
            this.m_viewList = new List<LinearLayout>();
            this.m_context = context;
        }

        private void ConstructElement()
        {
            // Removing the previous build's boxes first keeps repeated assignments from stacking
            // boxes in the row.
            foreach (var view in m_viewList)
            {
                this.RemoveView(view);
            }
            m_viewList.Clear();

            // An empty list leaves the row with no boxes.
            if (m_labelCount > 0)
            {
                LinearLayout labelContainer = new LinearLayout(m_context);
                labelContainer.Background = this.Resources.GetDrawable(Resource.Drawable.border_blue);

                labelContainer.Orientation = Orientation.Horizontal;

                // Both boxes get weight 1 so they share the row's spare width. The first box has
                // no left margin, and the second gets a 5 dp gap.
                var labelContainerLayoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent, 1);
                labelContainerLayoutParams.SetMargins(0, 0, 0, 0);
                labelContainer.LayoutParameters = labelContainerLayoutParams;
                this.AddView(labelContainer);

                TextView textView = new TextView(m_context);
                textView.TextAlignment = TextAlignment.Center;
                textView.TextSize = 10;
                textView.SetMaxLines(1);
                textView.SetTextColor(Color.Black);

                var labelLayoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent, 1);
                labelLayoutParams.SetMargins(AndroidUtility.ConvertDpToPixels(m_context, 10), AndroidUtility.ConvertDpToPixels(m_context, 5), AndroidUtility.ConvertDpToPixels(m_context, 10), AndroidUtility.ConvertDpToPixels(m_context, 5));
                textView.LayoutParameters = labelLayoutParams;
                labelContainer.AddView(textView);

                var text = m_labelStringList[0];
                // For example, "Course Claimed" becomes "Course " with a checkmark, and "Course
                // Waived" becomes "Course " followed by the localized waived word. Only one
                // replacement is applied, and Claimed is checked first.
                if (text.Contains("Claimed"))
                {
                    text = text.Replace("Claimed", "");
                }
                else if (text.Contains("Waived"))
                {
                    text = text.Replace("Waived", LanguageManager.LocalizedWord.Waived);
                }
                textView.Text = text;

                // Tests the unmodified first string, because the displayed text has already had
                // "Claimed" removed.
                if (m_labelStringList[0].Contains("Claimed"))
                {
                    ImageView checkMarkImage = new ImageView(m_context);
                    checkMarkImage.SetBackgroundColor(AndroidUtility.ParseHexStringToColor("#5DA909"));
                    checkMarkImage.SetImageResource(Resource.Drawable.icon_checkmark);
                    checkMarkImage.SetScaleType(ImageView.ScaleType.FitCenter);
                    checkMarkImage.SetAdjustViewBounds(true);

                    var imageLayoutParams = new LinearLayout.LayoutParams(AndroidUtility.ConvertDpToPixels(m_context, 24), AndroidUtility.ConvertDpToPixels(m_context, 24));
                    imageLayoutParams.SetMargins(0, 0, 0, 0);
                    checkMarkImage.LayoutParameters = imageLayoutParams;

                    labelContainer.AddView(checkMarkImage);
                }

                m_viewList.Add(labelContainer);
            }

            if (m_labelCount > 1)
            {
                // A first label exactly equal to "No Credits" suppresses the second box, even when
                // more strings follow.
                if (!m_labelStringList[0].Equals("No Credits"))
                {
                    var stringListWithoutFirstElement = m_labelStringList.Skip(1).ToList();
                    // Counts the remaining strings that contain "Claim", a substring that also
                    // matches "Claimed". This count is compared with their total below to decide
                    // on the checkmark.
                    int count = stringListWithoutFirstElement.Where(x => x.Contains("Claim")).Count();

                    LinearLayout labelContainer = new LinearLayout(m_context);
                    labelContainer.Background = this.Resources.GetDrawable(Resource.Drawable.border_blue);

                    labelContainer.Orientation = Orientation.Horizontal;

                    var labelContainerLayoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent, 1);
                    labelContainerLayoutParams.SetMargins(AndroidUtility.ConvertDpToPixels(m_context, 5), 0, 0, 0);
                    labelContainer.LayoutParameters = labelContainerLayoutParams;
                    this.AddView(labelContainer);

                    TextView textView = new TextView(m_context);
                    // For example, the remaining strings ["B Claimed", "C"] show "2 " followed by
                    // the localized Others word. A single remaining string is shown itself, after
                    // the same Claimed/Waived cleanup as the first box.
                    if (stringListWithoutFirstElement.Count > 1)
                    {
                        textView.Text = stringListWithoutFirstElement.Count + " " + LanguageManager.LocalizedWord.Others;
                    }
                    else
                    {
                        var text = stringListWithoutFirstElement[0];
                        if (text.Contains("Claimed"))
                        {
                            text = text.Replace("Claimed", "");
                        }
                        else if (text.Contains("Waived"))
                        {
                            text = text.Replace("Waived", LanguageManager.LocalizedWord.Waived);
                        }
                        textView.Text = text;
                    }
                    textView.TextAlignment = TextAlignment.Center;
                    textView.TextSize = 10;
                    textView.SetMaxLines(1);
                    textView.SetTextColor(Color.Black);

                    var labelLayoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent, 1);
                    labelLayoutParams.SetMargins(AndroidUtility.ConvertDpToPixels(m_context, 10), AndroidUtility.ConvertDpToPixels(m_context, 5), AndroidUtility.ConvertDpToPixels(m_context, 10), AndroidUtility.ConvertDpToPixels(m_context, 5));
                    textView.LayoutParameters = labelLayoutParams;
                    labelContainer.AddView(textView);

                    // The checkmark appears only when every remaining string contains "Claim".
                    // With ["B Claimed", "C"] the count is 1 of 2, so no checkmark is added.
                    if (stringListWithoutFirstElement.Count == count)
                    {
                        ImageView checkMarkImage = new ImageView(this.m_context);
                        checkMarkImage.SetBackgroundColor(AndroidUtility.ParseHexStringToColor("#5DA909"));
                        checkMarkImage.SetImageResource(Resource.Drawable.icon_checkmark);
                        checkMarkImage.SetScaleType(ImageView.ScaleType.FitCenter);
                        checkMarkImage.SetAdjustViewBounds(true);

                        var imageLayoutParams = new LinearLayout.LayoutParams(AndroidUtility.ConvertDpToPixels(m_context, 24), AndroidUtility.ConvertDpToPixels(m_context, 24));
                        imageLayoutParams.SetMargins(0, 0, 0, 0);
                        checkMarkImage.LayoutParameters = imageLayoutParams;

                        labelContainer.AddView(checkMarkImage);
                    }    
                    
                    m_viewList.Add(labelContainer);
                }
            }
        }
    }
}
