/*
 * Maps rows of tblAssignmentType to objects with a single tracked column, AssignmentTypeName,
 * following the same pattern as the other models. The setter marks the name dirty when it changes,
 * IsDirty reports that flag and UnsetDirtyFlag clears it. HandleObjectChanged copies the name from
 * another changed instance unless it was edited here. Static helpers load rows under
 * Repository.Locker, and a delete helper removes rows by key through SQL.
 */
using System.Collections.Generic;
using System;
using System.Linq;
namespace MelviTec.BusinessModel
{
	[SQLite.Table("tblAssignmentType")]
	public class AssignmentType : DbModelBase
	{
		#region Member Variables
		
		private string m_assignmentTypeName;
		private bool m_assignmentTypeNameIsDirty;				
		
		/// <summary>
		/// One tracker shared by all AssignmentType instances.
		/// </summary>
		private static DbModelBase.ModelChangeTracker m_objectChangeTracker = new DbModelBase.ModelChangeTracker();
		#endregion
		#region Member Properties
		
        /// <summary>
        /// Has no dirty flag, so setting the key alone never makes the object dirty.
        /// </summary>
        [SQLite.PrimaryKey, SQLite.AutoIncrement, SQLite.Column("pkAssignmentTypeID")]
		public int AssignmentTypeID
		{
			get;
			set; 	
		}		
		
		public string AssignmentTypeName
		{
			get
			{
				return m_assignmentTypeName;
			}
			set
			{
				// An equal string is not counted as a change.
				if(m_assignmentTypeName != value)
				{
					m_assignmentTypeName = value;
					m_assignmentTypeNameIsDirty = true;
				}
			}
		}				
		#endregion
		#region Constructors
		public AssignmentType()
		{
			// Dummy Constructor
		}
		
		/// <summary>
		/// Sets the field directly, so the new object is not dirty.
		/// </summary>
		public AssignmentType(string NewAssignmentTypeName)
		{
			m_assignmentTypeName = NewAssignmentTypeName;
		}
		#endregion
		#region Object Implementation Overrides
		
		public override int PrimaryKey
		{
			get
			{
				return AssignmentTypeID;
			}
		}
		
		public override bool IsDirty
		{
			get
			{
				return m_assignmentTypeNameIsDirty;
			}
		}		
		
		protected override DbModelBase.ModelChangeTracker ModelChangeManager
		{
			get
			{
				return m_objectChangeTracker;
			}
		}
		
		protected override void UnsetDirtyFlag()
		{
			m_assignmentTypeNameIsDirty = false;
		}		
		
		/// <summary>
		/// Skips events this instance raised itself. Otherwise it takes the other instance's name
		/// only when the local name has no unsaved edit.
		/// </summary>
		protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
		{
			AssignmentType changedObject = sender as AssignmentType;			
			if (this == changedObject)
			{
				return;
			}			
			
			if (!m_assignmentTypeNameIsDirty)
			{
				m_assignmentTypeName = changedObject.AssignmentTypeName;
			}
		}
		#endregion
		#region Parent Overrides
		public override int Save()
		{
			return base.Save();
		}
		
		public static void SaveAll(List<AssignmentType> modelList)
		{
			DbModelBase.SaveAll(modelList);
		}
		#endregion
#region Static Methods

		public static List<AssignmentType> GetAllAssignmentTypes()
        {			
			lock (MelviTec.BusinessModel.Repository.Locker)
			{
                return Repository.Instance.Table<AssignmentType>().Select(i => i).ToList();
			}			
		}		
		/// <summary>
		/// The lock is taken again inside GetFirstAssignmentTypeBySQL, which is allowed because C#
		/// locks are re-entrant.
		/// </summary>
		public static AssignmentType GetAssignmentTypeByAssignmentTypeID(int AssignmentTypeID)
        {
			lock (MelviTec.BusinessModel.Repository.Locker)
			{
                var sql = string.Format("select * from tblAssignmentType where pkAssignmentTypeID = {0}", AssignmentTypeID);
                return GetFirstAssignmentTypeBySQL(sql);
			}			
		}		
		public static List<AssignmentType> GetAssignmentTypesByAssignmentTypeIDs(List<int> AssignmentTypeIDs)
        {
            // Avoids running a query with an empty IN list.
            if (AssignmentTypeIDs == null || AssignmentTypeIDs.Count == 0)
            {
                return new List<AssignmentType>();
            }

			var sql = string.Format("select * from tblAssignmentType where pkAssignmentTypeID in ({0})", String.Join(",", AssignmentTypeIDs.ToArray()));
            return GetAssignmentTypesBySQL(sql);
		}		

		public static List<AssignmentType> GetAssignmentTypesBySQL(string sql)
		{
			lock (MelviTec.BusinessModel.Repository.Locker)
            {
                return Repository.Instance.Query<AssignmentType>(sql).ToList();
            }
		}

		/// <summary>
		/// Returns null for no match, or the first row if several rows match.
		/// </summary>
		public static AssignmentType GetFirstAssignmentTypeBySQL(string sql)
		{
            lock (Repository.Locker)
			{
				List<AssignmentType> modelList = GetAssignmentTypesBySQL(sql);
                if (modelList == null || modelList.Count == 0)
                {
                    return null;
                }
                return modelList[0];
            }
        }

		/// <summary>
		/// IDs [2, 6] produce "IN(2,6)".
		/// </summary>
		public static void DeleteAssignmentTypeByAssignmentTypeIDList(List<int> aAssignmentTypeIDList)
        {
            var sql = string.Format("DELETE FROM tblAssignmentType WHERE pkAssignmentTypeID IN({0})", String.Join(",", aAssignmentTypeIDList));
            SQL.ExecuteNonQuery(sql);
        }
#endregion
	
	}
}
