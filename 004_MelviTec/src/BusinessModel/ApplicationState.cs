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
    [Table("tblApplicationState")]
#endif
    /// <summary>
    /// Defines the ApplicationState object model class.
    /// </summary>
    public class ApplicationState : DbModelBase
    {
#region Members

        private string m_appVersion;
        private bool m_appVersionIsDirty;
        private string m_deviceGuid;
        private bool m_deviceGuidIsDirty;
        private DateTime m_lastDataSyncDateTime;
        private bool m_lastDataSyncDateTimeIsDirty;
        private DateTime? m_lastDatabaseUploadDateTime;
        private bool m_lastDatabaseUploadDateTimeIsDirty;

#endregion

#region Constructor

        /// <summary>
        /// Creates a new ApplicationState object with no assigned values.
        /// </summary>
        public ApplicationState()
            : base()
        {
        }

        /// <summary>
        /// Creates a new ApplicationState object with specified members.
        /// </summary>
        public ApplicationState(string NewAppVersion, string NewDeviceGuid, DateTime NewLastDataSyncDateTime, DateTime? NewLastDatabaseUploadDateTime)
            : base()
        {
            m_appVersion = NewAppVersion;
            m_deviceGuid = NewDeviceGuid;
            m_lastDataSyncDateTime = NewLastDataSyncDateTime;
            m_lastDatabaseUploadDateTime = NewLastDatabaseUploadDateTime;
        }
        #endregion

#region Properties

#if USE_SQLLIB
			[PrimaryKey]
			[AutoIncrement]
			[Column("pkApplicationStateID")]
#endif
        public int ApplicationStateID {
            get; set;
        } 

		public override int PrimaryKey
		{
		    get
	        {
			    return ApplicationStateID; 
			}
		}
		
		public override bool IsDirty
	    {
	        get
            {
                return this.m_appVersionIsDirty || this.m_deviceGuidIsDirty || this.m_lastDataSyncDateTimeIsDirty || this.m_lastDatabaseUploadDateTimeIsDirty;
            }
        }

			public string AppVersion
			{
				get
				{
					return m_appVersion;
				}
				set
				{
				    if(m_appVersion != value)
				    {
				        m_appVersion = value;
						m_appVersionIsDirty = true;
			        }
				}
			}

			public string DeviceGuid
			{
				get
				{
					return m_deviceGuid;
				}
				set
				{
				    if(m_deviceGuid != value)
				    {
				        m_deviceGuid = value;
						m_deviceGuidIsDirty = true;
			        }
				}
			}

			public DateTime LastDataSyncDateTime
			{
				get
				{
					return m_lastDataSyncDateTime;
				}
				set
				{
				    if(m_lastDataSyncDateTime != value)
				    {
				        m_lastDataSyncDateTime = value;
						m_lastDataSyncDateTimeIsDirty = true;
			        }
				}
			}

			public DateTime? LastDatabaseUploadDateTime
			{
				get
				{
					return m_lastDatabaseUploadDateTime;
				}
				set
				{
				    if(m_lastDatabaseUploadDateTime != value)
				    {
				        m_lastDatabaseUploadDateTime = value;
						m_lastDatabaseUploadDateTimeIsDirty = true;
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
				m_appVersionIsDirty = false;
				m_deviceGuidIsDirty = false;
				m_lastDataSyncDateTimeIsDirty = false;
				m_lastDatabaseUploadDateTimeIsDirty = false;
        }
        protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
        {
		    if (sender as ApplicationState == this)
            {
                return;
            }
			
            var lTemp = sender as ApplicationState;

			if (m_appVersionIsDirty == false)
			{ 
				m_appVersion = lTemp.AppVersion;
			}
			if (m_deviceGuidIsDirty == false)
			{ 
				m_deviceGuid = lTemp.DeviceGuid;
			}
			if (m_lastDataSyncDateTimeIsDirty == false)
			{ 
				m_lastDataSyncDateTime = lTemp.LastDataSyncDateTime;
			}
			if (m_lastDatabaseUploadDateTimeIsDirty == false)
			{ 
				m_lastDatabaseUploadDateTime = lTemp.LastDatabaseUploadDateTime;
			}
		}

		public override int Save()
        {
            return base.Save();
        }

		public static void SaveAll(List<ApplicationState> modelList)
        {
            DbModelBase.SaveAll(modelList);
		}

		public static List<ApplicationState> GetAllApplicationStates()
        {
            lock (Repository.Locker)
            {
                return Repository.Instance.Table<ApplicationState>().Select(i => i).ToList();
            }
        }

        public static ApplicationState GetApplicationStateByApplicationStateID(int ApplicationStateID)
        {
            lock (Repository.Locker)
            {
                var sql = string.Format("select * from tblApplicationState where pkApplicationStateID = {0}", ApplicationStateID);
                return GetFirstApplicationStateBySQL(sql);
            }
        }

        public static List<ApplicationState> GetApplicationStatesByApplicationStateIDs(List<int> ApplicationStateIDs)
        {
            if (ApplicationStateIDs == null || ApplicationStateIDs.Count == 0)
            {
                return new List<ApplicationState>();
            }

            var sql = string.Format("select * from tblApplicationState where pkApplicationStateID in ({0})", string.Join(",", ApplicationStateIDs.ToArray()));
            return GetApplicationStatesBySQL(sql);
        }

        public static List<ApplicationState> GetApplicationStatesBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                return Repository.Instance.Query<ApplicationState>(sql, new object[] { }).ToList();
            }
        }

		public static ApplicationState GetFirstApplicationStateBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                var result = GetApplicationStatesBySQL(sql);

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

        public static void DeleteApplicationStateByApplicationStateIDList(List<int> aApplicationStateIDList)
        {
            var sql = string.Format("DELETE FROM tblApplicationState WHERE pkApplicationStateID IN({0})", string.Join(",", aApplicationStateIDList));
            SQL.ExecuteNonQuery(sql);
        }

        public static ApplicationState GetCurrentApplicationState()
        {
            var sql = "SELECT * FROM tblApplicationState";
            return ApplicationState.GetFirstApplicationStateBySQL(sql);
        }

        #endregion
    }
}
