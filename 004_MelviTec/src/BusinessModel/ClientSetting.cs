/*
 * Maps rows of tblClientSetting, each a code, a name and a string value, to objects that track
 * which of those three fields were edited. It also offers static lookups by key, code or name,
 * plus dictionaries built from the whole table. Setters raise a per-field dirty flag only on a
 * real change, IsDirty ORs the flags, UnsetDirtyFlag clears them, and HandleObjectChanged copies
 * another instance's values into fields without pending edits. Single-row lookups all go through
 * GetFirstClientSettingBySQL, which returns null when nothing matches. KioskModeMobileSyncInterval
 * builds on that lookup: it caches one setting in a static field and creates and saves a default
 * row when the code is not found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelviTec.Constant;
using SQLite;

namespace MelviTec.BusinessModel {
    [Table("tblClientSetting")]
    public class ClientSetting : DbModelBase {
        private int m_settingCode;
        private bool m_settingCodeIsDirty;

        private string m_settingName;
        private bool m_settingNameIsDirty;

        private string m_settingValue;
        private bool m_settingValueIsDirty;


        public ClientSetting() {
        }

        /// <summary>
        /// Assigns the fields directly, leaving every dirty flag down until a setter changes
        /// something.
        /// </summary>
        public ClientSetting(
            int NewSettingCode,
            string NewSettingName,
            string NewSettingValue) {
            m_settingCode = NewSettingCode;
            m_settingName = NewSettingName;
            m_settingValue = NewSettingValue;
        }

        /// <summary>
        /// Key column pkClientSettingID is filled by the database; SettingCode is a separate
        /// ordinary column and is not the key.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        [Column("pkClientSettingID")]
        public int ClientSettingID { get; set; }

        public int SettingCode {
            get {
                return m_settingCode;
            }
            set {
                if (m_settingCode != value) {
                    m_settingCode = value;
                    m_settingCodeIsDirty = true;
                }
            }
        }

        public string SettingName {
            get {
                return m_settingName;
            }
            set {
                if (m_settingName != value) {
                    m_settingName = value;
                    m_settingNameIsDirty = true;
                }
            }
        }

        public string SettingValue {
            get {
                return m_settingValue;
            }
            set {
                // String comparison is by value, so reassigning the same text does not mark the
                // setting dirty.
                if (m_settingValue != value) {
                    m_settingValue = value;
                    m_settingValueIsDirty = true;
                }
            }
        }

        [Ignore]
        public override int PrimaryKey {
            get { return ClientSettingID; }
        }


        /// <summary>
        /// True if any of the three values changed through a setter since UnsetDirtyFlag last ran.
        /// </summary>
        [Ignore]
        public override bool IsDirty {
            get {
                return (
                    m_settingCodeIsDirty
                    || m_settingNameIsDirty
                    || m_settingValueIsDirty
                );
            }
        }

        /// <summary>
        /// Static: one tracker is shared by all ClientSetting instances and handed to the base
        /// class through ModelChangeManager.
        /// </summary>
        private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();
        [Ignore]
        protected override ModelChangeTracker ModelChangeManager {
            get {
                return m_objectChangeTracker;
            }
        }

        protected override void UnsetDirtyFlag() {
            m_settingCodeIsDirty = false;
            m_settingNameIsDirty = false;
            m_settingValueIsDirty = false;
        }

        /// <summary>
        /// Returns at once if this object raised the change. Otherwise each field takes the
        /// sender's value unless this instance edited it, so a local SettingValue edit survives
        /// while SettingName and SettingCode are refreshed.
        /// </summary>
        protected override void HandleObjectChanged(DbModelBase sender, EventArgs e) {
            ClientSetting anObjectWithEventTriggered = sender as ClientSetting;
            if (this == anObjectWithEventTriggered) {
                return;
            }

            // Writes to the fields, not the properties, so refreshed values never raise dirty
            // flags.
            if (!m_settingCodeIsDirty) {
                m_settingCode = anObjectWithEventTriggered.SettingCode;
            }
            if (!m_settingNameIsDirty) {
                m_settingName = anObjectWithEventTriggered.SettingName;
            }
            if (!m_settingValueIsDirty) {
                m_settingValue = anObjectWithEventTriggered.SettingValue;
            }
        }

        public override int Save() {
            return base.Save();
        }

        public static void SaveAll(List<ClientSetting> modelList) {
            DbModelBase.SaveAll(modelList);
        }

        public static List<ClientSetting> GetAllClientSettings() {
            lock (Repository.Locker) {
                // Whole-table read under Repository.Locker; Select(i => i) is an identity
                // projection.
                return Repository.Instance.Table<ClientSetting>().Select(i => i).ToList();
            }
        }

        public static ClientSetting GetClientSettingByClientSettingID(int ClientSettingID) {
            lock (Repository.Locker) {
                string sql = string.Format("select * from tblClientSetting where pkClientSettingID = {0}", ClientSettingID);
                return GetFirstClientSettingBySQL(sql);
            }
        }

        public static List<ClientSetting> GetClientSettingsByClientSettingIDs(List<int> ClientSettingIDs) {
            // A null or empty list returns an empty result without a query; IDs [2, 5] otherwise
            // become "in (2,5)".
            if (ClientSettingIDs == null || ClientSettingIDs.Count == 0) {
                return new List<ClientSetting>();
            }

            string sql = string.Format("select * from tblClientSetting where pkClientSettingID in ({0})", string.Join(",", ClientSettingIDs.ToArray()));
            return GetClientSettingsBySQL(sql);
        }

        public static List<ClientSetting> GetClientSettingsBySQL(string sql) {
            lock (Repository.Locker) {
                return Repository.Instance.Query<ClientSetting>(sql).ToList();
            }
        }

        /// <summary>
        /// The lock is re-entered inside GetClientSettingsBySQL, which C# allows on the same
        /// thread. Extra matching rows are ignored, and no match gives null.
        /// </summary>
        public static ClientSetting GetFirstClientSettingBySQL(string sql) {
            lock (Repository.Locker) {
                List<ClientSetting> ClientSettings = GetClientSettingsBySQL(sql);

                if (ClientSettings == null || ClientSettings.Count == 0) {
                    return null;
                }

                return ClientSettings[0];
            }
        }

        public static void DeleteClientSettingByClientSettingIDList(List<int> aClientSettingIDList) {
            // IDs are comma-joined, so [4, 9] becomes IN(4,9).
            string sql = string.Format("DELETE FROM tblClientSetting WHERE pkClientSettingID IN({0})", string.Join(",", aClientSettingIDList));
            SQL.ExecuteNonQuery(sql);
        }

		/// <summary>
		/// The code is an int appended as digits, so 12 gives "where SettingCode = 12"; only the
		/// first matching row is returned.
		/// </summary>
		public static ClientSetting GetClientSettingBySettingCode(int TargetSettingCode) {
			string sql = "select * from tblClientSetting where SettingCode = " + TargetSettingCode.ToString();
			return GetFirstClientSettingBySQL(sql);
		}

		public static ClientSetting GetClientSettingBySettingName(string TargetSettingName) {
			// A null name is treated as an empty string, and single quotes are doubled so the name
			// stays one SQL literal: it's becomes 'it''s'.
			string sql = "select * from tblClientSetting where SettingName = '" + (TargetSettingName ?? string.Empty).Replace("'", "''") + "'";
			return GetFirstClientSettingBySQL(sql);
		}

		// SettingName : SettingValue Dictionary
		public static Dictionary<string, string> GetClientSettingNameValueDictionary()
		{
			// One query over the whole table, with SettingName selected first and SettingValue
			// second.
			return SQL.ExecuteStringStringDictionary("SELECT SettingName,SettingValue FROM tblClientSetting");
		}

		// SettingCode : SettingValue Dictionary
		public static Dictionary<int, string> GetClientSettingCodeValueDictionary()
		{
			// Same as the name dictionary but with the integer SettingCode selected first.
			return SQL.ExecuteIntStringDictionary("SELECT SettingCode,SettingValue FROM tblClientSetting");
		}

        /// <summary>
        /// Static cache for the kiosk sync-interval setting; it stays null until the property is
        /// first read.
        /// </summary>
        private static ClientSetting m_kioskModeMobileSyncInterval;
        public static ClientSetting KioskModeMobileSyncInterval {
            get {
                // Only a read that finds the cache null goes to the database; later reads return
                // the same cached object.
                if (m_kioskModeMobileSyncInterval == null) {
                    m_kioskModeMobileSyncInterval = ClientSetting.GetClientSettingBySettingCode((int) Constant.ClientSetting.ClientSettingCode.KioskModeMobileSyncInterval);
                    // No row with this code exists, so a default is built from the constants and
                    // stored.
                    if (m_kioskModeMobileSyncInterval == null) {
                        m_kioskModeMobileSyncInterval = new ClientSetting();
                        m_kioskModeMobileSyncInterval.SettingName = Constant.ClientSetting.GetClientSettingNameBySettingCode(Constant.ClientSetting.ClientSettingCode.KioskModeMobileSyncInterval);
                        m_kioskModeMobileSyncInterval.SettingCode = (int) Constant.ClientSetting.ClientSettingCode.KioskModeMobileSyncInterval;
                        // The default is stored as the text "900", since every value in this table
                        // is a string.
                        m_kioskModeMobileSyncInterval.SettingValue = "900";
                        // Save runs after all three setters, so the new row is written with its
                        // code, name and default value; this object is then returned on this and
                        // later reads.
                        m_kioskModeMobileSyncInterval.Save();
                    }
                }
                return m_kioskModeMobileSyncInterval;
                
            }
        }
    }
}
