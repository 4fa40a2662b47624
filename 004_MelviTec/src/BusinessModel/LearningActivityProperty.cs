/*
 * Maps a row of tblLearningActivityProperty to an object with two tracked columns, PropertyName
 * and Sequence, plus static helpers that read, save and delete rows. Each column has its own dirty
 * flag, set by its setter on a real change. IsDirty is true if either flag is up, and
 * UnsetDirtyFlag clears both together. HandleObjectChanged merges values from another instance
 * column by column, so a dirty PropertyName is kept while a clean Sequence is still refreshed. One
 * static ModelChangeTracker is shared by all instances through ModelChangeManager, and lookups
 * compose SQL text that GetLearningActivityPropertysBySQL runs under Repository.Locker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace MelviTec.BusinessModel
{
	/// <summary>
	/// Model object wrapping database table tblLearningActivityProperty
	/// </summary>
	[Table ("tblLearningActivityProperty")]
	public class LearningActivityProperty : DbModelBase
	{
      #region Col fields
		/// <summary>
		/// Note: SQLite-Net does not support UnsignedIntegers and therefore all uint are represented as int
		/// </summary>
		[PrimaryKey, AutoIncrement]
      [Column("pkLearningActivityPropertyID")]
      public int LearningActivityPropertyID { get; set; }

      #region Is dirty fields
      /// <summary>
      /// PropertyName and Sequence are tracked separately so that HandleObjectChanged can protect
      /// each column on its own.
      /// </summary>
      private bool m_propertyNameIsDirty;

      private bool m_sequenceIsDirty;

      #endregion

      #region Object fields
      private string m_propertyName;

      private int m_sequence;

      /// <summary>
      /// Shared by every instance of this class; DbModelBase reaches it through ModelChangeManager.
      /// </summary>
      private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

      #endregion

      #endregion

      #region Constructors
      public LearningActivityProperty () { }

      /// <summary>
      /// Fills the fields directly, so an object built here reports IsDirty false until a setter
      /// changes a value.
      /// </summary>
      public LearningActivityProperty (string NewPropertyName, int NewSequence)
      {
         m_propertyName = NewPropertyName;
         m_sequence = NewSequence;
      }
      #endregion Constructors

      #region Col accessors
      public override int PrimaryKey
      {
         get { return LearningActivityPropertyID; }
      }
      #endregion
      #region Standard accessors
      #region Implementation of abstract properties from DbModelBase
      public override bool IsDirty
      {
         // Either flag is enough: after changing only Sequence from 1 to 2, IsDirty is true even
         // though PropertyName is untouched.
         get { return (m_propertyNameIsDirty || m_sequenceIsDirty ); }
      }
      protected override ModelChangeTracker ModelChangeManager
      {
         get { return (m_objectChangeTracker); }
      }
      #endregion

      public string PropertyName
      {
         get
         {
            return (m_propertyName);
         }
         set
         {
            // String equality means that assigning the same text again leaves the flag alone.
            if (m_propertyName != value)
            {
               m_propertyName = value;
               this.m_propertyNameIsDirty = true;
            }
         }
      }

      public int Sequence
      {
         get
         {
            return (m_sequence);
         }
         set
         {
            if (m_sequence != value)
            {
               m_sequence = value;
               this.m_sequenceIsDirty = true;
            }
         }
      }
      #endregion
      #region Standard methods

      override protected void UnsetDirtyFlag()
      {
         // Both flags are cleared together; nothing here clears a single column's flag on its own.
         m_propertyNameIsDirty = false;
         m_sequenceIsDirty = false;
      }

      override protected void HandleObjectChanged(DbModelBase sender, EventArgs e)
      {
         LearningActivityProperty senderModel = sender as LearningActivityProperty;
         // We skip if the event is our own
         if (this == senderModel)
            return;
         // If our base value is dirty then we should not change it. We will just send out our message and they can choose to update us
         if (!m_propertyNameIsDirty)
         {
            // Field assignment, not the setter, so merged values never mark this object dirty.
            m_propertyName = senderModel.PropertyName;
         }
         // If our base value is dirty then we should not change it. We will just send out our message and they can choose to update us
         if (!m_sequenceIsDirty)
         {
            // If this object has Sequence dirty at 5 and the sender has Sequence 8 and
            // PropertyName "X", only PropertyName is taken and Sequence stays 5.
            m_sequence = senderModel.Sequence;
         }
      }

      public override int Save()
      {
         return base.Save();
      }

      public static void SaveAll(List<LearningActivityProperty> modelList)
      {
         DbModelBase.SaveAll(modelList);
      }

      public static List<LearningActivityProperty> GetAllLearningActivityPropertys()
      {
         lock (Repository.Locker)
         {
            // Loads the whole table into memory while the lock is held.
            return Repository.Instance.Table<LearningActivityProperty>().Select(i => i).ToList();
         }
      }

      public static LearningActivityProperty GetLearningActivityPropertyByLearningActivityPropertyID(int LearningActivityPropertyID)
      {
         lock (Repository.Locker)
         {
            string sql = string.Format("select * from tblLearningActivityProperty where pkLearningActivityPropertyID = {0}", LearningActivityPropertyID);
            // The lock is re-entered by GetFirstLearningActivityPropertyBySQL and again by the
            // BySQL method, which C# allows on the same thread.
            return GetFirstLearningActivityPropertyBySQL(sql);
         }
      }

      public static List<LearningActivityProperty> GetLearningActivityPropertysByLearningActivityPropertyIDs(List<int> LearningActivityPropertyIDs)
      {
         // Null or empty input returns an empty list, not null, and runs no query.
         if (LearningActivityPropertyIDs == null || LearningActivityPropertyIDs.Count == 0)
         {
            return new List<LearningActivityProperty>();
         }
         string sql = string.Format("select * from tblLearningActivityProperty where pkLearningActivityPropertyID in ({0})", string.Join(",", LearningActivityPropertyIDs.ToArray()));
         return GetLearningActivityPropertysBySQL(sql);
      }

      public static List<LearningActivityProperty> GetLearningActivityPropertysBySQL(string sql)
      {
         lock (Repository.Locker)
         {
            return Repository.Instance.Query<LearningActivityProperty>(sql).ToList();
         }
      }

      public static LearningActivityProperty GetFirstLearningActivityPropertyBySQL(string sql)
      {
         lock (Repository.Locker)
         {
            List<LearningActivityProperty> models = GetLearningActivityPropertysBySQL(sql);
            // A missing ID yields null, so callers must check the result before use.
            if (models == null || models.Count == 0)
            {
               return null;
            }
            return models[0];
         }
      }
      public static void DeleteLearningActivityPropertyByLearningActivityPropertyIDList(List<int> aLearningActivityPropertyIDList)
      {
         // Runs through SQL.ExecuteNonQuery without taking Repository.Locker here; [2, 6] becomes
         // IN(2,6).
         string sql = string.Format("DELETE FROM tblLearningActivityProperty WHERE pkLearningActivityPropertyID IN({0})", string.Join(",", aLearningActivityPropertyIDList));
         SQL.ExecuteNonQuery(sql);
      }
      #endregion
	}
}
