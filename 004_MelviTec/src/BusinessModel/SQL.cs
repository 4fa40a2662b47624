using System;
using System.Collections.Generic;

using SQLite;

namespace MelviTec.BusinessModel
{
    /// <summary>
    /// Raw SQL helpers used by the models and the sync code. Each call runs on the shared
    /// Repository.Instance connection under Repository.Locker; the statements themselves are the
    /// callers'. The read helpers map columns by position (first column, second column), since the
    /// callers' SELECTs name the columns of whatever table they read.
    /// </summary>
    public static class SQL
    {
        /// <summary>
        /// Runs a statement that returns no rows (DELETE, UPDATE, INSERT) and returns the number of
        /// rows changed.
        /// </summary>
        public static int ExecuteNonQuery(this string aSQL, params object[] aArgs)
        {
            lock (Repository.Locker)
            {
                return Repository.Instance.Execute(aSQL, aArgs);
            }
        }

        /// <summary>
        /// Runs the statements in order in one transaction: if one fails, the earlier ones are
        /// rolled back and the exception is passed on.
        /// </summary>
        public static void Execute(List<string> aSQLList)
        {
            lock (Repository.Locker)
            {
                Repository.Instance.RunInTransaction(() =>
                {
                    foreach (string lSQL in aSQLList)
                    {
                        Repository.Instance.Execute(lSQL);
                    }
                });
            }
        }

        /// <summary>
        /// Returns the first column of the first row, for example a COUNT(*).
        /// </summary>
        public static T ExecuteScalar<T>(this string aSQL, params object[] aArgs)
        {
            lock (Repository.Locker)
            {
                return Repository.Instance.ExecuteScalar<T>(aSQL, aArgs);
            }
        }

        /// <summary>
        /// Maps the first column to the second, such as MainSystemID to the local primary key.
        /// Rows with a NULL in either column are left out; a repeated key keeps the last row.
        /// </summary>
        public static Dictionary<int, int> ExecuteIntIntDictionary(this string aSQL)
        {
            Dictionary<int, int> lResult = new Dictionary<int, int>();
            ReadRows(aSQL, lStatement =>
            {
                if (!IsNull(lStatement, 0) && !IsNull(lStatement, 1))
                {
                    lResult[SQLite3.ColumnInt(lStatement, 0)] = SQLite3.ColumnInt(lStatement, 1);
                }
            });
            return lResult;
        }

        /// <summary>
        /// Maps the first (int) column to the second (text) column. Rows with a NULL key are left
        /// out; a repeated key keeps the last row.
        /// </summary>
        public static Dictionary<int, string> ExecuteIntStringDictionary(this string aSQL)
        {
            Dictionary<int, string> lResult = new Dictionary<int, string>();
            ReadRows(aSQL, lStatement =>
            {
                if (!IsNull(lStatement, 0))
                {
                    lResult[SQLite3.ColumnInt(lStatement, 0)] = ReadString(lStatement, 1);
                }
            });
            return lResult;
        }

        /// <summary>
        /// Maps the first (text) column to the second (text) column. Rows with a NULL key are left
        /// out; a repeated key keeps the last row.
        /// </summary>
        public static Dictionary<string, string> ExecuteStringStringDictionary(this string aSQL)
        {
            Dictionary<string, string> lResult = new Dictionary<string, string>();
            ReadRows(aSQL, lStatement =>
            {
                if (!IsNull(lStatement, 0))
                {
                    lResult[SQLite3.ColumnString(lStatement, 0)] = ReadString(lStatement, 1);
                }
            });
            return lResult;
        }

        /// <summary>
        /// Returns the first column of every row, in row order; NULLs are left out.
        /// </summary>
        public static List<int> ExecuteIntList(this string aSQL)
        {
            List<int> lResult = new List<int>();
            ReadRows(aSQL, lStatement =>
            {
                if (!IsNull(lStatement, 0))
                {
                    lResult.Add(SQLite3.ColumnInt(lStatement, 0));
                }
            });
            return lResult;
        }

        /// <summary>
        /// Returns the first column of every row as text, in row order; NULLs are left out.
        /// </summary>
        public static List<string> ExecuteStringList(this string aSQL)
        {
            List<string> lResult = new List<string>();
            ReadRows(aSQL, lStatement =>
            {
                if (!IsNull(lStatement, 0))
                {
                    lResult.Add(SQLite3.ColumnString(lStatement, 0));
                }
            });
            return lResult;
        }

        /// <summary>
        /// Steps through the rows of aSQL and hands each one to aReadRow. A statement that fails
        /// throws a SQLiteException with the database's message, like the connection's own calls.
        /// </summary>
        private static void ReadRows(string aSQL, Action<SQLitePCL.sqlite3_stmt> aReadRow)
        {
            lock (Repository.Locker)
            {
                var lStatement = SQLite3.Prepare2(Repository.Instance.Handle, aSQL);
                try
                {
                    SQLite3.Result lResult;
                    while ((lResult = SQLite3.Step(lStatement)) == SQLite3.Result.Row)
                    {
                        aReadRow(lStatement);
                    }

                    if (lResult != SQLite3.Result.Done)
                    {
                        throw SQLiteException.New(lResult, SQLite3.GetErrmsg(Repository.Instance.Handle));
                    }
                }
                finally
                {
                    SQLite3.Finalize(lStatement);
                }
            }
        }

        private static bool IsNull(SQLitePCL.sqlite3_stmt aStatement, int aIndex)
        {
            return SQLite3.ColumnType(aStatement, aIndex) == SQLite3.ColType.Null;
        }

        private static string ReadString(SQLitePCL.sqlite3_stmt aStatement, int aIndex)
        {
            return IsNull(aStatement, aIndex) ? null : SQLite3.ColumnString(aStatement, aIndex);
        }
    }
}
