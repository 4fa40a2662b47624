/*
 * Maps one row of tblExamQuestionGenerationRule to an object with a single editable text column,
 * RuleName, and supplies static helpers that read, save and delete such rows through
 * Repository.Instance and SQL. Setting RuleName to a different value raises a dirty flag, which
 * IsDirty reports and UnsetDirtyFlag clears. HandleObjectChanged copies RuleName from another
 * instance of the same type only while that flag is down, so unsaved local edits survive. All
 * instances share one static ModelChangeTracker, handed to DbModelBase through ModelChangeManager.
 * Reads by ID build SQL text and pass it to GetExamQuestionGenerationRulesBySQL, which runs the
 * query under Repository.Locker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace MelviTec.BusinessModel
{
	/// <summary>
	/// Model object wrapping database table tblExamQuestionGenerationRule
	/// </summary>
	[Table ("tblExamQuestionGenerationRule")]
	public class ExamQuestionGenerationRule : DbModelBase
	{
      #region Col fields
		/// <summary>
		/// Note: SQLite-Net does not support UnsignedIntegers and therefore all uint are represented as int
		/// </summary>
		[PrimaryKey, AutoIncrement]
      [Column("pkExamQuestionGenerationRuleID")]
      public int ExamQuestionGenerationRuleID { get; set; }

      #region Is dirty fields
      /// <summary>
      /// Set only by the RuleName setter when the value really changes, and cleared by
      /// UnsetDirtyFlag; it is the sole input to IsDirty.
      /// </summary>
      private bool m_ruleNameIsDirty;

      #endregion

      #region Object fields
      private string m_ruleName;

      /// <summary>
      /// Static, so one tracker serves every instance of this class rather than one per object.
      /// </summary>
      private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

      #endregion

      #endregion

      #region Constructors
      public ExamQuestionGenerationRule () { }

      /// <summary>
      /// Writes the backing field directly, so a rule built here starts with IsDirty false even
      /// though RuleName already holds a value.
      /// </summary>
      public ExamQuestionGenerationRule (string NewRuleName)
      {
         m_ruleName = NewRuleName;
      }
      #endregion Constructors

      #region Col accessors
      public override int PrimaryKey
      {
         get { return ExamQuestionGenerationRuleID; }
      }
      #endregion
      #region Standard accessors
      #region Implementation of abstract properties from DbModelBase
      public override bool IsDirty
      {
         get { return (m_ruleNameIsDirty); }
      }
      protected override ModelChangeTracker ModelChangeManager
      {
         get { return (m_objectChangeTracker); }
      }
      #endregion

      public string RuleName
      {
         get
         {
            return (m_ruleName);
         }
         set
         {
            // The comparison stops reassignment of an equal string from marking the object dirty;
            // setting "A" over "A" leaves the flag as it was.
            if (m_ruleName != value)
            {
               m_ruleName = value;
               this.m_ruleNameIsDirty = true;
            }
         }
      }
      #endregion
      #region Standard methods

      override protected void UnsetDirtyFlag()
      {
         m_ruleNameIsDirty = false;
      }

      override protected void HandleObjectChanged(DbModelBase sender, EventArgs e)
      {
         ExamQuestionGenerationRule senderModel = sender as ExamQuestionGenerationRule;
         // We skip if the event is our own
         if (this == senderModel)
            return;
         // If our base value is dirty then we should not change it. We will just send out our message and they can choose to update us
         if (!m_ruleNameIsDirty)
         {
            // Assigns the field, not the property, so adopting the other instance's value does not
            // raise the dirty flag.
            m_ruleName = senderModel.RuleName;
         }
      }

      public override int Save()
      {
         return base.Save();
      }

      public static void SaveAll(List<ExamQuestionGenerationRule> modelList)
      {
         // Forwards the typed list to the DbModelBase helper, which does the actual saving.
         DbModelBase.SaveAll(modelList);
      }

      public static List<ExamQuestionGenerationRule> GetAllExamQuestionGenerationRules()
      {
         lock (Repository.Locker)
         {
            // The identity Select passes every row through, so the whole table is loaded into a
            // list while the lock is held.
            return Repository.Instance.Table<ExamQuestionGenerationRule>().Select(i => i).ToList();
         }
      }

      public static ExamQuestionGenerationRule GetExamQuestionGenerationRuleByExamQuestionGenerationRuleID(int ExamQuestionGenerationRuleID)
      {
         lock (Repository.Locker)
         {
            // The integer is formatted straight into the statement text, so the query uses no
            // bound parameters.
            string sql = string.Format("select * from tblExamQuestionGenerationRule where pkExamQuestionGenerationRuleID = {0}", ExamQuestionGenerationRuleID);
            // The callee takes Repository.Locker again; C# lock allows the same thread to
            // re-enter, so this does not block.
            return GetFirstExamQuestionGenerationRuleBySQL(sql);
         }
      }

      public static List<ExamQuestionGenerationRule> GetExamQuestionGenerationRulesByExamQuestionGenerationRuleIDs(List<int> ExamQuestionGenerationRuleIDs)
      {
         // Null or empty input returns a new empty list without touching the database.
         if (ExamQuestionGenerationRuleIDs == null || ExamQuestionGenerationRuleIDs.Count == 0)
         {
            return new List<ExamQuestionGenerationRule>();
         }
         // IDs [3, 7] produce "... in (3,7)".
         string sql = string.Format("select * from tblExamQuestionGenerationRule where pkExamQuestionGenerationRuleID in ({0})", string.Join(",", ExamQuestionGenerationRuleIDs.ToArray()));
         return GetExamQuestionGenerationRulesBySQL(sql);
      }

      public static List<ExamQuestionGenerationRule> GetExamQuestionGenerationRulesBySQL(string sql)
      {
         lock (Repository.Locker)
         {
            return Repository.Instance.Query<ExamQuestionGenerationRule>(sql).ToList();
         }
      }

      public static ExamQuestionGenerationRule GetFirstExamQuestionGenerationRuleBySQL(string sql)
      {
         lock (Repository.Locker)
         {
            List<ExamQuestionGenerationRule> models = GetExamQuestionGenerationRulesBySQL(sql);
            // No matching row gives null rather than an exception; when several rows match, only
            // the first returned is used.
            if (models == null || models.Count == 0)
            {
               return null;
            }
            return models[0];
         }
      }
      public static void DeleteExamQuestionGenerationRuleByExamQuestionGenerationRuleIDList(List<int> aExamQuestionGenerationRuleIDList)
      {
         // IDs are joined into the IN list as in the select helper, so [4, 9] gives IN(4,9), and
         // the statement runs through SQL.ExecuteNonQuery without taking Repository.Locker here.
         string sql = string.Format("DELETE FROM tblExamQuestionGenerationRule WHERE pkExamQuestionGenerationRuleID IN({0})", string.Join(",", aExamQuestionGenerationRuleIDList));
         SQL.ExecuteNonQuery(sql);
      }
      #endregion
	}
}
