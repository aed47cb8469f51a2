/*
 * Stores per-server output selections and one global set of email notification settings in an
 * Access database, and holds application-wide state with exit, help and logging helpers.
 * ExtendedSettingsAccessDatabaseFunctions works through one shared OLE DB connection.
 * AttachToDatabase must store that connection before anything else. Every other database method
 * first checks that the connection is still open; if not, it logs an error and returns a failure
 * value. Selections are keyed by server name: users are saved as one row per ObjectID, and
 * settings as one comma-separated row. Each save method deletes the old rows and then inserts new
 * ones. GlobalItems holds the current and paired Connection servers, and its FinalExit stops
 * logging and closes the server's database connection before ending the process.
 */
using System;
using System.Data;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using Calranex.Utility;

namespace Calranex.Unity.Connection.UserDataDump
{
    /// <summary>
    /// Reads and writes the selection and email notification tables through a single stored
    /// connection. Nothing in this class opens or closes that connection, so the caller owns its
    /// lifetime.
    /// </summary>
    public static class ExtendedSettingsAccessDatabaseFunctions
    {
        /// <summary>
        /// Keeps a caller's already-open connection for all later calls. Once one is stored, any
        /// later call returns true at once without looking at its argument. The first attached
        /// connection therefore stays in use even if a different one is passed later, and the other
        /// methods catch a closed connection by checking State themselves.
        /// </summary>
        public static Boolean AttachToDatabase(System.Data.OleDb.OleDbConnection pAccessOleConnection)
        {
            if (_accessOleConnection != null)
                return true;

            if (pAccessOleConnection == null)
            {
                Logger.Log("(error) null OleDBConnection object passed to ExtendedSettingsAccessDatabaseFunctions", true, true, false, false, true, false, false);
                return false;
            }

            // Only an open connection is accepted. For example, a connection that was created but
            // never opened is rejected here, and the field stays null.
            if (pAccessOleConnection.State != ConnectionState.Open)
            {
                Logger.Log("(error) closed OleDBConnection object passed to ExtendedSettingsAccessDatabaseFunctions", true, true, false, false, true, false, false);
                return false;
            }

            _accessOleConnection = pAccessOleConnection;
            return true;
        }

        //More settings for extended dataset, users selected for output
        public static Boolean SaveUsersSelectedForOutput(String pServerName, DataGridView pUserGrid)
        {
            // This is the same guard every database method here starts with: nothing runs unless
            // AttachToDatabase stored a connection and it is still open.
            if (_accessOleConnection == null || _accessOleConnection.State != ConnectionState.Open)
            {
                Logger.Log("(error) in SaveUsersSelectedForOutput on ExtendedSettingsAccessDatabaseFunctions: database connection not open.", true, true, false, false, true, false, false);
                return false;
            }

            if (String.IsNullOrEmpty(pServerName) || pUserGrid == null)
            {
                Logger.Log("(error) invalid params passed to SaveUserSelectedForOutput on ExtendedSettingsAccessDatabaseFunctions", true, true, false, false, true, false, false);
                return false;
            }

            //ITEM 1:  Save selected setting Ids.
            System.Data.OleDb.OleDbCommand pCommand = new System.Data.OleDb.OleDbCommand();

            try
            {
                //Do not wipe the entire table.  Make sure to include servername in the query
                pCommand.Connection = _accessOleConnection;
                pCommand.CommandType = CommandType.Text;
                // OLE DB binds parameters by position, not by name, so this value fills the single
                // placeholder in the DELETE below whatever it is called.
                pCommand.Parameters.AddWithValue("@ServerName", pServerName);

                //ITEM 1: Delete selected setting Ids.
                pCommand.CommandText = "DELETE FROM SelectedUsers WHERE ServerName=@ServerName";

                // A failed delete is only logged and the inserts still run, so old rows for this
                // server can remain beside the new ones.
                try
                {
                    pCommand.ExecuteNonQuery();
                }
                catch (InvalidOperationException pEx)
                {
                    Logger.Log("(error) deleting server settings from settings.mdb database in SaveUsersSelectedForOutput on ExtendedSettingsAccessDatabaseFunctions: " + pEx.Message, true, true, false, false, true, false, false);
                }


                //ITEM 2: Save selected setting Ids
                pCommand.CommandText = "INSERT INTO SelectedUsers (ServerName,UserObjectID) VALUES (?,?)";
                foreach (DataGridViewRow pRow in pUserGrid.Rows)
                {
                    // The cell value is compared with a boxed true, so only cells holding the
                    // Boolean true count; false or any other value skips the row.
                    if (pRow.Cells["selected"].Value.Equals(true))
                    {
                        String pObjectId = pRow.Cells["ObjectID"].Value.ToString();

                        // The collection still holds the delete's ServerName and the previous
                        // row's values, so it is cleared and refilled for each row. The two values
                        // must be added in the INSERT's column order because binding is
                        // positional.
                        pCommand.Parameters.Clear();
                        pCommand.Parameters.AddWithValue("ServerName", pServerName);
                        pCommand.Parameters.AddWithValue("UserObjectID", pObjectId);

                        try
                        {
                            pCommand.ExecuteNonQuery();
                        }
                        catch (InvalidOperationException pEx)
                        {
                            // An insert failure returns false at once. Rows inserted before it
                            // stay in the table, and the earlier delete is not undone.
                            Logger.Log("(error) adding user to settings.MDB in SaveUsersSelectedForOutput on ExtendedSettingsAccessDatabaseFunctions:" + pEx.Message, true, true, false, false, true, false, false);
                            return false;
                        }
                    }
                }


            }
            finally
            {
                // The command is disposed on every way out of the try: the early return false, and
                // exceptions of types other than InvalidOperationException, which are not caught
                // here and pass on to the caller.
                if (pCommand != null)
                    pCommand.Dispose();
            }

            return true;
        }

        /// <summary>
        /// Reads this server's saved user ObjectIDs and passes each one to the shared
        /// Page2_SelectUsers.Default page. The grid argument is only checked for null.
        /// </summary>
        public static Boolean LoadUsersSelectedForOutput(String pServerName, DataGridView pUserGrid)
        {
            if (_accessOleConnection == null || _accessOleConnection.State != ConnectionState.Open)
            {
                Logger.Log("(error) in LoadUsersSelectedForOutput on ExtendedSettingsAccessDatabaseFunctions: database connection not open.", true, true, false, false, true, false, false);
                return false;
            }

            if (String.IsNullOrEmpty(pServerName) || pUserGrid == null)
            {
                Logger.Log("(error) invalid params passed to LoadUsersSelectedForOutput on ExtendedSettingsAccessDatabaseFunctions", true, true, false, false, true, false, false);
                return false;
            }

            System.Data.OleDb.OleDbCommand pCommand = new System.Data.OleDb.OleDbCommand();

            try
            {
                pCommand.Connection = _accessOleConnection;
                pCommand.CommandType = CommandType.Text;
                pCommand.Parameters.AddWithValue("@ServerName", pServerName);

                pCommand.CommandText = "SELECT UserObjectID FROM SelectedUsers WHERE ServerName=@ServerName";

                System.Data.OleDb.OleDbDataReader pDataReader;
                try
                {
                    pDataReader = pCommand.ExecuteReader();
                }
                catch (InvalidOperationException pEx)
                {
                    Logger.Log("(error) fetching settings for server in LoadUsersSelectedForOutput on ExtendedSettingsAccessDatabaseFunctions:" + pEx.Message, true, true, false, false, true, false, false);
                    return false;
                }

                // Column 0 of each row is the ObjectID. An empty result adds no users, but the
                // refresh and select-all below still run.
                while (pDataReader != null && pDataReader.Read())
                {
                    Page2_SelectUsers.Default.AddSubscriberByObjectId(pDataReader[0].ToString());
                }

                Page2_SelectUsers.Default.RefreshSubscriberGridData();   //set checkbox to selected after the gird is loaded
                // Ticks every user now on the page, not only those loaded here, so users the page
                // already held also end up selected.
                Page2_SelectUsers.Default.SetCheckBoxForAllUsers(true);

                // The reader is disposed before returning so it no longer holds the shared
                // connection.
                if (pDataReader != null)
                    pDataReader.Dispose();


            }
            finally
            {
                if (pCommand != null)
                    pCommand.Dispose();
            }

            return true;
        }

        /// <summary>
        /// Stores all checked list entries as one comma-separated row for the server, replacing any
        /// earlier row for that server.
        /// </summary>
        public static Boolean SaveItemsSelectedForOutput(String pServerName, CheckedListBox pCheckedListBox)
        {
            if (_accessOleConnection == null || _accessOleConnection.State != ConnectionState.Open)
            {
                Logger.Log("(error) in SaveItemsSelectedForOutput on ExtendedSettingsAccessDatabaseFunctions: database connection not open.", true, true, false, false, true, false, false);
                return false;
            }

            if (String.IsNullOrEmpty(pServerName) || pCheckedListBox == null)
            {
                Logger.Log("(error) invalid params passed to SaveItemsSelectedForOutput on ExtendedSettingsAccessDatabaseFunctions", true, true, false, false, true, false, false);
                return false;
            }

            ItemsSettingsAccessDatabaseFunctions.ConnectionItemObject pItem;
            int i;
            String pItemIds = "";
            //ITEM 1:  Save selected setting Ids.
            for (i = 0; i < pCheckedListBox.CheckedItems.Count; i++)
            {
                // Each checked entry is cast to ConnectionItemObject, so the list box must be
                // filled with that type or the cast throws.
                pItem = (ItemsSettingsAccessDatabaseFunctions.ConnectionItemObject)pCheckedListBox.CheckedItems[i];
                pItemIds = pItemIds + pItem.Id.ToString() + ",";
            }

            // Example: checked Ids 3, 7 and 12 build "3,7,12,", and the trailing comma is cut to
            // give "3,7,12". With nothing checked, the string stays empty and is still saved as
            // the row's value.
            if (pItemIds.Length > 0)
                pItemIds = pItemIds.Substring(0, pItemIds.Length - 1);

            System.Data.OleDb.OleDbCommand pCommand = new System.Data.OleDb.OleDbCommand();

            try
            {
                //Do not wipe the entire table.  Make sure to include servername in the query
                pCommand.Connection = _accessOleConnection;
                pCommand.CommandType = CommandType.Text;
                pCommand.Parameters.AddWithValue("@ServerName", pServerName);

                //Clear previous results, ITEM 1
                pCommand.CommandText = "DELETE FROM SelectedSettings WHERE ServerName=@ServerName";

                try
                {
                    pCommand.ExecuteNonQuery();
                }
                catch (InvalidOperationException pEx)
                {
                    Logger.Log("(error) deleting server settings from settings.mdb database in SaveItemsSelectedForOutput on ExtendedSettingsAccessDatabaseFunctions: " + pEx.Message, true, true, false, false, true, false, false);
                }


                //ITEM 2: Save selected setting Ids
                int pExecuted = 0;

                // Without this Clear, the list would hold the delete's ServerName first.
                // Positional binding would then put the server name into both placeholders.
                pCommand.Parameters.Clear();
                pCommand.CommandText = "INSERT INTO SelectedSettings (ServerName,SelectedSettingIDs) VALUES (?,?)";
                pCommand.Parameters.AddWithValue("ServerName", pServerName);
                pCommand.Parameters.AddWithValue("SelectedSettingIDs", pItemIds);

                try
                {
                    // ExecuteNonQuery returns the number of rows affected, so 1 means the single
                    // row was written.
                    pExecuted = pCommand.ExecuteNonQuery();
                }
                catch (InvalidOperationException pEx)
                {
                    Logger.Log("(error) inserting selected settings into settings.mdb database in SaveItemsSelectedForOutput on ExtendedSettingsAccessDatabaseFunctions: " + pEx.Message, true, true, false, false, true, false, false);

                }


                // The result is true only when exactly one row was inserted. A failed insert
                // leaves pExecuted at 0 and gives false, while a failed delete on its own does not
                // change the result.
                return pExecuted == 1;

            }
            finally
            {
                if (pCommand != null)
                    pCommand.Dispose();
            }
        }

        /// <summary>
        /// Ticks the list entries whose Id appears in the server's saved comma-separated string.
        /// Nothing is unticked, so entries that were already checked stay checked.
        /// </summary>
        public static Boolean LoadItemsSelectedForOutput(String pServerName, CheckedListBox pCheckedListBox)
        {
            if (_accessOleConnection == null || _accessOleConnection.State != ConnectionState.Open)
            {
                Logger.Log("(error) in LoaditemsSelectedForOutput on ExtendedSettingsAccessDatabaseFunctions: database connection not open.", true, true, false, false, true, false, false);
                return false;
            }

            if (String.IsNullOrEmpty(pServerName) || pCheckedListBox == null)
            {
                Logger.Log("(error) invalid params passed to LoadItemsSelectedForOutput on ExtendedSettingsAccessDatabaseFunctions", true, true, false, false, true, false, false);
                return false;
            }

            System.Data.OleDb.OleDbCommand pCommand = new System.Data.OleDb.OleDbCommand();

            try
            {
                pCommand.Connection = _accessOleConnection;
                pCommand.CommandType = CommandType.Text;
                pCommand.Parameters.AddWithValue("@ServerName", pServerName);

                pCommand.CommandText = "SELECT SelectedSettingIDs FROM SelectedSettings WHERE ServerName=@ServerName";

                System.Data.OleDb.OleDbDataReader pDataReader;
                try
                {
                    pDataReader = pCommand.ExecuteReader();
                }
                catch (InvalidOperationException pEx)
                {
                    Logger.Log("(error) fetching settings for server in LoadItemsSelectedForOutput on ExtendedSettingsAccessDatabaseFunctions:" + pEx.Message, true, true, false, false, true, false, false);
                    return false;
                }

                // A missing row for the server is not treated as an error: the list is left as it
                // is and true is returned.
                if (pDataReader == null || !pDataReader.Read())
                {
                    if (pDataReader != null)
                        pDataReader.Dispose();
                    return true;
                }

                // Only the first row is read, matching the single row the save method writes per
                // server. For example, "3,7,12" splits into "3", "7" and "12", while an empty
                // saved string splits into one empty piece that fails to parse and is logged
                // below.
                String[] pIds = pDataReader[0].ToString().Split(',');

                int pId;
                foreach (String pCurrId in pIds)
                {
                    // A piece that is not an integer is logged and skipped, so the remaining Ids
                    // are still applied.
                    if (!int.TryParse(pCurrId, out pId))
                    {
                        Logger.Log("(error) invalid item data encountered in LoadItemsSelectedForOutput on ExtendedSettingsAccessDatabaseFunctions:" + pCurrId, true, true, false, false, false, false, false);
                        continue;
                    }
                    // Every entry is scanned for each Id. The first entry with a matching Id is
                    // ticked and the scan stops, so if two entries share an Id, only the earlier
                    // one is ticked.
                    for (Int32 pIdx = 0; pIdx < pCheckedListBox.Items.Count; pIdx++)
                    {
                        if (((ItemsSettingsAccessDatabaseFunctions.ConnectionItemObject)pCheckedListBox.Items[pIdx]).Id == pId)
                        {
                            pCheckedListBox.SetItemChecked(pIdx, true);
                            break;
                        }
                    }
                }

                pDataReader.Dispose();

            }
            finally
            {
                if (pCommand != null)
                    pCommand.Dispose();
            }

            return true;
        }

        /// <summary>
        /// Counts this server's rows in SelectedUsers. It also returns 0 for a closed connection,
        /// an empty server name or a failed query, so the value alone cannot tell these cases apart
        /// from an empty selection.
        /// </summary>
        public static Int32 GetSelectedUserCount(String pServerName)
        {
            if (_accessOleConnection == null || _accessOleConnection.State != ConnectionState.Open)
            {
                Logger.Log("(error) in GetSelectedUserCount on ExtendedSettingsAccessDatabaseFunctions: database connection not open.", true, true, false, false, true, false, false);
                return 0;
            }

            if (String.IsNullOrEmpty(pServerName))
            {
                Logger.Log("(error) invalid params passed to GetSelectedUserCount on ExtendedSettingsAccessDatabaseFunctions", true, true, false, false, true, false, false);
                return 0;
            }

            using (System.Data.OleDb.OleDbCommand pCommand = new System.Data.OleDb.OleDbCommand())
            {
                pCommand.Connection = _accessOleConnection;
                pCommand.CommandType = CommandType.Text;
                pCommand.Parameters.AddWithValue("@ServerName", pServerName);

                pCommand.CommandText = "SELECT Count(*) FROM SelectedUsers WHERE ServerName=@ServerName";
                Int32 i;
                try
                {
                    // The scalar is the single cell of the one-row Count(*) result, unboxed
                    // directly to Int32.
                    i = (Int32)pCommand.ExecuteScalar();
                }
                catch (InvalidOperationException pEx)
                {
                    Logger.Log("(error) fetching settings for server in GetSelectedUserCount on ExtendedSettingsAccessDatabaseFunctions:" + pEx.Message, true, true, false, false, true, false, false);
                    return 0;
                }

                return i;
            }
        }

        /// <summary>
        /// Replaces the contents of the EmailNotification table with the given values. This method
        /// returns nothing, so failures show only in the log.
        /// </summary>
        public static void SaveEmailNotificationSettings(String pSmtpServer, String pSmtpLogin, String pSmtpPassword, Int32 pSmtpPort, String pSubject, String pFromAddress, String pToAddress, Boolean pNotificationsEnabled, Boolean pUseSsl)
        {
            using (System.Data.OleDb.OleDbCommand pCommand = new System.Data.OleDb.OleDbCommand())
            {
                if (_accessOleConnection == null || _accessOleConnection.State != ConnectionState.Open)
                {
                    Logger.Log("(error) in SaveEmailNotificationSettings on ExtendedSettingsAccessDatabaseFunctions: database connection not open.", true, true, false, false, true, false, false);
                    return;
                }

                pCommand.Connection = _accessOleConnection;
                pCommand.CommandType = CommandType.Text;

                // Every row is deleted, with no server filter, because these notification settings
                // are global rather than per server.
                pCommand.CommandText = "DELETE FROM EmailNotification";

                try
                {
                    pCommand.ExecuteNonQuery();
                }
                catch (InvalidOperationException pEx)
                {
                    Logger.Log("(error) clearing email notification table in SaveEmailNotificationSettings on ExtendedSettingsAccessDatabaseFunctions:" + pEx.Message, true, true, false, false, false, false, false);
                    // If the table cannot be cleared, the insert is skipped and the previous
                    // settings stay in place.
                    return;
                }

                // The nine values added below are bound by position, so their Add order must match
                // this column list.
                pCommand.CommandText = "INSERT INTO EmailNotification (SMTPServer, SMTPLogin, SMTPPassword, SMTPPort, Subject, FromAddress,ToAddress,EmailNotificationEnabled,UseSsl) VALUES (?,?,?,?,?,?,?,?,?)";

                pCommand.Parameters.AddWithValue("SMTPServer", pSmtpServer);
                pCommand.Parameters.AddWithValue("SMTPLogin", pSmtpLogin);
                // Only the encrypted form of the password is written. GetEmailNotificationSettings
                // passes the stored value through Decrypt to recover it.
                pCommand.Parameters.AddWithValue("SMTPPassword", Calranex.Utility.SettingsAccessDatabaseFunctions.Encrypt(pSmtpPassword));
                pCommand.Parameters.AddWithValue("SMTPPort", pSmtpPort);
                pCommand.Parameters.AddWithValue("Subject", pSubject);
                pCommand.Parameters.AddWithValue("FromAddress", pFromAddress);
                pCommand.Parameters.AddWithValue("ToAddress", pToAddress);
                pCommand.Parameters.AddWithValue("EmailNotificationEnabled", pNotificationsEnabled);
                pCommand.Parameters.AddWithValue("UseSsl", pUseSsl);


                try
                {
                    pCommand.ExecuteNonQuery();
                }
                catch (InvalidOperationException pEx)
                {
                    // An insert failure is only logged, but the table has already been cleared by
                    // then, so no settings remain until a later save succeeds.
                    Logger.Log("(error) inserting selected settings into settings.mdb database in SaveItemsSelectedForOutput on ExtendedSettingsAccessDatabaseFunctions: " + pEx.Message, true, true, false, false, true, false, false);

                }
            }
        }


        /// <summary>
        /// Fills the out values from the first EmailNotification row. It returns true even when the
        /// table is empty, and the caller then gets the defaults set below.
        /// </summary>
        public static Boolean GetEmailNotificationSettings(out String pSmtpServer, out String pSmtpLogin, out String pSmtpPassword, out Int32 pSmtpPort, out String pSubject, out String pFromAddress, out String pToAddress, out Boolean pNotificationsEnabled, out Boolean pUseSsl)
        {
            // Every out parameter gets a default first, so each early return leaves all of them
            // assigned: empty strings, port 25 and both flags false.
            pSmtpLogin = "";
            pSmtpServer = "";
            pSmtpPassword = "";
            pSmtpPort = 25;
            pSubject = "";
            pFromAddress = "";
            pToAddress = "";
            pNotificationsEnabled = false;
            pUseSsl = false;

            if (_accessOleConnection == null || _accessOleConnection.State != ConnectionState.Open)
            {
                Logger.Log("(error) in GetEmailNotificationSettings on ExtendedSettingsAccessDatabaseFunctions: database connection not open.", true, true, false, false, true, false, false);
                return false;
            }

            System.Data.OleDb.OleDbCommand pCommand = new System.Data.OleDb.OleDbCommand();

            try
            {
                pCommand.Connection = _accessOleConnection;
                pCommand.CommandType = CommandType.Text;
                pCommand.CommandText = "SELECT * FROM EmailNotification";

                System.Data.OleDb.OleDbDataReader pDataReader;
                try
                {
                    pDataReader = pCommand.ExecuteReader();
                }
                catch (InvalidOperationException pEx)
                {
                    Logger.Log("(error) fetching email notification data in GetEmailNotificationSettings on ExtendedSettingsAccessDatabaseFunctions:" + pEx.Message, true, true, false, false, false, false, false);
                    return false;
                }

                if (pDataReader == null)
                    return false;

                // Only the first row is used; a successful SaveEmailNotificationSettings leaves
                // exactly one row there.
                if (pDataReader.Read())
                {
                    pSmtpServer = pDataReader["SMTPServer"].ToString();
                    pSmtpLogin = pDataReader["SMTPLogin"].ToString();
                    // This reverses the Encrypt applied on save, so the caller gets the plain
                    // password back.
                    pSmtpPassword = SettingsAccessDatabaseFunctions.Decrypt(pDataReader["SMTPPassword"].ToString());

                    pSubject = pDataReader["Subject"].ToString();
                    pFromAddress = pDataReader["FromAddress"].ToString();
                    pToAddress = pDataReader["ToAddress"].ToString();
                    // The port is read through its text form. For example, a stored 587 prints as
                    // "587" and parses to 587, while a null field prints as "" and falls back to
                    // 25 with a warning.
                    if (!int.TryParse(pDataReader["SMTPPort"].ToString(), out pSmtpPort))
                    {
                        pSmtpPort = 25;
                        Logger.Log("(warning) integer conversion failed for SMTPPort field in GetEmailNotificationSettings on ExtendedAccessDatabseFunctions - defaulting to 25.", true, true, false, false, false, false, false);
                    }
                    // Boolean.TryParse accepts "True" or "False" in any case, which is how a
                    // stored Boolean prints. Any other text, including the empty string from a
                    // null field, falls back to false.
                    if (!Boolean.TryParse(pDataReader["EmailNotificationEnabled"].ToString(), out pNotificationsEnabled))
                    {
                        pNotificationsEnabled = false;
                        Logger.Log("(warning) boolean conversion failed for EmailNoltificationEnabled field in GetEmailNotificationSettings on ExtendedAccessDatabseFunctions - defaulting to false", true, true, false, false, false, false, false);
                    }

                    if (!Boolean.TryParse(pDataReader["UseSSL"].ToString(), out pUseSsl))
                    {
                        pUseSsl = false;
                        Logger.Log("(warning) boolean conversion failed for UseSSL field in GetEmailNotificationSettings on ExtendedAccessDatabseFunctions - defaulting to false", true, true, false, false, false, false, false);
                    }
                }

                pDataReader.Dispose();

            }
            finally
            {
                if (pCommand != null)
                    pCommand.Dispose();
            }

            return true;
        }

        /// <summary>
        /// Shared by every method in this class and assigned only in AttachToDatabase; it is null
        /// until that call succeeds.
        /// </summary>
        private static System.Data.OleDb.OleDbConnection _accessOleConnection;
    }

    /// <summary>
    /// Holds application-wide state and helpers that any code in the assembly can reach.
    /// </summary>
    public static class GlobalItems
    {
        /// <summary>
        /// Created eagerly so that FinalExit can read its CxnDbConnection without a null check on
        /// the server itself.
        /// </summary>
        internal static ConnectionServer CurrentConnectionServer = new ConnectionServer();
        internal static String CLIArguments { get; set; }
        /// <summary>
        /// Starts as null; nothing in this class assigns it.
        /// </summary>
        internal static ConnectionServer PairedConnectionServer = null;
        internal static Calranex.Utility.ConnectionAXLFunctions AXLConnection;


        /// <summary>
        /// Ends the process. When pAskToExit is true, a Yes/No box is shown first, and answering No
        /// returns to the caller with nothing changed.
        /// </summary>
        internal static void FinalExit(Boolean pAskToExit)
        {
            if (pAskToExit)
            {
                //Prompt to exit
                if (MessageBox.Show(@"Are you sure you want to exit?", @"Exit application?", MessageBoxButtons.YesNo) == DialogResult.No)
                    return;
            }

            // Logging stops before the connection is closed, so nothing that happens after this
            // point reaches the log.
            Logger.StopLogging();

            if (CurrentConnectionServer.CxnDbConnection != null)
            {
                // The connection is closed and disposed only when one was created; a server that
                // never connected has a null CxnDbConnection and skips this step.
                CurrentConnectionServer.CxnDbConnection.Close();
                CurrentConnectionServer.CxnDbConnection.Dispose();
            }

            try
            {
                // The open forms are closed and disposed while GDI+ is still up; left to their
                // finalizers, Mono disposes them after GDI+ has shut down and the process fails.
                Application.Exit();
                // Environment.Exit(0) ends the process with exit code 0 even if forms or threads
                // are still running, so on success this method does not return. Any exception from
                // either call is swallowed.
                Environment.Exit(0);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Opens Help\UserDataDump.htm from the folder that holds the executable and reports any
        /// problem in a message box.
        /// </summary>
        internal static void OpenHelpFile()
        {
            //Gets location where executable is launched from.
            String pLaunchDirectoryPath = Directory.GetParent(Application.ExecutablePath).ToString();
            // The path is joined with a backslash, so it is a Windows-style path.
            String pHelpFilePath = pLaunchDirectoryPath + @"\Help\UserDataDump.htm";

            // The existence check runs first, so a missing file gets its own message instead of
            // going through the exception handlers below.
            if (File.Exists(pHelpFilePath))
            {
                try
                {
                    // Passing a document path to Process.Start opens it with the program
                    // registered for .htm files instead of running it.
                    Process.Start(pHelpFilePath);
                }
                catch (FileNotFoundException)
                {
                    MessageBox.Show(@"Error launching help file, file not found: " + pHelpFilePath);
                }
                catch (ObjectDisposedException pEx)
                {
                    MessageBox.Show(@"Error launching help file, object disposed: " + pEx.Message);
                }
                catch (System.ComponentModel.Win32Exception pEx)
                {
                    MessageBox.Show(@"Error launching help file, Win32Exception: " + pEx.Message);
                }
            }
            else
                MessageBox.Show(@"Help file not found under install directory");
        }

        /// <summary>
        /// Reads the Connection version and login name from CurrentConnectionServer, so both must
        /// already be filled in when this is called, or the banner logs empty values.
        /// </summary>
        internal static void DumpApplicationInfoToLog()
        {
            //Performed after sucessful and final login
            Logger.Log("*****************************************", false, true, false, false, false, false, false);
            Logger.Log("User Data Dump version=" + Application.ProductVersion, false, true, false, false, false, false, false);
            Logger.Log("Connection version=" + CurrentConnectionServer.UnityVersionString, false, true, false, false, false, false, false);
            Logger.Log("Logged into Connection as: " + CurrentConnectionServer.DatabaseLoginName, false, true, false, false, false, false, false);
            Logger.Log("*****************************************", false, true, false, false, false, false, false);
            Logger.Log("", false, true, false, false, false, false, false); //newline
            // Unlike the surrounding lines, this one passes a different flag pattern to
            // Logger.Log.
            Logger.Log("Search for '(error)' or '(warning)' to look for problems", false, false, true, false, false, false, false);
            Logger.Log("", false, true, false, false, false, false, false); //newline

        }
    }
}
