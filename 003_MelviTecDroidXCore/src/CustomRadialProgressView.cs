/*
 * Draws a ring-shaped progress indicator as four stacked children of a RelativeLayout, each
 * filling the view and centered. From bottom to top they are a background "center island", an
 * image, a text label and a horizontal-style ProgressBar whose drawable is a ring. CurrentProgress
 * clamps the value to 0 through 100 and pushes it into the bar. Changing either bar color rebuilds
 * all four children, while the island color is applied to the existing island only. The public
 * accessors return the views of the latest build, so references taken before a bar color change
 * point at views that have been removed.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;


namespace MelviTec.DroidXCore
{
    // Not touch event handling due to overlapping issue
    public class CustomRadialProgressView : RelativeLayout
    {
        /// <summary>
        /// Used both as the clamp ceiling and as the bar's Max, so progress reads as a percentage.
        /// </summary>
        const int m_maxProgress = 100;
        /// <summary>
        /// Held outside the bar so that a rebuild can hand the current value to the new bar.
        /// </summary>
        int m_currentProgress;
        Color m_barProgressColor = Color.Rgb(32, 207, 2);
        Color m_barTrackColor = Color.Argb(128, 166, 166, 166);
        Color m_centerIslandColor = Color.Rgb(97, 97, 97);
        LinearLayout m_backgroundCenterIsland;
        TextView m_progressTextLabel;
        ImageView m_progressCenterIslandImage;
        ProgressBar progressBar;
        float m_centerIslandRadius = 0;
        Context m_context;

        public int CurrentProgress
        {
            get
            {
                return m_currentProgress;
            }
            set
            {
                // For example, 150 is stored as 100, -5 as 0, and 42 unchanged.
                if (value < 0)
                {
                    m_currentProgress = 0;
                }
                else if (value > m_maxProgress)
                {
                    m_currentProgress = m_maxProgress;
                }
                else
                {
                    m_currentProgress = value;
                }

                // The two-argument SetProgress, which animates the change, exists only from
                // Android N onward. Older versions set Progress without animation.
                if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.N)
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
                // Each bar color setter rebuilds every child through ConstructSegments, which
                // replaces the previous views with new ones.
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
                // Unlike the bar colors, this does not rebuild anything; it only recolors the
                // current island view.
                m_centerIslandColor = value;
                m_backgroundCenterIsland.SetBackgroundColor(m_centerIslandColor);
            }
        }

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
            get
            {
                return m_backgroundCenterIsland;
            }
        }
            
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
            
        private void ConstructSegments()
        {
            // All four children are created together, so a non-null island means a previous build
            // exists whose views must be removed before new ones are added.
            if (m_backgroundCenterIsland != null)
            {
                RemoveView(m_backgroundCenterIsland);
                RemoveView(m_progressCenterIslandImage);
                RemoveView(m_progressTextLabel);
                RemoveView(progressBar);
            }
            m_backgroundCenterIsland = new LinearLayout(m_context);
            RelativeLayout.LayoutParams backgroundCenterIslandLayoutParams = new RelativeLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
            backgroundCenterIslandLayoutParams.SetMargins(0, 0, 0, 0);
            backgroundCenterIslandLayoutParams.AddRule(LayoutRules.CenterInParent);
            m_backgroundCenterIsland.LayoutParameters = backgroundCenterIslandLayoutParams;
            AddView(m_backgroundCenterIsland);

            m_progressCenterIslandImage = new ImageView(m_context);
            m_progressCenterIslandImage.SetScaleType(ImageView.ScaleType.FitCenter);
            RelativeLayout.LayoutParams imageLayoutParams = new RelativeLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
            imageLayoutParams.AddRule(LayoutRules.CenterInParent);
            imageLayoutParams.SetMargins(0, 0, 0, 0);
            m_progressCenterIslandImage.LayoutParameters = imageLayoutParams;
            AddView(m_progressCenterIslandImage);

            m_progressTextLabel = new TextView(m_context);
            m_progressTextLabel.SetTextColor(Color.White);
            m_progressTextLabel.TextAlignment = TextAlignment.Center;
            m_progressTextLabel.Gravity = GravityFlags.Center;
            RelativeLayout.LayoutParams textLayoutParams = new RelativeLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
            textLayoutParams.AddRule(LayoutRules.CenterInParent);
            textLayoutParams.SetMargins(0, 0, 0, 0);
            m_progressTextLabel.LayoutParameters = textLayoutParams;
            AddView(m_progressTextLabel);

            // The horizontal style gives a determinate bar, which the ring drawable assigned below
            // then renders as a circle.
            progressBar = new ProgressBar(m_context, null, Android.Resource.Attribute.ProgressBarStyleHorizontal);
            progressBar.Id = View.GenerateViewId();
            progressBar.ProgressDrawable = this.Resources.GetDrawable(Resource.Drawable.ring_progress_bar, null);
            progressBar.Indeterminate = false;
            progressBar.Max = m_maxProgress;
            // Carries the stored progress over, so a rebuild triggered by a color change keeps the
            // displayed value.
            progressBar.Progress = m_currentProgress;

            // Change progress bar color
            LayerDrawable ring = (LayerDrawable)progressBar.ProgressDrawable;
            // The cast and the indices require ring_progress_bar to be a layer drawable with at
            // least two layers. Layer 0 is tinted as the track and layer 1 as the progress, and
            // SrcIn keeps each layer's shape while replacing its color.
            Drawable emptyProgressDrawable = ring.GetDrawable(0);
            Drawable progressDrawable = ring.GetDrawable(1);
            emptyProgressDrawable.SetColorFilter(m_barTrackColor, PorterDuff.Mode.SrcIn);
            progressDrawable.SetColorFilter(m_barProgressColor, PorterDuff.Mode.SrcIn);

            RelativeLayout.LayoutParams progressBarLayoutParams = new RelativeLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
            progressBarLayoutParams.AddRule(LayoutRules.CenterInParent);
            progressBarLayoutParams.SetMargins(0, 0, 0, 0);
            progressBar.LayoutParameters = progressBarLayoutParams;
            AddView(progressBar);
        }            
    }
}
