/*
 * Maps tblLearningActivityStatus rows to a plain object with a key and a StatusName, and persists
 * it directly through Repository.Instance instead of through DbModelBase. There is no dirty
 * tracking or change notification. Save writes the whole row every time, choosing update or insert
 * by whether the key is still zero, and SaveAll splits a list the same way using IsNew. Every
 * database call takes Repository.Locker, and the read helpers build SQL text that
 * GetLearningActivityStatussBySQL runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace MelviTec.BusinessModel
{
	/// <summary>
	/// Model object wrapping database table tblLearningActivityStatus
	/// </summary>
	[Table ("tblLearningActivityStatus")]
	public class LearningActivityStatus
	{
      #region Col fields
		/// <summary>
		/// Note: SQLite-Net does not support UnsignedIntegers and therefore all uint are represented as int
		/// </summary>
		[PrimaryKey, AutoIncrement]
      [Column("pkLearningActivityStatusID")]
      public int LearningActivityStatusID { get; set; }
		#endregion

      #region Object accessors
      /// <summary>
      /// Ignore keeps sqlite-net from mapping this computed flag to a column; a key of zero means
      /// the object has not yet been inserted.
      /// </summary>
      [Ignore]
      public bool IsNew
      {
         get { return LearningActivityStatusID == 0; }
      }
      /// <summary>
      /// A plain auto-property, so assigning it has no side effect beyond storing the value.
      /// </summary>
      public string StatusName { get; set; }

      #endregion

      #region Constructors
      public LearningActivityStatus () { }

      public LearningActivityStatus (string NewStatusName)
      {
         StatusName = NewStatusName;
      }
      #endregion Constructors

      #region Standard methods

      public void Delete()
      {
         lock (Repository.Locker)
         {
            // sqlite-net deletes by primary key, so this depends on LearningActivityStatusID
            // identifying the row.
            Repository.Instance.Delete(this);
         }
      }

      public int Save()
      {
         lock (Repository.Locker)
         {
            // A non-zero key means the row was inserted earlier, so the whole object is written
            // back with Update.
            if (LearningActivityStatusID != 0)
            {
               Repository.Instance.Update(this);
               return LearningActivityStatusID;
            }
            else
            {
               // Like the update branch, this returns the key: sqlite-net fills in
               // LearningActivityStatusID for the AutoIncrement column on insert.
               Repository.Instance.Insert(this);
               return LearningActivityStatusID;
            }
         }
      }
      public static List<LearningActivityStatus> GetAllLearningActivityStatuss()
      {
         lock (Repository.Locker)
         {
            return Repository.Instance.Table<LearningActivityStatus>().Select(i => i).ToList();
         }
      }

      public static LearningActivityStatus GetLearningActivityStatusByLearningActivityStatusID(int LearningActivityStatusID)
      {
         lock (Repository.Locker)
         {
            string sql = string.Format("select * from tblLearningActivityStatus where pkLearningActivityStatusID = {0}", LearningActivityStatusID);
            return GetFirstLearningActivityStatusBySQL(sql);
         }
      }

      public static List<LearningActivityStatus> GetLearningActivityStatussByLearningActivityStatusIDs(List<int> LearningActivityStatusIDs)
      {
         // Unlike the ByIDs helpers of the other models here, null or empty input returns null
         // rather than an empty list, so callers must check for null.
         if (LearningActivityStatusIDs == null || LearningActivityStatusIDs.Count == 0)
         {
            return null;
         }
         string sql = string.Format("select * from tblLearningActivityStatus where pkLearningActivityStatusID in ({0})", string.Join(",", LearningActivityStatusIDs.ToArray()));
         return GetLearningActivityStatussBySQL(sql);
      }

      public static List<LearningActivityStatus> GetLearningActivityStatussBySQL(string sql)
      {
         lock (Repository.Locker)
         {
            return Repository.Instance.Query<LearningActivityStatus>(sql).ToList();
         }
      }

      public static LearningActivityStatus GetFirstLearningActivityStatusBySQL(string sql)
      {
         lock (Repository.Locker)
         {
            List<LearningActivityStatus> models = GetLearningActivityStatussBySQL(sql);
            // No match yields null; with several matches, only the first row returned is kept.
            if (models == null || models.Count == 0)
            {
               return null;
            }
            return models[0];
         }
      }

      public static void SaveAll(List<LearningActivityStatus> LearningActivityStatuss)
      {
         lock (Repository.Locker)
         {
            List<LearningActivityStatus> inserts = new List<LearningActivityStatus>();
            List<LearningActivityStatus> updates = new List<LearningActivityStatus>();
            // Statuses with keys 0, 0 and 5 put two objects in inserts and one in updates.
            foreach(LearningActivityStatus aLearningActivityStatus in LearningActivityStatuss)
            {
               if (aLearningActivityStatus.IsNew)  
                  inserts.Add(aLearningActivityStatus);
               else
                  updates.Add(aLearningActivityStatus);
            }
            // The true argument asks sqlite-net to run each batch in a transaction; inserts run
            // before updates, and each inserted object gets its new key filled in.
            Repository.Instance.InsertAll(inserts, true);
            Repository.Instance.UpdateAll(updates, true);
         }
      }
      #endregion
	}
}
