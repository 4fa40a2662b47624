/*
 * Runs background audio playback of one URL through an Android MediaPlayer and ties it to a media
 * session, audio focus, phone call state and a media notification. A client calls
 * MediaPlayerServiceConnection.BindService, gets the service from MediaPlayerServiceBinder, then
 * sets MediaUrl and calls Play, Pause or Stop. Notification buttons send intents back to
 * OnStartCommand, which passes them to the session's transport controls. The session callback
 * raises static OasisMediaSession events, which the service handles by calling Play or Pause. A
 * nested phone listener pauses playback on ringing and resumes it on idle. MediaUrl, Play and the
 * notification all depend on OnStartCommand having created the session and player first.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Media;
using Android.Support.V4.Media.Session;
using Android.Telephony;

namespace MelviTec.DroidCore
{
	[Service( Label = "MediaPlayerService" )]
	[IntentFilter( new[] { "${applicationId}.MediaPlayerService" } )]
	[BroadcastReceiver]
	[IntentFilter( new[] { Intent.ActionMediaButton } )]
	public class MediaPlayerService : Service, MediaPlayer.IOnInfoListener, MediaPlayer.IOnErrorListener, AudioManager.IOnAudioFocusChangeListener
	{
		// None is the default of m_CurrentAudioStatus, so the first change to any other value
		// raises PlaybackStatusChanged.
		public enum PlaybackStatus
		{
			None,
			Playing,
			Paused,
			Buffering,
		}

		#region Class Attribute(s)

		public class PlaybackStatusChangedEventArgs : EventArgs
		{
			public PlaybackStatus NewStatus { get; set; }

			public PlaybackStatusChangedEventArgs( PlaybackStatus aNewStatus )
			{
				this.NewStatus = aNewStatus;
			}
		}

		// Forwards only the Idle and Ringing call states as static events and ignores off-hook;
		// the service subscribes its own handlers in initMediaPlayer.
		private class OasisPhoneStateListener : PhoneStateListener
		{
			public static event EventHandler<EventArgs> PhoneStateRinging;
			public static event EventHandler<EventArgs> PhoneStateIdle;

			public override void OnCallStateChanged( CallState state, string phoneNumber )
			{
				base.OnCallStateChanged( state, phoneNumber );

				switch ( state )
				{
					case CallState.Idle:
						if ( null != PhoneStateIdle )
						{
							PhoneStateIdle( this, EventArgs.Empty );
						}

						break;
					case CallState.Ringing:
						if ( null != PhoneStateRinging )
						{
							PhoneStateRinging( this, EventArgs.Empty );
						}

						break;
				}
			}
		}
		#endregion

		// Built from the package name when the type initializes. playbackAction stamps these on
		// notification intents, and handleIncomingActions compares against them, so both sides
		// always use the same strings.
		public static string ACTION_PLAY = Application.Context.PackageName + ".ACTION_PLAY";
		public static string ACTION_PAUSE = Application.Context.PackageName + ".ACTION_PAUSE";
		public static string ACTION_PREVIOUS = Application.Context.PackageName + ".ACTION_PREVIOUS";
		public static string ACTION_NEXT = Application.Context.PackageName + ".ACTION_NEXT";
		public static string ACTION_STOP = Application.Context.PackageName + ".ACTION_STOP";

		#region Events

		// Raised from the player's Prepared and Completion handlers. They are static, so
		// subscribers need no reference to the service instance.
		public static event EventHandler<EventArgs> MediaPlayerPrepared;
		public static event EventHandler<EventArgs> MediaPlayerCompletion;

		#endregion

		// Only the first start creates the session and then the player, guarded by
		// mediaSessionManager. Every start, including later ones, dispatches the intent's action.
		// NotSticky means the system will not recreate the service by itself after killing it.
		public override Android.App.StartCommandResult OnStartCommand( Android.Content.Intent intent, Android.App.StartCommandFlags flags, int startId )
		{
			if ( mediaSessionManager == null )
			{
				try
				{
					initMediaSession();
					initMediaPlayer();
				}
				catch ( Android.OS.RemoteException e )
				{
					Console.WriteLine( "RemoteException: " + e );
				}
			}

			handleIncomingActions( intent );
			return StartCommandResult.NotSticky;
		}

		// One binder is created lazily and handed to every client that binds.
		public override IBinder OnBind( Intent intent )
		{
			if ( m_binder == null )
			{
				m_binder = new MediaPlayerServiceBinder( this );
			}
			return m_binder;
		}

		// Each call builds a fresh player. Static handlers are removed before they are added, so
		// repeated calls from AttachedToWindow or a focus gain never stack duplicate
		// subscriptions. CallStateListener registers a new phone listener each time.
		private void initMediaPlayer()
		{
			m_mediaPlayer = new MediaPlayer();
			// Rewinding to 0 makes the next Play start from the beginning. Completion also clears
			// the notification and gives up audio focus.
			m_mediaPlayer.Completion += ( object sender, EventArgs e ) =>
			{
				m_mediaPlayer.SeekTo( 0 );
				if ( null != MediaPlayerCompletion )
				{
					MediaPlayerCompletion( this, EventArgs.Empty );
				}

				removeNotification();
				RemoveAudioFocus();
			};
			// Restores full volume, which also undoes the 0.1 duck level set in
			// OnAudioFocusChange.
			m_mediaPlayer.Prepared += ( object sender, EventArgs e ) =>
			{
				this.m_isPrepared = true;
				m_mediaPlayer.SetVolume( 1.0f, 1.0f );
				if ( null != MediaPlayerPrepared )
				{
					MediaPlayerPrepared( this, EventArgs.Empty );
				}
			};
			m_mediaPlayer.SetOnInfoListener( this );
			m_mediaPlayer.SetOnErrorListener( this );
			OasisMediaSession.MediaSessionOnPlay -= HandleMediaSessionOnPlay;
			OasisMediaSession.MediaSessionOnPlay += HandleMediaSessionOnPlay;
			OasisMediaSession.MediaSessionOnPause -= HandleMediaSessionOnPause;
			OasisMediaSession.MediaSessionOnPause += HandleMediaSessionOnPause;
			OasisPhoneStateListener.PhoneStateRinging -= HandlePhoneStateRinging;
			OasisPhoneStateListener.PhoneStateRinging += HandlePhoneStateRinging;
			OasisPhoneStateListener.PhoneStateIdle -= HandlePhoneStateIdle; ;
			OasisPhoneStateListener.PhoneStateIdle += HandlePhoneStateIdle;
			CallStateListener();
		}

		private PlaybackStatus m_CurrentAudioStatus;

		// The setter raises PlaybackStatusChanged only on a real change, so setting Paused twice
		// raises one event.
		public PlaybackStatus CurrentAudioStatus
		{
			get
			{
				return m_CurrentAudioStatus;
			}

			set
			{
				if ( m_CurrentAudioStatus != value )
				{
					m_CurrentAudioStatus = value;
					if ( null != PlaybackStatusChanged )
					{
						PlaybackStatusChanged( this, new PlaybackStatusChangedEventArgs( m_CurrentAudioStatus ) );
					}
				}
			}
		}

		public static event EventHandler<PlaybackStatusChangedEventArgs> PlaybackStatusChanged;

		// Maps buffering start and end to Buffering and Playing and ignores all other info codes.
		// Returning true tells MediaPlayer the info was handled.
		public bool OnInfo( MediaPlayer mp, [GeneratedEnum] MediaInfo what, int extra )
		{
			switch ( what )
			{
				case MediaInfo.BufferingStart:
					CurrentAudioStatus = PlaybackStatus.Buffering;
					break;
				case MediaInfo.BufferingEnd:
					CurrentAudioStatus = PlaybackStatus.Playing;
					break;
			}
			return true;
		}

		// Only logs. Returning false reports the error as unhandled, and Android's MediaPlayer
		// then calls the completion listener. That runs the Completion handler above: seek to 0,
		// remove the notification and abandon focus.
		public bool OnError( MediaPlayer mp, [GeneratedEnum] MediaError what, int extra )
		{
			Console.WriteLine( "MediaPlayerService Error mp: " + mp );
			Console.WriteLine( "MediaPlayerService Error what: " + what.ToString() );
			Console.WriteLine( "MediaPlayerService Error extra: " + extra.ToString() );
			switch ( what )
			{
				case MediaError.Unsupported:
					Logger.Warn( "MediaPlayerService Error Unsupported" );
					break;
				case MediaError.TimedOut:
					Logger.Warn( "MediaPlayerService Error Timeout" );
					break;
				case MediaError.ServerDied:
					Logger.Error( "MediaPlayerService Error Server Died" );
					break;
			}
			return false;
		}

		// Gain recreates the player if a Loss released it, or else resumes it, then restores full
		// volume. Loss stops and releases the player. A transient loss only pauses it, and a
		// duckable loss drops the volume to 0.1.
		public void OnAudioFocusChange( [GeneratedEnum] AudioFocus focusChange )
		{
			switch ( focusChange )
			{
				case AudioFocus.Gain:
					if ( null == m_mediaPlayer )
					{
						initMediaPlayer();
					}
					else if ( !m_mediaPlayer.IsPlaying )
					{
						m_mediaPlayer.Start();
					}

					m_mediaPlayer.SetVolume( 1.0f, 1.0f );
					break;
				case AudioFocus.Loss:
					if ( null != m_mediaPlayer && m_mediaPlayer.IsPlaying )
					{
						m_mediaPlayer.Stop();
						m_mediaPlayer.Release();
						m_mediaPlayer = null;
					}
					break;
				case AudioFocus.LossTransient:
					if ( null != m_mediaPlayer && m_mediaPlayer.IsPlaying )
					{
						m_mediaPlayer.Pause();
					}

					break;
				case AudioFocus.LossTransientCanDuck:
					if ( null != m_mediaPlayer && m_mediaPlayer.IsPlaying )
					{
						m_mediaPlayer.SetVolume( 0.1f, 0.1f );
					}
					break;
			}
		}

		// On API 26 and later, builds a focus request with this object as listener and accepts
		// delayed gain. It returns true only for an immediate Granted, so a delayed grant returns
		// false. Below 26 it uses the legacy call and returns true whatever the result. The
		// manager and request are kept for RemoveAudioFocus.
		private bool RequestAudioFocus()
		{
			m_audioManager = ( AudioManager ) GetSystemService( AudioService );
			m_playbackAttributes = new AudioAttributes.Builder()
									.SetUsage( AudioUsageKind.Media )
									.SetContentType( AudioContentType.Unknown )
									.Build();
			if ( Build.VERSION.SdkInt >= BuildVersionCodes.O )
			{
				m_focusRequest = new AudioFocusRequestClass.Builder( AudioFocus.Gain )
									.SetAudioAttributes( m_playbackAttributes )
									.SetAcceptsDelayedFocusGain( true )
									.SetOnAudioFocusChangeListener( this )
									.Build();
				if ( m_audioManager.RequestAudioFocus( m_focusRequest ) == AudioFocusRequest.Granted )
				{
					return true;
				}
			}
			else
			{
				m_audioManager.RequestAudioFocus( this, Stream.Music, AudioFocus.Gain );
				return true;
			}
			return false;
		}

		// A null manager means focus was never requested, which counts as success. Otherwise the
		// same stored request is abandoned, and the method reports whether the system answered
		// Granted.
		private bool RemoveAudioFocus()
		{
			{
				if ( null == m_audioManager )
				{
					return true;
				}
				if ( Build.VERSION.SdkInt >= BuildVersionCodes.O )
				{
					return AudioFocusRequest.Granted == m_audioManager.AbandonAudioFocusRequest( m_focusRequest );
				}
				return AudioFocusRequest.Granted == m_audioManager.AbandonAudioFocus( this );
			}
		}

		// Set only when ringing interrupted real playback, so an idle event resumes only in that
		// case.
		bool m_onGoingCall;
		private OasisPhoneStateListener m_phoneStateListener;

		// Replaces m_phoneStateListener each time, so DetachedFromWindow unregisters only the
		// latest listener.
		private void CallStateListener()
		{
			m_telephonyManager = ( TelephonyManager ) GetSystemService( TelephonyService );
			m_phoneStateListener = new OasisPhoneStateListener();
			m_telephonyManager.Listen( m_phoneStateListener, PhoneStateListenerFlags.CallState );
		}

		private MediaPlayerServiceBinder m_binder;
		private MediaPlayer m_mediaPlayer;
		// Tracks the state the caller requested. Play, Pause, Stop, Forward and Rewind set it; it
		// is not read back from the player.
		private bool m_isCurrentlyPlaying;
		private bool m_isPrepared = false;

		public MediaPlayer MediaPlayer
		{
			get
			{
				return m_mediaPlayer;
			}
		}

		public bool IsCurrentlyPlaying
		{
			get
			{
				return m_isCurrentlyPlaying;
			}
		}

		public bool IsPrepared
		{
			get
			{
				return m_isPrepared;
			}
		}
		private string m_mediaUrl;

		// Resets the player and prepares the new source synchronously, so m_mediaPlayer must
		// already exist. A null or empty URL leaves the player reset, with m_isPrepared false.
		public string MediaUrl
		{
			get
			{
				return m_mediaUrl;
			}
			set
			{
				m_mediaUrl = value;
				m_isPrepared = false;
				m_isCurrentlyPlaying = false;
				m_mediaPlayer.Reset();
				if ( !String.IsNullOrEmpty( m_mediaUrl ) )
				{
					m_mediaPlayer.SetDataSource( m_mediaUrl );
					m_mediaPlayer.Prepare();
				}
			}
		}
		private string m_assetTitle;

		public string AssetTitle
		{
			get
			{
				return m_assetTitle;
			}

			set
			{
				m_assetTitle = value;
			}
		}

		private AudioManager m_audioManager;
		// ----- API >= 26 Attributes -------
		private AudioAttributes m_playbackAttributes;
		private AudioFocusRequestClass m_focusRequest;

		private TelephonyManager m_telephonyManager;

		// Releases the player and drops the static subscriptions so the static events no longer
		// reference this service. Also stops call-state listening and removes the notification;
		// AttachedToWindow rebuilds the player.
		public void DetachedFromWindow()
		{
			Console.WriteLine( "MediaPlayerService OnDetachedFromWindow: DetachedFromWindow != null: " + ( m_mediaPlayer != null ) + " - " + m_mediaUrl );
			m_isPrepared = false;
			m_isCurrentlyPlaying = false;
			if ( null != m_mediaPlayer )
			{
				m_mediaPlayer.Release();
				m_mediaPlayer = null;
			}

			OasisMediaSession.MediaSessionOnPlay -= HandleMediaSessionOnPlay;
			OasisMediaSession.MediaSessionOnPause -= HandleMediaSessionOnPause;
			OasisPhoneStateListener.PhoneStateRinging -= HandlePhoneStateRinging;
			OasisPhoneStateListener.PhoneStateIdle -= HandlePhoneStateIdle; ;
			if ( null != m_phoneStateListener )
			{
				m_telephonyManager.Listen( m_phoneStateListener, PhoneStateListenerFlags.None );
			}
			removeNotification();
		}

		// Rebuilds only a released player and synchronously re-prepares the last URL, if one was
		// set.
		public void AttachedToWindow()
		{
			Console.WriteLine( "MediaPlayerService AttachedToWindow" );
			if ( m_mediaPlayer == null )
			{
				initMediaPlayer();
				if ( !String.IsNullOrEmpty( m_mediaUrl ) )
				{
					m_mediaPlayer.SetDataSource( m_mediaUrl );
					m_mediaPlayer.Prepare();
				}
			}
		}

		// Releases and disposes the player's Java peer but leaves the event subscriptions and
		// phone listener registered, unlike DetachedFromWindow.
		public void Dispose()
		{
			Console.WriteLine( "OasisAudioView Dispose: m_mediaPlayer != null  - " + MediaPlayer );
			m_isPrepared = false;
			if ( null != m_mediaPlayer )
			{
				m_mediaPlayer.Release();
				m_mediaPlayer.Dispose();
				m_mediaPlayer = null;
			}
		}

		// The argument is in seconds; for example, 90 becomes SeekTo(90000). Does nothing when
		// there is no player.
		public void MoveToLastDuration( int aLastDuration )
		{
			this.MediaPlayer?.SeekTo( ( int ) TimeSpan.FromSeconds( aLastDuration ).TotalMilliseconds );
		}

		// Stop clears m_isPrepared, so the next Play prepares again, as Android requires after
		// stop. The RequestAudioFocus result is not checked. Start runs through
		// Utility.InvokeOnMainThread, while the flags, status and notification are updated right
		// after that dispatch.
		public void Play()
		{
			if ( null == m_mediaPlayer )
			{
				AttachedToWindow();
			}
			if ( !this.m_isPrepared )
			{
				this.m_mediaPlayer.Prepare();
			}
			this.RequestAudioFocus();
			Utility.InvokeOnMainThread( delegate () { this.m_mediaPlayer.Start(); } );
			m_isCurrentlyPlaying = true;
			CurrentAudioStatus = PlaybackStatus.Playing;
			buildNotification( PlaybackStatus.Playing );
			Console.WriteLine( this.Application.ApplicationContext.PackageName + ".ApplicationIdTest" );
			Console.WriteLine( global::Android.App.Application.Context.PackageName + ".ApplicationIdTestAppDelegateBase" );
		}

		// Focus is abandoned before the pause is dispatched. The notification is rebuilt in Paused
		// form, so it shows a play button.
		public void Pause()
		{
			this.RemoveAudioFocus();
			Utility.InvokeOnMainThread( delegate () { this.m_mediaPlayer?.Pause(); } );
			m_isCurrentlyPlaying = false;
			CurrentAudioStatus = PlaybackStatus.Paused;
			buildNotification( PlaybackStatus.Paused );
		}

		// Clears m_isPrepared so Play re-prepares. CurrentAudioStatus and audio focus are left
		// unchanged.
		public void Stop()
		{
			m_isPrepared = false;
			m_isCurrentlyPlaying = false;
			m_mediaPlayer?.Stop();
			removeNotification();
		}

		// Seeks 10000 ms past the current position; from 30 s this goes to 40 s.
		public void Forward()
		{
			m_mediaPlayer?.SeekTo( m_mediaPlayer.CurrentPosition + 10000 );
			m_isCurrentlyPlaying = true;
		}

		public void Rewind()
		{
			m_mediaPlayer?.SeekTo( m_mediaPlayer.CurrentPosition - 10000 );
			m_isCurrentlyPlaying = true;
		}

		private void HandleMediaSessionOnPlay( object sender, EventArgs e )
		{
			Play();
		}

		private void HandleMediaSessionOnPause( object sender, EventArgs e )
		{
			Pause();
		}

		// Pauses only when the player is actually playing, and remembers that a call caused the
		// pause.
		private void HandlePhoneStateRinging( object sender, EventArgs e )
		{
			if ( null != m_mediaPlayer && m_mediaPlayer.IsPlaying )
			{
				this.Pause();
				m_onGoingCall = true;
			}
		}

		// An idle event with no earlier ringing pause is ignored.
		private void HandlePhoneStateIdle( object sender, EventArgs e )
		{
			if ( this.m_onGoingCall )
			{
				this.Play();
				this.m_onGoingCall = false;
			}
		}

		// Playing shows the pause icon with the pause intent (request code 1). Paused shows the
		// play icon with the play intent (code 0). Any other status keeps the pause icon with a
		// null intent. The fixed id 999 makes each call replace the last notification and lets
		// removeNotification cancel it. mediaSession must exist, so initMediaSession has to have
		// run.
		private void buildNotification( PlaybackStatus playbackStatus )
		{
			int notificationAction = Android.Resource.Drawable.IcMediaPause;
			PendingIntent play_pauseAction = null;

			if ( playbackStatus == PlaybackStatus.Playing )
			{
				notificationAction = Android.Resource.Drawable.IcMediaPause;
				play_pauseAction = playbackAction( 1 );
			}
			else if ( playbackStatus == PlaybackStatus.Paused )
			{
				notificationAction = Android.Resource.Drawable.IcMediaPlay;
				play_pauseAction = playbackAction( 0 );
			}

			var largeIcon = BitmapFactory.DecodeResource( Application.Context.Resources, Resource.Drawable.app_icon );
			var notificationBuilder = new NotificationCompat.Builder( Application.Context, "oasis_mediaplayernotification_channel" )
				.SetShowWhen( false )
				.SetStyle(
					new Android.Support.V4.Media.App.NotificationCompat.MediaStyle()
						.SetMediaSession( mediaSession.SessionToken )
						.SetShowActionsInCompactView( 0 )
				)
				.SetColor( ( int ) AndroidUtility.ParseHexStringToColor( "#FFFFFF" ) )
				.SetLargeIcon( largeIcon )
				.SetSmallIcon( 17301635 )
				.SetContentText( m_assetTitle )
				.SetSound( null )
				.AddAction( notificationAction, "pause", play_pauseAction );

			NotificationManager notificationManager = ( NotificationManager ) GetSystemService( Context.NotificationService );
			notificationManager.Notify( 999, notificationBuilder.Build() );
		}

		// The action number doubles as the request code, so each action gets its own
		// PendingIntent, and UpdateCurrent refreshes an existing one. Numbers outside 0 to 3
		// return null. The intent targets this service, so a tap arrives in OnStartCommand.
		private PendingIntent playbackAction( int actionNumber )
		{
			var playbackAction = new Intent( Application.Context, typeof( MediaPlayerService ) );
			switch ( actionNumber )
			{
				case 0:
					// Play
					playbackAction.SetAction( ACTION_PLAY );
					return PendingIntent.GetService( Application.Context, actionNumber, playbackAction, PendingIntentFlags.UpdateCurrent );
				case 1:
					// Pause
					playbackAction.SetAction( ACTION_PAUSE );
					return PendingIntent.GetService( Application.Context, actionNumber, playbackAction, PendingIntentFlags.UpdateCurrent );
				case 2:
					// Next track
					playbackAction.SetAction( ACTION_NEXT );
					return PendingIntent.GetService( Application.Context, actionNumber, playbackAction, PendingIntentFlags.UpdateCurrent );
				case 3:
					// Previous track
					playbackAction.SetAction( ACTION_PREVIOUS );
					return PendingIntent.GetService( Application.Context, actionNumber, playbackAction, PendingIntentFlags.UpdateCurrent );
				default:
					break;
			}
			return null;
		}
		// An intent without an action, such as the one StartService sends from BindService, is
		// ignored. A match goes to the session's transport controls. Its callback raises events
		// for Play and Pause only.
		private void handleIncomingActions( Intent playbackAction )
		{
			if ( playbackAction == null || playbackAction.Action == null )
				return;

			string actionString = playbackAction.Action;
			if ( actionString.Equals( ACTION_PLAY, StringComparison.InvariantCultureIgnoreCase ) )
			{
				transportControls.Play();
			}
			else if ( actionString.Equals( ACTION_PAUSE, StringComparison.InvariantCultureIgnoreCase ) )
			{
				transportControls.Pause();
			}
			else if ( actionString.Equals( ACTION_NEXT, StringComparison.InvariantCultureIgnoreCase ) )
			{
				transportControls.SkipToNext();
			}
			else if ( actionString.Equals( ACTION_PREVIOUS, StringComparison.InvariantCultureIgnoreCase ) )
			{
				transportControls.SkipToPrevious();
			}
			else if ( actionString.Equals( ACTION_STOP, StringComparison.InvariantCultureIgnoreCase ) )
			{
				transportControls.Stop();
			}
		}

		// Cancels the notification under the same id 999 that buildNotification posts.
		private void removeNotification()
		{
			NotificationManager notificationManager = ( NotificationManager ) GetSystemService( Context.NotificationService );
			notificationManager.Cancel( 999 );
		}

		// Returns early if a session already exists. The transport controls come from the
		// session's own controller, so commands sent through them reach the OasisMediaSession
		// callback set below.
		private void initMediaSession()
		{
			try
			{
				if ( mediaSessionManager != null )
				{
					return;
				}
				mediaSessionManager = GetSystemService( Context.MediaSessionService ) as MediaSessionManager;
				mediaSession = new MediaSessionCompat( Application.Context, "OasisMediaPlayer" );
				transportControls = mediaSession.Controller.GetTransportControls();
				mediaSession.SetFlags( ( int ) ( MediaSessionCompat.FlagHandlesTransportControls ) );
				mediaSession.SetFlags( ( int ) ( MediaSessionCompat.FlagHandlesMediaButtons ) );
				mediaSession.SetCallback( new OasisMediaSession() );
				mediaSession.Active = true;
			}
			catch ( Android.OS.RemoteException exe )
			{
				Console.WriteLine( "MediaPlayerSevice Error With Error: " + exe );
			}
		}

		private MediaSessionManager mediaSessionManager;
		private MediaSessionCompat mediaSession;
		private MediaControllerCompat.TransportControls transportControls;
	}

	/// <summary>
	/// Turns session play and pause callbacks into static events, so the service can handle them
	/// without holding the callback instance.
	/// </summary>
	public class OasisMediaSession : MediaSessionCompat.Callback
	{
		public static event EventHandler<EventArgs> MediaSessionOnPlay;
		public static event EventHandler<EventArgs> MediaSessionOnPause;

		public override void OnPlay()
		{
			base.OnPlay();
			if ( null != MediaSessionOnPlay )
			{
				MediaSessionOnPlay( this, EventArgs.Empty );
			}
		}

		public override void OnPause()
		{
			base.OnPause();
			if ( null != MediaSessionOnPause )
			{
				MediaSessionOnPause( this, EventArgs.Empty );
			}
		}
	}

	/// <summary>
	/// Holds the service so a bound client in the same process can call its public methods
	/// directly.
	/// </summary>
	public class MediaPlayerServiceBinder : Binder
	{
		private readonly MediaPlayerService service;

		public MediaPlayerServiceBinder( MediaPlayerService service )
		{
			this.service = service;
		}

		public MediaPlayerService GetMediaPlayerService()
		{
			Console.WriteLine( "service: " + service );
			return this.service;
		}
	}

	/// <summary>
	/// Tracks the binding. IsConnected is true only when the received binder is a
	/// MediaPlayerServiceBinder, and ServiceBinderConnected fires only in that case.
	/// </summary>
	public class MediaPlayerServiceConnection : Java.Lang.Object, IServiceConnection
	{
		public class ServiceBinderConnectedEventArgs : EventArgs
		{
			public MediaPlayerServiceBinder BinderConnected { get; set; }

			public ServiceBinderConnectedEventArgs( MediaPlayerServiceBinder aBinderConnected )
			{
				this.BinderConnected = aBinderConnected;
			}
		}

		public event EventHandler<ServiceBinderConnectedEventArgs> ServiceBinderConnected;

		public MediaPlayerServiceBinder Binder { get; private set; } = null;
		public bool IsConnected { get; private set; } = false;

		public void OnServiceConnected( ComponentName name, IBinder service )
		{
			Binder = service as MediaPlayerServiceBinder;
			IsConnected = this.Binder != null;
			if ( IsConnected && ( null != ServiceBinderConnected ) )
			{
				ServiceBinderConnected( this, new ServiceBinderConnectedEventArgs( Binder ) );
			}
		}

		public void OnServiceDisconnected( ComponentName name )
		{
			Binder = null;
			IsConnected = false;
		}

		/// <summary>
		/// StartService runs first so that OnStartCommand creates the session and player, which
		/// MediaUrl and Play depend on. Binding with AutoCreate then hands back the binder.
		/// </summary>
		public void BindService()
		{
			var intent = new Intent( Android.App.Application.Context, typeof( MediaPlayerService ) );
			Android.App.Application.Context.StartService( intent );
			Android.App.Application.Context.BindService( intent, this, Bind.AutoCreate );
		}

		/// <summary>
		/// Unbinds only while connected; after OnServiceDisconnected or a failed cast it just logs.
		/// </summary>
		public void UnbindService()
		{
			if ( IsConnected )
			{
				Android.App.Application.Context.UnbindService( this );
			}
			else
			{
				AppLogger.Debug( "MediaPlayerServiceConnection - Service already unbinded, skipping unbinding" );
			}
		}
	}
}
