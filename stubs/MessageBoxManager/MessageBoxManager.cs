// Stand-in for MessageBoxManager, a class in namespace System.Windows.Forms that relabels the
// buttons of Win32 message boxes through a Windows hook. Written from the program's caller,
// Helpers/LocalizationHelper.cs, which sets OK, Yes and No and then calls Register().
// This stand-in installs no hook: Register() only stores the labels in force, and message
// boxes keep the system's own button texts.
namespace System.Windows.Forms
{
    /// <summary>
    /// Holds the button labels for message boxes.
    /// </summary>
    public static class MessageBoxManager
    {
        /// <summary>
        /// Label for the OK button.
        /// </summary>
        public static string OK = "OK";

        /// <summary>
        /// Label for the Yes button.
        /// </summary>
        public static string Yes = "Yes";

        /// <summary>
        /// Label for the No button.
        /// </summary>
        public static string No = "No";

        // The labels taken by the last Register(); with no hook, nothing reads them.
        private static string registeredOK;
        private static string registeredYes;
        private static string registeredNo;

        /// <summary>
        /// Takes the current labels as the ones in force. It may be called again after the
        /// labels change (the program does so on each change of language).
        /// </summary>
        public static void Register()
        {
            registeredOK = OK;
            registeredYes = Yes;
            registeredNo = No;
        }
    }
}
