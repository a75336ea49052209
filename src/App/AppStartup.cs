/*
 * Starts the Windows Forms program through the Visual Basic application model. Main sets the text
 * rendering default, then runs this thread's AppStartup from MyHost. The constructor fixes
 * instance, style, settings and shutdown behavior, and OnCreateMainForm supplies Form1 from the
 * shared form collection as the main form.
 */
namespace App
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows.Forms;
    using Microsoft.VisualBasic.ApplicationServices;

    [EditorBrowsable(EditorBrowsableState.Never), GeneratedCode("MyTemplate", "8.0.0.0")]
    internal class AppStartup : WindowsFormsApplicationBase
    {
        [DebuggerHidden, STAThread, EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static void Main(string[] args)
        {
            try
            {
                // This default must be set before any window is created, so it runs ahead of Run.
                Application.SetCompatibleTextRenderingDefault(UseCompatibleTextRendering);
            }
            finally
            {
            }
            MyServices.MyHost.Application.Run(args);
        }

        [DebuggerStepThrough]
        public AppStartup() : base(AuthenticationMode.Windows)
        {
            IsSingleInstance = false;
            EnableVisualStyles = true;
            SaveMySettingsOnExit = true;
            ShutdownStyle = ShutdownMode.AfterMainFormCloses;
        }

        [DebuggerStepThrough]
        protected override void OnCreateMainForm()
        {
            base.MainForm = MyServices.MyHost.Forms.GetForm1();
        }
    }
}
