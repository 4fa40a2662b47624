// Stand-in for the Android platform (no Android here): telephony. There is no phone, so no call
// state ever changes.
using System;
using Android.Runtime;

namespace Android.Telephony
{
    public class TelephonyManager : Java.Lang.Object
    {
        public void Listen(PhoneStateListener listener, PhoneStateListenerFlags events)
        {
        }
    }

    public class PhoneStateListener : Java.Lang.Object
    {
        public virtual void OnCallStateChanged([GeneratedEnum] CallState state, string phoneNumber)
        {
        }
    }

    public enum CallState
    {
        Idle = 0,
        Ringing = 1,
    }

    [Flags]
    public enum PhoneStateListenerFlags
    {
        None = 0,
        CallState = 0x20,
    }
}
