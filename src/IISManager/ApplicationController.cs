namespace IISManager
{
    using MyServices;
    using System.Windows.Forms;

    /// <summary>
    /// The licence state of this copy and what the main window shows of it. Nothing here makes or
    /// accepts a key: the only state is 0, the unregistered trial, which processes at most
    /// TrialSiteLimit lines per start.
    /// </summary>
    internal static class ApplicationController
    {
        internal const int TrialSiteLimit = 5;

        /// <summary>
        /// Records the state that the licence check found. The unregistered trial (0) is the only
        /// state, and the one every copy starts in, so the limit stays as it is.
        /// </summary>
        internal static void SetLicenseState(int state)
        {
        }

        /// <summary>
        /// The number of lines a create run may process per start; 0 would mean no limit.
        /// </summary>
        internal static int GetSiteLimit()
        {
            return TrialSiteLimit;
        }

        /// <summary>
        /// Appends a line to the main window's text box.
        /// </summary>
        internal static void appendText(string text)
        {
            MyHost.Forms.GetForm1().tbInfo.AppendText(text + "\r\n");
        }

        /// <summary>
        /// Shows the register button of a form.
        /// </summary>
        internal static void updateBT_register(Form form, Button button)
        {
            button.Visible = true;
        }

        /// <summary>
        /// Shows the Register form, modal over its owner.
        /// </summary>
        internal static void ShowRegisterForm(Form owner)
        {
            MyHost.Forms.GetRegister().ShowDialog(owner);
        }
    }
}
