/*
 * Maps rows of tblMobileAppMessage, each a message text with an optional expiry date and a
 * MainSystemID, to objects with per-column dirty tracking and static query helpers.
 * UpdateDataFromJSONObject fills the text and the expiry through the setters, so imported changes
 * are flagged. HandleObjectChanged copies another instance's values into the columns this one has
 * not changed. CascadeDelete builds and runs statements that remove the message's rows in
 * tblUserMobileAppMessage before the message row itself.
 */
using System;
using System.Collections.Generic;
using SQLite;
using Newtonsoft.Json.Linq;
using System.Web;
using System.Linq;

namespace MelviTec.BusinessModel
{
    [SQLite.Table("tblMobileAppMessage")]
    public class MobileAppMessage : DbModelBase
    {

        /// <summary>
        /// Static, so every MobileAppMessage shares one tracker, which ModelChangeManager returns
        /// to the base class.
        /// </summary>
        private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

        private string m_message;
        private bool m_messageIsDirty;

        /// <summary>
        /// Nullable, so a message can have no expiry; the setter's comparison treats two nulls as
        /// equal and treats null against a date as a change.
        /// </summary>
        private DateTime? m_expiryDate;
        private bool m_expiryDateIsDirty;

        private int m_mainSystemID;
        private bool m_mainSystemIDIsDirty;


        /// <summary>
        /// Sets Message and ExpiryDate through the setters. The JSON key ExpirationDate feeds the
        /// ExpiryDate property, and its text goes through Utility.ConvertToNullableDate.
        /// MainSystemID is not read here, so a caller must set it separately. Returns true whenever
        /// it completes.
        /// </summary>
        public bool UpdateDataFromJSONObject(JObject aJSONObj)
        {
            var MobileAppMessageItem = aJSONObj;

            this.Message = MobileAppMessageItem["Message"].Value<string>();
            this.ExpiryDate = Utility.ConvertToNullableDate(MobileAppMessageItem["ExpirationDate"].Value<string>());

            return true;
        }

        /// <summary>
        /// Runs the statements from GetCascadeDeleteSql through SQL.Execute; this object's key is
        /// the only filter, so it must be set before the call.
        /// </summary>
        public void CascadeDelete()
        {
            List<string> sqlList = GetCascadeDeleteSql();
            SQL.Execute(sqlList);
        }

        /// <summary>
        /// Builds the statements without running them, so callers can batch them with other
        /// statements. The link rows come first, then the message row: for MobileAppMessageID 5 the
        /// list deletes from tblUserMobileAppMessage where fkMobileAppMessageID=5, then from
        /// tblMobileAppMessage where pkMobileAppMessageID=5.
        /// </summary>
        public List<string> GetCascadeDeleteSql()
        {
            List<string> sqlList = new List<string>();

            sqlList.Add(string.Format("DELETE FROM tblUserMobileAppMessage WHERE fkMobileAppMessageID={0}", MobileAppMessageID));
            sqlList.Add(string.Format("DELETE FROM tblMobileAppMessage WHERE pkMobileAppMessageID={0}", MobileAppMessageID));

            return sqlList;
        }

        #region Properties

        /// <summary>
        /// Local auto-increment key and the only filter in the cascade statements; it has no dirty
        /// flag.
        /// </summary>
        [SQLite.PrimaryKey, SQLite.AutoIncrement, SQLite.Column(("pkMobileAppMessageID"))]
        public int MobileAppMessageID { get; set; }

        public string Message
        {
            get { return m_message; }
            set
            {
                if (m_message != value)
                {
                    m_message = value;
                    m_messageIsDirty = true;
                }
            }
        }

        public DateTime? ExpiryDate
        {
            get { return m_expiryDate; }
            set
            {
                if (m_expiryDate != value)
                {
                    m_expiryDate = value;
                    m_expiryDateIsDirty = true;
                }
            }
        }

        public int MainSystemID
        {
            get { return m_mainSystemID; }
            set
            {
                if (m_mainSystemID != value)
                {
                    m_mainSystemID = value;
                    m_mainSystemIDIsDirty = true;
                }
            }
        }

        #endregion

        public MobileAppMessage()
        {
        }

        /// <summary>
        /// Assigns the backing fields directly, so the new object starts with IsDirty false and key
        /// 0.
        /// </summary>
        public MobileAppMessage
        (
        string NewMessage, 
        DateTime? NewExpiryDate, 
        int NewMainSystemID)
        {
            m_message = NewMessage;
            m_expiryDate = NewExpiryDate;
            m_mainSystemID = NewMainSystemID;
        }

        public override int PrimaryKey
        {
            get { return MobileAppMessageID; }
        }

        public override bool IsDirty
        {
            get
            {
                return
                    m_messageIsDirty ||
                    m_expiryDateIsDirty ||
                    m_mainSystemIDIsDirty;
            }
        }

        protected override ModelChangeTracker ModelChangeManager
        {
            get
            {
                return m_objectChangeTracker;
            }
        }

        protected override void UnsetDirtyFlag()
        {
            m_messageIsDirty = false;
            m_expiryDateIsDirty = false;
            m_mainSystemIDIsDirty = false;
        }

        /// <summary>
        /// Columns changed on this instance keep their value, and the rest take the sender's. The
        /// values are written to the fields, so no flag is raised. When the sender is this object,
        /// the method returns at once.
        /// </summary>
        protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
        {
            MobileAppMessage MobileAppMessageModel = sender as MobileAppMessage;

            if (this == MobileAppMessageModel)
            {
                return;
            }

            if (!m_messageIsDirty) { m_message = MobileAppMessageModel.Message; }
            if (!m_expiryDateIsDirty) { m_expiryDate = MobileAppMessageModel.ExpiryDate; }
            if (!m_mainSystemIDIsDirty) { m_mainSystemID = MobileAppMessageModel.MainSystemID; }
        }

        public override int Save()
        {
            return (base.Save());
        }

        public static void SaveAll(List<MobileAppMessage> modelList)
        {
            DbModelBase.SaveAll(modelList);
        }

        public static List<MobileAppMessage> GetAllMobileAppMessages()
        {
            lock (Repository.Locker)
            {
                return Repository.Instance.Table<MobileAppMessage>().Select(i => i).ToList();
            }
        }

        public static MobileAppMessage GetMobileAppMessageByMobileAppMessageID(int MobileAppMessageID)
        {
            lock (Repository.Locker)
            {
                string sql = string.Format("select * from tblMobileAppMessage where pkMobileAppMessageID = {0}", MobileAppMessageID);

                return GetFirstMobileAppMessageBySQL(sql);
            }
        }

        /// <summary>
        /// Null or empty input returns an empty list without a query; [8, 9] becomes in (8,9).
        /// </summary>
        public static List<MobileAppMessage> GetMobileAppMessagesByMobileAppMessageIDs(List<int> MobileAppMessageIDs)
        {
            if (MobileAppMessageIDs == null || MobileAppMessageIDs.Count == 0) { return new List<MobileAppMessage>(); }

            string sql = string.Format("select * from tblMobileAppMessage where pkMobileAppMessageID in ({0})", string.Join(",", MobileAppMessageIDs.ToArray()));

            return GetMobileAppMessagesBySQL(sql);
        }

        public static Dictionary<int, int> GetMobileAppMessageIDToMainSystemIDMap()
        {
            string query = "SELECT pkMobileAppMessageID, MainSystemID FROM tblMobileAppMessage";
            return SQL.ExecuteIntIntDictionary(query);
        }

        public static Dictionary<int, int> GetMainSystemIDToMobileAppMessageIDMap()
        {
            string query = "SELECT MainSystemID, pkMobileAppMessageID FROM tblMobileAppMessage";
            return SQL.ExecuteIntIntDictionary(query);
        }

        public static List<MobileAppMessage> GetMobileAppMessagesBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                return Repository.Instance.Query<MobileAppMessage>(sql).ToList();
            }
        }

        /// <summary>
        /// Returns the first row, or null when the query returns none; the inner call takes the
        /// same lock again on the same thread.
        /// </summary>
        public static MobileAppMessage GetFirstMobileAppMessageBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                var results = GetMobileAppMessagesBySQL(sql);

                if (results == null || results.Count == 0)
                {
                    return null;
                }

                return results[0];
            }
        }

        /// <summary>
        /// Deletes only the message rows with one IN statement; unlike CascadeDelete, it issues no
        /// delete against tblUserMobileAppMessage.
        /// </summary>
        public static void DeleteMobileAppMessageByMobileAppMessageIDList(List<int> aMobileAppMessageIDList)
        {
            string sql = string.Format("DELETE FROM tblMobileAppMessage WHERE pkMobileAppMessageID IN({0})", string.Join(",", aMobileAppMessageIDList));

            SQL.ExecuteNonQuery(sql);
        }
    }
}
