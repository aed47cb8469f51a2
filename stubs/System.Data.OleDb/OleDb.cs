// Stand-in for System.Data.OleDb with the Jet (Access) provider, which Mono lacks (its OleDb throws
// NotImplementedException): the .mdb files here are SQLite files, reached through Mono.Data.Sqlite.
// It keeps the Jet behaviour its callers rely on: parameters bind by position (a placeholder name
// that repeats takes the same value), integers come back as Int32, Yes/No columns as Boolean, and
// column names match whatever their case.
using System.Collections.Generic;
using System.Data.Common;
using System.Runtime.InteropServices;
using System.Text;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    /// <summary>
    /// Unlike the real OleDbException, which is sealed, has no public constructor, carries an
    /// Errors collection and derives from DbException, this one is built straight from a message
    /// and an inner exception and derives from ExternalException, so a catch of DbException does
    /// not catch it.
    /// </summary>
    public class OleDbException : ExternalException
    {
        public OleDbException(string pMessage, Exception pInner) : base(pMessage, pInner)
        {
        }
    }

    public class OleDbConnection : IDisposable
    {
        private SqliteConnection _connection;

        public OleDbConnection()
        {
        }

        public OleDbConnection(string pConnectionString)
        {
            ConnectionString = pConnectionString;
        }

        public string ConnectionString { get; set; }

        public ConnectionState State => _connection == null ? ConnectionState.Closed : ConnectionState.Open;

        internal SqliteConnection SqliteConnection => _connection;

        /// <summary>Opens the file named by "Data Source="; a missing file fails as in Jet.</summary>
        public void Open()
        {
            if (_connection != null)
            {
                throw new InvalidOperationException("The connection is already open.");
            }
            // Only "Data Source" is read here: the Provider keyword is ignored, where the real
            // class requires it and loads that provider, failing when it is missing or not
            // installed.
            var pBuilder = new DbConnectionStringBuilder { ConnectionString = ConnectionString ?? "" };
            if (!pBuilder.TryGetValue("Data Source", out var pSource))
            {
                throw new InvalidOperationException("The ConnectionString property has not been initialized.");
            }
            var pPath = pSource.ToString().Replace('\\', '/');
            try
            {
                var pConnection = new SqliteConnection("Data Source=" + pPath + ";Version=3;FailIfMissing=True");
                pConnection.Open();
                _connection = pConnection;
            }
            catch (SqliteException ex)
            {
                throw new OleDbException("Could not find or open file '" + pPath + "'.", ex);
            }
        }

        public void Close()
        {
            _connection?.Dispose();
            _connection = null;
        }

        public void Dispose()
        {
            Close();
        }
    }

    public class OleDbParameter
    {
        public string ParameterName { get; set; }
        public object Value { get; set; }
    }

    public class OleDbParameterCollection : List<OleDbParameter>
    {
        public OleDbParameter AddWithValue(string pName, object pValue)
        {
            var pParameter = new OleDbParameter { ParameterName = pName, Value = pValue };
            Add(pParameter);
            return pParameter;
        }
    }

    public class OleDbCommand : IDisposable
    {
        public OleDbCommand()
        {
        }

        public OleDbCommand(string pCommandText, OleDbConnection pConnection)
        {
            CommandText = pCommandText;
            Connection = pConnection;
        }

        public OleDbConnection Connection { get; set; }
        public string CommandText { get; set; }
        /// <summary>
        /// CommandType is never read in this stub, so the text always runs as SQL, whereas the real
        /// class treats StoredProcedure and TableDirect text as a procedure or table name.
        /// </summary>
        public CommandType CommandType { get; set; } = CommandType.Text;
        public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

        public int ExecuteNonQuery()
        {
            using (var pCommand = CreateSqliteCommand())
            {
                return Run(pCommand.ExecuteNonQuery);
            }
        }

        public OleDbDataReader ExecuteReader()
        {
            var pCommand = CreateSqliteCommand();
            return new OleDbDataReader(Run(pCommand.ExecuteReader), pCommand);
        }

        public object ExecuteScalar()
        {
            using (var pReader = ExecuteReader())
            {
                return pReader.Read() ? pReader[0] : null;
            }
        }

        /// <summary>
        /// Empty here because each execute builds and disposes its own SQLite command, or hands it
        /// to the reader; the real class releases its provider command at this point.
        /// </summary>
        public void Dispose()
        {
        }

        private static T Run<T>(Func<T> pAction)
        {
            try
            {
                return pAction();
            }
            catch (SqliteException ex)
            {
                throw new OleDbException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Binds by position as Jet does: each "?" takes the next value, and each named placeholder
        /// takes the next value the first time its name appears and the same value after that.
        /// </summary>
        private SqliteCommand CreateSqliteCommand()
        {
            if (Connection == null || Connection.State != ConnectionState.Open)
            {
                throw new InvalidOperationException("ExecuteReader requires an open and available Connection.");
            }
            var pSql = new StringBuilder();
            var pNames = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            var pNext = 0;
            var pText = CommandText ?? "";
            for (var i = 0; i < pText.Length; i++)
            {
                var c = pText[i];
                if (c == '\'')
                {
                    var pEnd = pText.IndexOf('\'', i + 1);
                    pEnd = pEnd < 0 ? pText.Length - 1 : pEnd;
                    pSql.Append(pText, i, pEnd - i + 1);
                    i = pEnd;
                }
                else if (c == '?')
                {
                    pSql.Append("@p" + pNext++);
                }
                else if (c == '@')
                {
                    var pStart = i + 1;
                    while (i + 1 < pText.Length && (char.IsLetterOrDigit(pText[i + 1]) || pText[i + 1] == '_'))
                    {
                        i++;
                    }
                    var pName = pText.Substring(pStart, i - pStart + 1);
                    if (!pNames.TryGetValue(pName, out var pIndex))
                    {
                        pIndex = pNext++;
                        pNames[pName] = pIndex;
                    }
                    pSql.Append("@p" + pIndex);
                }
                else
                {
                    pSql.Append(c);
                }
            }
            if (pNext > Parameters.Count)
            {
                throw new OleDbException("No value given for one or more required parameters.", null);
            }
            var pCommand = new SqliteCommand(pSql.ToString(), Connection.SqliteConnection);
            for (var i = 0; i < pNext; i++)
            {
                pCommand.Parameters.AddWithValue("@p" + i, Parameters[i].Value ?? DBNull.Value);
            }
            return pCommand;
        }
    }

    public class OleDbDataReader : IDisposable
    {
        private readonly SqliteDataReader _reader;
        private readonly SqliteCommand _command;

        internal OleDbDataReader(SqliteDataReader pReader, SqliteCommand pCommand)
        {
            _reader = pReader;
            _command = pCommand;
        }

        public int FieldCount => _reader.FieldCount;

        public object this[int pIndex] => GetValue(pIndex);

        public object this[string pName]
        {
            get
            {
                for (var i = 0; i < _reader.FieldCount; i++)
                {
                    if (string.Equals(_reader.GetName(i), pName, StringComparison.OrdinalIgnoreCase))
                    {
                        return GetValue(i);
                    }
                }
                throw new IndexOutOfRangeException(pName);
            }
        }

        public bool Read()
        {
            return _reader.Read();
        }

        /// <summary>Yes/No columns as Boolean and whole numbers that fit as Int32, as Jet gives them.</summary>
        public object GetValue(int pIndex)
        {
            var pValue = _reader.GetValue(pIndex);
            if (pValue is DBNull)
            {
                return pValue;
            }
            var pDeclared = (_reader.GetDataTypeName(pIndex) ?? "").ToUpperInvariant();
            if (pDeclared == "YESNO" || pDeclared == "BOOLEAN" || pDeclared == "BIT")
            {
                return Convert.ToBoolean(pValue);
            }
            if (pValue is long pLong && pLong >= int.MinValue && pLong <= int.MaxValue)
            {
                return (int)pLong;
            }
            return pValue;
        }

        public void Close()
        {
            _reader.Dispose();
            _command.Dispose();
        }

        public void Dispose()
        {
            Close();
        }
    }
}
