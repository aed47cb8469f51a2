// Jobs 3 and 9: Page 2 fills the grid with users and ticks them; the rules of its inputs.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Calranex.Unity.Connection.UserDataDump;
using Xunit;

namespace UserDataDump.Tests
{
    public class Page2Tests
    {
        public Page2Tests()
        {
            Env.Ready();
        }

        /// <summary>A shown, fresh Page 2 with the way picked and its input given.</summary>
        static Page2_SelectUsers Way(string pWay, Action<Page2_SelectUsers> pInput = null)
        {
            // The way is picked by its combo text and the optional input is filled in. The add
            // handler is then called directly, not through a button click, all inside one Ui.Do.
            var p = Env.Fresh<Page2_SelectUsers>();
            Ui.Do(() =>
            {
                p.Show();
                p.comboSubscriberSelectionType.SelectedItem = pWay;
                if (pInput != null) pInput(p);
                p.ButtonAddUsersToGrid_Click(null, EventArgs.Empty);
            });
            return p;
        }

        /// <summary>
        /// Each row gives a way, its input and the aliases expected in the grid, space-separated as
        /// Env.Rows returns them. The display-name row passes ' SMI ' with spaces and in upper case
        /// and still finds only jsmith.
        /// </summary>
        [Theory]
        [InlineData("All local users", "", "adubois jsmith lchen mgarcia vmtemplate")]
        [InlineData("Users in this class of service", "Restricted Secure COS", "mgarcia")]
        [InlineData("Users in this extension range", "1002-1003", "lchen mgarcia")]
        [InlineData("Users associated with this phone system", "Branch PBX", "adubois mgarcia")]
        [InlineData("Users with this string in their display name", " SMI ", "jsmith")]
        [InlineData("Users in this public distribution list", "sales", "adubois jsmith")]
        [InlineData("Users associated with this search partition", "Executive Partition", "mgarcia")]
        public void Job3_EachWayPutsItsUsersInTheGrid(string pWay, string pInput, string pAliases)
        {
            var p = Way(pWay, f =>
            {
                // The input control is chosen by the one the way made visible: the object combo,
                // the two extension boxes, the list Select button, or else the generic text box.
                if (f.comboObjectList.Visible)
                    f.comboObjectList.SelectedIndex = f.comboObjectList.FindStringExact(pInput);
                else if (f.textExtLow.Visible)
                {
                    // An input such as '1002-1003' is split at the dash into a low value of 1002
                    // and a high value of 1003.
                    f.textExtLow.Text = pInput.Split('-')[0];
                    f.textExtHigh.Text = pInput.Split('-')[1];
                }
                else if (f.buttonSelect.Visible)
                {
                    // the list is picked in FrmSearchForDL
                    Ui.Drive<FrmSearchForDL>(s =>
                    {
                        s.textName.Text = pInput;
                        s.buttonSearch.PerformClick();
                        s.listResults.SelectedIndex = 0;
                        s.buttonOK.PerformClick();
                    });
                    // The Ui.Drive work above is set up before this handler opens FrmSearchForDL,
                    // so the dialog searches for the name, takes the first result and closes with
                    // OK.
                    f.ButtonSelect_Click(null, EventArgs.Empty);
                }
                else
                    f.textGeneric.Text = pInput;
            });

            // The expected string lists the aliases in alphabetical order, so the grid rows must
            // come out in that order.
            Assert.Equal(pAliases, Env.Rows(p.GridSubscribers));
        }

        [Fact]
        public void Job3_RowsTickByClickDoubleClickAndSelectAllAndNextNeedsOne()
        {
            var p = Way("All local users");
            var g = p.GridSubscribers;
            // The grid is full but nothing is ticked, so OKToProceed refuses and reports it.
            Assert.False(Ui.Get(p.OKToProceed));
            Assert.Equal(new[] { "You must select at least one user" }, Ui.Boxes());

            Ui.Do(() =>
            {
                // The grid's protected click handlers are reached through Priv.Call, with
                // arguments given as (column, row). Rows 0 and 1 each get one click and one double
                // click in different columns; by the expected line, adubois ends unticked and
                // jsmith ticked.
                Priv.Call(g, "OnCellClick", new DataGridViewCellEventArgs(0, 0));
                Priv.Call(g, "OnCellClick", new DataGridViewCellEventArgs(1, 1));
                Priv.Call(g, "OnCellDoubleClick", new DataGridViewCellEventArgs(2, 1));
                Priv.Call(g, "OnCellDoubleClick", new DataGridViewCellEventArgs(3, 0));
            });
            Assert.Equal("adubois +jsmith lchen mgarcia vmtemplate", Env.Rows(g));
            Assert.True(Ui.Get(p.OKToProceed));

            // Select-all ticks every row, and clearing it unticks every row, including jsmith's
            // earlier tick.
            Ui.Do(() => p.checkSelectAll.Checked = true);
            Assert.Equal("+adubois +jsmith +lchen +mgarcia +vmtemplate", Env.Rows(g));
            Ui.Do(() => p.checkSelectAll.Checked = false);
            Assert.Equal("adubois jsmith lchen mgarcia vmtemplate", Env.Rows(g));
        }

        /// <summary>
        /// Each bad low/high pair gives exactly one report and adds no rows. '-5' is refused as not
        /// a number, so a minus sign is not accepted.
        /// </summary>
        [Theory]
        [InlineData("", "1004", "You must enter a number for the low extension value")]
        [InlineData("1001", "", "You must enter a number for the high extension value")]
        [InlineData("1a01", "1004", "Only numbers are allowed for the low extension range value")]
        [InlineData("1001", "-5", "Only numbers are allowed for the high extension range value")]
        [InlineData("1004", "1001", "The low extension value must be lower than the high extension value")]
        public void Page2_ExtensionRangeIsChecked(string pLow, string pHigh, string pReport)
        {
            var p = Way("Users in this extension range", f =>
            {
                f.textExtLow.Text = pLow;
                f.textExtHigh.Text = pHigh;
            });

            Assert.Equal(new[] { pReport }, Ui.Boxes());
            Assert.Equal("", Env.Rows(p.GridSubscribers));
        }

        /// <summary>
        /// Header names and aliases match without regard to case ('ALIAS', 'LChen'). A row with
        /// only an extension finds its user by extension. A user named twice appears once, yet both
        /// rows count as good. An alias and extension that point at different users give 'More than
        /// one match found'. A file with no ALIAS or EXTENSION column adds nothing.
        /// </summary>
        [Theory]
        [InlineData("alias\njsmith\nLChen\n", "+jsmith +lchen", "2 good rows", null)]
        [InlineData("Name,Extension\nx,1002\n", "+mgarcia", "1 good rows", null)]
        [InlineData("ALIAS,EXTENSION\njsmith,\njsmith,1001\n", "+jsmith", "2 good rows", null)]
        [InlineData("alias,extension,x\njsmith,1001,a\nlchen\n", "+jsmith", "1 rows that were malformed", "lchen,Invalid column count")]
        [InlineData("alias\njsmith\nnobody\n", "+jsmith", "1 rows that were malformed", "nobody,No match found")]
        [InlineData("alias,extension\njsmith,1002\n", "", "1 rows that were malformed", "jsmith,1002,More than one match found")]
        [InlineData("alias,extension\njsmith,1001\n\"lchen\"x,1003\nmgarcia,1002\n", "+jsmith +mgarcia", "1 rows that were malformed", "\"\"\"lchen\"\"x,1003\",Invalid line format")]
        [InlineData("name\njsmith\n", "", "No ALIAS or EXTENSION column found", null)]
        public void Page2_CsvImportFindsEachRowsUserAndKeepsTheFailures(string pCsv, string pRows, string pReport, string pFailure)
        {
            var pDir = Env.Temp();
            File.WriteAllText(Path.Combine(pDir, "users.csv"), pCsv);
            // a first import leaves select-all ticked; the rows of this one come in ticked too
            var pFirst = Path.Combine(Env.Temp(), "first.csv");
            // The first file sits in its own temp folder so that its import writes no
            // PARSING_FAILURES_ file beside users.csv. adubois, which it adds, is absent from
            // every expected result, so the second import replaces the grid's rows.
            File.WriteAllText(pFirst, "alias\nadubois\n");
            var p = Way("Users in this CSV file", f =>
            {
                f.textGeneric.Text = pFirst;
                f.ButtonAddUsersToGrid_Click(null, EventArgs.Empty);
                Ui.Boxes();
                f.textGeneric.Text = Path.Combine(pDir, "users.csv");
            });

            Assert.Equal(pRows, Env.Rows(p.GridSubscribers));
            Assert.Contains(pReport, string.Join("|", Ui.Boxes()));
            // Failures go to a PARSING_FAILURES_ file in the imported CSV's folder. Each bad line
            // is written as one CSV field, with inner quotes doubled, followed by the reason. A
            // clean import writes no such file.
            var pFailures = Directory.GetFiles(pDir, "PARSING_FAILURES_*");
            if (pFailure == null)
                Assert.Empty(pFailures);
            else
                Assert.Contains(pFailure, File.ReadAllText(pFailures.Single()));
        }

        /// <summary>A grid as the program saves users from: the "+" ones ticked.</summary>
        static DataGridView Grid(string pRows)
        {
            // AllowUserToAddRows is off so that the grid has no trailing new row. The columns are
            // named selected and ObjectID; a leading '+' becomes true in the first cell, and the
            // alias is turned into its object id by Env.Id.
            var g = new DataGridView { AllowUserToAddRows = false };
            g.Columns.Add("selected", "");
            g.Columns.Add("ObjectID", "");
            foreach (var a in pRows.Split(' '))
                g.Rows.Add(a.StartsWith("+"), Env.Id(a.TrimStart('+')));
            return g;
        }

        /// <summary>
        /// Selections are saved per server: jsmith ticked and lchen unticked for Env.Server, and
        /// mgarcia for otherserver. /AlwaysLoadLastSelectedUsers must therefore bring in only
        /// jsmith, while /AlwaysLoadAllUsers ticks every user.
        /// </summary>
        [Theory]
        [InlineData("/AlwaysLoadAllUsers ", "+adubois +jsmith +lchen +mgarcia +vmtemplate")]
        [InlineData("/AlwaysLoadLastSelectedUsers ", "+jsmith")]
        public void Job9_CommandLineFillsTheGridByItself(string pArguments, string pRows)
        {
            Ui.Do(() =>
            {
                Assert.True(ExtendedSettingsAccessDatabaseFunctions.SaveUsersSelectedForOutput(Env.Server, Grid("+jsmith lchen")));
                Assert.True(ExtendedSettingsAccessDatabaseFunctions.SaveUsersSelectedForOutput("otherserver", Grid("+mgarcia")));
            });
            // CLIArguments is global state, so finally clears it; otherwise later tests' Page 2
            // would fill its grid by itself.
            GlobalItems.CLIArguments = pArguments;
            try
            {
                var p = Env.Fresh<Page2_SelectUsers>();
                Ui.Do(p.Show);
                Assert.Equal(pRows, Env.Rows(p.GridSubscribers));
            }
            finally
            {
                GlobalItems.CLIArguments = "";
            }
        }
    }
}
