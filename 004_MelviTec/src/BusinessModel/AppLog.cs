using System;
#if USE_SQLLIB
using SQLite;
#endif
using System.Collections.Generic;
using System.Linq;
using MelviTec;
namespace MelviTec.BusinessModel
{

#if USE_SQLLIB
    [Table("tblAppLog")]
#endif
    /// <summary>
    /// Defines the AppLog object model class.
    /// </summary>
    public class AppLog : DbModelBase
    {
#region Members

        private string m_logType;
        private bool m_logTypeIsDirty;
        private int? m_userID;
        private bool m_userIDIsDirty;
        private DateTime m_logDateTime;
        private bool m_logDateTimeIsDirty;
        private string m_logDescription;
        private bool m_logDescriptionIsDirty;

#endregion

#region Constructor

        /// <summary>
        /// Creates a new AppLog object with no assigned values.
        /// </summary>
        public AppLog()
            : base()
        {
        }

        /// <summary>
        /// Creates a new AppLog object with specified members.
        /// </summary>
        public AppLog(string NewLogType, int? NewUserID, DateTime NewLogDateTime, string NewLogDescription)
            : base()
        {
            m_logType = NewLogType;
            m_userID = NewUserID;
            m_logDateTime = NewLogDateTime;
            m_logDescription = NewLogDescription;
        }
        #endregion

#region Properties

#if USE_SQLLIB
			[PrimaryKey]
			[AutoIncrement]
			[Column("pkAppLogID")]
#endif
        public int AppLogID {
            get; set;
        } 

		public override int PrimaryKey
		{
		    get
	        {
			    return AppLogID; 
			}
		}
		
		public override bool IsDirty
	    {
	        get
            {
                return this.m_logTypeIsDirty || this.m_userIDIsDirty || this.m_logDateTimeIsDirty || this.m_logDescriptionIsDirty;
            }
        }

			public string LogType
			{
				get
				{
					return m_logType;
				}
				set
				{
				    if(m_logType != value)
				    {
				        m_logType = value;
						m_logTypeIsDirty = true;
			        }
				}
			}

#if USE_SQLLIB
			[Column("fkUserID")]
#endif
			public int? UserID
			{
				get
				{
					return m_userID;
				}
				set
				{
				    if(m_userID != value)
				    {
				        m_userID = value;
						m_userIDIsDirty = true;
			        }
				}
			}

			public DateTime LogDateTime
			{
				get
				{
					return m_logDateTime;
				}
				set
				{
				    if(m_logDateTime != value)
				    {
				        m_logDateTime = value;
						m_logDateTimeIsDirty = true;
			        }
				}
			}

			public string LogDescription
			{
				get
				{
					return m_logDescription;
				}
				set
				{
				    if(m_logDescription != value)
				    {
				        m_logDescription = value;
						m_logDescriptionIsDirty = true;
			        }
				}
			}
#endregion
#region Change Tracking

protected override ModelChangeTracker ModelChangeManager
{
	get
	{
		return m_objectChangeTracker;
	}
}
private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

#endregion
#region Helpers

		protected override void UnsetDirtyFlag()
        {
				m_logTypeIsDirty = false;
				m_userIDIsDirty = false;
				m_logDateTimeIsDirty = false;
				m_logDescriptionIsDirty = false;
        }
        protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
        {
		    if (sender as AppLog == this)
            {
                return;
            }
			
            var lTemp = sender as AppLog;

			if (m_logTypeIsDirty == false)
			{ 
				m_logType = lTemp.LogType;
			}
			if (m_userIDIsDirty == false)
			{ 
				m_userID = lTemp.UserID;
			}
			if (m_logDateTimeIsDirty == false)
			{ 
				m_logDateTime = lTemp.LogDateTime;
			}
			if (m_logDescriptionIsDirty == false)
			{ 
				m_logDescription = lTemp.LogDescription;
			}
		}

		public override int Save()
        {
            return base.Save();
        }

		public static void SaveAll(List<AppLog> modelList)
        {
            DbModelBase.SaveAll(modelList);
		}

		public static List<AppLog> GetAllAppLogs()
        {
            lock (Repository.Locker)
            {
                return Repository.Instance.Table<AppLog>().Select(i => i).ToList();
            }
        }

        public static AppLog GetAppLogByAppLogID(int AppLogID)
        {
            lock (Repository.Locker)
            {
                var sql = string.Format("select * from tblAppLog where pkAppLogID = {0}", AppLogID);
                return GetFirstAppLogBySQL(sql);
            }
        }

        public static List<AppLog> GetAppLogsByAppLogIDs(List<int> AppLogIDs)
        {
            if (AppLogIDs == null || AppLogIDs.Count == 0)
            {
                return new List<AppLog>();
            }

            var sql = string.Format("select * from tblAppLog where pkAppLogID in ({0})", string.Join(",", AppLogIDs.ToArray()));
            return GetAppLogsBySQL(sql);
        }

        public static List<AppLog> GetAppLogsBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                return Repository.Instance.Query<AppLog>(sql, new object[] { }).ToList();
            }
        }

		public static AppLog GetFirstAppLogBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                var result = GetAppLogsBySQL(sql);

                if (result == null || result.Count == 0)
                {
                    return null; // there is no any first item
                }
                else
                {
                    return result[0];
                }
            }
        }

        public static void DeleteAppLogByAppLogIDList(List<int> aAppLogIDList)
        {
            var sql = string.Format("DELETE FROM tblAppLog WHERE pkAppLogID IN({0})", string.Join(",", aAppLogIDList));
            SQL.ExecuteNonQuery(sql);
        }

        public static List<AppLog> GetAppLogsByUserID(int UserID)
        {
            var sql = "select * from tblAppLog where fkUserID = " + UserID.ToString();
            return GetAppLogsBySQL(sql);
        }

        #endregion
    }
}
