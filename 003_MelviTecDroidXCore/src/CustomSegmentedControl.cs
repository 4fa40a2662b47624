/*
 * Lays out a horizontal radio group whose buttons are drawn as joined segments, with rounded outer
 * ends and colours for each state. The ordered list m_segmentButtonList is what gets drawn. Every
 * public setter, and the add, insert and count-changing methods, edits fields or the list and then
 * calls ConstructSegments. ConstructSegments removes all child views and re-adds each list item
 * with a fresh background and text colour list. CreateBackgroundDrawable chooses corner rounding
 * from a segment's position, and CreateTextColorStateList maps the same four states to text
 * colours. ConstructControl runs in both constructors before any segment exists, because it fills
 * the colour fields those two builders read.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Content.Res;
using Orientation = Android.Widget.Orientation;
using Java.Util;
using System.Collections.Generic;
using Android.Content.PM;

namespace MelviTec.DroidXCore
{
    /// <summary>
    /// Because the base is RadioGroup, checking one segment unchecks the others, and each segment
    /// needs its own Id for that tracking.
    /// </summary>
    public class CustomSegmentedControl : RadioGroup
    {
        /// <summary>
        /// Position of a segment within the row, chosen in ConstructSegments; it decides which
        /// corners CreateBackgroundDrawable rounds.
        /// </summary>
        private enum SegmentLocation
        {
            LeftSegment,
            CenterSegment,
            RightSegment,
            SingleSegment
        }

        /// <summary>
        /// A radio button with its check circle removed, so it shows only its text over the
        /// state-list background the control assigns.
        /// </summary>
        public class SegmentItem : RadioButton
        {
            public SegmentItem(Context context) : base(context)
            {
                Initialize();
            }

            public SegmentItem(Context context, IAttributeSet attrs) : base(context, attrs)
            {
                Initialize();
            }

            /// <summary>
            /// Constructor the runtime uses when it wraps an existing Java instance; it also runs
            /// Initialize so wrapped items look the same as created ones.
            /// </summary>
            public SegmentItem(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(
                javaReference, transfer)
            {
                Initialize();
            }

            private void Initialize()
            {
                // Passing null removes the radio circle, leaving the background and text colour as
                // the only sign of the segment's state.
                SetButtonDrawable(null);
                // Padding is 10 dp left and right, 3 dp on top and 4 dp at the bottom, converted
                // to pixels for this view.
                SetPadding(AndroidUtility.ConvertDpToPixels(this, 10f), AndroidUtility.ConvertDpToPixels(this, 3f),
                    AndroidUtility.ConvertDpToPixels(this, 10f), AndroidUtility.ConvertDpToPixels(this, 4f));
            }
        }

        /// <summary>
        /// Segment order in this list is the left-to-right order on screen; the child views only
        /// match it after ConstructSegments has run.
        /// </summary>
        private List<SegmentItem> m_segmentButtonList;
        private Context m_context;

        /// <summary>
        /// Replacing the list rebuilds the row from the new list, and items of the old list leave
        /// the view; a null list makes ConstructSegments throw when it enumerates it.
        /// </summary>
        public List<SegmentItem> SegmentButtonList
        {
            get { return m_segmentButtonList; }
            set
            {
                m_segmentButtonList = value;
                ConstructSegments();
            }
        }

        /// <summary>
        /// Radius handed directly to the GradientDrawable corner calls, which take it in pixels.
        /// </summary>
        private float m_viewCornerRadius = 5f;

        public float ViewCornerRadius
        {
            get { return m_viewCornerRadius; }
            set
            {
                m_viewCornerRadius = value;
                ConstructSegments();
            }
        }

        #region Default

        /// <summary>
        /// Default colours as hex strings, parsed in ConstructControl; the pressed and disabled
        /// defaults reuse these rather than having strings of their own.
        /// </summary>
        private const string c_TextColor = "#4C93FF";
        private const string c_BorderColor = "#4C93FF";
        private const string c_SelectedTextColor = "#FFFFFF";
        private const string c_BackgroundColor = "#FFFFFF";
        private const string c_SelectedBackgroundColor = "#4C93FF";
        private const string c_DisableTextColor = "#CACACA";

        #endregion

        #region Public Properties

        //Segment Number Count
        public int NumberOfSegments
        {
            // Reads the list count, which equals the number of child views after each
            // ConstructSegments.
            get { return m_segmentButtonList.Count; }
            set
            {
                // Setting the current count does nothing and skips the rebuild; any other value
                // adds or trims segments at the end of the list.
                if (m_segmentButtonList.Count != value)
                {
                    CreateOrDestroySegmentItems(value);
                }
            }
        }

        //Text color
        private Color m_textColor;

        public Color TextColor
        {
            get { return m_textColor; }
            set
            {
                m_textColor = value;
                ConstructSegments();
            }
        }

        //Back color
        private Color m_backgroundColor;

        public Color BackColor
        {
            get { return m_backgroundColor; }
            set
            {
                m_backgroundColor = value;
                ConstructSegments();
            }
        }

        //Border color
        private Color m_borderColor;

        public Color BorderColor
        {
            get { return m_borderColor; }
            set
            {
                m_borderColor = value;
                ConstructSegments();
            }
        }

        //Selected Text color
        private Color m_selectedTextColor;

        public Color SelectedTextColor
        {
            get { return m_selectedTextColor; }
            set
            {
                m_selectedTextColor = value;
                ConstructSegments();
            }
        }

        //Selected Back color
        private Color m_selectedBackColor;

        public Color SelectedBackColor
        {
            get { return m_selectedBackColor; }
            set
            {
                m_selectedBackColor = value;
                ConstructSegments();
            }
        }

        //Pressed Text Color
        private Color m_pressedTextColor;

        public Color PressedTextColor
        {
            get { return m_pressedTextColor; }
            set
            {
                m_pressedTextColor = value;
                ConstructSegments();
            }
        }

        //Pressed Back Color
        private Color m_pressedBackColor;

        public Color PressedBackColor
        {
            get { return m_pressedBackColor; }
            set
            {
                m_pressedBackColor = value;
                ConstructSegments();
            }
        }

        //Disable Text Color
        private Color m_disableTextColor;

        public Color DisableTextColor
        {
            get { return m_disableTextColor; }
            set
            {
                m_disableTextColor = value;
                ConstructSegments();
            }
        }

        //Disable Back Color
        private Color m_disableBackColor;

        public Color DisableBackColor
        {
            get { return m_disableBackColor; }
            set
            {
                m_disableBackColor = value;
                ConstructSegments();
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Both constructors create an empty list and call ConstructControl, so the control starts
        /// with no segments until an add method or NumberOfSegments is used.
        /// </summary>
        public CustomSegmentedControl(Context context) : base(context)
        {
            m_context = context;
            m_viewCornerRadius = AndroidUtility.ConvertDpToPixels(m_context, 5f);
            m_segmentButtonList = new List<SegmentItem>();
            m_viewCornerRadius = 5f;
            ConstructControl();
        }

        public CustomSegmentedControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            m_context = context;
            m_viewCornerRadius = AndroidUtility.ConvertDpToPixels(m_context, 5f);
            m_segmentButtonList = new List<SegmentItem>();
            m_viewCornerRadius = 5f;
            ConstructControl();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Appends at the right end and rebuilds, so the previous last segment changes from a right
        /// segment to a centre one, or from single to left.
        /// </summary>
        public SegmentItem AddSegmentItem()
        {
            SegmentItem segment = CreateSegmentItem();
            m_segmentButtonList.Add(segment);
            ConstructSegments();

            return segment;
        }

        /// <summary>
        /// index must lie between 0 and the current count or List.Insert throws
        /// ArgumentOutOfRangeException; inserting at 0 makes the new item the left segment.
        /// </summary>
        public SegmentItem InsertSegmentItem(int index)
        {
            SegmentItem segment = CreateSegmentItem();
            m_segmentButtonList.Insert(index, segment);
            ConstructSegments();

            return segment;
        }

        #endregion

        /// <summary>
        /// Builds one state-list background for a segment. StateListDrawable uses the first entry
        /// whose states match, so the order here is the priority: pressed, then checked, then
        /// disabled, then the empty state set. The empty set matches anything and so has to stay
        /// last. Every state gets a 1 dp border in m_borderColor.
        /// </summary>
        private Drawable CreateBackgroundDrawable(SegmentLocation aSegmentLocation)
        {
            StateListDrawable backgroundStateListDrawable = new StateListDrawable();
            GradientDrawable pressedDrawable = new GradientDrawable();
            pressedDrawable.SetColor(m_pressedBackColor);
            backgroundStateListDrawable.AddState(new int[] {Android.Resource.Attribute.StatePressed},
                pressedDrawable);
            pressedDrawable.SetStroke(AndroidUtility.ConvertDpToPixels(this, 1f), m_borderColor);

            GradientDrawable selectedDrawable = new GradientDrawable();
            selectedDrawable.SetColor(m_selectedBackColor);
            backgroundStateListDrawable.AddState(new int[] {Android.Resource.Attribute.StateChecked},
                selectedDrawable);
            selectedDrawable.SetStroke(AndroidUtility.ConvertDpToPixels(this, 1f), m_borderColor);

            GradientDrawable disableDrawable = new GradientDrawable();
            disableDrawable.SetColor(m_disableBackColor);
            // A negative attribute means that state must be absent, so this entry matches a
            // segment that is not enabled.
            backgroundStateListDrawable.AddState(new int[] {-Android.Resource.Attribute.StateEnabled}, disableDrawable);
            disableDrawable.SetStroke(AndroidUtility.ConvertDpToPixels(this, 1f), m_borderColor);

            GradientDrawable normalDrawable = new GradientDrawable();
            normalDrawable.SetColor(m_backgroundColor);
            // An empty state array matches every state, making this the fallback.
            backgroundStateListDrawable.AddState(new int[] { }, normalDrawable);
            normalDrawable.SetStroke(AndroidUtility.ConvertDpToPixels(this, 1f), m_borderColor);

            // SetCornerRadii takes four x,y radius pairs in the order top-left, top-right,
            // bottom-right, bottom-left. A left segment rounds only its two left corners, so
            // together the row reads as one shape.
            if (aSegmentLocation == SegmentLocation.LeftSegment)
            {
                pressedDrawable.SetCornerRadii(new float[]
                    {m_viewCornerRadius, m_viewCornerRadius, 0, 0, 0, 0, m_viewCornerRadius, m_viewCornerRadius});
                // The checked drawable is rounded on all four corners whatever the segment's
                // position.
                selectedDrawable.SetCornerRadii(new float[]
                {
                    m_viewCornerRadius, m_viewCornerRadius, m_viewCornerRadius, m_viewCornerRadius, m_viewCornerRadius,
                    m_viewCornerRadius, m_viewCornerRadius, m_viewCornerRadius
                });
                disableDrawable.SetCornerRadii(new float[]
                    {m_viewCornerRadius, m_viewCornerRadius, 0, 0, 0, 0, m_viewCornerRadius, m_viewCornerRadius});
                normalDrawable.SetCornerRadii(new float[]
                    {m_viewCornerRadius, m_viewCornerRadius, 0, 0, 0, 0, m_viewCornerRadius, m_viewCornerRadius});
            }
            else if (aSegmentLocation == SegmentLocation.RightSegment)
            {
                // For a right segment the first pair (top-left) and last pair (bottom-left) are 0,
                // so only the two right corners are rounded.
                pressedDrawable.SetCornerRadii(new float[]
                    {0, 0, m_viewCornerRadius, m_viewCornerRadius, m_viewCornerRadius, m_viewCornerRadius, 0, 0});
                selectedDrawable.SetCornerRadii(new float[]
                {
                    m_viewCornerRadius, m_viewCornerRadius, m_viewCornerRadius, m_viewCornerRadius, m_viewCornerRadius,
                    m_viewCornerRadius, m_viewCornerRadius, m_viewCornerRadius
                });
                disableDrawable.SetCornerRadii(new float[]
                    {0, 0, m_viewCornerRadius, m_viewCornerRadius, m_viewCornerRadius, m_viewCornerRadius, 0, 0});
                normalDrawable.SetCornerRadii(new float[]
                    {0, 0, m_viewCornerRadius, m_viewCornerRadius, m_viewCornerRadius, m_viewCornerRadius, 0, 0});
            }
            else if (aSegmentLocation == SegmentLocation.SingleSegment)
            {
                // A lone segment is rounded on all corners, like the whole control.
                pressedDrawable.SetCornerRadius(m_viewCornerRadius);
                selectedDrawable.SetCornerRadius(m_viewCornerRadius);
                disableDrawable.SetCornerRadius(m_viewCornerRadius);
                normalDrawable.SetCornerRadius(m_viewCornerRadius);
            }
            else
            {
                // Centre segments get eight zeros, so their corners are square in every state
                // except checked.
                pressedDrawable.SetCornerRadii(new float[8]);
                selectedDrawable.SetCornerRadii(new float[]
                {
                    m_viewCornerRadius, m_viewCornerRadius, m_viewCornerRadius, m_viewCornerRadius, m_viewCornerRadius,
                    m_viewCornerRadius, m_viewCornerRadius, m_viewCornerRadius
                });
                disableDrawable.SetCornerRadii(new float[8]);
                normalDrawable.SetCornerRadii(new float[8]);
            }

            return backgroundStateListDrawable;
        }

        /// <summary>
        /// Colours are read now, and ConstructSegments reapplies them with the backgrounds. So later
        /// colour property changes also reach the text of segments already created.
        /// </summary>
        public SegmentItem CreateSegmentItem()
        {
            // Text colours come from the colour fields as they are now; the transparent background
            // set below is replaced by ConstructSegments.
            ColorStateList segmentItemColorStateList = CreateTextColorStateList();
            // GenerateViewId gives each segment its own Id, which the RadioGroup uses to track
            // which button is checked.
            SegmentItem segment = new SegmentItem(m_context) {Id = View.GenerateViewId()};
            segment.SetBackgroundColor(Color.Transparent);
            // Width is wrap content with weight 1, so any spare width in the row is shared equally
            // among the segments.
            LayoutParams lpSegment = new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            lpSegment.Weight = 1f;
            segment.Gravity = GravityFlags.Center;
            segment.LayoutParameters = lpSegment;
            segment.SetTextColor(segmentItemColorStateList);

            return segment;
        }

        /// <summary>
        /// Index i in colors pairs with states[i], in the same priority order as the background.
        /// </summary>
        private ColorStateList CreateTextColorStateList()
        {
            // Same priority order as the background: pressed, checked, not enabled, then the empty
            // fallback, which has to stay last so the earlier states can win.
            int[][] states = new int[][]
            {
                new int[] { Android.Resource.Attribute.StatePressed },
                new int[] { Android.Resource.Attribute.StateChecked },
                new int[] { -Android.Resource.Attribute.StateEnabled },
                new int[] {}
            };
            // ColorStateList takes ARGB ints, so each Color is converted with ToArgb, pairing by
            // index with the states above.
            int[] colors = new int[]
            {
                m_pressedTextColor.ToArgb(),
                m_selectedTextColor.ToArgb(),
                m_disableTextColor.ToArgb(),
                m_textColor.ToArgb()
            };
            return new ColorStateList(states, colors);
        }

        /// <summary>
        /// Grows or trims the list to segmentCount, then rebuilds. Growing appends new segments and
        /// trimming removes from the end. Example: with 5 segments and segmentCount 3,
        /// numSegmentItemToDelete is 2 and RemoveRange(3, 2) drops the last two. A negative
        /// segmentCount gives a negative start index, and RemoveRange throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void CreateOrDestroySegmentItems(int segmentCount)
        {
            if (segmentCount > m_segmentButtonList.Count) //Add Segment Items
            {
                int numSegmentItemNeeded = segmentCount - m_segmentButtonList.Count;
                for (int i = 0; i < numSegmentItemNeeded; i++)
                {
                    SegmentItem segment = CreateSegmentItem();
                    m_segmentButtonList.Add(segment);
                }
            }
            else if (segmentCount < m_segmentButtonList.Count) //Remove Segment Items
            {
                int numSegmentItemToDelete = m_segmentButtonList.Count - segmentCount;
                m_segmentButtonList.RemoveRange(m_segmentButtonList.Count - numSegmentItemToDelete, numSegmentItemToDelete);
            }

            // Runs after either branch, and also when the count already matches, so the row is
            // always redrawn here.
            ConstructSegments();
        }

        /// <summary>
        /// Sets the default colours, the transparent rounded container background, horizontal
        /// orientation and 3 dp padding. The pressed defaults reuse the selected colours, and the
        /// disabled background reuses the normal background.
        /// </summary>
        private void ConstructControl()
        {
            //Default color
            m_textColor = AndroidUtility.ParseHexStringToColor(c_TextColor);
            m_backgroundColor = AndroidUtility.ParseHexStringToColor(c_BackgroundColor);
            m_borderColor = AndroidUtility.ParseHexStringToColor(c_BorderColor);
            m_selectedTextColor = AndroidUtility.ParseHexStringToColor(c_SelectedTextColor);
            m_selectedBackColor = AndroidUtility.ParseHexStringToColor(c_SelectedBackgroundColor);
            m_pressedTextColor = AndroidUtility.ParseHexStringToColor(c_SelectedTextColor);
            m_pressedBackColor = AndroidUtility.ParseHexStringToColor(c_SelectedBackgroundColor);
            m_disableTextColor = AndroidUtility.ParseHexStringToColor(c_DisableTextColor);
            m_disableBackColor = AndroidUtility.ParseHexStringToColor(c_BackgroundColor);

            //Back color
            GradientDrawable backDrawable = new GradientDrawable();
            backDrawable.SetShape(ShapeType.Rectangle);
            backDrawable.SetColor(Color.Transparent.ToArgb());
            // This radius also shapes the outline that ClipToOutline uses below, so segment
            // backgrounds are clipped to the container's rounded corners.
            backDrawable.SetCornerRadius(m_viewCornerRadius);
            Background = backDrawable;

            Orientation = Orientation.Horizontal;
            ClipToOutline = true;
            SetPadding(AndroidUtility.ConvertDpToPixels(m_context, 3f),
                AndroidUtility.ConvertDpToPixels(m_context, 3f), AndroidUtility.ConvertDpToPixels(m_context, 3f),
                AndroidUtility.ConvertDpToPixels(m_context, 3f));
        }

        /// <summary>
        /// Rebuilds the whole row: all child views are removed, then each list item is re-added in
        /// list order with a new background and text colour list, so any change of colour, radius
        /// or list content shows. For 3 items, index 0 gets LeftSegment, index 1 CenterSegment and
        /// index 2 (Count - 1) RightSegment. A single item is tested first and gets SingleSegment,
        /// so index 0 is not treated as left. An empty list leaves the group with no children.
        /// </summary>
        public void ConstructSegments()
        {
            RemoveAllViews();
            int index = 0;
            foreach (SegmentItem segment in m_segmentButtonList)
            {
                if (m_segmentButtonList.Count == 1)
                    segment.Background = CreateBackgroundDrawable(SegmentLocation.SingleSegment);
                else if (index == 0)
                    segment.Background = CreateBackgroundDrawable(SegmentLocation.LeftSegment);
                else if (index == m_segmentButtonList.Count - 1)
                    segment.Background = CreateBackgroundDrawable(SegmentLocation.RightSegment);
                else
                    segment.Background = CreateBackgroundDrawable(SegmentLocation.CenterSegment);

                segment.SetTextColor(CreateTextColorStateList());
                AddView(segment);
                index++;
            }
        }
    }
}
