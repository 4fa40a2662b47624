/*
 * Shows a full-screen overlay that holds one child view, the island, on top of a parent layout,
 * and hides it again. ShowOverlay attaches the overlay to the chosen parent and sets a dimmed or
 * transparent background. It then fades the overlay in and can start a timer that dismisses it
 * later. DismissOverlay fades it out and detaches it from its parent. Both methods share the
 * running fade and the dismiss timer, and each cancels whatever is pending before starting its own
 * work, so the most recent call decides the final state. While the background is dimmed, the
 * overlay consumes touches meant for the views beneath it.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using System.Timers;

using MelviTec.DroidCore;

namespace MelviTec.DroidCore
{
    /// <summary>
    /// Base view class for a generic overlay
    /// </summary>
    public class CustomOverlayView : FrameLayout
    {
        /// <summary>
        /// Gets or sets the custom overlay island to display.
        /// </summary>
        /// <value>The custom overlay island.</value>
        public View OverlayIsland
        {
            get { return vwOverlayIsland; }
            set
            {
                // Swapping islands removes the old child before adding the new one, so the overlay
                // holds at most one island. Assigning the same view again does nothing, and
                // assigning null only removes the current island.
                if (vwOverlayIsland != value)
                {
                    if (vwOverlayIsland != null)
                    {
                        RemoveView(vwOverlayIsland);
                    }
                    vwOverlayIsland = value;
                    if (vwOverlayIsland != null)
                    {
                        AddView(vwOverlayIsland);
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value whether the overlay is currently being displayed on the screen.
        /// </summary>
        /// <value><c>true</c> if this instance is overlay shown; otherwise, <c>false</c>.</value>
        public bool IsOverlayShown { get; private set; }
        /// <summary>
        /// Overlay Island view
        /// </summary>
        View vwOverlayIsland;
        /// <summary>
        /// Written by each ShowOverlay call and read by OnTouchEvent to decide whether touches are
        /// consumed.
        /// </summary>
        bool m_isBackgroundDimmed;
        /// <summary>
        /// Pending auto-dismiss timer from the last ShowOverlay call that passed a delay; null when
        /// none is pending.
        /// </summary>
        Timer m_dismissTimer;
        /// <summary>
        /// The fade in or out that is currently running; null once it has finished or been
        /// cancelled.
        /// </summary>
        ViewPropertyAnimator m_runningAnimation;

        /// <summary>
        /// Configures the overlay properties
        /// </summary>
        /// <param name="context">Context.</param>
        public CustomOverlayView(Context context) : base(context)
        {
            // Fills the parent in both directions so the background and the touch blocking cover
            // the whole parent.
            LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
        }

        /// <summary>
        /// Displays the overlay on the specified activity.
        /// </summary>
        /// <param name="activity">Activity to display overlay on.</param>
        /// <param name="dimBackground">If set to <c>true</c> dims out the background.</param>
        /// <param name="dismissAfter">The time in milliseconds to dismiss after.</param>
        public void ShowOverlay(Android.App.Activity activity, bool dimBackground, int? dismissAfter)
        {
            // The activity's content frame becomes the parent, so the overlay covers everything
            // set as the activity's content view.
            ViewGroup rootView = activity.FindViewById<ViewGroup>(Android.Resource.Id.Content);
            ShowOverlay(rootView, dimBackground, dismissAfter);
        }

        public void ShowOverlay(ViewGroup parentLayout, bool dimBackground, int? dismissAfter)
        {
            m_isBackgroundDimmed = dimBackground;
            if (m_isBackgroundDimmed)
            {
                SetBackgroundColor(AndroidUtility.ParseHexStringToColor("#8A000000"));
            }
            else
            {
                SetBackgroundColor(Color.Transparent);
            }

            // Cancelling a pending fade-out keeps its end action from running, which would
            // otherwise detach the overlay right after it is shown again.
            if (m_runningAnimation != null)
            {
                m_runningAnimation.Cancel();
                m_runningAnimation = null;
            }

            // A timer left from an earlier call is stopped and dropped; if its Elapsed callback is
            // already queued, the identity check below makes that callback do nothing.
            if (m_dismissTimer != null)
            {
                m_dismissTimer.Stop();
                m_dismissTimer = null;
            }

            // A view can have only one parent, so the overlay is detached from any other parent
            // before being added; if it is already in parentLayout, it stays where it is.
            if (Parent == null || Parent != (IViewParent)parentLayout)
            {
                if (Parent != null)
                {
                    ((ViewGroup)Parent).RemoveView(this);
                }
                parentLayout.AddView(this);
            }
            IsOverlayShown = true;

            Action showAction = new Action(() =>
            {
                m_runningAnimation = null;
                Alpha = 1;
                if (dismissAfter != null)
                {
                    // dismissAfter is in milliseconds; for example, 2000 dismisses the overlay
                    // about two seconds after the fade-in ends.
                    m_dismissTimer = new Timer(dismissAfter.Value);
                    Timer timer = m_dismissTimer;
                    // Elapsed fires on a thread-pool thread, so the dismissal is posted to the
                    // main thread, where views may be changed.
                    m_dismissTimer.Elapsed += new ElapsedEventHandler((sender, e) =>
                    {
                        Utility.InvokeOnMainThread(() =>
                        {
                            // timer is the instance created in this call; if a later Show or
                            // Dismiss has replaced or cleared m_dismissTimer, this stale tick is
                            // ignored.
                            if (m_dismissTimer != timer)
                            {
                                return;
                            }
                            m_dismissTimer.Stop();
                            m_dismissTimer = null;
                            DismissOverlay();
                        });
                    });
                    m_dismissTimer.Start();
                }
            });
            // A new view starts at alpha 1 and appears at once; after a dismiss has left alpha at
            // 0, it fades in over 300 ms, and the timer starts only once it is fully shown.
            if (Alpha < 0.8f)
            {
                m_runningAnimation = Animate().Alpha(1).SetDuration(300).WithEndAction(new Java.Lang.Runnable(showAction));
                m_runningAnimation.Start();
            }
            else
            {
                showAction();
            }
        }

        public void DismissOverlay()
        {
            if (m_runningAnimation != null)
            {
                m_runningAnimation.Cancel();
                m_runningAnimation = null;
            }
            if (m_dismissTimer != null)
            {
                m_dismissTimer.Stop();
                m_dismissTimer = null;
            }
            Action hideAction = new Action(() =>
            {
                m_runningAnimation = null;
                Alpha = 0;
                IsOverlayShown = false;

                // Detaching the overlay stops it from drawing or taking touches until ShowOverlay
                // adds it again.
                if (Parent != null)
                {
                    ((ViewGroup)Parent).RemoveView(this);
                }
            });
            // An almost transparent overlay skips the fade and is hidden at once.
            if (Alpha > 0.2f)
            {
                m_runningAnimation = Animate().Alpha(0).SetDuration(300).WithEndAction(new Java.Lang.Runnable(hideAction));
                m_runningAnimation.Start();
            }
            else
            {
                hideAction();
            }
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // Returning true ends touch dispatch here, so views under a dimmed overlay receive
            // nothing; a transparent overlay falls back to the default FrameLayout handling.
            if (m_isBackgroundDimmed && Visibility == ViewStates.Visible)
            {
                // Consume touch input if we are dimming out the background
                return true;
            }
            return base.OnTouchEvent(e);
        }
    }
}
