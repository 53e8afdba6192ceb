/*
 * Shows a WPF message box without blocking the caller. Each Show queues the work on the thread
 * pool, where SetMessage applies the current language to that thread. It then shows the box on the
 * UI dispatcher, owned by the active window or, if there is none, the main window. The optional
 * warning text becomes the caption.
 */
using System.Linq;
using System.Threading;
using System.Windows;

namespace SOLDERIA.Helpers
{
    public static class NolockMessageBox
    {
        public static void Show(string message)
        {
            ThreadPool.QueueUserWorkItem(a =>
            {
                SetMessage(message);
            });
        }
        static void SetMessage(string message, string warning = "")
        {
            LocalizationHelper.ChangeAppLanguage(ApplicationManager.Instance.ActualLanguage);
            
            Application.Current.Dispatcher.Invoke(() =>
            {
                
                Window prevWindow = Application.Current.Windows.OfType<Window>().SingleOrDefault(w => w.IsActive);
                if (prevWindow == null)
                {
                    prevWindow = Application.Current.MainWindow;
                }
                prevWindow.Dispatcher.Invoke(() => MessageBox.Show(prevWindow, message, warning));
            });
        }

        internal static void Show(string error, string warning)
        {
            ThreadPool.QueueUserWorkItem(a =>
            {
                SetMessage(error, warning);
            });
        }
    }
}
