// Jobs 1, 2 and 10: the login form, Page 1 and Exit.
using System.IO;
using Calranex.Unity.Connection.UserDataDump;
using Calranex.Utility;
using Xunit;
using My = Calranex.Unity.Connection.UserDataDump.My;

namespace UserDataDump.Tests
{
    public class LoginAndPage1Tests
    {
        /// <summary>
        /// xUnit makes a new instance of the class for each test, so Env.Ready runs before every
        /// Fact and before each row of a Theory.
        /// </summary>
        public LoginAndPage1Tests()
        {
            Env.Ready();
        }

        static RemoteLoginForm TypeLogin(string pServer, string pLogin, string pPassword)
        {
            // Page 1 is made fresh as well as the login form, so whether Page1_MainForm.Default is
            // visible afterwards depends only on this login. The form is returned so callers can
            // check whether it stayed open.
            Env.Fresh<Page1_MainForm>();
            var f = Env.Fresh<RemoteLoginForm>();
            Ui.Do(() =>
            {
                f.Show();
                f.textServer.Text = pServer;
                f.textLogin.Text = pLogin;
                f.textPassword.Text = pPassword;
                f.buttonLogin.PerformClick();
            });
            return f;
        }

        [Fact]
        public void Job1_GoodLoginSavesItWritesTheBannerAndOpensPage1()
        {
            // With ServerLogins emptied first, the login that GetServerLogin reads back can only
            // have been saved by this test.
            Env.Settings("DELETE FROM ServerLogins");
            var f = TypeLogin(Env.Server, "cxnadmin", "cxnadmin");

            Assert.True(Ui.Get(() => Page1_MainForm.Default.Visible && !f.Visible));
            string pLogin, pPassword;
            Assert.True(SettingsAccessDatabaseFunctions.GetServerLogin(Env.Server, out pLogin, out pPassword));
            Assert.Equal("cxnadmin/cxnadmin", pLogin + "/" + pPassword);
            // The stored column must not hold the typed password, yet GetServerLogin still returns
            // it as typed.
            Assert.NotEqual("cxnadmin", Env.Settings("SELECT LoginPassword FROM ServerLogins"));
            // The log file named by Logger.CurrentLogFileName must hold both the server version
            // banner and the login line.
            var pLog = File.ReadAllText(Logger.CurrentLogFileName);
            Assert.Contains("Connection version=12.5.1.11900-47", pLog);
            Assert.Contains("Logged into Connection as: cxnadmin", pLog);
            Assert.Empty(Ui.Boxes());
        }

        /// <summary>
        /// The rows cover a wrong password, an empty password, an unreachable host and a blank
        /// login name; each has its own report, and in each case the login form stays open.
        /// </summary>
        [Theory]
        [InlineData("localhost", "cxnadmin", "wrong", "wrong login name or password")]
        [InlineData("localhost", "cxnadmin", "", "wrong login name or password")]
        [InlineData("127.0.0.2", "cxnadmin", "cxnadmin", "Unable to reach the database on 127.0.0.2")]
        [InlineData("localhost", " ", "cxnadmin", "Enter the server name or address and a login name.")]
        public void Job1_FailedLoginIsReportedAndTheFormStays(string pServer, string pLogin, string pPassword, string pReport)
        {
            var f = TypeLogin(pServer, pLogin, pPassword);

            // The boxes are joined with '|' so the report can be found in any one of them.
            Assert.Contains(pReport, string.Join("|", Ui.Boxes()));
            Assert.True(Ui.Get(() => f.Visible && !Page1_MainForm.Default.Visible));
            // The login form is still open after a failed login, so the test disposes of it.
            Ui.Do(f.Dispose);
        }

        [Fact]
        public void Job2_Page1TakesTheSavedFolderAndFormatAndRefusesAMissingFolder()
        {
            var pDir = Env.Temp();
            // The folder and format go into My.Settings before Page 1 is made, so showing Page 1
            // reads them back. Reload at the end restores the persisted values for later tests.
            My.Settings.Default.CSVFolder = pDir;
            My.Settings.Default.FileFormat = 1;
            var p = Env.Fresh<Page1_MainForm>();
            Ui.Do(p.Show);

            // Page 1 shows the folder with a trailing slash added.
            Assert.Equal(pDir + "/", Ui.Get(() => p.TxtCSVFolderPath.Text));
            // FileFormat 1 selects the UTF-8 button, and an existing folder lets OKToProceed pass.
            Assert.True(Ui.Get(() => p.radioUtf8.Checked && p.OKToProceed()));
            Ui.Do(() => p.TxtCSVFolderPath.Text = pDir + "/missing");
            // A folder that does not exist makes OKToProceed return false, and the path in its
            // report also ends in a slash.
            Assert.False(Ui.Get(p.OKToProceed));
            Assert.Equal(new[] { "The output folder does not exist: " + pDir + "/missing/" }, Ui.Boxes());
            // Help opens Help\UserDataDump.htm beside the exe: the build puts it there.
            Assert.Contains("<html", File.ReadAllText(Path.Combine(Env.ExeDir, "Help", "UserDataDump.htm")).ToLower());
            My.Settings.Default.Reload();
        }

        [Fact]
        public void Job10_ExitAsksFirstAndNoKeepsThePage()
        {
            var p1 = Env.Fresh<Page1_MainForm>();
            var p4 = Env.Fresh<Page4_Execute>();
            // Exit is clicked on Page 1 and then on Page 4 with GO enabled. Each click asks the
            // same question, and both pages staying visible shows that the default reply keeps
            // them open.
            Ui.Do(() =>
            {
                p1.Show();
                p1.buttonExit.PerformClick();
                p4.Show();
                p4.buttonGO.Enabled = true;
                p4.buttonExit.PerformClick();
            });

            Assert.Equal(new[] { "Are you sure you want to exit?", "Are you sure you want to exit?" }, Ui.Boxes());
            Assert.True(Ui.Get(() => p1.Visible && p4.Visible));
        }
    }
}
