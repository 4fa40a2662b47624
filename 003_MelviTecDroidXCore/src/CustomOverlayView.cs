/*
 * A full-screen FrameLayout that attaches itself to a parent layout on demand. It fades in, and on
 * dismissal it fades out and detaches. It hosts one child, the OverlayIsland, over an optional
 * dimmed backdrop. ShowOverlay and DismissOverlay share the running fade animation and the
 * auto-dismiss timer, and each call cancels both first, so the latest call wins.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Java.Lang;

namespace MelviTec.DroidXCore
{
	public class CustomOverlayView : FrameLayout
	{
		/// <summary>
		/// Set on each ShowOverlay; while true, touches that reach this view are swallowed.
		/// </summary>
		bool m_isBackgroundDimmed;
		global::System.Timers.Timer m_dismissTimer;
		ViewPropertyAnimator m_runningAnimation;

		public View OverlayIsland
		{
			get
			{
				return vwOverlayIsland;
			}
			set
			{
				// Assigning the same view again does nothing; a different view replaces the old
				// child, and null only removes it.
				if (vwOverlayIsland != value)
				{
					if (vwOverlayIsland != null)
					{
						this.RemoveView(vwOverlayIsland);
					}

					vwOverlayIsland = value;
					if (vwOverlayIsland != null)
					{
						this.AddView(vwOverlayIsland);
					}
				}
			}
		}
		View vwOverlayIsland;

		public bool IsOverlayShown
		{
			get;
			private set;
		}

		public CustomOverlayView(Context context) : base(context)
		{
			this.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
		}

		public void ShowOverlay(Android.App.Activity activity, bool dimBackground = true, int? dismissAfter = null)
		{
			ViewGroup parentLayout = activity.FindViewById<ViewGroup>(Android.Resource.Id.Content);

			this.ShowOverlay(parentLayout, dimBackground, dismissAfter);
		}

		public void ShowOverlay(ViewGroup parentLayout, bool dimBackground, int? dismissAfter)
		{
			m_isBackgroundDimmed = dimBackground;

			if (m_isBackgroundDimmed)
			{
				this.SetBackgroundColor(AndroidUtility.ParseHexStringToColor("#8A000000"));
			}
			else
			{
				this.SetBackgroundColor(Color.Transparent);
			}

			// Cancelling the pending fade keeps its end action from running, so an earlier
			// DismissOverlay fade-out cannot detach the view after this show.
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

			// A view can have only one parent, so if the overlay is still attached elsewhere it is
			// detached before being added here.
			if (Parent == null || Parent != parentLayout)
			{

				if (Parent != null)
				{
					((ViewGroup)Parent).RemoveView(this);
				}

				parentLayout.AddView(this);
			}

			IsOverlayShown = true;

			Action _displayAction = () =>
			{
				m_runningAnimation = null;
				Alpha = 1f;

				if (dismissAfter.HasValue)
				{
					global::System.Timers.Timer _timer = m_dismissTimer = new global::System.Timers.Timer(dismissAfter.Value);
					m_dismissTimer.Elapsed += (sender, e) =>
					{
						// System.Timers.Timer raises Elapsed on a pool thread, so the dismissal is
						// posted to the main thread.
						Utility.InvokeOnMainThread(() =>
						{
							// A timer stopped or replaced by a later call may already have queued
							// this callback; the comparison with _timer makes such a stale
							// callback do nothing.
							if (m_dismissTimer != _timer)
							{
								return;
							}

							m_dismissTimer.Stop();
							m_dismissTimer = null;
							this.DismissOverlay();
						});
					};
					m_dismissTimer.Start();
				}

			};

			// A new view starts at alpha 1 and skips the fade. After a dismissal it is at 0 and
			// fades in over 300 ms. At 0.5 it animates, while at 0.9 it snaps straight to shown.
			if (Alpha < 0.8)
			{

				m_runningAnimation = Animate().Alpha(1f).SetDuration(300).WithEndAction(new Runnable(_displayAction));
				m_runningAnimation.Start();
			}
			else
			{
				_displayAction();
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

			Action _dismissAction = () =>
			{
				m_runningAnimation = null;
				Alpha = 0f;
				IsOverlayShown = false;

				if (Parent != null)
				{
					((ViewGroup)Parent).RemoveView(this);
				}
			};

			// From alpha 1 the fade-out takes 300 ms; at 0.2 or below the view is hidden and
			// detached at once.
			if (Alpha > 0.2)
			{

				m_runningAnimation = Animate().Alpha(0f).SetDuration(300).WithEndAction(new Runnable(_dismissAction));
				m_runningAnimation.Start();
			}
			else
			{
				_dismissAction();
			}

		}

		public override bool OnTouchEvent(MotionEvent e)
		{
			// Only touches not consumed by the island arrive here; returning true keeps them from
			// reaching the page below a dimmed overlay.
			if (m_isBackgroundDimmed && Visibility == ViewStates.Visible)
			{
				return true;
			}

			return base.OnTouchEvent(e);
		}
	}
}
