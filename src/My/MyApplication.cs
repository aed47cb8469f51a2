/*
 * Starts the program through the Visual Basic application framework. Main sets Windows Forms
 * rendering options and runs a single-instance MyApplication. Its constructor records the
 * command-line arguments in GlobalItems.CLIArguments, and OnCreateMainForm supplies
 * RemoteLoginForm.Default as the main form.
 */
namespace Calranex.Unity.Connection.UserDataDump.My
{
    using Microsoft.VisualBasic.ApplicationServices;
    
    /// <summary>
    /// Class implementing App.Main().
    /// </summary>
    public class MyApplication : WindowsFormsApplicationBase
    {
        /// <summary>
        /// Windows Forms and the clipboard both require an STA thread.
        /// </summary>
        [global::System.STAThreadAttribute()]
        private static void Main(string[] args)
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
            MyApplication app = new MyApplication();
            app.Run(args);
        }
        
        /// <summary>
        /// Creates a new <see cref="MyApplication"/>.
        /// </summary>
        public MyApplication() : 
                base(Microsoft.VisualBasic.ApplicationServices.AuthenticationMode.Windows)
        {
            GlobalItems.CLIArguments = "";
            
            for (int i = 0; i < CommandLineArgs.Count; i++)
            {
                // Each argument is followed by a space, so arguments a and b give a b with a
                // trailing space.
                GlobalItems.CLIArguments += CommandLineArgs[i] + " ";
            }

            this.IsSingleInstance = true;
            this.EnableVisualStyles = true;
            this.SaveMySettingsOnExit = true;
            this.ShutdownStyle = Microsoft.VisualBasic.ApplicationServices.ShutdownMode.AfterAllFormsClose;
        }

        /// <summary>
        /// Called to create the Application Main Form.
        /// </summary>
        protected override void OnCreateMainForm()
        {
            this.MainForm = RemoteLoginForm.Default;

        }
    }
}
