// Stand-in for the datastore of the maker's ILVSLib library, which is not to be had. The product
// kept its file-mode data in a SQL Server Compact file; this runs the given SQL for real on a
// SQLite file through Mono.Data.Sqlite, with the parts of the SQL Server dialect that the given
// SQL uses (CharIndex, GETDATE(), '+' joining strings, GO between statements).
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ILVSLib.DataStores;
using Mono.Data.Sqlite;

namespace ILVSLib.Datastores
{
    /// <summary>Called before a row is written; setting e.Status to SkipCurrentRow skips the row.</summary>
    public delegate void RowUpdatingHandler(RowUpdatingEventArgs e, object txn);

    /// <summary>Called after a row is written.</summary>
    public delegate void RowUpdatedHandler(RowUpdatedEventArgs e, object txn);

    public class Datastore
    {
        private static readonly Regex ParamName = new Regex(@"@(\w+)");
        private static readonly Regex GoSeparator = new Regex(@"(?:^|\s)GO(?:\s|$)");

        private readonly SqliteConnection m_Connection;
        private readonly Dictionary<string, HashSet<string>> m_Columns = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
        private readonly List<object> m_CommandParams = new List<object>();

        static Datastore()
        {
            SqliteFunction.RegisterFunction(typeof(CharIndexFunction));
            SqliteFunction.RegisterFunction(typeof(GetDateFunction));
        }

        /// <summary>Opens the database file, creating it when it does not exist.</summary>
        public Datastore(string fileName)
        {
            FileName = fileName;
            m_Connection = new SqliteConnection("Data Source=" + fileName + ";BinaryGUID=False");
            m_Connection.Open();
        }

        public string FileName { get; private set; }

        /// <summary>The parameters added to batched commands since the list was last cleared.</summary>
        public object CommandParams
        {
            get { return m_CommandParams; }
        }

        #region Running SQL

        public DataTable CreateAndLoadDatatable(string tableName, string sql, object txn = null)
        {
            return Load(tableName, NewCommand(sql, txn));
        }

        /// <summary>A select whose values are given as the parameters @p0, @p1, ...</summary>
        public DataTable CreateAndLoadDatatable(string tableName, string sql, object txn, params object[] values)
        {
            return Load(tableName, BindValues(NewCommand(sql, txn), values));
        }

        public int ExecScript(string sql)
        {
            return ExecScript(sql, (object)null);
        }

        /// <summary>
        /// Returns the rows affected; a statement that a key refuses affects none, as the callers
        /// that retry an insert expect.
        /// </summary>
        public int ExecScript(string sql, object txn)
        {
            return Exec(NewCommand(sql, txn));
        }

        /// <summary>A statement whose values are given as the parameters @p0, @p1, ...</summary>
        public int ExecScript(string sql, object txn, params object[] values)
        {
            return Exec(BindValues(NewCommand(sql, txn), values));
        }

        /// <summary>A statement whose @Column parameters take the row's values (@Column_OLD its original ones).</summary>
        public int ExecScript(string sql, DataRow row, string tableName, object txn = null)
        {
            SqliteCommand cmd = NewCommand(sql, txn);
            if (row != null)
                BindRow(cmd, sql, row);
            return Exec(cmd);
        }

        /// <summary>Runs the statements between GO separators, one after another.</summary>
        public int ExecMultipleScripts(string script, object txn = null)
        {
            int rows = 0;
            foreach (string part in GoSeparator.Split(script))
                if (part.Trim() != "")
                    using (SqliteCommand cmd = NewCommand(part, txn))
                        rows += cmd.ExecuteNonQuery();
            return rows;
        }

        #endregion

        #region Saving tables

        /// <summary>
        /// Insert, update and delete statements for the table's columns, less ExcludeFields and
        /// limited to IncludeFields when given ("ExcludeFields=a,b;IncludeFields=c"); update and
        /// delete find the row by the original values of the key fields (@Key_OLD).
        /// </summary>
        public string[] GetCommands(DataTable dt, string tableName, string keyFields, string fieldsSpec = "", string extra = "")
        {
            string exclude = "," + ilLIB.ReadToken("ExcludeFields", fieldsSpec, ";") + ",";
            string include = ilLIB.ReadToken("IncludeFields", fieldsSpec, ";");
            include = include == "" ? "" : "," + include + ",";
            List<string> cols = dt.Columns.Cast<DataColumn>()
                .Where(c => !c.AutoIncrement && !c.ReadOnly
                    && exclude.IndexOf("," + c.ColumnName + ",", StringComparison.OrdinalIgnoreCase) < 0
                    && (include == "" || include.IndexOf("," + c.ColumnName + ",", StringComparison.OrdinalIgnoreCase) >= 0))
                .Select(c => c.ColumnName).ToList();
            string where = string.Join(" and ", keyFields.Split(',').Select(k => string.Format("({0} = @{0}_OLD)", k.Trim())));
            return new[]
            {
                string.Format("Insert Into {0} ({1}) Values ({2})", tableName, string.Join(",", cols), string.Join(",", cols.Select(c => "@" + c))),
                string.Format("Update {0} Set {1} Where {2}", tableName, string.Join(",", cols.Select(c => c + " = @" + c)), where),
                string.Format("Delete From {0} Where {1}", tableName, where)
            };
        }

        /// <summary>
        /// Writes each changed row with the statement for its state (insert, update, delete),
        /// calling onRowUpdating first, which may run its own SQL and skip the row.
        /// </summary>
        public void UpdateDB(DataTable dt, string tableName, string[] commands, object txn = null, RowUpdatingHandler onRowUpdating = null, RowUpdatedHandler onRowUpdated = null)
        {
            var mapping = new DataTableMapping(tableName, dt.TableName);
            foreach (DataRow row in dt.Rows.Cast<DataRow>().ToList())
            {
                StatementType type;
                if (row.RowState == DataRowState.Added)
                    type = StatementType.Insert;
                else if (row.RowState == DataRowState.Modified)
                    type = StatementType.Update;
                else if (row.RowState == DataRowState.Deleted)
                    type = StatementType.Delete;
                else
                    continue;
                string sql = commands[type == StatementType.Insert ? 0 : type == StatementType.Update ? 1 : 2];
                SqliteCommand cmd = NewCommand(sql ?? "", txn);
                var updating = new RowUpdatingEventArgs(row, cmd, type, mapping);
                if (onRowUpdating != null)
                    onRowUpdating(updating, txn);
                if (updating.Status == UpdateStatus.SkipCurrentRow)
                    continue;
                if (updating.Status == UpdateStatus.ErrorsOccurred)
                    throw updating.Errors;
                if (!string.IsNullOrEmpty(sql))
                {
                    BindRow(cmd, sql, row);
                    if (cmd.ExecuteNonQuery() == 0 && type != StatementType.Insert)
                        throw new DBConcurrencyException(string.Format("{0}: no row of {1} was found to {2}", tableName, sql, type), null, new[] { row });
                }
                if (onRowUpdated != null)
                    onRowUpdated(new RowUpdatedEventArgs(row, cmd, type, mapping), txn);
                row.AcceptChanges();
            }
        }

        /// <summary>
        /// The statement for one row of a batch (as GetCommands gives it for the row's state),
        /// its parameters numbered with id so that many rows can share one command.
        /// </summary>
        public string GetCmnd(DataRow dr, string tableName, string keyFields, string fieldsSpec, string id)
        {
            string[] cmnds = GetCommands(dr.Table, tableName, keyFields, fieldsSpec);
            string sql = cmnds[dr.RowState == DataRowState.Added ? 0 : dr.RowState == DataRowState.Deleted ? 2 : 1];
            return ParamName.Replace(sql, m => m.Value + "__" + id);
        }

        /// <summary>Appends a row statement and its values to the batch command, starting one when cmnd is null.</summary>
        public object UpdateCommand(string tableName, DataRow dr, object cmnd, string updtCmnd)
        {
            SqliteCommand cmd = cmnd as SqliteCommand ?? NewCommand("", null);
            cmd.CommandText += ToSqlite(updtCmnd) + ";\n";
            foreach (SqliteParameter prm in BindRow(cmd, updtCmnd, dr))
                m_CommandParams.Add(prm);
            return cmd;
        }

        /// <summary>Moves a filled batch command to the list of commands to run.</summary>
        public void AddCommand(List<object> cmdList, ref object cmnd)
        {
            if (cmnd != null)
                cmdList.Add(cmnd);
            cmnd = null;
        }

        public void ExecCommand(object cmnd, object txn)
        {
            var cmd = (SqliteCommand)cmnd;
            cmd.Transaction = txn as SqliteTransaction;
            cmd.ExecuteNonQuery();
        }

        #endregion

        #region Transactions

        public object StartTransaction()
        {
            return m_Connection.BeginTransaction();
        }

        public void CommitTransaction(object txn)
        {
            ((SqliteTransaction)txn).Commit();
        }

        public void RollbackTransaction(object txn)
        {
            var transaction = txn as SqliteTransaction;
            if (transaction != null)
                transaction.Rollback();
        }

        #endregion

        #region Schema

        public bool TableExists(string tableName)
        {
            return CreateAndLoadDatatable("tables", "Select name From sqlite_master Where (type = 'table') and (name = @p0 COLLATE NOCASE)", null, tableName).Rows.Count > 0;
        }

        public bool ColumnExists(string tableName, string columnName)
        {
            HashSet<string> cols;
            if (!m_Columns.TryGetValue(tableName, out cols))
            {
                cols = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (DataRow r in CreateAndLoadDatatable("columns", string.Format("PRAGMA table_info({0})", tableName)).Rows)
                    cols.Add(r["name"].ToString());
                m_Columns[tableName] = cols;
            }
            return cols.Contains(columnName);
        }

        /// <summary>Forgets the columns read so far, so that later checks see schema changes.</summary>
        public void ClearSchemaTables()
        {
            m_Columns.Clear();
        }

        public void CreateTable(string tableName, params DBTableColumn[] columns)
        {
            ExecDDL(string.Format("Create Table {0} ({1})", tableName, string.Join(", ", columns.Select(ColumnDefinition))));
        }

        public void AddColumns(params DBTableColumn[] columns)
        {
            foreach (DBTableColumn col in columns)
                ExecDDL(string.Format("Alter Table {0} Add Column {1}", col.TableName, ColumnDefinition(col)));
        }

        public void DropColumn(string tableName, string columnName)
        {
            ExecDDL(string.Format("Alter Table {0} Drop Column {1}", tableName, columnName));
        }

        /// <summary>A primary key is kept as a unique index, the only kind SQLite adds to an existing table.</summary>
        public void CreateIndex(DBTableKey key)
        {
            ExecDDL(string.Format("Create {0}Index {1} On {2} ({3})", key.IsPrimary || key.IsUnique ? "Unique " : "", key.KeyName, key.TableName, string.Join(",", key.Clmns)));
        }

        /// <summary>Text columns take any length here, as SQLite keeps no text size.</summary>
        public void SetColumnTextSize(DataTable dt)
        {
            foreach (DataColumn col in dt.Columns)
                if (col.DataType == typeof(string))
                    col.MaxLength = -1;
        }

        #endregion

        #region Helpers

        private SqliteCommand NewCommand(string sql, object txn)
        {
            SqliteCommand cmd = m_Connection.CreateCommand();
            cmd.CommandText = ToSqlite(sql);
            cmd.Transaction = txn as SqliteTransaction;
            return cmd;
        }

        private static DataTable Load(string tableName, SqliteCommand cmd)
        {
            var dt = new DataTable(tableName);
            using (cmd)
            using (SqliteDataReader rd = cmd.ExecuteReader())
            {
                for (int i = 0; i < rd.FieldCount; i++)
                    dt.Columns.Add(rd.GetName(i), rd.GetFieldType(i));
                var values = new object[rd.FieldCount];
                while (rd.Read())
                {
                    rd.GetValues(values);
                    dt.Rows.Add(values);
                }
            }
            dt.AcceptChanges();
            return dt;
        }

        private static int Exec(SqliteCommand cmd)
        {
            using (cmd)
            {
                try
                {
                    return cmd.ExecuteNonQuery();
                }
                catch (SqliteException e) when (e.ErrorCode == SQLiteErrorCode.Constraint)
                {
                    return 0;
                }
            }
        }

        private void ExecDDL(string sql)
        {
            using (SqliteCommand cmd = NewCommand(sql, null))
                cmd.ExecuteNonQuery();
            ClearSchemaTables();
        }

        private static SqliteCommand BindValues(SqliteCommand cmd, object[] values)
        {
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            return cmd;
        }

        /// <summary>
        /// Binds each @name of the SQL to the row: @Column to its value, @Column_OLD to its
        /// original value, a batch suffix "__id" being dropped first; a deleted row gives its
        /// original values.
        /// </summary>
        private static List<SqliteParameter> BindRow(SqliteCommand cmd, string sql, DataRow row)
        {
            var added = new List<SqliteParameter>();
            foreach (Match m in ParamName.Matches(sql))
            {
                string name = m.Value;
                if (cmd.Parameters.Contains(name))
                    continue;
                string col = m.Groups[1].Value;
                int sfx = col.LastIndexOf("__", StringComparison.Ordinal);
                if (sfx > 0)
                    col = col.Substring(0, sfx);
                DataRowVersion version = row.RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Default;
                if (!row.Table.Columns.Contains(col) && col.EndsWith("_OLD", StringComparison.OrdinalIgnoreCase))
                {
                    col = col.Substring(0, col.Length - 4);
                    if (row.HasVersion(DataRowVersion.Original))
                        version = DataRowVersion.Original;
                }
                object value = row.Table.Columns.Contains(col) ? row[col, version] : DBNull.Value;
                added.Add(cmd.Parameters.AddWithValue(name, value ?? DBNull.Value));
            }
            return added;
        }

        private static string ColumnDefinition(DBTableColumn col)
        {
            string type;
            switch (col.Tp)
            {
                case DBTableColumnType.tpGUID:
                case DBTableColumnType.sdbGID: type = "uniqueidentifier COLLATE NOCASE"; break;
                case DBTableColumnType.sdbStr: type = col.MaxSize || col.Size <= 0 ? "ntext" : string.Format("nvarchar({0})", col.Size); break;
                case DBTableColumnType.sdbMemo: type = "ntext"; break;
                case DBTableColumnType.sdbDbl: type = "float"; break;
                case DBTableColumnType.sdbByte: type = "tinyint"; break;
                case DBTableColumnType.sdbTimestamp: type = "datetime"; break;
                case DBTableColumnType.sdbImage: type = "image"; break;
                default: type = "int"; break;
            }
            return col.Name + " " + type + (col.NotNull ? " Not Null" : "");
        }

        /// <summary>SQL Server's '+' between a text literal and another operand becomes SQLite's '||'.</summary>
        private static string ToSqlite(string sql)
        {
            var sb = new StringBuilder(sql.Length);
            bool inText = false;
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '\'')
                    inText = !inText;
                if (c == '+' && !inText && (Neighbour(sql, i, -1) == '\'' || Neighbour(sql, i, 1) == '\''))
                    sb.Append("||");
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        private static char Neighbour(string sql, int pos, int step)
        {
            for (int i = pos + step; i >= 0 && i < sql.Length; i += step)
                if (!char.IsWhiteSpace(sql[i]))
                    return sql[i];
            return ' ';
        }

        #endregion

        [SqliteFunction(Name = "CHARINDEX", Arguments = 2, FuncType = FunctionType.Scalar)]
        private class CharIndexFunction : SqliteFunction
        {
            /// <summary>The 1-based position of the first text in the second, 0 when it is not there.</summary>
            public override object Invoke(object[] args)
            {
                if (args[0] == null || args[0] is DBNull || args[1] == null || args[1] is DBNull)
                    return DBNull.Value;
                return args[1].ToString().IndexOf(args[0].ToString(), StringComparison.Ordinal) + 1;
            }
        }

        [SqliteFunction(Name = "GETDATE", Arguments = 0, FuncType = FunctionType.Scalar)]
        private class GetDateFunction : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            }
        }
    }

    public enum SQLServerAuthenticationMode
    {
        Windows,
        SQLServer
    }

    /// <summary>Where a store's data is: a server database or a database file.</summary>
    public class DatastoreSpecBase
    {
        public string ServerName { get; set; }
        public string DBName { get; set; }
        public int Port { get; set; }
        public SQLServerAuthenticationMode SQLServerAuthentication { get; set; }
        public string ServerUserId { get; set; }
        public string ServerPassword { get; set; }
        public string ProjectsDBPassword { get; set; }
        public string Filename { get; set; }
        public string ServiceSpecificFlags { get; set; }

        /// <summary>Copies every field into newDsSpec, or into a new spec when it is null.</summary>
        public virtual DatastoreSpecBase Duplicate(DatastoreSpecBase newDsSpec = null)
        {
            DatastoreSpecBase ds = newDsSpec ?? new DatastoreSpecBase();
            ds.ServerName = ServerName;
            ds.DBName = DBName;
            ds.Port = Port;
            ds.SQLServerAuthentication = SQLServerAuthentication;
            ds.ServerUserId = ServerUserId;
            ds.ServerPassword = ServerPassword;
            ds.ProjectsDBPassword = ProjectsDBPassword;
            ds.Filename = Filename;
            ds.ServiceSpecificFlags = ServiceSpecificFlags;
            return ds;
        }

        /// <summary>Moves the database file to the temp folder (dbToTemp) or back from it.</summary>
        public virtual bool MoveDB(bool dbToTemp)
        {
            string temp = Path.Combine(Path.GetTempPath(), Path.GetFileName(Filename));
            string from = dbToTemp ? Filename : temp;
            if (!File.Exists(from))
                return false;
            File.Move(from, dbToTemp ? temp : Filename);
            return true;
        }
    }
}
