// Stand-in for the Connection server login class: the real server can't be had, so this logs in
// over ODBC to the stand-in PostgreSQL server (stubs/server) and reads its version and primary
// location from the stand-in tables.
using System;
using System.Data.Odbc;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Calranex.Utility.Connection.Database;

namespace Calranex.Utility
{
    public class ConnectionServer
    {
        public const int DatabasePort = 20532;

        private int _versionBuild;
        private int _versionEs;

        public ConnectionServer()
        {
            DatabaseFunctions = new ConnectionAdoNetDatabaseFunctions(this);
            DatabaseServerName = "";
            DatabaseServerIpAddress = "";
            DatabaseLoginName = "";
            DatabaseLoginPassword = "";
            PrimaryLocationObjectId = "";
            UnityVersionString = "";
        }

        public string DatabaseServerName { get; private set; }
        public string DatabaseServerIpAddress { get; private set; }
        public string DatabaseLoginName { get; private set; }
        public string DatabaseLoginPassword { get; private set; }
        public OdbcConnection CxnDbConnection { get; private set; }
        public ConnectionAdoNetDatabaseFunctions DatabaseFunctions { get; private set; }
        public string PrimaryLocationObjectId { get; private set; }
        public string UnityVersionString { get; private set; }
        public int UnityVersionMajor { get; private set; }
        public int UnityVersionMinor { get; private set; }
        public int UnityVersionRev { get; private set; }
        public bool UnityVersionIsCoRes { get; private set; }

        /// <summary>
        /// The ODBC connection string for the stand-in database on the given host.
        /// </summary>
        public static string GetConnectionString(string pServerName, string pLoginName, string pPassword)
        {
            return "Driver={PostgreSQL Unicode};Server=" + pServerName + ";Port=" + DatabasePort +
                   ";Database=unitydirdb;Uid=" + pLoginName + ";Pwd=" + pPassword;
        }

        /// <summary>
        /// True when the server's version is the given one or later (major, minor, rev, build, ES).
        /// </summary>
        public bool IsConnectionVersionAtLeast(int pMajor, int pMinor, int pRev, int pBuild, int pEs)
        {
            int[] pHave = { UnityVersionMajor, UnityVersionMinor, UnityVersionRev, _versionBuild, _versionEs };
            int[] pWant = { pMajor, pMinor, pRev, pBuild, pEs };
            for (int i = 0; i < pHave.Length; i++)
            {
                if (pHave[i] != pWant[i])
                {
                    return pHave[i] > pWant[i];
                }
            }
            return true;
        }

        /// <summary>
        /// Opens the ODBC connection to the named server, then reads the version and the primary
        /// location. On failure the connection is closed and pErrorMessage says why.
        /// </summary>
        public bool LoginDatabase(string pServerName, string pLoginName, string pPassword, out string pErrorMessage)
        {
            pErrorMessage = "";
            if (string.IsNullOrEmpty(pServerName) || string.IsNullOrEmpty(pLoginName))
            {
                pErrorMessage = "Server name and login name are required.";
                return false;
            }
            if (CxnDbConnection != null)
            {
                CxnDbConnection.Dispose();
                CxnDbConnection = null;
            }

            var pConnection = new OdbcConnection(GetConnectionString(pServerName, pLoginName, pPassword));
            try
            {
                pConnection.Open();
            }
            catch (Exception ex)
            {
                pConnection.Dispose();
                if (ex.Message.Contains("password authentication failed") || ex.Message.Contains("no password supplied"))
                {
                    pErrorMessage = "Login failed: wrong login name or password for " + pServerName + ".";
                }
                else
                {
                    pErrorMessage = "Unable to reach the database on " + pServerName + " (port " + DatabasePort + "): " + ex.Message;
                }
                return false;
            }

            CxnDbConnection = pConnection;
            DatabaseServerName = pServerName;
            DatabaseLoginName = pLoginName;
            DatabaseLoginPassword = pPassword;

            UnityVersionString = DatabaseFunctions.GetSingleValueFromQuery("SELECT VersionString FROM vw_ServerVersion", false, "");
            PrimaryLocationObjectId = DatabaseFunctions.GetSingleValueFromQuery("SELECT ObjectID FROM vw_Location WHERE IsPrimary=1", false, "");
            if (UnityVersionString.Length == 0 || PrimaryLocationObjectId.Length == 0)
            {
                pErrorMessage = "Connected to " + pServerName + " but could not read the server version or primary location.";
                CxnDbConnection.Dispose();
                CxnDbConnection = null;
                return false;
            }
            UnityVersionIsCoRes = DatabaseFunctions.GetSingleValueFromQuery("SELECT IsCoRes FROM vw_ServerVersion", false, "0") == "1";

            // "12.5.1.11900-47" -> major 12, minor 5, rev 1, build 11900, ES 47
            string[] pParts = UnityVersionString.Split('.', '-');
            int[] pNumbers = new int[5];
            for (int i = 0; i < pParts.Length && i < pNumbers.Length; i++)
            {
                int.TryParse(pParts[i], out pNumbers[i]);
            }
            UnityVersionMajor = pNumbers[0];
            UnityVersionMinor = pNumbers[1];
            UnityVersionRev = pNumbers[2];
            _versionBuild = pNumbers[3];
            _versionEs = pNumbers[4];

            DatabaseServerIpAddress = ResolveIpAddress(pServerName);
            return true;
        }

        private static string ResolveIpAddress(string pServerName)
        {
            try
            {
                var pAddresses = Dns.GetHostAddresses(pServerName);
                var pIpv4 = pAddresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
                return (pIpv4 ?? pAddresses.First()).ToString();
            }
            catch (Exception)
            {
                return pServerName;
            }
        }
    }
}
