// Stand-in for SQL Server Compact 4.0 (System.Data.SqlServerCe): the connection, command and reader the
// import of an older library calls, handing the work to SQLite (System.Data.SQLite), so the library file
// read here is a SQLite file.
using System;
using System.Collections;
using System.Data.Common;
using System.Data.SQLite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// Opens the data source as a SQLite database, unlike SQL Server Compact, which opens only its
    /// own database file format.
    /// </summary>
    public class SqlCeConnection
    {
        internal SQLiteConnection Connection { get; } = new SQLiteConnection();

        /// <summary>
        /// Keeps only the data source ("Data Source" or "DataSource"): the other SQL CE keys mean nothing to SQLite.
        /// </summary>
        public string ConnectionString
        {
            // Unlike SqlCeConnection, this property has no getter. A Password key is dropped here,
            // while SQL Server Compact uses it to open an encrypted file.
            set
            {
                var builder = new DbConnectionStringBuilder { ConnectionString = value };
                if (!builder.TryGetValue("Data Source", out object source))
                {
                    builder.TryGetValue("DataSource", out source);
                }
                Connection.ConnectionString = new SQLiteConnectionStringBuilder { DataSource = source as string }.ConnectionString;
            }
        }

        public void Open() => Connection.Open();

        public void Close() => Connection.Close();
    }

    public class SqlCeCommand : IDisposable
    {
        private readonly SQLiteCommand command;

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            command = new SQLiteCommand(commandText, connection.Connection);
        }

        /// <summary>
        /// Gives SQLite's parameter collection, so added parameters are SQLiteParameter objects
        /// rather than SqlCeParameter as in SQL Server Compact.
        /// </summary>
        public SQLiteParameterCollection Parameters => command.Parameters;

        public SqlCeDataReader ExecuteReader() => new SqlCeDataReader(command.ExecuteReader());

        public SqlCeDataReader ExecuteReader(CommandBehavior behavior) => new SqlCeDataReader(command.ExecuteReader(behavior));

        public void Dispose() => command.Dispose();
    }

    public class SqlCeDataReader : DbDataReader
    {
        private readonly SQLiteDataReader reader;

        internal SqlCeDataReader(SQLiteDataReader reader)
        {
            this.reader = reader;
        }

        public override int Depth => reader.Depth;
        public override int FieldCount => reader.FieldCount;
        public override bool HasRows => reader.HasRows;
        public override bool IsClosed => reader.IsClosed;
        public override int RecordsAffected => reader.RecordsAffected;
        public override object this[int ordinal] => reader[ordinal];
        public override object this[string name] => reader[name];
        public override void Close() => reader.Close();
        public override bool GetBoolean(int ordinal) => reader.GetBoolean(ordinal);
        public override byte GetByte(int ordinal) => reader.GetByte(ordinal);
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => reader.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        public override char GetChar(int ordinal) => reader.GetChar(ordinal);
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => reader.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        public override string GetDataTypeName(int ordinal) => reader.GetDataTypeName(ordinal);
        public override DateTime GetDateTime(int ordinal) => reader.GetDateTime(ordinal);
        public override decimal GetDecimal(int ordinal) => reader.GetDecimal(ordinal);
        public override double GetDouble(int ordinal) => reader.GetDouble(ordinal);
        public override IEnumerator GetEnumerator() => reader.GetEnumerator();
        public override Type GetFieldType(int ordinal) => reader.GetFieldType(ordinal);
        public override float GetFloat(int ordinal) => reader.GetFloat(ordinal);
        public override Guid GetGuid(int ordinal) => reader.GetGuid(ordinal);
        public override short GetInt16(int ordinal) => reader.GetInt16(ordinal);
        public override int GetInt32(int ordinal) => reader.GetInt32(ordinal);
        public override long GetInt64(int ordinal) => reader.GetInt64(ordinal);
        public override string GetName(int ordinal) => reader.GetName(ordinal);
        public override int GetOrdinal(string name) => reader.GetOrdinal(name);
        public override string GetString(int ordinal) => reader.GetString(ordinal);
        public override object GetValue(int ordinal) => reader.GetValue(ordinal);
        public override int GetValues(object[] values) => reader.GetValues(values);
        public override bool IsDBNull(int ordinal) => reader.IsDBNull(ordinal);
        public override bool NextResult() => reader.NextResult();
        public override bool Read() => reader.Read();
    }
}
