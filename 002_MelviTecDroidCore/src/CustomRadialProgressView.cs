/*
 * Draws a circular progress indicator from four stacked children: a background layout, an image, a
 * text label, and a horizontal ProgressBar whose ring drawable is tinted in two layers.
 * CurrentProgress clamps values to the range 0 to 100 and pushes them to the bar. Setting either
 * bar color rebuilds all the children through ConstructSegments. Setting the center island color
 * only recolors the existing background. The getters expose the children so callers can set the
 * text and image.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using MelviTec.Constant;

namespace MelviTec.DroidCore
{
    public class CustomRadialProgressView : RelativeLayout
    {

        #region Attributes
        /// <summary>
        /// Kept between 0 and m_maxProgress by the CurrentProgress setter, and reapplied whenever
        /// ConstructSegments builds a new ProgressBar.
        /// </summary>
        private int m_currentProgress = 0;


        private LinearLayout m_backgroundCenterIsland;
        private TextView m_progressTextLabel;
        private ImageView m_progressCenterIslandImage;
        private ProgressBar progressBar;

        /// <summary>
        /// Maximum of the bar; no member changes it, so progress is always a value out of 100.
        /// </summary>
        private int m_maxProgress = 100;
        private Color m_barProgressColor = Color.Rgb(32, 207, 2);
        private Color m_barTrackColor = Color.Argb(128, 166, 166, 166);
        private Color m_centerIslandColor = Color.Rgb(97, 97, 97);

        private float m_centerIslandRadius;

        private Context m_context;
        #endregion Attributes
 

        #region Constructors
        /// <summary>
        /// The three constructors cover creation from code and from layout XML; each builds the
        /// children at once.
        /// </summary>
        public CustomRadialProgressView(Context context) : base(context)
        {
            m_context = context;
            ConstructSegments();
        }
        public CustomRadialProgressView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            m_context = context;
            ConstructSegments();
        }

        public CustomRadialProgressView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            m_context = context;
            ConstructSegments();
        }
        #endregion Constructors



        #region Properities Methods
        public int CurrentProgress
        {
            get
            {
                return m_currentProgress;
            }

            // Clamps the value, then pushes it to the bar. Example: 150 becomes 100, -5 becomes 0,
            // and 40 is kept as is.
            set
            {
                if (value < 0)
                {
                    m_currentProgress = 0;
                }
                else if (value > m_maxProgress)
                {
                    m_currentProgress = m_maxProgress;
                }
                else
                    m_currentProgress = value;

                // SetProgress with the animate flag exists only from API 24; older versions set
                // Progress without animation.
                if ((int)Android.OS.Build.VERSION.SdkInt >= 24)
                {
                    progressBar.SetProgress(m_currentProgress, true);
                }
                else
                {
                    progressBar.Progress = m_currentProgress;
                }
            }
        }

        public Color BarProgressColor
        {
            get
            {
                return m_barProgressColor;
            }

            set
            {
                m_barProgressColor = value;
                // Rebuilds every child view, replacing the old ones, and the new ProgressBar
                // starts from the current m_currentProgress.
                ConstructSegments();
            }
        }

        public Color BarTrackColor
        {
            get
            {
                return m_barTrackColor;
            }

            set
            {
                // Causes the same full rebuild as BarProgressColor.
                m_barTrackColor = value;
                ConstructSegments();
            }
        }

        public Color CenterIslandColor
        {
            get
            {
                return m_centerIslandColor;
            }

            set
            {
                m_centerIslandColor = value;
                // Only recolors the current background layout; no children are rebuilt.
                m_backgroundCenterIsland.SetBackgroundColor(m_centerIslandColor);
            }
        }

        /// <summary>
        /// These getters return the children built by the latest ConstructSegments. A reference
        /// taken before a bar color change points to a view that has been removed.
        /// </summary>
        public ProgressBar ProgressBar
        {
            get
            {
                return progressBar;
            }
        }

        public TextView ProgressTextLabel
        {
            get
            {
                return m_progressTextLabel;
            }
        }
        public ImageView CenterIslandImageView
        {

            get 
            {
                return m_progressCenterIslandImage;
            }
        }

        public LinearLayout CenterIslandBackground
        {
            get {
                return m_backgroundCenterIsland;
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Builds the children in z-order: background, image, text, then the ring on top. Each call
        /// first removes the views built by earlier calls.
        /// </summary>
        private void ConstructSegments()
        {
            // Clearing first makes repeated calls from the color setters replace the children
            // rather than stack new ones.
            RemoveAllViews();
            #region construct background picture
            m_backgroundCenterIsland = new LinearLayout(m_context);
            LayoutParams backgroundIslandlayoutParams = new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
            backgroundIslandlayoutParams.MarginEnd = 0;
            backgroundIslandlayoutParams.MarginStart = 0;
            backgroundIslandlayoutParams.MarginTop = 0;
            backgroundIslandlayoutParams.MarginBottom = 0;
            backgroundIslandlayoutParams.AddRule(LayoutRules.CenterInParent);
            m_backgroundCenterIsland.LayoutParameters = backgroundIslandlayoutParams;
            AddView(m_backgroundCenterIsland);
            #endregion construct background picture




            #region construct center island picture
            m_progressCenterIslandImage = new ImageView(m_context);
            m_progressCenterIslandImage.SetScaleType(ImageView.ScaleType.FitCenter);
            LayoutParams CenterIslandlayoutParams = new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
            CenterIslandlayoutParams.AddRule(LayoutRules.CenterInParent);
            CenterIslandlayoutParams.MarginEnd = 0;
            CenterIslandlayoutParams.MarginStart = 0;
            CenterIslandlayoutParams.MarginTop = 0;
            CenterIslandlayoutParams.MarginBottom = 0;
            m_progressCenterIslandImage.LayoutParameters = CenterIslandlayoutParams;
            AddView(m_progressCenterIslandImage);
            #endregion construct center island picture



            #region construct center island text
            m_progressTextLabel = new TextView(m_context);
            m_progressTextLabel.SetTextColor(Color.White);
            m_progressTextLabel.TextAlignment = TextAlignment.Center;
            m_progressTextLabel.Gravity = GravityFlags.Center;
            LayoutParams CenterIslandtextlayoutParams = new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
            CenterIslandtextlayoutParams.AddRule(LayoutRules.CenterInParent);
            CenterIslandtextlayoutParams.MarginEnd = 0;
            CenterIslandtextlayoutParams.MarginStart = 0;
            CenterIslandtextlayoutParams.MarginTop = 0;
            CenterIslandtextlayoutParams.MarginBottom = 0;
            m_progressTextLabel.LayoutParameters = CenterIslandtextlayoutParams;
            AddView(m_progressTextLabel);
            #endregion construct center island text



            #region construct progress bar
            // The horizontal style gives a determinate bar; its look comes from the
            // ring_progress_bar drawable set next.
            progressBar = new ProgressBar(m_context, null, Android.Resource.Attribute.ProgressBarStyleHorizontal);
            progressBar.Id = GenerateViewId();
            progressBar.ProgressDrawable = Resources.GetDrawable(Resource.Drawable.ring_progress_bar, null);
            progressBar.Indeterminate = false;
            progressBar.Max = m_maxProgress;
            progressBar.Progress = m_currentProgress;
            // The cast expects ring_progress_bar to be a layer list with at least two layers.
            // Layer 0 is tinted with the track color and layer 1 with the progress color.
            LayerDrawable layerDrawable = (LayerDrawable)progressBar.ProgressDrawable;
            var backgroundRing = layerDrawable.GetDrawable(0);
            var foregroundRing = layerDrawable.GetDrawable(1);
            // SrcIn keeps each ring's shape and alpha and replaces its color with the tint.
            backgroundRing.SetColorFilter(m_barTrackColor, PorterDuff.Mode.SrcIn);
            foregroundRing.SetColorFilter(m_barProgressColor, PorterDuff.Mode.SrcIn);
            // All four children fill the parent and are centered, so they overlap, and the ring,
            // added last, is drawn on top.
            LayoutParams progressbarParams = new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
            progressbarParams.AddRule(LayoutRules.CenterInParent);
            progressbarParams.MarginEnd = 0;
            progressbarParams.MarginStart = 0;
            progressbarParams.MarginTop = 0;
            progressbarParams.MarginBottom = 0;
            progressBar.LayoutParameters = progressbarParams;
            AddView(progressBar);
            #endregion construct progress bar
        }
        #endregion Private Methods
    }
}
