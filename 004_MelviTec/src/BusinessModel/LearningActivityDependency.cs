using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace MelviTec.BusinessModel
{
	/// <summary>
	/// Model object wrapping database table tblLearningActivityDependency
	/// </summary>
	[Table ("tblLearningActivityDependency")]
	public class LearningActivityDependency : DbModelBase
	{
      #region Col fields
		/// <summary>
		/// Note: SQLite-Net does not support UnsignedIntegers and therefore all uint are represented as int
		/// </summary>
		[PrimaryKey, AutoIncrement]
      [Column("pkLearningActivityDependencyID")]
      public int LearningActivityDependencyID { get; set; }

      #region Is dirty fields
      private bool m_targetLearningActivityIDIsDirty;

      private bool m_requiredLearningActivityIDIsDirty;

      private bool m_waitOnAllRequiredLearningActivityIsDirty;

      private bool m_mainSystemIDIsDirty;

      #endregion

      #region Object fields
      private int m_targetLearningActivityID;

		/// <summary>
		/// Note: SQLite-Net does not support UnsignedIntegers and therefore all uint are represented as int
		/// </summary>
      private int m_requiredLearningActivityID;

      private bool m_waitOnAllRequiredLearningActivity;

      private int m_mainSystemID;

      /// <summary>
      /// This is static, so every LearningActivityDependency instance shares this one tracker.
      /// </summary>
      private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

      #endregion

      #endregion

      #region Constructors
      public LearningActivityDependency () { }

      /// <summary>
      /// Writes the fields directly, so a newly built dependency starts with IsDirty false.
      /// </summary>
      public LearningActivityDependency (int NewTargetLearningActivityID, int NewRequiredLearningActivityID, bool NewWaitOnAllRequiredLearningActivity, int NewMainSystemID)
      {
         m_targetLearningActivityID = NewTargetLearningActivityID;
         m_requiredLearningActivityID = NewRequiredLearningActivityID;
         m_waitOnAllRequiredLearningActivity = NewWaitOnAllRequiredLearningActivity;
         m_mainSystemID = NewMainSystemID;
      }
      #endregion Constructors

      #region Col accessors
      public override int PrimaryKey
      {
         get { return LearningActivityDependencyID; }
      }
      #endregion
      #region Standard accessors
      #region Implementation of abstract properties from DbModelBase
      public override bool IsDirty
      {
         // Only the four non-key fields are tracked. Changing LearningActivityDependencyID never
         // makes the object dirty.
         get { return (m_targetLearningActivityIDIsDirty || m_requiredLearningActivityIDIsDirty || m_waitOnAllRequiredLearningActivityIsDirty || m_mainSystemIDIsDirty ); }
      }
      protected override ModelChangeTracker ModelChangeManager
      {
         get { return (m_objectChangeTracker); }
      }
      #endregion

		/// <summary>
		/// Note: SQLite-Net does not support UnsignedIntegers and therefore all uint are represented as int
		/// </summary>
      [Column("fkTargetLearningActivityID")]
      public int TargetLearningActivityID
      {
         get
         {
            return (m_targetLearningActivityID);
         }
         set
         {
            // Only a different value sets the dirty flag, so assigning the current ID again leaves
            // IsDirty false.
            if (m_targetLearningActivityID != value)
            {
               m_targetLearningActivityID = value;
               this.m_targetLearningActivityIDIsDirty = true;
            }
         }
      }

		/// <summary>
		/// Note: SQLite-Net does not support UnsignedIntegers and therefore all uint are represented as int
		/// </summary>
      [Column("fkRequiredLearningActivityID")]
      public int RequiredLearningActivityID
      {
         get
         {
            return (m_requiredLearningActivityID);
         }
         set
         {
            if (m_requiredLearningActivityID != value)
            {
               m_requiredLearningActivityID = value;
               this.m_requiredLearningActivityIDIsDirty = true;
            }
         }
      }

      public bool WaitOnAllRequiredLearningActivity
      {
         get
         {
            return (m_waitOnAllRequiredLearningActivity);
         }
         set
         {
            if (m_waitOnAllRequiredLearningActivity != value)
            {
               m_waitOnAllRequiredLearningActivity = value;
               this.m_waitOnAllRequiredLearningActivityIsDirty = true;
            }
         }
      }

      public int MainSystemID
      {
         get
         {
            return (m_mainSystemID);
         }
         set
         {
            if (m_mainSystemID != value)
            {
               m_mainSystemID = value;
               this.m_mainSystemIDIsDirty = true;
            }
         }
      }
      #endregion
      #region Standard methods

      /// <summary>
      /// Must clear every flag that IsDirty reads, or IsDirty stays true after this runs.
      /// </summary>
      override protected void UnsetDirtyFlag()
      {
         m_targetLearningActivityIDIsDirty = false;
         m_requiredLearningActivityIDIsDirty = false;
         m_waitOnAllRequiredLearningActivityIsDirty = false;
         m_mainSystemIDIsDirty = false;
      }

      override protected void HandleObjectChanged(DbModelBase sender, EventArgs e)
      {
         // Expects sender to be a LearningActivityDependency. Any other type leaves senderModel
         // null, and the first field read throws. Each value is copied straight into its backing
         // field, so taking another copy's change never marks this object dirty.
         LearningActivityDependency senderModel = sender as LearningActivityDependency;
         // We skip if the event is our own
         if (this == senderModel)
            return;
         // If our base value is dirty then we should not change it. We will just send out our message and they can choose to update us
         if (!m_targetLearningActivityIDIsDirty)
         {
            m_targetLearningActivityID = senderModel.TargetLearningActivityID;
         }
         // If our base value is dirty then we should not change it. We will just send out our message and they can choose to update us
         if (!m_requiredLearningActivityIDIsDirty)
         {
            m_requiredLearningActivityID = senderModel.RequiredLearningActivityID;
         }
         // If our base value is dirty then we should not change it. We will just send out our message and they can choose to update us
         if (!m_waitOnAllRequiredLearningActivityIsDirty)
         {
            m_waitOnAllRequiredLearningActivity = senderModel.WaitOnAllRequiredLearningActivity;
         }
         // If our base value is dirty then we should not change it. We will just send out our message and they can choose to update us
         if (!m_mainSystemIDIsDirty)
         {
            m_mainSystemID = senderModel.MainSystemID;
         }
      }

      public override int Save()
      {
         return base.Save();
      }

      public static void SaveAll(List<LearningActivityDependency> modelList)
      {
         DbModelBase.SaveAll(modelList);
      }

      public static List<LearningActivityDependency> GetAllLearningActivityDependencys()
      {
         lock (Repository.Locker)
         {
            // ToList runs inside the lock, so the whole query is read while the lock is held.
            return Repository.Instance.Table<LearningActivityDependency>().Select(i => i).ToList();
         }
      }

      public static LearningActivityDependency GetLearningActivityDependencyByLearningActivityDependencyID(int LearningActivityDependencyID)
      {
         lock (Repository.Locker)
         {
            string sql = string.Format("select * from tblLearningActivityDependency where pkLearningActivityDependencyID = {0}", LearningActivityDependencyID);
            return GetFirstLearningActivityDependencyBySQL(sql);
         }
      }

      public static List<LearningActivityDependency> GetLearningActivityDependencysByLearningActivityDependencyIDs(List<int> LearningActivityDependencyIDs)
      {
         if (LearningActivityDependencyIDs == null || LearningActivityDependencyIDs.Count == 0)
         {
            return new List<LearningActivityDependency>();
         }
         // The IDs are joined into the IN list. For example, 3, 7 and 9 give "in (3,7,9)".
         string sql = string.Format("select * from tblLearningActivityDependency where pkLearningActivityDependencyID in ({0})", string.Join(",", LearningActivityDependencyIDs.ToArray()));
         return GetLearningActivityDependencysBySQL(sql);
      }

      public static Dictionary<int, int> GetLearningActivityDependencyIDToMainSystemIDMap()
      {
         // MainSystemID has no Column attribute, so sqlite-net maps it to a column of the same
         // name. The key and both activity IDs must use their pk and fk column names.
         string sql = "SELECT pkLearningActivityDependencyID, MainSystemID FROM tblLearningActivityDependency";
         return SQL.ExecuteIntIntDictionary(sql);
      }

      public static Dictionary<int,int> GetMainSystemIDToLearningActivityDependencyIDMap()
      {
         // The dictionary is keyed by MainSystemID, so it holds at most one dependency ID per
         // MainSystemID. Rows that share a MainSystemID cannot all appear.
         string sql = "SELECT MainSystemID, pkLearningActivityDependencyID FROM tblLearningActivityDependency";
         return SQL.ExecuteIntIntDictionary(sql);
      }

      public static List<LearningActivityDependency> GetLearningActivityDependencysBySQL(string sql)
      {
         lock (Repository.Locker)
         {
            return Repository.Instance.Query<LearningActivityDependency>(sql).ToList();
         }
      }

      public static LearningActivityDependency GetFirstLearningActivityDependencyBySQL(string sql)
      {
         // GetLearningActivityDependencysBySQL takes the same lock again on this thread. C# locks
         // are re-entrant, so this does not block.
         lock (Repository.Locker)
         {
            List<LearningActivityDependency> models = GetLearningActivityDependencysBySQL(sql);
            if (models == null || models.Count == 0)
            {
               return null;
            }
            return models[0];
         }
      }
      public static void DeleteLearningActivityDependencyByLearningActivityDependencyIDList(List<int> aLearningActivityDependencyIDList)
      {
         // A null list makes string.Join throw ArgumentNullException.
         string sql = string.Format("DELETE FROM tblLearningActivityDependency WHERE pkLearningActivityDependencyID IN({0})", string.Join(",", aLearningActivityDependencyIDList));
         SQL.ExecuteNonQuery(sql);
      }

		/// <summary>
		/// Note: SQLite-Net does not support UnsignedIntegers and therefore all uint are represented as int
		/// </summary>
      public static List<LearningActivityDependency> GetLearningActivityDependencysByRequiredLearningActivityID(int RequiredLearningActivityID)
      {
         // Filters on the fk column name from the Column attribute, not on the property name. The
         // result is an empty list when no dependency requires this activity.
         string sql = ("select * from tblLearningActivityDependency where fkRequiredLearningActivityID = " + RequiredLearningActivityID.ToString());
         return GetLearningActivityDependencysBySQL(sql);
      }

		/// <summary>
		/// Note: SQLite-Net does not support UnsignedIntegers and therefore all uint are represented as int
		/// </summary>
      public static List<LearningActivityDependency> GetLearningActivityDependencysByTargetLearningActivityID(int TargetLearningActivityID)
      {
         // Returns one row per dependency that has this target, and an empty list when there are
         // none.
         string sql = ("select * from tblLearningActivityDependency where fkTargetLearningActivityID = " + TargetLearningActivityID.ToString());
         return GetLearningActivityDependencysBySQL(sql);
      }

      #endregion
	}
}
