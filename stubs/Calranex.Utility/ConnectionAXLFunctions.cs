// Stand-in for the AXL functions (the phone system's SQL service): that host can't be had, so the
// same SQL runs over ODBC on the stand-in EndUserAppServerMap table of the stand-in server
// (stubs/server) at the given address.
using System;
using System.Data.Odbc;

namespace Calranex.Utility
{
    public class ConnectionAXLFunctions
    {
        private readonly string _connectionString;

        /// <summary>
        /// pNewerSchema (server 9.0 or later) picks the AXL schema on a real host; the stand-in has one.
        /// </summary>
        public ConnectionAXLFunctions(string pServerIpAddress, string pLoginName, string pPassword, bool pNewerSchema)
        {
            _connectionString = ConnectionServer.GetConnectionString(pServerIpAddress, pLoginName, pPassword);
            LastError = "";
        }

        public string LastError { get; private set; }

        /// <summary>
        /// True when a login works and the user map can be read.
        /// </summary>
        public bool CanConnectViaAXL()
        {
            return FetchSingleValue("SELECT COUNT(*) FROM EndUserAppServerMap", true).Length > 0;
        }

        /// <summary>
        /// The first column of the first row as text; "" when there is no row or the query fails
        /// (the reason is in LastError, and in the log when pLogErrors is set).
        /// </summary>
        public string FetchSingleValue(string pSql, bool pLogErrors)
        {
            LastError = "";
            try
            {
                using (var pConnection = new OdbcConnection(_connectionString))
                {
                    pConnection.Open();
                    using (var pCommand = new OdbcCommand(pSql, pConnection))
                    {
                        object pValue = pCommand.ExecuteScalar();
                        return pValue == null ? "" : pValue.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                if (pLogErrors)
                {
                    Logger.Log("(error) AXL query failed: " + pSql + "\nError=" + ex.Message, true, true);
                }
                return "";
            }
        }
    }
}
