/*
 * Maps rows of tblCategory, and gives each column setter its own dirty flag, which is raised only
 * when the value actually changes. All Category objects share one static change tracker, so saving
 * one copy of a row merges its values into the other live copies, except for the fields those
 * copies have edited themselves. The static queries run under Repository.Locker. The tree helpers
 * load the whole table into a child-to-parent map on every call and walk upward through it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace MelviTec.BusinessModel
{
	/// <summary>
	/// A question category. Categories form a tree through ParentCategoryID; the exam reports and
	/// quiz filters group questions by the root category of their own category.
	/// </summary>
	[Table("tblCategory")]
	public class Category : DbModelBase
	{
		/// <summary>
		/// There is one tracker for the whole Category type; HandleObjectChanged receives other
		/// copies' saves through it.
		/// </summary>
		private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

		#region Model properties

		/// <summary>
		/// The key is 0 until the row is inserted, and Save uses that 0 to decide to insert.
		/// </summary>
		[PrimaryKey, AutoIncrement, Column("pkCategoryID")]
		public int CategoryID { get; set; }

		private string m_categoryName = "";
		private bool m_categoryNameIsDirty = false;

		public string CategoryName
		{
			get { return m_categoryName; }
			set
			{
				// Assigning the same value again leaves the flag down, so an object is not written
				// back when nothing really changed.
				if (m_categoryName != value)
				{
					m_categoryName = value;
					m_categoryNameIsDirty = true;
				}
			}
		}

		private int m_displayOrder;
		private bool m_displayOrderIsDirty = false;

		public int DisplayOrder
		{
			get { return m_displayOrder; }
			set
			{
				if (m_displayOrder != value)
				{
					m_displayOrder = value;
					m_displayOrderIsDirty = true;
				}
			}
		}

		/// <summary>
		/// A null parent marks a root category.
		/// </summary>
		private int? m_parentCategoryID;
		private bool m_parentCategoryIDIsDirty = false;

		public int? ParentCategoryID
		{
			get { return m_parentCategoryID; }
			set
			{
				// Nullable comparison treats two nulls as equal and null against 5 as different,
				// so clearing a parent also raises the flag.
				if (m_parentCategoryID != value)
				{
					m_parentCategoryID = value;
					m_parentCategoryIDIsDirty = true;
				}
			}
		}

		private string m_expandedCategoryName = "";
		private bool m_expandedCategoryNameIsDirty = false;

		public string ExpandedCategoryName
		{
			get { return m_expandedCategoryName; }
			set
			{
				if (m_expandedCategoryName != value)
				{
					m_expandedCategoryName = value;
					m_expandedCategoryNameIsDirty = true;
				}
			}
		}

		private int m_mainSystemID;
		private bool m_mainSystemIDIsDirty = false;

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

		#endregion // Model properties

		#region Inherited DbModelBase Methods

		public override int PrimaryKey { get { return CategoryID; } }

		/// <summary>
		/// This is true when any column flag is raised. Save and SaveAll update a saved row only
		/// while this is true.
		/// </summary>
		public override bool IsDirty
		{
			get { return
					m_categoryNameIsDirty
					|| m_displayOrderIsDirty
					|| m_parentCategoryIDIsDirty
					|| m_expandedCategoryNameIsDirty
					|| m_mainSystemIDIsDirty
				; }
		}

		protected override ModelChangeTracker ModelChangeManager
		{
			get { return m_objectChangeTracker; }
		}

		/// <summary>
		/// All five flags are cleared together after a read or save, and the next setter that
		/// changes a value raises its flag again.
		/// </summary>
		protected override void UnsetDirtyFlag()
		{
			m_categoryNameIsDirty = false;
			m_displayOrderIsDirty = false;
			m_parentCategoryIDIsDirty = false;
			m_expandedCategoryNameIsDirty = false;
			m_mainSystemIDIsDirty = false;
		}

		/// <summary>
		/// Copies the saved values of another copy of this row, keeping the fields with unsaved
		/// local edits.
		/// </summary>
		protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
		{
			var obj = sender as Category;

			// The tracker already leaves out the sender, and this reference check also skips an
			// object told about its own save.
			if (this == obj)
			{
				return;
			}

			// Local unsaved edits win, column by column. For example, if this copy renamed the
			// category to "A" and another copy saved DisplayOrder 3, this copy keeps "A" and takes
			// 3. Backing fields are written directly, so merged values raise no dirty flags.
			if (!m_categoryNameIsDirty)
			{
				m_categoryName = obj.CategoryName;
			}

			if (!m_displayOrderIsDirty)
			{
				m_displayOrder = obj.DisplayOrder;
			}

			if (!m_parentCategoryIDIsDirty)
			{
				m_parentCategoryID = obj.ParentCategoryID;
			}

			if (!m_expandedCategoryNameIsDirty)
			{
				m_expandedCategoryName = obj.ExpandedCategoryName;
			}

			if (!m_mainSystemIDIsDirty)
			{
				m_mainSystemID = obj.MainSystemID;
			}
		}

		#endregion // Inherited DbModelBase Methods

		#region Database persistence methods

		public override int Save()
		{
			return base.Save();
		}

		public static void SaveAll(List<Category> modelList)
		{
			DbModelBase.SaveAll(modelList);
		}

		/// <summary>
		/// This loads the whole table under the repository lock.
		/// </summary>
		public static List<Category> GetAllCategorys()
		{
			lock (Repository.Locker)
			{
				return Repository.Instance.Table<Category>().ToList();
			}
		}

		public static Category GetCategoryByCategoryID(int aCategoryID)
		{
			// Returns the single row with that key, or null when there is none.
			return GetCategorysBySQL("SELECT * FROM tblCategory WHERE pkCategoryID = ?", aCategoryID).FirstOrDefault();
		}

		public static List<Category> GetCategorysByCategoryIDs(List<int> aCategoryIDList)
		{
			// One ? placeholder is built per ID, so the list [4, 7, 9] becomes "IN (?,?,?)", with
			// the IDs passed as the arguments in the same order.
			return GetCategorysBySQL($"SELECT * FROM tblCategory WHERE pkCategoryID IN ({string.Join(",", aCategoryIDList.Select(x => "?"))})", aCategoryIDList.Cast<object>().ToArray());
		}

		public static Dictionary<int, int> GetMainSystemIDToCategoryIDMap()
		{
			// Maps each category's MainSystemID to its local key.
			return SQL.ExecuteIntIntDictionary("SELECT MainSystemID, pkCategoryID FROM tblCategory");
		}

		/// <summary>
		/// Runs a SELECT on tblCategory; the optional arguments fill its ? parameters.
		/// </summary>
		public static List<Category> GetCategorysBySQL(string sql, params object[] args)
		{
			lock (Repository.Locker)
			{
				return Repository.Instance.Query<Category>(sql, args);
			}
		}

		/// <summary>
		/// True when aCategoryID is an ancestor of this category (its parent, the parent's parent, ...).
		/// </summary>
		public bool IsChildOfCategory(int aCategoryID)
		{
			// The whole table is read on every call.
			Dictionary<int, int?> lParentMap = GetCategoryIDToParentCategoryIDMap();

			int? lParentID = ParentCategoryID;
			while (lParentID.HasValue)
			{
				if (lParentID.Value == aCategoryID)
				{
					return true;
				}
				// A parent ID that is missing from the table ends the walk. For example, with
				// 12→5→1, IsChildOfCategory(1) on category 12 tests 5, then 1, and returns true.
				lParentID = lParentMap.ContainsKey(lParentID.Value) ? lParentMap[lParentID.Value] : null;
			}
			return false;
		}

		/// <summary>
		/// Maps every category to the top of its tree; a root category maps to itself.
		/// </summary>
		public static Dictionary<int, int> GetCategoryToRootCategoryIDMap()
		{
			Dictionary<int, int?> lParentMap = GetCategoryIDToParentCategoryIDMap();
			Dictionary<int, int> lRootMap = new Dictionary<int, int>();

			foreach (int lCategoryID in lParentMap.Keys)
			{
				int lRootID = lCategoryID;
				// The walk stops at a category with no parent, or at one whose parent is missing
				// from the table. With 12→5→1, category 12 maps to 1, and a category whose parent
				// 99 is missing maps to itself.
				while (lParentMap[lRootID].HasValue && lParentMap.ContainsKey(lParentMap[lRootID].Value))
				{
					lRootID = lParentMap[lRootID].Value;
				}
				lRootMap.Add(lCategoryID, lRootID);
			}
			return lRootMap;
		}

		private static Dictionary<int, int?> GetCategoryIDToParentCategoryIDMap()
		{
			return GetAllCategorys().ToDictionary(x => x.CategoryID, x => x.ParentCategoryID);
		}

		#endregion
	}
}
