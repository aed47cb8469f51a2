/*
 * Wraps one shared OLE DB connection to an Access items.mdb file that sits beside the executable,
 * and uses it to fill and query Windows Forms list boxes of output items. OpenDatabase must
 * succeed before any query method runs. Each query method first checks the connection state, and
 * when it is closed it logs and returns false or an empty string. PopulateListBoxWithOutputItems
 * loads rows as ConnectionItemObject entries, and the other methods read those entries back to
 * look up descriptions or checked state by ID. DumpItemValuesToClipboard turns every row into a C#
 * constant declaration.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

using Calranex.Utility;

namespace Calranex.Unity.Connection.UserDataDump
{
    public static class ItemsSettingsAccessDatabaseFunctions
    {
        // Content file config stuff.
        private static readonly OleDbConnection ItemsMdbConnection = new OleDbConnection();

        public static bool OpenDatabase()
        {
            // File already open
            if (ItemsMdbConnection.State == ConnectionState.Open)
            {
                // An already open connection is kept as it is, so repeated calls do nothing
                // further.
                return true;
            }

            // Check for items.mdb
            if (File.Exists(Directory.GetParent(Application.ExecutablePath) + @"\items.mdb") == false)
            {
                // Reached when items.mdb is missing from the executable's folder rather than the
                // working directory. The connection stays unopened, so every later query method
                // refuses to run.
                Logger.Log("(error) Could not find the items.mdb file in the install folder for this application - try reinstalling.", true, true, false, false, true, false, false);
                return false;
            }

            // Uses the Jet 4.0 OLE DB provider with the same executable-folder path checked above.
            ItemsMdbConnection.ConnectionString =
                @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" +
                Directory.GetParent(Application.ExecutablePath) +  @"\items.mdb";
            // Open failures are logged and reported as false rather than thrown, so callers only
            // need to test the return value.
            try
            {
                ItemsMdbConnection.Open();
            }
            catch (OleDbException e)
            {
                Logger.Log("(error) Failed to open local items MDB file in OpenDatabase with OleDBException:" + e.Message, true, true, false, false, true, false, false);
                return false;
            }
            catch (InvalidOperationException e)
            {
                Logger.Log("(error) Failed to open local items MDB file in OpenDatabase:" + e.Message, true, true, false, false, true, false, false);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Acts only on an open connection, so calling it twice, or before OpenDatabase, does
        /// nothing.
        /// </summary>
        public static void CloseDatabase()
        {
            // No action required if connection isn't open.
            if (ItemsMdbConnection.State != ConnectionState.Open)
            {
                return;
            }

            // Close down the connection object.
            ItemsMdbConnection.Close();
            ItemsMdbConnection.Dispose();
        }

        /// <summary>
        /// Fills the checked list box with every item whose minimum Unity version is at or below
        /// the server's, sorted by short description. It returns false on any precondition or query
        /// failure. The list is cleared only after all three preconditions pass, so a failed check
        /// leaves the existing contents untouched.
        /// </summary>
        public static bool PopulateListBoxWithOutputItems(ConnectionServer pConnectionServer, CheckedListBox pListBox)
        {
            if (ItemsMdbConnection.State != ConnectionState.Open)
            {
                Logger.Log("(error) connection to items.mdb Access database not open in PopulateListBoxWithOutputItems in ItemsSettingsAccessDatabaseFunctions", true, true, false, false, true, false, false);
                return false;
            }

            if (pListBox == null)
            {
                Logger.Log("(error) null reference to a ListBox passed into PopulateListboxWithOutputItems on ItemsSettingsAccessDatabaseFunctions", true, true, false, false, true, false, false);
                return false;
            }

            if (pConnectionServer == null)
            {
                Logger.Log("(error) null reference to a pConnectionServer passed into PopulateListboxWithOutputItems on ItemsSettingsAccessDatabaseFunctions", true, true, false, false, true, false, false);
                return false;
            }

            // Clear the current contents of the list then post content from the database.
            pListBox.Items.Clear();

            using (var lItemsMdbCommand = new OleDbCommand())
            {
                lItemsMdbCommand.Connection = ItemsMdbConnection;
                lItemsMdbCommand.CommandType = CommandType.Text;

                // Useful later on in the query and required here.
                lItemsMdbCommand.Parameters.AddWithValue("@MinMajor", pConnectionServer.UnityVersionMajor);
                lItemsMdbCommand.Parameters.AddWithValue("@MinMinor", pConnectionServer.UnityVersionMinor);
                lItemsMdbCommand.Parameters.AddWithValue("@MinRev", pConnectionServer.UnityVersionRev);
                // @CoResOK is added with true even when the CoRes clause below is not appended.
                lItemsMdbCommand.Parameters.AddWithValue("@CoResOK", true);

                // Version check separate to the data in case we need it again.
                lItemsMdbCommand.CommandText = "SELECT * FROM Items WHERE ((MinMajor < @MinMajor) OR (MinMajor = @MinMajor AND MinMinor < @MinMinor) OR (MinMajor = @MinMajor AND MinMinor = @MinMinor AND MinRev <= @MinRev))";

                // The WHERE clause compares major, then minor, then revision. For a server at
                // 5.2.3, rows needing 4.9.9 or 5.1.7 match, 5.2.3 matches because revision uses
                // <=, and 5.2.4 or 6.0.0 are left out.
                Logger.Log("[debug] PopulateListBoxWithOutputItems CommandText=" + lItemsMdbCommand.CommandText, true, false, true, true, false, false, false);
                
                // CORES are only CORES and CORES.
                if (pConnectionServer.UnityVersionIsCoRes)
                {
                    // The version test sits inside its own outer parentheses, so this AND narrows
                    // the whole result to rows with CoResOK true. Servers not flagged CoRes get
                    // flagged and unflagged rows alike.
                    lItemsMdbCommand.CommandText += " AND (CoResOK = @CoResOK)";
                }

                // Final on the SQL command.
                lItemsMdbCommand.CommandText += "  ORDER BY ShortDescription";

                // The reader is closed once the list is filled.
                OleDbDataReader lItemsReader;

                // Get a datasource from the command and read the results into the listbox (as a ConnectionItemObject so we
                // can match to them later on and not care about ordering in the list).
                try
                {
                    // Only InvalidOperationException is caught here. It breaks into an attached
                    // debugger, is logged, and the method returns false with the list already
                    // cleared.
                    lItemsReader = lItemsMdbCommand.ExecuteReader();
                }
                catch (InvalidOperationException e)
                {
                    if (Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }
                    Logger.Log("(error) opening Items data in PopulateListBoxWithOutputItems on ItemsSettingsAccessDatabaseFunctions:" + e.Message, true, true, false, false, true, false, false);
                    return false;
                }

                if (lItemsReader == null)
                {
                    Logger.Log("(error) null data reader returned when opening Items data in PopulateListBoxWithOutputItems on ItemsSettingsAccessDatabaseFunctions:", true, true, false, false, true, false, false);
                    return false;
                }
                while (lItemsReader.Read())
                {
                    // Each row becomes a ConnectionItemObject that carries ID and ColumnName
                    // alongside the display text, so later lookups go by ID rather than list
                    // position. The (int) cast unboxes, so ID must come back as a 32-bit integer
                    // or it throws InvalidCastException.
                    var lConnectionItem = new ConnectionItemObject(lItemsReader["ShortDescription"].ToString(), (int)lItemsReader["ID"], lItemsReader["ColumnName"].ToString());
                    pListBox.Items.Add(lConnectionItem);
                }
                lItemsReader.Close();
            }
            return true;
        }

        /// <summary>
        /// Returns the ShortDescription of the first matching row. It returns an empty string when
        /// the connection is closed, the query fails or no row matches, so callers cannot tell a
        /// missing item from an empty description.
        /// </summary>
        public static string GetShortDescriptionForItemId(int pItemId)
        {
            if (ItemsMdbConnection.State != ConnectionState.Open)
            {
                Logger.Log("(error) connection to items.mdb Access database not open in GetShortDescriptionForItemID in ItemsSettingsAccessDatabaseFunctions", true, true, false, false, true, false, false);
                return "";
            }

            using (var lItemMdbCommand = new OleDbCommand())
            {
                lItemMdbCommand.Connection = ItemsMdbConnection;
                lItemMdbCommand.CommandType = CommandType.Text;
                lItemMdbCommand.Parameters.AddWithValue("@ID", pItemId);
                lItemMdbCommand.CommandText = "SELECT ShortDescription FROM Items WHERE ID=@ID";

                OleDbDataReader lItemReader;

                try
                {
                    lItemReader = lItemMdbCommand.ExecuteReader();
                }
                catch (InvalidOperationException e)
                {
                    if (Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }
                    Logger.Log("(error) opening Items data in GetShortDescriptionForItemID on ItemsSettingsAccessDatabaseFunctions:" + e.Message, true, true, false, false, true, false, false);
                    return "";
                }

                // Closes the reader both on the return inside the block and on the fall-through.
                using (lItemReader)
                {
                    if ((lItemReader != null) && lItemReader.Read())
                    {
                        return lItemReader[0].ToString();
                    }
                }
                return "";
            }
        }

        /// <summary>
        /// Looks up the LongDescription for the list box's selected ConnectionItemObject and
        /// appends its column header. Any failed precondition is logged and yields an empty string.
        /// </summary>
        public static string GetLongDescriptionForCurrentItem(ListBox pListBox)
        {
            if (ItemsMdbConnection.State != ConnectionState.Open)
            {
                Logger.Log("(error) connection to items.mdb Access database not open in PopulateListBoxWithOutputItems in ItemsSettingsAccessDatabaseFunctions", true, true, false, false, true, false, false);
                return "";
            }

            if (pListBox == null)
            {
                Logger.Log("(error) null reference to a ListBox passed into PopulateListboxWithOutputItems on ItemsSettingsAccessDatabaseFunctions", true, true, false, false, true, false, false);
                return "";
            }

            if (pListBox.SelectedItem == null)
            {
                Logger.Log("(error) no currently selected item in the ListBox passed into PopulateListboxWithOutputItems on ItemsSettingsAccessDatabaseFunctions", true, true, false, false, true, false, false);
                return "";
            }

            var lListBoxItem = pListBox.SelectedItem as ConnectionItemObject;

            if (lListBoxItem == null)
            {
                Logger.Log("(error) the CheckListBox passed into GetDescriptionForCurrentItem on ItemsSettingsAccessDatabaseFunctions is not populated with ConnectionItemObjects.", true, true, false, false, true, false, false);
                return "";
            }

            using (var lItemMdbCommand = new OleDbCommand())
            {
                lItemMdbCommand.Connection = ItemsMdbConnection;
                lItemMdbCommand.CommandType = CommandType.Text;
                lItemMdbCommand.Parameters.AddWithValue("@ID", lListBoxItem.Id.ToString());
                lItemMdbCommand.CommandText = "SELECT LongDescription FROM Items WHERE ID=@ID";

                OleDbDataReader lItemMdbReader;

                try
                {
                    lItemMdbReader = lItemMdbCommand.ExecuteReader();
                }
                catch (InvalidOperationException e)
                {
                    if (Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }
                    Logger.Log("(error) opening Items data in PopulateListBoxWithOutputItems on ItemsSettingsAccessDatabaseFunctions:" + e.Message, true, true, false, false, true, false, false);
                    return "";
                }

                using (lItemMdbReader)
                {
                    if ((lItemMdbReader != null) && lItemMdbReader.Read())
                    {
                        // For a row whose LongDescription is Total runs and an item header of
                        // RUNS, the result is Total runs, a blank line, then Column Header=RUNS.
                        return lItemMdbReader[0] + Environment.NewLine + Environment.NewLine + @"Column Header=" + lListBoxItem.HeaderString;
                    }
                }
                return "";
            }
        }

        /// <summary>
        /// List entry that pairs the shown text with the item ID and its column header. ToString
        /// returns only the display name, which is what the list box draws.
        /// </summary>
        internal class ConnectionItemObject
        {
            public string DisplayName { get; private set; }
            public int Id { get; private set; }
            public string HeaderString { get; private set; }

            public ConnectionItemObject(string pDisplayName, int pId, string pHeader)
            {
                DisplayName = pDisplayName;
                Id = pId;
                HeaderString = pHeader;
            }

            public override string ToString()
            {
                return DisplayName;
            }
        }

        /// <summary>
        /// Scans the list in order and returns the checked state of the first entry with the given
        /// ID, or false when no entry has it. Every entry is cast to ConnectionItemObject, so a
        /// list holding other objects throws InvalidCastException.
        /// </summary>
        public static bool IsItemIdChecked(CheckedListBox pCheckedListBox, int pItemId)
        {
            if (pCheckedListBox == null)
            {
                Logger.Log("(error) null value for pCheckedListBox passed into IsItemIDChecked on ItemAccessDatabaseFunctions.", true, true, false, false, false, false, false);
                return false;
            }

            // Find the item with the ID.
            for (var liloop = 0; liloop < pCheckedListBox.Items.Count; liloop++)
            {
                if (((ConnectionItemObject)pCheckedListBox.Items[liloop]).Id == pItemId)
                {
                    return pCheckedListBox.GetItemChecked(liloop);
                }
            }

            return false;
        }

        /// <summary>
        /// This function reads the items.mdb and dumps out all the ID values as constants
        /// </summary>
        public static void DumpItemValuesToClipboard()
        {
            // Gathers one line per row, a tab then public const int Name = ID; and a newline, in
            // the order the database returns rows.
            string lConstantOutput = "";

            if (ItemsMdbConnection.State != ConnectionState.Open)
            {
                Logger.Log("(error) connection to items.mdb Access database not open in PopulateListBoxWithOutputItems in ItemsSettingsAccessDatabaseFunctions", true, true, false, false, true, false, false);
                return;
            }

            using (var lItemsMdbCommand = new OleDbCommand())
            {
                lItemsMdbCommand.Connection = ItemsMdbConnection;
                lItemsMdbCommand.CommandType = CommandType.Text;
                lItemsMdbCommand.CommandText = "SELECT ShortDescription, ID FROM Items";

                OleDbDataReader lItemsReader;

                try
                {
                    lItemsReader = lItemsMdbCommand.ExecuteReader();
                }
                catch (InvalidOperationException e)
                {
                    if (Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }
                    Logger.Log("(error) opening Items data in PopulateListBoxWithOutputItems on ItemsSettingsAccessDatabaseFunctions:" + e.Message, true, true, false, false, true, false, false);
                    return;
                }

                if (lItemsReader == null)
                {
                    Logger.Log("(error) empty data reader fetching Items data in PopulateListBoxWithOutputItems on ItemsSettingsAccessDatabaseFunctions:", true, true, false, false, true, false, false);
                    return;
                }

                while (lItemsReader.Read())
                {
                    try
                    {
                        // Spaces, slashes and dots become underscores, and parentheses and square
                        // brackets are dropped, so Foo (Bar)/Baz 1.5 becomes Foo_Bar_Baz_1_5.
                        string lConstantName = lItemsReader["ShortDescription"].ToString().Replace(" ", "_").Replace("(", "").Replace(")", "").Replace("/", "_").Replace(".", "_").Replace("[", "").Replace("]", "");
                        lConstantOutput += "\tpublic const int " + lConstantName + " = " + lItemsReader["ID"] + ";\n";
                    }
                    catch (Exception e)
                    {
                        // A failing row is logged and skipped while the loop carries on with the
                        // remaining rows.
                        if (Debugger.IsAttached)
                        {
                            Debugger.Break();
                        }
                        Logger.Log("(error) sending ID constants to clipboard:" + e.Message, true, true, false, false, true, false, false);
                    }
                }
            }

            // The text goes to the system clipboard, which relies on the STA thread set up in
            // MyApplication.Main, and a message box then confirms the copy.
            Clipboard.SetText(lConstantOutput);
            MessageBox.Show("Constants copied to clipboard");
        }
    }
}
