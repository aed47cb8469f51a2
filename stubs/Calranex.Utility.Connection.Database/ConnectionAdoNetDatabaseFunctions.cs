// Stand-in for the Connection database functions: the real server can't be had, so these run the
// program's queries over ODBC against the stand-in PostgreSQL server (stubs/server). Before a query
// runs, RewriteSql turns the two forms PostgreSQL lacks into its own: database:table becomes
// database.table and SELECT FIRST n ... becomes SELECT ... LIMIT n.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Calranex.Utility.Connection.Database
{
    /// <summary>
    /// Outcome of a query: Successful, or the error text in ErrorDetails.
    /// </summary>
    public class DatabaseResult
    {
        public bool Successful;
        public string ErrorDetails = "";
    }

    /// <summary>
    /// A combo box entry: shows its display name and carries the object's ID.
    /// </summary>
    public class ComboBoxObjectItem
    {
        public ComboBoxObjectItem(string pDisplayName, string pObjectId)
        {
            DisplayName = pDisplayName;
            ObjectId = pObjectId;
        }

        public string DisplayName { get; private set; }
        public string ObjectId { get; private set; }

        public override string ToString()
        {
            return DisplayName;
        }
    }

    public class ConnectionAdoNetDatabaseFunctions
    {
        // stand-in action codes, as stored in vw_MenuEntry.Action and vw_Greeting.AfterGreeting_Action
        private static readonly string[] ActionNames =
        {
            "Ignore", "Hang up", "Goto", "Error", "Take message", "Skip greeting", "Restart greeting",
            "Transfer to alternate contact number", "Route from next call routing rule"
        };

        private readonly ConnectionServer _server;
        private readonly object _lock = new object();

        public ConnectionAdoNetDatabaseFunctions(ConnectionServer pServer)
        {
            _server = pServer;
        }

        /// <summary>
        /// database:table -> database.table (string literals are left alone), and
        /// SELECT FIRST n ... -> SELECT ... LIMIT n (the LIMIT goes last, after any ORDER BY).
        /// </summary>
        public static string RewriteSql(string pSql)
        {
            string pResult = Regex.Replace(pSql, @"'[^']*'|\b([A-Za-z_]\w*):([A-Za-z_]\w*)",
                m => m.Groups[1].Success ? m.Groups[1].Value + "." + m.Groups[2].Value : m.Value);
            Match pFirst = Regex.Match(pResult, @"^\s*SELECT\s+FIRST\s+(\d+)\s+", RegexOptions.IgnoreCase);
            if (pFirst.Success)
            {
                pResult = "SELECT " + pResult.Substring(pFirst.Length).TrimEnd(' ', ';', '\t', '\r', '\n') +
                          " LIMIT " + pFirst.Groups[1].Value;
            }
            return pResult;
        }

        public DatabaseResult FillDataSetBlocking(string pSql, out DataSet pDataSet, bool pDebugLog, params object[] pParams)
        {
            var pResult = new DatabaseResult();
            pDataSet = new DataSet();
            string pQuery = RewriteSql(pSql);
            if (pDebugLog)
            {
                Logger.Log("[debug] query: " + pQuery, true, true, false, true);
            }
            if (_server.CxnDbConnection == null)
            {
                pResult.ErrorDetails = "Not logged in to a Connection server";
                return pResult;
            }
            lock (_lock)
            {
                try
                {
                    using (var pCommand = new OdbcCommand(pQuery, _server.CxnDbConnection))
                    {
                        foreach (object pValue in pParams ?? new object[0])
                        {
                            pCommand.Parameters.AddWithValue("?", pValue ?? DBNull.Value);
                        }
                        using (var pAdapter = new OdbcDataAdapter(pCommand))
                        {
                            pAdapter.Fill(pDataSet);
                        }
                    }
                    pResult.Successful = true;
                }
                catch (Exception ex)
                {
                    pResult.ErrorDetails = ex.Message;
                }
            }
            return pResult;
        }

        public DatabaseResult FillDataTableBlocking(string pSql, out DataTable pDataTable, bool pDebugLog, params object[] pParams)
        {
            DataSet pDataSet;
            var pResult = FillDataSetBlocking(pSql, out pDataSet, pDebugLog, pParams);
            pDataTable = pDataSet.Tables.Count > 0 ? pDataSet.Tables[0] : new DataTable();
            return pResult;
        }

        /// <summary>
        /// The first column of the first row as text ("" for NULL), or pDefault when the query fails
        /// or returns no row.
        /// </summary>
        public string GetSingleValueFromQuery(string pSql, bool pDebugLog, string pDefault, params object[] pParams)
        {
            DataTable pTable;
            var pResult = FillDataTableBlocking(pSql, out pTable, pDebugLog, pParams);
            if (!pResult.Successful || pTable.Rows.Count == 0 || pTable.Columns.Count == 0)
            {
                return pDefault;
            }
            return pTable.Rows[0][0].ToString();
        }

        /// <summary>
        /// Runs a SELECT COUNT(*) query; -1 when it fails.
        /// </summary>
        public int GetCount(string pSql, params object[] pParams)
        {
            int pCount;
            return int.TryParse(GetSingleValueFromQuery(pSql, false, "-1", pParams), out pCount) ? pCount : -1;
        }

        /// <summary>
        /// Fills the combo with one ComboBoxObjectItem per row of the view, sorted by the display
        /// column; pLocalOnly keeps the primary location's objects, pFilterColumn (when given) must
        /// equal pFilterValue.
        /// </summary>
        public void FillComboBoxWithObjects(ComboBox pComboBox, string pViewName, string pDisplayColumn, string pIdColumn,
            bool pLocalOnly, string pFilterColumn, string pFilterValue, bool pSelectFirst)
        {
            pComboBox.Items.Clear();
            string pNames = pViewName + " " + pDisplayColumn + " " + pIdColumn + " " + pFilterColumn;
            if (!Regex.IsMatch(pNames, @"^[\w ]+$"))
            {
                return;
            }
            var pParams = new List<object>();
            string pSql = "SELECT " + pDisplayColumn + ", " + pIdColumn + " FROM " + pViewName + " WHERE 1=1";
            if (pLocalOnly)
            {
                pSql += " AND LocationObjectID=?";
                pParams.Add(_server.PrimaryLocationObjectId);
            }
            if (!string.IsNullOrEmpty(pFilterColumn))
            {
                pSql += " AND " + pFilterColumn + "=?";
                pParams.Add(pFilterValue);
            }
            DataTable pTable;
            FillDataTableBlocking(pSql + " ORDER BY " + pDisplayColumn, out pTable, false, pParams.ToArray());
            foreach (DataRow pRow in pTable.Rows)
            {
                pComboBox.Items.Add(new ComboBoxObjectItem(pRow[0].ToString(), pRow[1].ToString()));
            }
            if (pSelectFirst && pComboBox.Items.Count > 0)
            {
                pComboBox.SelectedIndex = 0;
            }
        }

        public static string GetIdFromCurrentComboBoxItem(ComboBox pComboBox)
        {
            var pItem = pComboBox == null ? null : pComboBox.SelectedItem as ComboBoxObjectItem;
            return pItem == null ? "" : pItem.ObjectId;
        }

        /// <summary>
        /// Looks for non-template users whose alias (any case) or primary extension matches; true only
        /// for exactly one match, whose ObjectID goes to pObjectId.
        /// </summary>
        public bool FindUserByAliasOrExtension(string pAlias, string pExtension, bool pLocalOnly, out int pMatchCount,
            out string pObjectId, out string pErrorMessage)
        {
            pMatchCount = 0;
            pObjectId = "";
            pErrorMessage = "";
            var pTests = new List<string>();
            var pParams = new List<object>();
            if (!string.IsNullOrEmpty(pAlias))
            {
                pTests.Add("fn_tolower(Alias)=?");
                pParams.Add(pAlias.Trim().ToLower());
            }
            if (!string.IsNullOrEmpty(pExtension))
            {
                pTests.Add("DTMFAccessID=?");
                pParams.Add(pExtension.Trim());
            }
            if (pTests.Count == 0)
            {
                pErrorMessage = "No alias or extension to search for";
                return false;
            }
            string pSql = "SELECT ObjectID FROM vw_GlobalUser WHERE IsTemplate=0 AND (" + string.Join(" OR ", pTests) + ")";
            if (pLocalOnly)
            {
                pSql += " AND LocationObjectID=?";
                pParams.Add(_server.PrimaryLocationObjectId);
            }
            DataTable pTable;
            var pResult = FillDataTableBlocking(pSql, out pTable, false, pParams.ToArray());
            if (!pResult.Successful)
            {
                pErrorMessage = "(error) searching for user: " + pResult.ErrorDetails;
                return false;
            }
            pMatchCount = pTable.Rows.Count;
            if (pMatchCount != 1)
            {
                pErrorMessage = (pMatchCount == 0 ? "No user" : "More than one user") + " found with alias=" + pAlias +
                                " or extension=" + pExtension;
                return false;
            }
            pObjectId = pTable.Rows[0][0].ToString();
            return true;
        }

        /// <summary>
        /// An extension is digits only, at least pMinLength of them.
        /// </summary>
        public static bool IsValidExtension(string pExtension, int pMinLength)
        {
            return pExtension != null && pExtension.Length >= pMinLength && Regex.IsMatch(pExtension, "^[0-9]+$");
        }

        /// <summary>
        /// The mail store database names (UnityMbxDb1, ...).
        /// </summary>
        public List<string> GetMailstoresList()
        {
            var pList = new List<string>();
            DataTable pTable;
            FillDataTableBlocking("SELECT DISTINCT MailDatabase FROM vw_MailboxStoreMap ORDER BY MailDatabase", out pTable, false);
            foreach (DataRow pRow in pTable.Rows)
            {
                pList.Add(pRow[0].ToString());
            }
            return pList;
        }

        /// <summary>
        /// For long exports: queries wait up to 10 seconds for a lock instead of failing at once.
        /// </summary>
        public void SetLockMode()
        {
            DataSet pIgnored;
            FillDataSetBlocking("SET lock_timeout = '10s'", out pIgnored, false);
        }

        /// <summary>
        /// The action code in words; a "Goto" also names its conversation and, when there is one, the
        /// target call handler.
        /// </summary>
        public string GetActionDescription(string pTargetConversation, int pAction, string pTargetHandlerObjectId,
            string pMenuEntryObjectId)
        {
            if (pAction < 0 || pAction >= ActionNames.Length)
            {
                return "Unknown action (" + pAction + ")";
            }
            if (pAction != 2)
            {
                return ActionNames[pAction];
            }
            string pText = ("Goto " + pTargetConversation).Trim();
            if (string.IsNullOrEmpty(pTargetHandlerObjectId))
            {
                return pText;
            }
            string pName = GetSingleValueFromQuery("SELECT DisplayName FROM vw_CallHandler WHERE ObjectID=?", false, "",
                pTargetHandlerObjectId);
            return pText + ": " + (pName.Length > 0 ? pName : "(unknown handler " + pTargetHandlerObjectId + ")");
        }

        public bool IsStreamFileMarkedDeleted(string pStreamFileName)
        {
            return GetSingleValueFromQuery("SELECT Deleted FROM tbl_StreamFile WHERE StreamFileName=?", false, "0",
                pStreamFileName) == "1";
        }
    }
}
