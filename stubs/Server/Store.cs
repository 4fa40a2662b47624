// Stand-in for the learning platform's database: one SQLite file holding the server's tables as rows of named
// values, so each row is answered with the same keys the app reads. Seeded at first start from SeedData.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using SQLite;

namespace MelviTec.Server
{
    /// <summary>
    /// One stored record: column name to value (long, double, string, bool or null).
    /// </summary>
    public class Row : Dictionary<string, object>
    {
        public Row()
        {
        }

        public Row(IDictionary<string, object> aValues) : base(aValues)
        {
        }

        public int Int(string aKey)
        {
            return Convert.ToInt32(this.GetValueOrDefault(aKey) ?? 0, CultureInfo.InvariantCulture);
        }

        public int? NInt(string aKey)
        {
            object lValue = this.GetValueOrDefault(aKey);
            return (lValue == null || (lValue is string lText && lText == "")) ? (int?)null : Convert.ToInt32(lValue, CultureInfo.InvariantCulture);
        }

        public double Double(string aKey)
        {
            return Convert.ToDouble(this.GetValueOrDefault(aKey) ?? 0, CultureInfo.InvariantCulture);
        }

        public bool Bool(string aKey)
        {
            object lValue = this.GetValueOrDefault(aKey);
            return lValue is bool lBool ? lBool : (lValue != null && Convert.ToInt64(lValue, CultureInfo.InvariantCulture) != 0);
        }

        public string Str(string aKey)
        {
            return Convert.ToString(this.GetValueOrDefault(aKey), CultureInfo.InvariantCulture);
        }

        public DateTime? Date(string aKey)
        {
            return Store.ParseDate(this.Str(aKey));
        }

        /// <summary>
        /// A copy with the given keys left out (used to keep secrets and server-only columns out of answers).
        /// </summary>
        public Row Without(params string[] aKeys)
        {
            Row lCopy = new Row(this);
            foreach (string lKey in aKeys)
            {
                lCopy.Remove(lKey);
            }
            return lCopy;
        }
    }

    /// <summary>
    /// The server's tables. Every table's first column is its integer key; the columns and their defaults come from
    /// the seed file's "Schema" section, and a value of a new name adds a column. Booleans are kept as 0/1 and given
    /// back as true/false; dates are kept as UTC text.
    /// </summary>
    public class Store
    {
        public const string DateFormat = "yyyy-MM-ddTHH:mm:ss.fff";

        private readonly SQLiteConnection m_connection;
        private readonly object m_lock = new object();
        private readonly Dictionary<string, Row> m_defaults = new Dictionary<string, Row>();
        private readonly Dictionary<string, List<string>> m_columns = new Dictionary<string, List<string>>();
        private readonly Dictionary<string, HashSet<string>> m_boolColumns = new Dictionary<string, HashSet<string>>();

        public string FileFolder { get; }

        public Store(string aDatabasePath, string aSeedPath)
        {
            bool lIsNew = !File.Exists(aDatabasePath);
            this.FileFolder = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(aDatabasePath)), "Uploads");
            Directory.CreateDirectory(this.FileFolder);
            m_connection = new SQLiteConnection(aDatabasePath);
            using (JsonDocument lSeed = JsonDocument.Parse(File.ReadAllText(aSeedPath)))
            {
                foreach (JsonProperty lTable in lSeed.RootElement.GetProperty("Schema").EnumerateObject())
                {
                    m_defaults[lTable.Name] = ToRow(lTable.Value);
                }
                if (lIsNew)
                {
                    foreach (JsonProperty lTable in lSeed.RootElement.GetProperty("Data").EnumerateObject())
                    {
                        foreach (JsonElement lRow in lTable.Value.EnumerateArray())
                        {
                            this.Insert(lTable.Name, SeedRow(lTable.Name, ToRow(lRow)));
                        }
                    }
                }
            }
            foreach (string lTable in m_connection.QueryScalars<string>("SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%'"))
            {
                this.LoadColumns(lTable);
            }
        }

        public static string Now()
        {
            return DateTime.UtcNow.ToString(DateFormat, CultureInfo.InvariantCulture);
        }

        public static string FormatDate(DateTime? aDate)
        {
            return aDate.HasValue ? aDate.Value.ToString(DateFormat, CultureInfo.InvariantCulture) : null;
        }

        /// <summary>
        /// Reads a date as the app sends it (ISO text with or without an offset, or ticks); text without an offset is UTC.
        /// </summary>
        public static DateTime? ParseDate(string aText)
        {
            // The app's own database keeps dates as ticks, and some values are sent back as read from it.
            if (long.TryParse(aText, out long lTicks) && lTicks > 100000000000000000L)
            {
                return new DateTime(lTicks, DateTimeKind.Utc);
            }
            if (string.IsNullOrEmpty(aText) || !DateTime.TryParse(aText, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime lDate))
            {
                return null;
            }
            return lDate;
        }

        public static string HashPassword(string aPassword)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(aPassword ?? "")));
        }

        public static string KeyOf(string aTable, Row aDefaults)
        {
            return aDefaults != null && aDefaults.Count > 0 ? aDefaults.Keys.First() : aTable + "ID";
        }

        public string Key(string aTable)
        {
            return KeyOf(aTable, m_defaults.GetValueOrDefault(aTable));
        }

        /// <summary>
        /// The rows of a table, optionally filtered by a WHERE clause whose values are parameters. A table that
        /// was never written gives no rows.
        /// </summary>
        public List<Row> Rows(string aTable, string aWhere = null, params object[] aArgs)
        {
            lock (m_lock)
            {
                if (!m_columns.TryGetValue(aTable, out List<string> lColumns))
                {
                    return new List<Row>();
                }
                string lSql = "SELECT json_object(" + string.Join(", ", lColumns.Select(x => $"'{x}', [{x}]")) + $") FROM [{aTable}]"
                    + (aWhere != null ? " WHERE " + aWhere : "") + $" ORDER BY [{lColumns[0]}]";
                HashSet<string> lBoolColumns = m_boolColumns[aTable];
                List<Row> lRows = new List<Row>();
                foreach (string lJson in m_connection.QueryScalars<string>(lSql, aArgs))
                {
                    using (JsonDocument lDocument = JsonDocument.Parse(lJson))
                    {
                        Row lRow = ToRow(lDocument.RootElement);
                        foreach (string lColumn in lBoolColumns)
                        {
                            if (lRow[lColumn] != null)
                            {
                                lRow[lColumn] = lRow.Bool(lColumn);
                            }
                        }
                        lRows.Add(lRow);
                    }
                }
                return lRows;
            }
        }

        public Row Find(string aTable, long? aID)
        {
            return aID.HasValue ? this.Rows(aTable, $"[{this.Key(aTable)}] = ?", aID.Value).FirstOrDefault() : null;
        }

        public Row First(string aTable, string aWhere, params object[] aArgs)
        {
            return this.Rows(aTable, aWhere, aArgs).FirstOrDefault();
        }

        public List<Row> In(string aTable, string aColumn, IEnumerable<long> aIDs)
        {
            List<long> lIDs = aIDs.Distinct().ToList();
            if (lIDs.Count == 0)
            {
                return new List<Row>();
            }
            return this.Rows(aTable, $"[{aColumn}] IN ({string.Join(",", lIDs.Select(x => "?"))})", lIDs.Cast<object>().ToArray());
        }

        public long Count(string aTable, string aWhere, params object[] aArgs)
        {
            lock (m_lock)
            {
                return m_columns.ContainsKey(aTable) ? m_connection.ExecuteScalar<long>($"SELECT COUNT(*) FROM [{aTable}] WHERE " + aWhere, aArgs) : 0;
            }
        }

        /// <summary>
        /// Adds a row, filling the table's defaults for the columns not given, and returns its key.
        /// </summary>
        public long Insert(string aTable, Row aValues)
        {
            lock (m_lock)
            {
                Row lDefaults = m_defaults.GetValueOrDefault(aTable) ?? new Row();
                Row lRow = new Row(lDefaults);
                foreach (KeyValuePair<string, object> lPair in aValues)
                {
                    lRow[lPair.Key] = lPair.Value;
                }
                string lKey = KeyOf(aTable, lDefaults);
                if (!lRow.ContainsKey(lKey) || lRow.Int(lKey) == 0)
                {
                    lRow.Remove(lKey);
                }
                this.EnsureColumns(aTable, lKey, lRow);
                List<string> lNames = lRow.Keys.ToList();
                m_connection.Execute($"INSERT INTO [{aTable}] ({string.Join(", ", lNames.Select(x => $"[{x}]"))}) VALUES ({string.Join(", ", lNames.Select(x => "?"))})",
                    lNames.Select(x => lRow[x]).ToArray());
                return m_connection.ExecuteScalar<long>("SELECT last_insert_rowid()");
            }
        }

        public void Update(string aTable, long aID, Row aValues)
        {
            if (aValues.Count == 0)
            {
                return;
            }
            lock (m_lock)
            {
                string lKey = this.Key(aTable);
                this.EnsureColumns(aTable, lKey, aValues);
                List<string> lNames = aValues.Keys.ToList();
                m_connection.Execute($"UPDATE [{aTable}] SET {string.Join(", ", lNames.Select(x => $"[{x}] = ?"))} WHERE [{lKey}] = ?",
                    lNames.Select(x => aValues[x]).Append(aID).ToArray());
            }
        }

        public void Delete(string aTable, string aWhere, params object[] aArgs)
        {
            lock (m_lock)
            {
                if (m_columns.ContainsKey(aTable))
                {
                    m_connection.Execute($"DELETE FROM [{aTable}] WHERE " + aWhere, aArgs);
                }
            }
        }

        /// <summary>
        /// Seeded users give a plain password, stored only as its hash; seeded files give text or base64 content.
        /// </summary>
        private static Row SeedRow(string aTable, Row aRow)
        {
            if (aTable == "User" && aRow.ContainsKey("Password"))
            {
                aRow["PasswordHash"] = HashPassword(aRow.Str("Password"));
                aRow.Remove("Password");
            }
            if (aTable == "File" && aRow.ContainsKey("Text"))
            {
                aRow["ContentBase64"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(aRow.Str("Text")));
                aRow.Remove("Text");
            }
            return aRow;
        }

        private void EnsureColumns(string aTable, string aKey, Row aRow)
        {
            if (!m_columns.ContainsKey(aTable))
            {
                Row lDefaults = m_defaults.GetValueOrDefault(aTable) ?? new Row();
                List<string> lColumns = lDefaults.Keys.Union(aRow.Keys).Where(x => x != aKey).ToList();
                string lColumnSql = string.Join("", lColumns.Select(x => $", [{x}] {ColumnType(lDefaults.GetValueOrDefault(x) ?? aRow.GetValueOrDefault(x))}"));
                m_connection.Execute($"CREATE TABLE [{aTable}] ([{aKey}] INTEGER PRIMARY KEY AUTOINCREMENT{lColumnSql})");
                this.LoadColumns(aTable);
            }
            foreach (string lName in aRow.Keys.Where(x => !m_columns[aTable].Contains(x)).ToList())
            {
                m_connection.Execute($"ALTER TABLE [{aTable}] ADD COLUMN [{lName}] {ColumnType(aRow[lName])}");
                this.LoadColumns(aTable);
            }
        }

        private void LoadColumns(string aTable)
        {
            List<SQLiteConnection.ColumnInfo> lInfo = m_connection.GetTableInfo(aTable);
            m_columns[aTable] = lInfo.Select(x => x.Name).ToList();
            m_boolColumns[aTable] = new HashSet<string>(m_connection.QueryScalars<string>($"SELECT name FROM pragma_table_info('{aTable}') WHERE type = 'BOOLEAN'"));
        }

        private static string ColumnType(object aValue)
        {
            switch (aValue)
            {
                case bool _: return "BOOLEAN";
                case long _: return "INTEGER";
                case int _: return "INTEGER";
                case double _: return "REAL";
                case string _: return "TEXT";
                default: return "";
            }
        }

        public static Row ToRow(JsonElement aElement)
        {
            Row lRow = new Row();
            foreach (JsonProperty lProperty in aElement.EnumerateObject())
            {
                lRow[lProperty.Name] = ToValue(lProperty.Value);
            }
            return lRow;
        }

        public static object ToValue(JsonElement aElement)
        {
            switch (aElement.ValueKind)
            {
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                case JsonValueKind.Number: return aElement.TryGetInt64(out long lLong) ? lLong : aElement.GetDouble();
                case JsonValueKind.String: return aElement.GetString();
                case JsonValueKind.Null: return null;
                default: return aElement.GetRawText();
            }
        }
    }
}
