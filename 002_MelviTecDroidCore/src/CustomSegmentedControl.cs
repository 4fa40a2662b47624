/*
 * Builds a horizontal segmented control on top of RadioGroup, where each segment is a SegmentItem
 * radio button whose background and text colour are state lists built from the control's colour
 * fields. m_segmentButtonList holds the segments and decides their order: adding, inserting,
 * changing the count or replacing the list ends in ConstructSegments, which clears the group and
 * re-adds the list in order. Colour setters first call RestyleSegments, so existing segments pick
 * up the new colours and stay the same objects. ConstructControl runs in both constructors before
 * any segment exists, because CreateSegmentItem reads the colour fields it fills; before that they
 * hold default Color values.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Widget;
using MelviTec.BusinessModel;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Content.Res;
using System.Collections.Generic;
using Android.MelvaVio.Utilities.Android;
using Android.Runtime;
using Android.Views;

namespace MelviTec.DroidCore
{
    public class CustomSegmentedControl: RadioGroup
    {
        /// <summary>
        /// Segments shown by the control; after ConstructSegments the group's child order matches
        /// this list's order.
        /// </summary>
        private List<SegmentItem> m_segmentButtonList;
        /// <summary>
        /// Both constructors start this at 5.0f.
        /// </summary>
        private float m_viewCornerRadius;

        /// <summary>
        /// Context handed to every SegmentItem that CreateSegmentItem builds.
        /// </summary>
        private Android.Content.Context m_context;

        /// <summary>
        /// Hex defaults parsed in ConstructControl; one constant can feed several roles, e.g.
        /// c_TextColor is both the normal text colour and the selected and pressed background.
        /// </summary>
        private const string c_TextColor = "#4C93FF";
        private const string c_BackgroundColor = "#FFFFFF";
        private const string c_DisableColor = "#CACACA";

        /// <summary>
        /// Colour pairs for the normal, selected, pressed and disabled states; CreateSegmentItem
        /// reads all of them, and m_textColor also draws each state's 1 dp border.
        /// </summary>
        private Color m_textColor;
        private Color m_backgroundColor;

        private Color m_selectedTextColor;
        private Color m_selectedBackColor;

        private Color m_pressedTextColor;
        private Color m_pressedBackColor;

        /// <summary>
        /// The disabled pair is set only in ConstructControl; no property here changes it.
        /// </summary>
        private Color m_disableTextColor;
        private Color m_disableBackColor;

        #region Class Properties

        /// <summary>
        /// Replacing the list re-adds its items as children but does not restyle them, so items
        /// made outside CreateSegmentItem keep their own look; setting null makes ConstructSegments
        /// throw when it iterates.
        /// </summary>
        public List<SegmentItem> SegmentButtonList
        {
            get
            {
                return m_segmentButtonList;
            }
            set
            {
                m_segmentButtonList = value;
                ConstructSegments ();
            }
        }

        public float ViewCornerRadius
        {
            get
            {
                return m_viewCornerRadius;
            }
            set
            {
                m_viewCornerRadius = value;
                ConstructSegments ();
            }
        }

        /// <summary>
        /// Number of segments for segmented control.
        /// </summary>
        public int NumberOfSegments
        {
            get
            {
                return m_segmentButtonList.Count;
            }
            set
            {
                // Only a different count causes a change, so setting the current count leaves the
                // children untouched.
                if (m_segmentButtonList.Count != value)
                {
                    CreateOrDestroySegmentItems (value);
                }
            }
        }

        /// <summary>
        /// Besides the normal text colour, this sets the border colour of every state, because
        /// CreateSegmentItem uses m_textColor for each stroke.
        /// </summary>
        public Color TextColor
        {
            get
            {
                return m_textColor;
            }
            set
            {
                m_textColor = value;
                // Restyles the existing segments with the new colour and re-adds them.
                RestyleSegments ();
                ConstructSegments ();
            }
        }

        public Color BackColor
        {
            get
            {
                return m_backgroundColor;
            }
            set
            {
                m_backgroundColor = value;
                RestyleSegments ();
                ConstructSegments ();
            }
        }

        public Color SelectedTextColor
        {
            get
            {
                return m_selectedTextColor;
            }
            set
            {
                m_selectedTextColor = value;
                RestyleSegments ();
                ConstructSegments ();
            }
        }

        /// <summary>
        /// Defaults to the c_TextColor value, so a selected segment shows the normal colours
        /// swapped.
        /// </summary>
        public Color SelectedBackColor
        {
            get
            {
                return m_selectedBackColor;
            }
            set
            {
                m_selectedBackColor = value;
                RestyleSegments ();
                ConstructSegments ();
            }
        }

        public Color PressedTextColor
        {
            get
            {
                return m_pressedTextColor;
            }
            set
            {
                m_pressedTextColor = value;
                RestyleSegments ();
                ConstructSegments ();
            }
        }

        public Color PressedBackColor
        {
            get
            {
                return m_pressedBackColor;
            }
            set
            {
                m_pressedBackColor = value;
                RestyleSegments ();
                ConstructSegments ();
            }
        }


        #endregion

        #region Constructors

        /// <summary>
        /// Both constructors apply the same defaults and call ConstructControl; the control starts
        /// with no segments.
        /// </summary>
        public CustomSegmentedControl (Android.Content.Context context) : base (context)
        {
            m_context = context;
            m_segmentButtonList = new List<SegmentItem> ();
            m_viewCornerRadius = 5.0f;
            ConstructControl ();
        }
                
        /// <summary>
        /// XML inflation path; attrs go to RadioGroup only and are not read for any colour.
        /// </summary>
        public CustomSegmentedControl (Android.Content.Context context, IAttributeSet attrs) 
            : base (context, attrs)
        {
            m_context = context;
            m_segmentButtonList = new List<SegmentItem> ();
            m_viewCornerRadius = 5.0f;
            ConstructControl ();
        }
        #endregion

        /// <summary>
        /// Adds a new segment item to the control and rebuilds all segments
        /// </summary>
        /// <returns>The new segment item</returns>
        public SegmentItem AddSegmentItem()
        {
            // The new segment takes the colour fields as they are now; later colour changes reach
            // it through RestyleSegments.
            var _newSegment = CreateSegmentItem ();
            m_segmentButtonList.Add (_newSegment);
            ConstructSegments ();

            return _newSegment;
        }

        /// <summary>
        /// Inserts a segment item at the specified index
        /// </summary>
        /// <returns>The new segment item</returns>
        /// <param name="index">Index.</param>
        public SegmentItem InsertSegmentItem(int index)
        {   
            var _newSegment = CreateSegmentItem ();
            // List.Insert accepts 0 through Count, where Count appends; any other index throws
            // ArgumentOutOfRangeException before the children are touched.
            m_segmentButtonList.Insert (index, _newSegment);
            ConstructSegments ();

            return _newSegment;
        }

        /// <summary>
        /// Builds a styled segment but does not add it to the list or the group; a caller using
        /// only this method has to add it itself.
        /// </summary>
        public SegmentItem CreateSegmentItem()
        {
            // StateListDrawable uses the first entry whose state set matches, so pressed wins over
            // checked, checked over disabled, and the empty set catches everything else and has to
            // stay last.
            var backDrawable = new StateListDrawable ();

            var pressDrawable = new GradientDrawable ();
            pressDrawable.SetColor ((int)m_pressedBackColor);
            backDrawable.AddState (new int[]{ Android.Resource.Attribute.StatePressed }, pressDrawable);
            // The stroke set after AddState still shows, because the state list holds this same
            // drawable object.
            pressDrawable.SetStroke (AndroidUtility.ConvertDpToPixels(this, 1.0f), m_textColor);

            var selectedDrawable = new GradientDrawable ();
            selectedDrawable.SetColor ((int)m_selectedBackColor);
            backDrawable.AddState (new int[]{ Android.Resource.Attribute.StateChecked }, selectedDrawable);
            selectedDrawable.SetStroke (AndroidUtility.ConvertDpToPixels(this, 1.0f), m_textColor);

            var disableDrawable = new GradientDrawable ();
            disableDrawable.SetColor ((int)m_disableBackColor);
            // A negated attribute matches when that state is absent, so this entry applies to
            // segments that are not enabled.
            backDrawable.AddState (new int[]{-Android.Resource.Attribute.StateEnabled }, disableDrawable);
            disableDrawable.SetStroke (AndroidUtility.ConvertDpToPixels(this, 1.0f), m_textColor);

            var defaultDrawable = new GradientDrawable ();
            defaultDrawable.SetColor ((int)m_backgroundColor);
            backDrawable.AddState (new int[]{ }, defaultDrawable);
            defaultDrawable.SetStroke (AndroidUtility.ConvertDpToPixels(this, 1.0f), m_textColor);


            // Text colours use the same first-match order as the background; e.g. a segment that
            // is both pressed and checked gets m_pressedTextColor because the pressed row comes
            // first.
            var _pressState = new int[]{ Android.Resource.Attribute.StatePressed };
            var _checkState = new int[]{ Android.Resource.Attribute.StateChecked };
            var _enableState = new int[]{ -Android.Resource.Attribute.StateEnabled };
            var _defaultState = new int[] {};

            int[][] states = new int[][] 
            {
                _pressState,
                _checkState,
                _enableState,
                _defaultState
            };

            // ColorStateList pairs colours with states by index, so this array has to keep the
            // order of states.
            int[] colors = new int[]
            {
                m_pressedTextColor.ToArgb(),
                m_selectedTextColor.ToArgb(),
                m_disableTextColor.ToArgb(), 
                m_textColor.ToArgb()
            };

            var colorStateList = new ColorStateList (states, colors);

            var _segment = new SegmentItem (m_context);
            // A distinct id per segment lets RadioGroup track the checked child and uncheck the
            // others when another one is chosen.
            _segment.Id = View.GenerateViewId ();
            _segment.SetBackgroundColor (Android.Graphics.Color.LightGray);
            var _layoutParams = new RadioGroup.LayoutParams (ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            // Weight 1 on every segment shares the group's spare width equally among them.
            _layoutParams.Weight = 1;
            _segment.Gravity = GravityFlags.Center;
            _segment.LayoutParameters = _layoutParams;
            _segment.Background = backDrawable;
            _segment.SetTextColor (colorStateList);

            return _segment;
        }
        #region Method Override Functions

        /// <summary>
        /// Grows by appending new segments or shrinks by dropping from the end, then re-adds
        /// children; e.g. with 3 items, 5 appends two and 1 removes indexes 1 and 2. A negative
        /// count makes RemoveRange throw ArgumentOutOfRangeException.
        /// </summary>
        private void CreateOrDestroySegmentItems(int segmentCount)
        {
            if (segmentCount > m_segmentButtonList.Count) 
            {
                int _itemsToCreate = segmentCount - m_segmentButtonList.Count;
                for (int i = 0; i < _itemsToCreate; ++i) 
                {
                    var _newSegment = CreateSegmentItem ();
                    m_segmentButtonList.Add(_newSegment);
                }
            } 
            else if (segmentCount < m_segmentButtonList.Count)
            {
                int _itemsToRemove = m_segmentButtonList.Count - segmentCount;
                m_segmentButtonList.RemoveRange (m_segmentButtonList.Count - _itemsToRemove, _itemsToRemove);
            }

            ConstructSegments ();
        }

        /// <summary>
        /// Default palette: normal segments get c_TextColor text on c_BackgroundColor, selected and
        /// pressed ones swap the two, and disabled ones use c_DisableColor text on
        /// c_BackgroundColor.
        /// </summary>
        private void ConstructControl()
        {
            m_textColor = AndroidUtility.ParseHexStringToColor (c_TextColor);
            m_backgroundColor = AndroidUtility.ParseHexStringToColor (c_BackgroundColor);
            m_selectedTextColor = AndroidUtility.ParseHexStringToColor (c_BackgroundColor);
            m_selectedBackColor = AndroidUtility.ParseHexStringToColor (c_TextColor);
            m_pressedTextColor = AndroidUtility.ParseHexStringToColor (c_BackgroundColor);
            m_pressedBackColor = AndroidUtility.ParseHexStringToColor (c_TextColor);
            m_disableTextColor = AndroidUtility.ParseHexStringToColor (c_DisableColor);
            m_disableBackColor = AndroidUtility.ParseHexStringToColor (c_BackgroundColor);

            GradientDrawable _backgroundDrawable = new GradientDrawable ();
            _backgroundDrawable.SetShape (ShapeType.Rectangle);
            _backgroundDrawable.SetColor (Android.Graphics.Color.Transparent.ToArgb());
            this.Background = _backgroundDrawable;

            this.Orientation = Android.Widget.Orientation.Horizontal;

            // Clips the segments to the outline of the group's background shape.
            ClipToOutline = true;

            // 2 dp of padding on every side keeps the segments' borders off the group's edge.
            this.SetPadding (
                AndroidUtility.ConvertDpToPixels (this, 2.0f), 
                AndroidUtility.ConvertDpToPixels (this, 2.0f), 
                AndroidUtility.ConvertDpToPixels (this, 2.0f), 
                AndroidUtility.ConvertDpToPixels (this, 2.0f));
        }

        /// <summary>
        /// Keeps the existing SegmentItem instances, so their ids, text, checked state and
        /// references returned by AddSegmentItem stay valid; only the background and text colours
        /// are copied from a throwaway segment built with the current colours.
        /// </summary>
        private void RestyleSegments()
        {
            foreach (var _segment in m_segmentButtonList)
            {
                var _styled = CreateSegmentItem ();
                _segment.Background = _styled.Background;
                _segment.SetTextColor (_styled.TextColors);
            }
        }

        /// <summary>
        /// Re-adds all segment items to the control
        /// </summary>
        public void ConstructSegments()
        {
            // Clearing first is needed because Android throws when AddView gets a view that
            // already has a parent.
            this.RemoveAllViews ();

            foreach (var _segment in m_segmentButtonList) 
            {
                this.AddView (_segment);
            }
        }
        #endregion

        #region Inner Classes


        /// <summary>
        /// Radio button that draws one segment; its look comes from the background and text colours
        /// CreateSegmentItem gives it.
        /// </summary>
        public class SegmentItem : RadioButton
        {
            public SegmentItem (Context context) : base (context)             
            {
                Initialize ();
            }

            public SegmentItem (Context context, IAttributeSet attrs) : base (context, attrs)
            {
                Initialize ();
            }

            /// <summary>
            /// Constructor the Xamarin runtime uses when it wraps an existing Java instance; it
            /// runs the same setup.
            /// </summary>
            public SegmentItem (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
            {
                Initialize ();
            }

            private void Initialize()
            {
                // Removing the button drawable hides the radio circle, so the text and background
                // make up the whole segment.
                this.SetButtonDrawable (null);
                this.SetPadding(
                    AndroidUtility.ConvertDpToPixels(this, 10.0f),
                    AndroidUtility.ConvertDpToPixels(this, 3.0f),
                    AndroidUtility.ConvertDpToPixels(this, 10.0f),
                    AndroidUtility.ConvertDpToPixels(this, 4.0f));
            }
        }
    }
    #endregion
}
