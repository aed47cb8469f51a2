// Job 4: Page 3 and the item catalogue in items.mdb.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Calranex.Unity.Connection.UserDataDump;
using Calranex.Utility;
using Xunit;
using Item = Calranex.Unity.Connection.UserDataDump.ItemsSettingsAccessDatabaseFunctions.ConnectionItemObject;

namespace UserDataDump.Tests
{
    public class Page3Tests
    {
        public Page3Tests()
        {
            Env.Ready();
        }

        /// <summary>
        /// Gives the ids of all items, or only the checked ones, keeps those that pWhich accepts,
        /// sorts them as integers and joins them with spaces. For example, checked ids 19 and 2
        /// give '2 19'.
        /// </summary>
        static string Ids(CheckedListBox pList, bool pChecked, Func<int, bool> pWhich = null)
        {
            return string.Join(" ", (pChecked ? pList.CheckedItems.Cast<Item>() : pList.Items.Cast<Item>())
                .Select(i => i.Id).Where(pWhich ?? (i => true)).OrderBy(i => i));
        }

        static void SaveItems(string pServer, params int[] pIds)
        {
            var l = new CheckedListBox();
            // Each id is added already checked under the text 'x'. The tests only read the
            // selection back by id.
            foreach (var i in pIds) l.Items.Add(new Item("x", i, "x"), true);
            Assert.True(ExtendedSettingsAccessDatabaseFunctions.SaveItemsSelectedForOutput(pServer, l));
        }

        [Fact]
        public void Job4_Page3ListsTheItemsWithTheirDescriptionsAndRestoresTheSavedSelection()
        {
            Ui.Do(() =>
            {
                // Ids 2 and 19 are saved for the test server and 3 for another server, so the
                // restored selection must be '2 19' without 3.
                SaveItems(Env.Server, 19, 2);
                SaveItems("otherserver", 3);
            });
            var p = Env.Fresh<Page3_SelectOutputItems>();
            Ui.Do(() =>
            {
                p.Show();
                p.chkListItems.SelectedIndex = p.chkListItems.FindStringExact("Alias");
            });

            // The list must hold every catalogue row whose minimum version, packed as major*10000
            // + minor*100 + rev, is at most 120501. For example, 12.5.1 packs to 120000 + 500 + 1
            // = 120501.
            Assert.Equal(Convert.ToInt32(Env.Lite(Env.ItemsPath, "SELECT COUNT(*) FROM Items WHERE MinMajor * 10000 + MinMinor * 100 + MinRev <= 120501")),
                Ui.Get(() => p.chkListItems.Items.Count));
            Assert.Equal("2 19", Ui.Get(() => Ids(p.chkListItems, true)));
            // sorted without regard to case, as Jet sorts
            Assert.True(Ui.Get(() => p.chkListItems.FindStringExact("Call Manager ID") < p.chkListItems.FindStringExact("COS Name")));
            // Selecting Alias shows its long description, then a blank line, then its column
            // header.
            Assert.Equal(Env.Lite(Env.ItemsPath, "SELECT LongDescription FROM Items WHERE ID=2") + "\n\nColumn Header=Alias",
                Ui.Get(() => p.textDescription.Text));
            Ui.Do(() =>
            {
                // Alias and Display Name are the restored pair, so unticking them leaves nothing
                // checked.
                p.chkListItems.SetItemChecked(p.chkListItems.FindStringExact("Alias"), false);
                p.chkListItems.SetItemChecked(p.chkListItems.FindStringExact("Display Name"), false);
            });
            Assert.False(Ui.Get(p.OKToProceed));
            Assert.Equal(new[] { "You must select at least one item" }, Ui.Boxes());
        }

        /// <summary>
        /// Item 9001 is kept for 12.5.1, 12.6.0 and 13.0.0, and dropped for 12.5.0, 12.4.9 and
        /// 11.9.9, which is what comparing packed values gives: 12.4.9 is 120409, below 120501. On
        /// a co-resident server, 75 is dropped and 9001 kept.
        /// </summary>
        [Theory]
        [InlineData(12, 5, 1, false, "75 9001")]
        [InlineData(13, 0, 0, false, "75 9001")]
        [InlineData(12, 6, 0, false, "75 9001")]
        [InlineData(12, 5, 0, false, "75")]
        [InlineData(12, 4, 9, false, "75")]
        [InlineData(11, 9, 9, false, "75")]
        [InlineData(12, 5, 1, true, "9001")]
        public void Page3_ItemsFollowTheServersVersionAndCoRes(int pMajor, int pMinor, int pRev, bool pCoRes, string pIds)
        {
            // item 9001 needs 12.5.1; item 75 (CoResOK=0) is left out on a co-resident server
            Env.Lite(Env.ItemsPath, "INSERT INTO Items VALUES(9001, 'Test item', 'x', 'TestItem', 12, 5, 1, 1)");
            // finally deletes every id above 9000 so the item count checked in Job4 is unchanged.
            try
            {
                // The version fields are private, so Priv.Set writes them onto a ConnectionServer
                // built directly.
                var s = new ConnectionServer();
                Priv.Set(s, "UnityVersionMajor", pMajor);
                Priv.Set(s, "UnityVersionMinor", pMinor);
                Priv.Set(s, "UnityVersionRev", pRev);
                Priv.Set(s, "UnityVersionIsCoRes", pCoRes);
                Assert.Equal(pIds, Ui.Get(() =>
                {
                    var l = new CheckedListBox();
                    Assert.True(ItemsSettingsAccessDatabaseFunctions.PopulateListBoxWithOutputItems(s, l));
                    // Only 75 and ids above 9000 are compared, so the rest of the catalogue has no
                    // bearing on the result.
                    return Ids(l, false, i => i == 75 || i > 9000);
                }));
            }
            finally
            {
                Env.Lite(Env.ItemsPath, "DELETE FROM Items WHERE ID > 9000");
            }
        }

        [Fact]
        public void Job4_DumpItemValuesToClipboardWritesTheConstantsOfItemsDesignerCs()
        {
            Ui.Do(ItemsSettingsAccessDatabaseFunctions.DumpItemValuesToClipboard);

            // Both sides are trimmed and sorted, so the clipboard must hold the same set of
            // 'public const int' lines as Items.Designer.cs, in any order and with no extras.
            var pConstants = File.ReadAllLines(Path.Combine(Env.Root, "src", "Items.Designer.cs"))
                .Select(l => l.Trim()).Where(l => l.StartsWith("public const int")).OrderBy(l => l);
            var pClipboard = Ui.Get(Clipboard.GetText).Split('\n')
                .Select(l => l.Trim()).Where(l => l.Length > 0).OrderBy(l => l);
            Assert.Equal(pConstants, pClipboard);
            Assert.Equal(new[] { "Constants copied to clipboard" }, Ui.Boxes());
        }
    }
}
