using System;
using System.Collections.Generic;
using System.Linq;

namespace MelviTec.BusinessModel
{
	/// <summary>
	/// Base of every table model. A model keeps a dirty flag per column, so a save writes only
	/// objects that changed, and every type shares one ModelChangeTracker, so that saving one copy
	/// of a row refreshes the other copies of that row that are still in memory.
	/// </summary>
	public abstract class DbModelBase
	{
		/// <summary>
		/// Keeps weak references to the live copies of one model type, grouped by primary key. A
		/// copy registers when it is read from the database or inserted; a save of one copy is
		/// handed to the others through HandleObjectChanged.
		/// </summary>
		public class ModelChangeTracker
		{
			private Dictionary<int, List<WeakReference<DbModelBase>>> m_liveObjectMap = new Dictionary<int, List<WeakReference<DbModelBase>>>();

			public ModelChangeTracker()
			{
			}

			/// <summary>
			/// Adds aObject to the copies of its row; copies already collected are dropped.
			/// </summary>
			public void Register(DbModelBase aObject)
			{
				lock (m_liveObjectMap)
				{
					List<WeakReference<DbModelBase>> lCopyList;
					if (!m_liveObjectMap.TryGetValue(aObject.PrimaryKey, out lCopyList))
					{
						lCopyList = new List<WeakReference<DbModelBase>>();
						m_liveObjectMap.Add(aObject.PrimaryKey, lCopyList);
					}

					DbModelBase lCopy;
					lCopyList.RemoveAll(x => !x.TryGetTarget(out lCopy) || lCopy == aObject);
					lCopyList.Add(new WeakReference<DbModelBase>(aObject));
				}
			}

			/// <summary>
			/// Tells every other live copy of aSender's row that aSender was saved.
			/// </summary>
			public void NotifyObjectChanged(DbModelBase aSender)
			{
				List<DbModelBase> lOtherCopyList = new List<DbModelBase>();
				lock (m_liveObjectMap)
				{
					List<WeakReference<DbModelBase>> lCopyList;
					if (m_liveObjectMap.TryGetValue(aSender.PrimaryKey, out lCopyList))
					{
						foreach (var lReference in lCopyList)
						{
							DbModelBase lCopy;
							if (lReference.TryGetTarget(out lCopy) && lCopy != aSender)
							{
								lOtherCopyList.Add(lCopy);
							}
						}
					}
				}

				foreach (var lCopy in lOtherCopyList)
				{
					lCopy.HandleObjectChanged(aSender, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// The row's key; 0 until the row is inserted.
		/// </summary>
		public abstract int PrimaryKey { get; }

		/// <summary>
		/// True when a column was changed since the object was read or saved.
		/// </summary>
		public abstract bool IsDirty { get; }

		/// <summary>
		/// The tracker shared by all objects of the model's type.
		/// </summary>
		protected abstract ModelChangeTracker ModelChangeManager { get; }

		protected abstract void UnsetDirtyFlag();

		/// <summary>
		/// Copies the saved values of another copy of the same row into the columns this object
		/// has not changed itself.
		/// </summary>
		protected abstract void HandleObjectChanged(DbModelBase sender, EventArgs e);

		/// <summary>
		/// Inserts a new row, or updates the row when a column changed; an unchanged row is not
		/// written. Returns the primary key.
		/// </summary>
		public virtual int Save()
		{
			lock (Repository.Locker)
			{
				if (PrimaryKey == 0)
				{
					Repository.Instance.Insert(this, "", GetType());
				}
				else if (IsDirty)
				{
					Repository.Instance.Update(this);
				}
				else
				{
					return PrimaryKey;
				}

				AfterSave(this);
				return PrimaryKey;
			}
		}

		/// <summary>
		/// Deletes the row by its primary key and returns the number of rows deleted.
		/// </summary>
		public virtual int Delete()
		{
			lock (Repository.Locker)
			{
				return Repository.Instance.Delete(this);
			}
		}

		/// <summary>
		/// Writes a list in one transaction: new objects are inserted in list order, each getting
		/// its new key, then the changed ones are updated. Unchanged objects are not written.
		/// </summary>
		public static void SaveAll<T>(List<T> modelList) where T : DbModelBase
		{
			lock (Repository.Locker)
			{
				List<T> lInsertList = modelList.Where(x => x.PrimaryKey == 0).ToList();
				List<T> lUpdateList = modelList.Where(x => x.PrimaryKey != 0 && x.IsDirty).ToList();

				Repository.Instance.RunInTransaction(() =>
				{
					foreach (T lModel in lInsertList)
					{
						Repository.Instance.Insert(lModel, "", lModel.GetType());
					}
					foreach (T lModel in lUpdateList)
					{
						Repository.Instance.Update(lModel);
					}
				});

				foreach (T lModel in lInsertList.Concat(lUpdateList))
				{
					AfterSave(lModel);
				}
			}
		}

		/// <summary>
		/// Called for each object read from the database: the setters sqlite-net used raised the
		/// dirty flags, so they are cleared, and the object joins the other copies of its row.
		/// </summary>
		public static void ConstructModelFromDb(DbModelBase obj)
		{
			obj.UnsetDirtyFlag();
			obj.ModelChangeManager.Register(obj);
		}

		private static void AfterSave(DbModelBase aModel)
		{
			aModel.UnsetDirtyFlag();
			aModel.ModelChangeManager.Register(aModel);
			aModel.ModelChangeManager.NotifyObjectChanged(aModel);
		}
	}
}
