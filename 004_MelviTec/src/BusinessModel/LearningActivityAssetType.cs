/*
 * Maps rows of tblLearningActivityAssetType, a table of asset type names, with per-column dirty
 * tracking and locked query helpers. The name setter raises the single dirty flag, and
 * HandleObjectChanged copies a sender's name only while that flag is clear. The ID lookups run
 * through GetLearningActivityAssetTypesBySQL under Repository.Locker, while
 * GetStreamableLearningActivityAssetTypeIDSet builds its result from constants, not from the
 * table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using Newtonsoft.Json;

namespace MelviTec.BusinessModel
{
	[Table("tblLearningActivityAssetType")]
	public class LearningActivityAssetType : DbModelBase
	{
		/// <summary>
		/// Shared by every instance of this type, and separate from the tracker that
		/// LearningActivityAsset uses.
		/// </summary>
		private static DbModelBase.ModelChangeTracker m_objectChangeTracker = new DbModelBase.ModelChangeTracker();
		#region Database Columns

		private string              m_assetTypeName;
		private bool                m_assetTypeNameIsDirty;
		
		[PrimaryKey, AutoIncrement, Column("pkLearningActivityAssetTypeID")]
		public int LearningActivityAssetTypeID { get; set; }

		public string AssetTypeName
		{
			get { return m_assetTypeName; }
			set
			{
				// Strings compare by content, so assigning an equal name leaves the flag clear.
				if (m_assetTypeName != value)
				{
					m_assetTypeName = value;
					m_assetTypeNameIsDirty = true;
				}
			}
		}

		public LearningActivityAssetType()
		{
		}

		public LearningActivityAssetType(string NewAssetTypeName)
		{
			// Sets the field directly, so the new object is not dirty.
			m_assetTypeName = NewAssetTypeName;
		}

		public override int PrimaryKey
		{
			get { return LearningActivityAssetTypeID; }
		}

		public override bool IsDirty
		{
			get
			{
				// With one tracked column, the object is dirty exactly when that column's flag is
				// set.
				return m_assetTypeNameIsDirty;
			}
		}

		protected override ModelChangeTracker ModelChangeManager
		{
			get { return m_objectChangeTracker; }
		}

		protected override void UnsetDirtyFlag()
		{
			m_assetTypeNameIsDirty = false;
		}

		protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
		{
			var obj = sender as LearningActivityAssetType;
			if (this == obj)
				return;

			// A locally edited name is kept; otherwise the sender's name is taken.
			if (!m_assetTypeNameIsDirty)
				m_assetTypeName = obj.AssetTypeName;
		}

		public override int Save()
		{
			return base.Save();
		}

		public static void SaveAll(List<LearningActivityAssetType> modelList)
		{
			DbModelBase.SaveAll(modelList);
		}
		#endregion IDbModel implementation


		public static List<LearningActivityAssetType> GetAllLearningActivityAssetTypes()
		{
			lock (Repository.Locker)
			{
				return (from i in Repository.Instance.Table<LearningActivityAssetType>() select i).ToList();
			}
		}

		public static LearningActivityAssetType GetLearningActivityAssetTypeByLearningActivityAssetTypeID(int LearningActivityAssetTypeID)
		{
			lock (Repository.Locker)
			{
				// ID 4 gives "... = 4". The result is null when no row matches.
				string sql = string.Format("select * from tblLearningActivityAssetType where pkLearningActivityAssetTypeID = {0}", LearningActivityAssetTypeID);
				return GetFirstLearningActivityAssetTypeBySQL(sql);
			}
		}

		public static List<LearningActivityAssetType> GetLearningActivityAssetTypesByLearningActivityAssetTypeIDs(List<int> LearningActivityAssetTypeIDs)
		{
			// A null or empty input returns an empty list without running a query.
			if (LearningActivityAssetTypeIDs == null || LearningActivityAssetTypeIDs.Count == 0)
				return new List<LearningActivityAssetType>();

			string sql = string.Format("select * from tblLearningActivityAssetType where pkLearningActivityAssetTypeID in ({0})", string.Join(",", LearningActivityAssetTypeIDs.ToArray()));
			return GetLearningActivityAssetTypesBySQL(sql);
		}

		public static List<LearningActivityAssetType> GetLearningActivityAssetTypesBySQL(string sql)
		{
			lock (Repository.Locker)
			{
				return Repository.Instance.Query<LearningActivityAssetType>(sql).ToList();
			}
		}

		public static LearningActivityAssetType GetFirstLearningActivityAssetTypeBySQL(string sql)
		{
			lock (Repository.Locker)
			{
				var modelList = GetLearningActivityAssetTypesBySQL(sql);
				if (modelList == null || modelList.Count == 0)
					return null;
				else
					return modelList[0];
			}
		}

		public static void DeleteLearningActivityAssetTypeByLearningActivityAssetTypeIDList(List<int> aLearningActivityAssetTypeIDList)
		{
			// The IDs [1, 2] give "IN(1,2)".
			string sql = string.Format("DELETE FROM tblLearningActivityAssetType WHERE pkLearningActivityAssetTypeID IN({0})", string.Join(",", aLearningActivityAssetTypeIDList));
			SQL.ExecuteNonQuery(sql);
		}

        public static HashSet<int> GetStreamableLearningActivityAssetTypeIDSet()
        {
            // A new set is built on each call, so a caller may add or remove IDs without affecting
            // later calls. It holds the Video and PDF type IDs and reads nothing from the
            // database.
            HashSet<int> set=new HashSet<int>();
            set.Add(Constant.LearningActivityAssetType.Video);
            set.Add(Constant.LearningActivityAssetType.PDF);

            return set;
        }
      
    }
}
