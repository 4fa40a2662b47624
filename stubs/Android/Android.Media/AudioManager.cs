// Stand-in for the Android platform (no Android here): audio focus and the default ringtone. The one
// app here always gets audio focus.
using Android.Runtime;

namespace Android.Media
{
    public class AudioManager : Java.Lang.Object
    {
        /// <summary>
        /// The listener is never called, so no loss of focus is ever reported.
        /// </summary>
        public AudioFocusRequest RequestAudioFocus(IOnAudioFocusChangeListener l, Stream streamType, AudioFocus durationHint)
        {
            return AudioFocusRequest.Granted;
        }

        public AudioFocusRequest RequestAudioFocus(AudioFocusRequestClass focusRequest)
        {
            return AudioFocusRequest.Granted;
        }

        public AudioFocusRequest AbandonAudioFocus(IOnAudioFocusChangeListener l)
        {
            return AudioFocusRequest.Granted;
        }

        public AudioFocusRequest AbandonAudioFocusRequest(AudioFocusRequestClass focusRequest)
        {
            return AudioFocusRequest.Granted;
        }

        public interface IOnAudioFocusChangeListener : IJavaObject
        {
            void OnAudioFocusChange([GeneratedEnum] AudioFocus focusChange);
        }
    }

    public sealed class AudioAttributes : Java.Lang.Object
    {
        public sealed class Builder : Java.Lang.Object
        {
            public AudioAttributes Build()
            {
                return new AudioAttributes();
            }

            public Builder SetContentType(AudioContentType contentType)
            {
                return this;
            }

            public Builder SetUsage(AudioUsageKind usage)
            {
                return this;
            }
        }
    }

    public sealed class AudioFocusRequestClass : Java.Lang.Object
    {
        public sealed class Builder : Java.Lang.Object
        {
            public Builder(AudioFocus focusGain)
            {
            }

            public AudioFocusRequestClass Build()
            {
                return new AudioFocusRequestClass();
            }

            public Builder SetAcceptsDelayedFocusGain(bool acceptsDelayedFocusGain)
            {
                return this;
            }

            public Builder SetAudioAttributes(AudioAttributes attributes)
            {
                return this;
            }

            public Builder SetOnAudioFocusChangeListener(AudioManager.IOnAudioFocusChangeListener listener)
            {
                return this;
            }
        }
    }

    public sealed class RingtoneManager : Java.Lang.Object
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type)
        {
            // The type is ignored and the notification sound is always returned, where Android
            // gives a different default for ringtones and alarms.
            return Android.Net.Uri.Parse("content://settings/system/notification_sound");
        }
    }

    public enum AudioContentType
    {
        Unknown = 0,
    }

    public enum AudioFocus
    {
        LossTransientCanDuck = -3,
        LossTransient = -2,
        Loss = -1,
        Gain = 1,
    }

    public enum AudioFocusRequest
    {
        Failed = 0,
        Granted = 1,
    }

    public enum AudioUsageKind
    {
        Media = 1,
    }

    public enum RingtoneType
    {
        Notification = 2,
    }

    public enum Stream
    {
        Music = 3,
    }
}
