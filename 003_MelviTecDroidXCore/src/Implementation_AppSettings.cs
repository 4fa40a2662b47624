/*
 * Persists app settings and session data in the private SharedPreferences file "appPreference".
 * Each setting is a property whose getter reads one key and whose setter writes it. Every setter
 * opens its own editor and calls Commit, which writes synchronously, so each assignment is saved
 * before it returns and nothing is batched. Getters supply fixed defaults when a key is absent.
 * Nullable integers and dates instead report null when absent, and assigning null removes their
 * key. Dates are stored as round-trip "O" strings, and SetDefaultSettingsValue resets a subset of
 * keys in a single commit.
 */
using System;
using Android.App;
using Android.Content;
using MelviTec.Constant;
namespace MelviTec.DroidXCore
{
    public class Implementation_AppSettings : AppSettings.IAppSettings
    {
        /// <summary>
        /// Opened when the instance is constructed, so Application.Context must already be
        /// available. Every property reads and writes through this one preferences object.
        /// </summary>
        ISharedPreferences m_preference = Application.Context.GetSharedPreferences("appPreference", FileCreationMode.Private);
        public Implementation_AppSettings()
        {
        }

        public bool PersistentLogin
        {
            get
            {
                // Defaults to true when the key has never been written, the same value
                // SetDefaultSettingsValue writes.
                return m_preference.GetBoolean("PersistentLogin", true);
            }
            set
            {
                ISharedPreferencesEditor editor = m_preference.Edit();
                editor.PutBoolean("PersistentLogin", value);
                editor.Commit();
            }
        }

        public bool AutoAdvanceQuestion
        {
            get
            {
                return m_preference.GetBoolean("AutoAdvanceQuestion", true);
            }
            set
            {
                ISharedPreferencesEditor editor = m_preference.Edit();
                editor.PutBoolean("AutoAdvanceQuestion", value);
                editor.Commit();
            }
        }

        public bool AutoSubmitResponse
        {
            get
            {
                // Defaults to false, unlike PersistentLogin and AutoAdvanceQuestion, which default
                // to true.
                return m_preference.GetBoolean("AutoSubmitResponse", false);
            }
            set
            {
                ISharedPreferencesEditor editor = m_preference.Edit();
                editor.PutBoolean("AutoSubmitResponse", value);
                editor.Commit();
            }
        }

        public string LoggedInLoginName
        {
            get
            {
                // An empty string is returned when the key is absent, so callers cannot tell that
                // apart from an explicitly stored empty name.
                return m_preference.GetString("LoggedInLoginName", "");
            }
            set
            {
                ISharedPreferencesEditor editor = m_preference.Edit();
                editor.PutString("LoggedInLoginName", value);
                editor.Commit();
            }
        }

        public int? StoredTokenEventMainID
        {
            get
            {
                int? temp = null;
                // The Contains check is what makes the value nullable: without the key the result
                // is null. The -1 fallback is passed only because GetInt requires a default.
                if (m_preference.Contains("StoredTokenEventMainID"))
                    temp = m_preference.GetInt("StoredTokenEventMainID", -1);
                return temp;
            }
            set
            {
                ISharedPreferencesEditor editor = m_preference.Edit();
                // Assigning null deletes the key rather than storing a sentinel, so the getter
                // returns null again.
                if (value != null)
                    editor.PutInt("StoredTokenEventMainID", value.Value);
                else
                    editor.Remove("StoredTokenEventMainID");
                editor.Commit();
            }
        }

        public bool IsEventKioskMode
        {
            get
            {
                return m_preference.GetBoolean("IsEventKioskMode", false);
            }
            set
            {
                ISharedPreferencesEditor editor = m_preference.Edit();
                editor.PutBoolean("IsEventKioskMode", value);
                editor.Commit();
            }
        }

        public Constant.AppSettings.TextSize TextSizePreference
        {
            get
            {
                // The enum is stored as its integer value and cast back on read. Renumbering
                // TextSize members would change the meaning of saved values. Normal is used when
                // nothing is stored.
                return (Constant.AppSettings.TextSize)m_preference.GetInt("TextSizePreference", (int)Constant.AppSettings.TextSize.Normal);
            }
            set
            {
                ISharedPreferencesEditor editor = m_preference.Edit();
                editor.PutInt("TextSizePreference", (int)value);
                editor.Commit();
            }
        }

        public DateTime? ServiceAccessTokenExpiryDate
        {
            get
            {
                // A missing or empty string yields null. Any other content goes to DateTime.Parse,
                // which throws on text it cannot parse.
                var dateString = m_preference.GetString("ServiceAccessTokenExpiryDate", "");

                DateTime? value = null;

                if (!String.IsNullOrEmpty(dateString))
                    value = DateTime.Parse(dateString, null, System.Globalization.DateTimeStyles.RoundtripKind);

                return value;
            }
            set
            {
                ISharedPreferencesEditor editor = m_preference.Edit();
                if (value != null)
                    editor.PutString("ServiceAccessTokenExpiryDate", ((DateTime)value).ToString("O"));
                else
                    editor.Remove("ServiceAccessTokenExpiryDate");
                editor.Commit();
            }
        }

        public String ServiceAccessToken
        {
            get
            {
                // Returns an empty string when no token is stored, so callers test for emptiness
                // rather than null.
                return m_preference.GetString("ServiceAccessToken", "");
            }
            set
            {
                ISharedPreferencesEditor editor = m_preference.Edit();
                editor.PutString("ServiceAccessToken", value);
                editor.Commit();
            }
        }

        public String ServiceRefreshToken
        {
            get
            {
                return m_preference.GetString("ServiceRefreshToken", "");
            }
            set
            {
                ISharedPreferencesEditor editor = m_preference.Edit();
                editor.PutString("ServiceRefreshToken", value);
                editor.Commit();
            }
        }

        public int? AppLaunchCount
        {
            get
            {
                int? temp = null;
                // Uses the same scheme as StoredTokenEventMainID: null until a count is first
                // stored, and removed again by assigning null.
                if (m_preference.Contains("AppLaunchCount"))
                    temp = m_preference.GetInt("AppLaunchCount", -1);
                return temp;
            }
            set
            {
                ISharedPreferencesEditor editor = m_preference.Edit();
                if (value != null)
                    editor.PutInt("AppLaunchCount", value.Value);
                else
                    editor.Remove("AppLaunchCount");
                editor.Commit();
            }
        }

        public bool AppReviewHasReviewed
        {
            get
            {
                return m_preference.GetBoolean("AppReviewHasReviewed", false);
            }
            set
            {
                ISharedPreferencesEditor editor = m_preference.Edit();
                editor.PutBoolean("AppReviewHasReviewed", value);
                editor.Commit();
            }
        }

        public DateTime? AppReviewNextRemindDate
        {
            get
            {
                // Uses the same storage and parsing scheme as ServiceAccessTokenExpiryDate, so an
                // unparseable stored string makes this getter throw.
                var dateString = m_preference.GetString("AppReviewNextRemindDate", "");

                DateTime? value = null;

                if (!String.IsNullOrEmpty(dateString))
                    value = DateTime.Parse(dateString, null, System.Globalization.DateTimeStyles.RoundtripKind);

                return value;
            }
            set
            {
                ISharedPreferencesEditor editor = m_preference.Edit();
                if (value != null)
                    editor.PutString("AppReviewNextRemindDate", ((DateTime)value).ToString("O"));
                else
                    editor.Remove("AppReviewNextRemindDate");
                editor.Commit();
            }
        }

        public DateTime? AppInstallDate
        {
            get
            {
                // Null until a value is first assigned; nothing in this class writes it
                // automatically.
                var dateString = m_preference.GetString("AppInstallDate", "");

                DateTime? value = null;

                if (!String.IsNullOrEmpty(dateString))
                    value = DateTime.Parse(dateString, null, System.Globalization.DateTimeStyles.RoundtripKind);

                return value;
            }
            set
            {
                ISharedPreferencesEditor editor = m_preference.Edit();
                if (value != null)
                    editor.PutString("AppInstallDate", ((DateTime)value).ToString("O"));
                else
                    editor.Remove("AppInstallDate");
                editor.Commit();
            }
        }

        public String SelectedLanguage
        {
            get
            {
                // Returns an empty string when the key is absent.
                return m_preference.GetString("SelectedLanguage", "");
            }
            set
            {
                ISharedPreferencesEditor editor = m_preference.Edit();
                editor.PutString("SelectedLanguage", value);
                editor.Commit();
            }
        }

        public string PushNotificationToken
        {
            get
            {
                return m_preference.GetString("PushNotificationToken", "");
            }
            set
            {
                ISharedPreferencesEditor editor = m_preference.Edit();
                editor.PutString("PushNotificationToken", value);
                editor.Commit();
            }
        }

        /// <summary>
        /// Overwrites the listed keys in one commit, replacing any values the user chose for them.
        /// Tokens, dates, language, kiosk mode and launch data keep their current values.
        /// </summary>
        public void SetDefaultSettingsValue()
        {
            bool defaultPersistentLoginValue = true;
            bool defaultAutoAdvanceQuestionValue = true;
            bool defaultAutoSubmitResponseValue = false;
            // Written as an integer, the same form TextSizePreference reads back.
            int defaultTextSizeValue = (int)Constant.AppSettings.TextSize.Normal;
            int defaultSelectedEventMainIDValue = -1;

            ISharedPreferencesEditor editor = m_preference.Edit();
            editor.PutBoolean("PersistentLogin", defaultPersistentLoginValue);
            editor.PutBoolean("AutoAdvanceQuestion", defaultAutoAdvanceQuestionValue);
            editor.PutBoolean("AutoSubmitResponse", defaultAutoSubmitResponseValue);
            editor.PutInt("TextSizePreference", defaultTextSizeValue);
            // Writes -1 under SelectedEventMainID, a key separate from the StoredTokenEventMainID
            // property.
            editor.PutInt("SelectedEventMainID", defaultSelectedEventMainIDValue);
            editor.Commit();
        }
    }
}
