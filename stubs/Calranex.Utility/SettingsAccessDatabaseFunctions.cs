// Stand-in for the maker's utility library (Calranex.Utility), which can't be had: the program's
// own settings file, settings.mdb beside the exe (a SQLite file read through the OleDb stand-in).
using System;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Calranex.Utility
{
    public static class SettingsAccessDatabaseFunctions
    {
        /// <summary>The open connection to settings.mdb; null until OpenDatabase succeeds.</summary>
        public static OleDbConnection OleDbConnection { get; private set; }

        public static bool OpenDatabase()
        {
            if (OleDbConnection != null && OleDbConnection.State == ConnectionState.Open)
            {
                return true;
            }
            var pPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.mdb");
            if (!File.Exists(pPath))
            {
                Logger.Log("(error) Could not find the settings.mdb file in the install folder for this application", true, true, false, false, true);
                return false;
            }
            var pConnection = new OleDbConnection(@"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + pPath);
            try
            {
                pConnection.Open();
            }
            catch (OleDbException ex)
            {
                Logger.Log("(error) opening settings.mdb: " + ex.Message, true, true, false, false, true);
                return false;
            }
            OleDbConnection = pConnection;
            return true;
        }

        /// <summary>Keeps the login for the server, its password encrypted, for later silent runs.</summary>
        public static bool SaveServerLogin(string pServerName, string pLoginName, string pPassword)
        {
            if (!OpenDatabase())
            {
                return false;
            }
            using (var pCommand = new OleDbCommand("DELETE FROM ServerLogins WHERE ServerName=?", OleDbConnection))
            {
                try
                {
                    pCommand.Parameters.AddWithValue("ServerName", pServerName);
                    pCommand.ExecuteNonQuery();
                    pCommand.CommandText = "INSERT INTO ServerLogins (ServerName, LoginName, LoginPassword) VALUES (?,?,?)";
                    pCommand.Parameters.AddWithValue("LoginName", pLoginName);
                    pCommand.Parameters.AddWithValue("LoginPassword", Encrypt(pPassword));
                    return pCommand.ExecuteNonQuery() == 1;
                }
                catch (OleDbException ex)
                {
                    Logger.Log("(error) saving the login for " + pServerName + " in settings.mdb: " + ex.Message, true, true);
                    return false;
                }
            }
        }

        /// <summary>False when no login is saved for the server or it can't be read.</summary>
        public static bool GetServerLogin(string pServerName, out string pLoginName, out string pPassword)
        {
            pLoginName = "";
            pPassword = "";
            if (!OpenDatabase())
            {
                return false;
            }
            using (var pCommand = new OleDbCommand("SELECT LoginName, LoginPassword FROM ServerLogins WHERE ServerName=?", OleDbConnection))
            {
                pCommand.Parameters.AddWithValue("ServerName", pServerName);
                using (var pReader = pCommand.ExecuteReader())
                {
                    if (!pReader.Read())
                    {
                        return false;
                    }
                    pLoginName = pReader["LoginName"].ToString();
                    pPassword = Decrypt(pReader["LoginPassword"].ToString());
                    return true;
                }
            }
        }

        /// <summary>Encrypts for the current user of this machine (no key is kept in the program).</summary>
        public static string Encrypt(string pText)
        {
            if (string.IsNullOrEmpty(pText))
            {
                return "";
            }
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(pText), null, DataProtectionScope.CurrentUser));
        }

        /// <summary>Reverses Encrypt; a value that can't be decrypted gives an empty string.</summary>
        public static string Decrypt(string pText)
        {
            if (string.IsNullOrEmpty(pText))
            {
                return "";
            }
            try
            {
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(pText), null, DataProtectionScope.CurrentUser));
            }
            catch (Exception ex) when (ex is CryptographicException || ex is FormatException)
            {
                Logger.Log("(warning) a stored password could not be decrypted: " + ex.Message, true, true);
                return "";
            }
        }
    }
}
