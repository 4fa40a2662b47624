/*
 * Builds an audio player block: a cover image above a player strip (play, rewind and forward
 * buttons, a seek bar, and position and duration labels) inside a ConstraintLayout, followed by
 * title and caption text. Assigning MediaUrl creates or resets a MediaPlayer and prepares it; the
 * view itself is the player's completion, prepared and error listener, and only OnPrepared sets
 * m_isPrepared and reveals the seek buttons. Play starts playback and a 250 ms timer whose Elapsed
 * handler calls UpdatePlayedDuration, which refreshes the label and seek bar on the UI thread.
 * Pause and Dispose tear the timer down, and Dispose also releases the player. MediaUrl must be
 * assigned before Play or the buttons are used, because those reach m_mediaPlayer without a null
 * check.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using System.Timers;

namespace MelviTec.DroidXCore
{

	public class OasisCustomQuestionAudioView : LinearLayout, MediaPlayer.IOnCompletionListener, MediaPlayer.IOnPreparedListener, MediaPlayer.IOnErrorListener
	{
		//VIEWS
		RelativeLayout m_playerContainer;
		ConstraintLayout m_converandPlayerContainer;

		ImageView m_playToggleButton;
		ImageView m_forwardToggleButton;
		ImageView m_rewindToggleButton;

		TextView m_currentPosTextView;
		SeekBar m_seekBar;
		TextView m_durationTextView;

		TextView m_titleTextView;
		TextView m_captionTextView;

		ImageView m_coverImageView;

		string m_coverImageFilePath;

		public ImageView CoverImageView
		{
			get
			{
				return m_coverImageView;
			}
		}

		public string CoverImageFilePath
		{
			get
			{
				return m_coverImageFilePath;
			}

			set
			{
				m_coverImageFilePath = value;

				if (!string.IsNullOrEmpty(m_coverImageFilePath))
				{
					// The image is scaled down for a 720 x 380 dp target converted to pixels, and
					// .Result blocks the setter's thread until the load finishes.
					Bitmap bitmap = AndroidUtility.BitmapUtility.LoadScaledDownBitmapForDisplayAsync(m_coverImageFilePath, AndroidUtility.ConvertDpToPixels(this, 720), AndroidUtility.ConvertDpToPixels(this, 380)).Result;
					m_coverImageView.SetImageBitmap(bitmap);
				}
				else
				{
					// A null or empty path falls back to the same placeholder icon that
					// ConstructView sets.
					m_coverImageView.SetImageResource(Resource.Drawable.icon_audio);
				}
			}
		}

		ConstraintSet _constraintSet;

		/// <summary>
		/// Set true only in OnPrepared. Cleared by MediaUrl, InitializeMediaPlayer and Dispose.
		/// UpdatePlayedDuration does nothing while it is false, and Play re-sets the data source
		/// when it is false.
		/// </summary>
		bool m_isPrepared;
		/// <summary>
		/// Records the user's intent to play. The seek-bar drag handlers read it to decide whether
		/// to resume after a drag, so a direct m_mediaPlayer.Pause() during a drag deliberately
		/// leaves it true.
		/// </summary>
		bool m_isCurrentlyPlaying;

		MediaPlayer m_mediaPlayer;

		string m_mediaUrl;

		Drawable m_pauseButtonDrawable;
		Drawable m_playButtonDrawable;
		Drawable m_forwardButtonDrawable;
		Drawable m_rewindButtonDrawable;

		Context m_context;

		public TextView TitleTextView
		{
			get
			{
				return m_titleTextView;
			}
		}

		public TextView CaptionTextView
		{
			get
			{
				return m_captionTextView;
			}
		}

		public string MediaUrl
		{
			get
			{
				return m_mediaUrl;
			}

			set
			{
				m_mediaUrl = value;

				// The flags are cleared before the player is touched, so a failing SetDataSource
				// or Prepare leaves the view marked unprepared.
				m_isPrepared = false;
				m_isCurrentlyPlaying = false;

				if (m_mediaPlayer == null)
				{
					// Only the first assignment creates the player. Later assignments reset the
					// existing instance before calling SetDataSource on it.
					this.InitializeMediaPlayer();

				}
				else
				{
					m_mediaPlayer.Reset();
				}
				// With an empty URL the player is created or reset but left without a source, so
				// m_isPrepared stays false.
				if (!string.IsNullOrEmpty(m_mediaUrl))
				{

					m_mediaPlayer.SetDataSource(m_mediaUrl);
					m_mediaPlayer.Prepare();
				}
			}
		}

		/// <summary>
		/// Null after Pause or Dispose. Play and the seek handlers recreate it on demand through
		/// InitializePlayTracker.
		/// </summary>
		System.Timers.Timer m_playTrackerTimer;

		public OasisCustomQuestionAudioView(Context context) : base(context)
		{
			ConstructView(context);
		}

		public OasisCustomQuestionAudioView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			ConstructView(context);
		}

		void ConstructView(Android.Content.Context context)
		{
			m_context = context;
			this.Orientation = Orientation.Vertical;

			_constraintSet = new ConstraintSet();

			m_converandPlayerContainer = new ConstraintLayout(context);

			m_pauseButtonDrawable = this.Resources.GetDrawable(Resource.Drawable.icon_multimedia_circle_pause, null);
			m_playButtonDrawable = this.Resources.GetDrawable(Resource.Drawable.icon_multimedia_circle_play, null);
			m_forwardButtonDrawable = this.Resources.GetDrawable(Resource.Drawable.icon_multimedia_circle_forward, null);
			m_rewindButtonDrawable = this.Resources.GetDrawable(Resource.Drawable.icon_multimedia_circle_rewind, null);

			// Creates the timer here without starting it. Only Play and the seek buttons start it.
			InitializePlayTracker();

			//COVER
			m_coverImageView = new ImageView(context);
			m_coverImageView.Id = View.GenerateViewId();
			m_coverImageView.SetAdjustViewBounds(true);
			m_coverImageView.SetScaleType(ImageView.ScaleType.FitCenter);
			m_coverImageView.SetImageResource(Resource.Drawable.icon_audio);
			// Width and height of 0 mean "match constraints" inside a ConstraintLayout, so the
			// cover's size comes entirely from the ratio and max bounds applied at the end of this
			// method.
			ViewGroup.LayoutParams coverImageViewLP = new ViewGroup.LayoutParams(0, 0);
			m_coverImageView.LayoutParameters = coverImageViewLP;
			m_coverImageView.SetBackgroundColor(Color.LightGray);
			m_converandPlayerContainer.AddView(m_coverImageView);

			//PLAYER CONTAINER
			m_playerContainer = new RelativeLayout(context);
			m_playerContainer.Id = View.GenerateViewId();
			ViewGroup.LayoutParams playerContainerViewLp = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, 0);
			m_playerContainer.LayoutParameters = playerContainerViewLp;
			m_converandPlayerContainer.AddView(m_playerContainer);

			//PLAY BUTTON
			m_playToggleButton = new ImageView(context);
			m_playToggleButton.Id = View.GenerateViewId();
			m_playToggleButton.SetScaleType(ImageView.ScaleType.FitCenter);
			m_playToggleButton.Visibility = ViewStates.Visible;
			m_playToggleButton.Click += this.HandlePlayToggleButtonClicked;
			m_playToggleButton.SetImageDrawable(m_playButtonDrawable);
			RelativeLayout.LayoutParams playToggleBtnLP = new RelativeLayout.LayoutParams(AndroidUtility.ConvertDpToPixels(this, 36), AndroidUtility.ConvertDpToPixels(this, 36));
			playToggleBtnLP.AddRule(LayoutRules.AlignParentTop);
			playToggleBtnLP.AddRule(LayoutRules.AlignParentStart);
			m_playToggleButton.LayoutParameters = playToggleBtnLP;
			m_playerContainer.AddView(m_playToggleButton);

			//FORWARD BUTTON
			m_forwardToggleButton = new ImageView(context);
			m_forwardToggleButton.Id = View.GenerateViewId();
			m_forwardToggleButton.SetScaleType(ImageView.ScaleType.FitCenter);
			// The forward and rewind buttons stay invisible until OnPrepared shows them. Play is
			// visible from the start.
			m_forwardToggleButton.Visibility = ViewStates.Invisible;
			m_forwardToggleButton.Click += this.HandleForwardToggleButtonClicked;
			m_forwardToggleButton.SetImageDrawable(m_forwardButtonDrawable);
			RelativeLayout.LayoutParams forwardToggleBtnLP = new RelativeLayout.LayoutParams(AndroidUtility.ConvertDpToPixels(this, 36), AndroidUtility.ConvertDpToPixels(this, 36));
			forwardToggleBtnLP.AddRule(LayoutRules.AlignTop, m_playToggleButton.Id);
			forwardToggleBtnLP.AddRule(LayoutRules.AlignParentEnd);
			m_forwardToggleButton.LayoutParameters = forwardToggleBtnLP;
			m_playerContainer.AddView(m_forwardToggleButton);

			//REWIND BUTTON
			m_rewindToggleButton = new ImageView(context);
			m_rewindToggleButton.Id = View.GenerateViewId();
			m_rewindToggleButton.SetScaleType(ImageView.ScaleType.FitCenter);
			m_rewindToggleButton.Visibility = ViewStates.Invisible;
			m_rewindToggleButton.Click += this.HandleRewindToggleButtonClicked;
			m_rewindToggleButton.SetImageDrawable(m_rewindButtonDrawable);
			int rewindButtonSize = AndroidUtility.ConvertDpToPixels(this, 36);
			RelativeLayout.LayoutParams rewindToggleBtnLP = new RelativeLayout.LayoutParams(rewindButtonSize, rewindButtonSize);
			rewindToggleBtnLP.AddRule(LayoutRules.AlignTop, m_playToggleButton.Id);
			// Rewind sits left of forward, and the seek bar is then placed between play and
			// rewind. That makes the row read play, seek bar, rewind, forward.
			rewindToggleBtnLP.AddRule(LayoutRules.LeftOf, m_forwardToggleButton.Id);
			m_rewindToggleButton.LayoutParameters = rewindToggleBtnLP;
			m_playerContainer.AddView(m_rewindToggleButton);

			//SEEK BAR
			m_seekBar = new SeekBar(context);
			m_seekBar.Id = View.GenerateViewId();

			// Pauses the player directly, without Pause(), so the timer and m_isCurrentlyPlaying
			// survive the drag and StopTrackingTouch can resume playback.
			m_seekBar.StartTrackingTouch += (sender, e) =>
			{
				if (m_isCurrentlyPlaying)
				{
					m_mediaPlayer.Pause();
				}
			};
			m_seekBar.ProgressChanged += (sender, e) =>
			{
				if (e.FromUser)
				{
					// Converts bar progress to milliseconds. For example, progress 25 of Max 100
					// with a 200000 ms track gives 0.25 × 200000 = 50000 ms.
					int SeekedToPos = (int)(((float)e.Progress / (float)e.SeekBar.Max) * m_mediaPlayer.Duration);
					m_mediaPlayer.SeekTo(SeekedToPos);
					this.UpdatePlayedDuration();
				}
			};
			m_seekBar.StopTrackingTouch += (sender, e) =>
			{
				if (m_isCurrentlyPlaying)
				{
					m_mediaPlayer.Start();
				}
			};

			RelativeLayout.LayoutParams seekBarLP = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			seekBarLP.AddRule(LayoutRules.AlignTop, m_playToggleButton.Id);
			seekBarLP.AddRule(LayoutRules.RightOf, m_playToggleButton.Id);
			seekBarLP.AddRule(LayoutRules.LeftOf, m_rewindToggleButton.Id);
			seekBarLP.TopMargin = AndroidUtility.ConvertDpToPixels(this, 8);
			m_seekBar.LayoutParameters = seekBarLP;
			m_playerContainer.AddView(m_seekBar);

			//CURRENT POSITION
			m_currentPosTextView = new TextView(context);
			m_currentPosTextView.Id = View.GenerateViewId();
			m_currentPosTextView.Text = "00:00";

			RelativeLayout.LayoutParams positionLP = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
			positionLP.AddRule(LayoutRules.AlignLeft, m_seekBar.Id);
			positionLP.AddRule(LayoutRules.Below, m_seekBar.Id);
			positionLP.TopMargin = AndroidUtility.ConvertDpToPixels(this, 8);
			m_currentPosTextView.LayoutParameters = positionLP;
			m_playerContainer.AddView(m_currentPosTextView);

			//DURATION
			m_durationTextView = new TextView(context);
			m_durationTextView.Id = View.GenerateViewId();
			m_durationTextView.Text = "00:00";

			RelativeLayout.LayoutParams durationLP = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
			durationLP.AddRule(LayoutRules.AlignRight, m_seekBar.Id);
			durationLP.AddRule(LayoutRules.Below, m_seekBar.Id);
			durationLP.TopMargin = AndroidUtility.ConvertDpToPixels(this, 8);
			m_durationTextView.LayoutParameters = durationLP;
			m_playerContainer.AddView(m_durationTextView);

			//COVER/PLAYER CONTAINER
			LayoutParams converandPlayerContainerLp = new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			m_converandPlayerContainer.LayoutParameters = converandPlayerContainerLp;
			this.AddView(m_converandPlayerContainer);

			//TITLE
			m_titleTextView = new TextView(context);
			m_titleTextView.Id = View.GenerateViewId();
			m_titleTextView.SetTextColor(Color.Black);
			m_titleTextView.Gravity = GravityFlags.CenterHorizontal;
			LayoutParams titleTVLp = new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			m_titleTextView.LayoutParameters = titleTVLp;
			this.AddView(m_titleTextView);

			//CAPTION
			m_captionTextView = new TextView(context);
			m_captionTextView.Id = View.GenerateViewId();
			m_captionTextView.Gravity = GravityFlags.CenterHorizontal;
			LayoutParams captionTVLp = new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			m_captionTextView.LayoutParameters = captionTVLp;
			this.AddView(m_captionTextView);

			//CONSTRAINTS

			//playerContainer and player constraints
			_constraintSet.SetDimensionRatio(m_coverImageView.Id, "3:2");
			_constraintSet.ConstrainMaxWidth(m_coverImageView.Id, AndroidUtility.ConvertDpToPixels(this, 450));
			_constraintSet.ConstrainMaxHeight(m_coverImageView.Id, AndroidUtility.ConvertDpToPixels(this, 300));
			_constraintSet.Connect(m_coverImageView.Id, ConstraintSet.Top, ConstraintSet.ParentId, ConstraintSet.Top, 0);
			_constraintSet.Connect(m_coverImageView.Id, ConstraintSet.Left, ConstraintSet.ParentId, ConstraintSet.Left, 0);
			_constraintSet.Connect(m_coverImageView.Id, ConstraintSet.Right, ConstraintSet.ParentId, ConstraintSet.Right, 0);

			// The player strip has height 0 in its layout params, so these bounds decide it:
			// between 52 and 100 dp, 10 dp below the cover, with 10 dp insets from the parent's
			// sides and bottom.
			_constraintSet.ConstrainMaxHeight(m_playerContainer.Id, AndroidUtility.ConvertDpToPixels(this, 100));
			_constraintSet.ConstrainMinHeight(m_playerContainer.Id, AndroidUtility.ConvertDpToPixels(this, 52));
			_constraintSet.Connect(m_playerContainer.Id, ConstraintSet.Top, m_coverImageView.Id, ConstraintSet.Bottom, AndroidUtility.ConvertDpToPixels(this, 10));
			_constraintSet.Connect(m_playerContainer.Id, ConstraintSet.Left, ConstraintSet.ParentId, ConstraintSet.Left, AndroidUtility.ConvertDpToPixels(this, 10));
			_constraintSet.Connect(m_playerContainer.Id, ConstraintSet.Right, ConstraintSet.ParentId, ConstraintSet.Right, AndroidUtility.ConvertDpToPixels(this, 10));
			_constraintSet.Connect(m_playerContainer.Id, ConstraintSet.Bottom, ConstraintSet.ParentId, ConstraintSet.Bottom, AndroidUtility.ConvertDpToPixels(this, 10));

			_constraintSet.ApplyTo(m_converandPlayerContainer);
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				System.Console.WriteLine("#### OasisAudioView Dispose: " + disposing);

				// Player and timer cleanup runs only for an explicit dispose. Any exception,
				// including one from base.Dispose, is logged and swallowed.
				if (disposing)
				{

					m_isPrepared = false;
					m_isCurrentlyPlaying = false;

					if (m_mediaPlayer != null)
					{
						System.Console.WriteLine("#### OasisAudioView Dispose: m_mediaPlayer != null  - " + m_mediaUrl);
						// Release frees the native player before the managed wrapper is disposed.
						// Nulling the field lets the m_mediaPlayer null checks in Pause and Play
						// notice the teardown.
						m_mediaPlayer.Release();
						m_mediaPlayer.Dispose();
						m_mediaPlayer = null;
					}

					if (m_playTrackerTimer != null)
					{
						m_playTrackerTimer.Elapsed -= this.HandlePlayTrackerTimerElapsed;
						m_playTrackerTimer.Dispose();
						m_playTrackerTimer = null;
					}
					this.DisposePlayTracker();


				}

				base.Dispose(disposing);
			}
			catch (Exception ex)
			{

				System.Console.WriteLine("OasisAudioView Dispose: " + ex + " - " + m_mediaUrl);
			}
		}

		public void Pause()
		{
			try
			{
				// The timer is disposed rather than stopped, and Play recreates it. This runs even
				// when nothing is playing.
				this.DisposePlayTracker();
				if (m_mediaPlayer != null)
				{
					// The player is paused only if it is actually playing, so a call while stopped
					// leaves m_isCurrentlyPlaying and the button icon unchanged.
					if (m_mediaPlayer.IsPlaying)
					{
						m_mediaPlayer.Pause();
						m_isCurrentlyPlaying = false;
						m_playToggleButton.SetImageDrawable(m_playButtonDrawable);
					}
				}
			}
			catch (Exception ex)
			{

				System.Console.WriteLine("OasisAudioView Pause: " + ex + " - " + m_mediaUrl);
			}
		}

		public void Play()
		{
			if (m_mediaPlayer != null)
			{
				System.Console.WriteLine("#### Play " + m_mediaPlayer?.ToString());
			}

			// Covers a player that was recreated after an exception: the stored URL is loaded and
			// prepared again before Start.
			if (m_isPrepared == false)
			{
				m_mediaPlayer.SetDataSource(m_mediaUrl);
				m_mediaPlayer.Prepare();
			}
			m_mediaPlayer.Start();
			m_isCurrentlyPlaying = true;
			m_playToggleButton.SetImageDrawable(m_pauseButtonDrawable);

			// The timer may have been disposed by Pause. A fresh one is created so each Play
			// resumes position updates.
			if (m_playTrackerTimer == null)
			{
				InitializePlayTracker();
			}

			m_playTrackerTimer.Start();
		}
		void ReleaseAndInitializeMediaPlayer()
		{
			m_mediaPlayer.Release();
			m_mediaPlayer = null;

			InitializeMediaPlayer();
		}

		private void InitializeMediaPlayer()
		{
			// Used both for first creation and for recovery. The old instance is not released
			// here, so callers that still hold a live player go through
			// ReleaseAndInitializeMediaPlayer instead.
			m_mediaPlayer = null;
			m_isPrepared = false;
			m_isCurrentlyPlaying = false;
			m_mediaPlayer = new MediaPlayer();
			m_mediaPlayer.SetOnCompletionListener(this);
			m_mediaPlayer.SetOnPreparedListener(this);
			m_mediaPlayer.SetOnErrorListener(this);

			if (m_mediaPlayer != null)
			{
				System.Console.WriteLine("#### Play IllegalStateException " + m_mediaPlayer?.ToString());
			}
		}
		//events:
		public event EventHandler<PlayToggleButtonClickedEventArgs> PlayToggleButtonClicked;
		void HandlePlayToggleButtonClicked(object sender, EventArgs e)
		{
			try
			{
				// Toggles on the player's own IsPlaying rather than m_isCurrentlyPlaying.
				// UpdatePlayedDuration runs after Pause because Pause has just removed the timer
				// that would otherwise refresh the position.
				if (m_mediaPlayer.IsPlaying)
				{
					this.Pause();
					this.UpdatePlayedDuration();
				}
				else
				{
					this.Play();
				}
				// The event is raised only after a successful toggle, never from the exception
				// branches below.
				if (this.PlayToggleButtonClicked != null)
				{
					PlayToggleButtonClickedEventArgs eventArgs = new PlayToggleButtonClickedEventArgs();
					eventArgs.SenderAudioView = this;
					this.PlayToggleButtonClicked(this, eventArgs);
				}
			}
			catch (Java.Lang.IllegalStateException ex)
			{
				System.Console.WriteLine("#### IllegalStateException " + ex);
				ReleaseAndInitializeMediaPlayer();
				this.Play();
			}
			catch (ObjectDisposedException d)
			{
				System.Console.WriteLine("#### ObjectDisposedException " + d);
				this.InitializeMediaPlayer();
				this.Play();
			}
		}

		void HandleRewindToggleButtonClicked(object sender, EventArgs e)
		{
			try
			{
				// Seeking works only while playing. When paused or stopped, the click is ignored.
				if (m_mediaPlayer.IsPlaying)
				{
					// Jumps back 10 s from the current position. The target is not clamped here,
					// so at 4000 ms the call passes -6000.
					m_mediaPlayer.SeekTo(m_mediaPlayer.CurrentPosition - (10 * 1000));
					m_isCurrentlyPlaying = true;

					if (m_playTrackerTimer == null)
					{
						InitializePlayTracker();
					}

					m_playTrackerTimer.Start();

					this.UpdatePlayedDuration();
				}
			}
			catch (Java.Lang.IllegalStateException ex)
			{
				System.Console.WriteLine("#### IllegalStateException " + ex);
				ReleaseAndInitializeMediaPlayer();
			}
			catch (ObjectDisposedException d)
			{
				System.Console.WriteLine("#### ObjectDisposedException " + d);
				this.InitializeMediaPlayer();
			}
		}


		void HandleForwardToggleButtonClicked(object sender, EventArgs e)
		{
			try
			{
				if (m_mediaPlayer.IsPlaying)
				{
					// Jumps ahead 10 s. The target is not capped at Duration.
					m_mediaPlayer.SeekTo(m_mediaPlayer.CurrentPosition + (10 * 1000));
					m_isCurrentlyPlaying = true;

					if (m_playTrackerTimer == null)
					{
						InitializePlayTracker();
					}

					m_playTrackerTimer.Start();

					this.UpdatePlayedDuration();
				}
			}
			catch (Java.Lang.IllegalStateException ex)
			{
				System.Console.WriteLine("#### IllegalStateException " + ex);
				ReleaseAndInitializeMediaPlayer();
			}
			catch (ObjectDisposedException d)
			{
				System.Console.WriteLine("#### ObjectDisposedException " + d);
				this.InitializeMediaPlayer();
			}
		}

		private void UpdatePlayedDuration()
		{
			// The timer's Elapsed event fires on a thread-pool thread, so the view updates are
			// marshalled to the activity's UI thread and awaited.
			AndroidUtility.RunOnUIThreadSynchronous(AndroidUtility.GetActivity(this), () =>
			{
				if (m_currentPosTextView != null && m_seekBar != null && m_isPrepared)
				{
					TimeSpan t = TimeSpan.FromMilliseconds(m_mediaPlayer.CurrentPosition);
					// Minutes are taken from TotalMinutes, so they do not wrap into hours. For
					// example, 125000 ms gives "02:05" and 3725000 ms gives "62:05".
					m_currentPosTextView.Text = string.Format("{0:00}:{1:00}",
										(int)Math.Floor(t.TotalMinutes),
										t.Seconds);
					// Progress is a percentage on the default 0–100 bar. For example, 125000 of
					// 200000 ms gives 62.
					m_seekBar.Progress = (int)(((float)m_mediaPlayer.CurrentPosition / (float)m_mediaPlayer.Duration) * 100);
				}
			});

		}

		//PLAY TRACKER

		private void HandlePlayTrackerTimerElapsed(object sender, ElapsedEventArgs e)
		{
			UpdatePlayedDuration();
		}

		private void InitializePlayTracker()
		{
			m_playTrackerTimer = new System.Timers.Timer();
			// With AutoReset true, the timer fires every 250 ms until it is stopped or disposed.
			m_playTrackerTimer.Interval = 250;
			m_playTrackerTimer.AutoReset = true;
			m_playTrackerTimer.Elapsed += this.HandlePlayTrackerTimerElapsed;
		}

		private void DisposePlayTracker()
		{
			if (m_playTrackerTimer != null)
			{
				m_playTrackerTimer.Elapsed -= this.HandlePlayTrackerTimerElapsed;
				m_playTrackerTimer.Dispose();
				m_playTrackerTimer = null;
			}

		}
		//MEDIA PLAYER LISTENERS
		public void OnCompletion(MediaPlayer mp)
		{
			//if a audio is done playing, put it to the beginning.
			m_isCurrentlyPlaying = false;
			// Rewinds to 0 but keeps the player prepared, so the next Play restarts from the
			// beginning without reloading. The timer is only stopped, not disposed, so Play can
			// restart it.
			m_mediaPlayer.SeekTo(0);
			this.UpdatePlayedDuration();

			m_playToggleButton.SetImageDrawable(m_playButtonDrawable);

			if (m_playTrackerTimer != null)
			{
				m_playTrackerTimer.Stop();
			}
		}

		public void OnPrepared(MediaPlayer mp)
		{
			m_isPrepared = true;
			m_playToggleButton.Visibility = ViewStates.Visible;
			m_forwardToggleButton.Visibility = ViewStates.Visible;
			m_rewindToggleButton.Visibility = ViewStates.Visible;

			// Sets both channels to full volume (1.0) on each prepare.
			m_mediaPlayer.SetVolume(1, 1);

			m_currentPosTextView.Text = "00:00";
			m_seekBar.Progress = 0;


			TimeSpan t = TimeSpan.FromMilliseconds(m_mediaPlayer.Duration);
			// The duration label uses the same minutes:seconds formatting as the position label.
			m_durationTextView.Text = string.Format("{0:00}:{1:00}",
								(int)Math.Floor(t.TotalMinutes),
								t.Seconds);



		}

		public bool OnError(MediaPlayer mp, [GeneratedEnum] MediaError what, int extra)
		{
			System.Console.WriteLine("### OnError: " + mp + " - " + what + " - " + extra);
			// Returning false marks the error as unhandled, which makes MediaPlayer call
			// OnCompletion, and that resets the button and stops the timer.
			return false;
		}


		/// <summary>
		/// Carries the view that raised PlayToggleButtonClicked.
		/// </summary>
		public class PlayToggleButtonClickedEventArgs : EventArgs
		{
			public OasisCustomQuestionAudioView SenderAudioView { get; set; }
		}
	}
}
