using System;
using System.Windows;
using System.Windows.Controls;

namespace TOFViewer
{
    /// <summary>
    /// Small helpers shared by the windows and controls: running work on the UI thread, and
    /// reading an integer edit field.
    /// </summary>
    public static class Helpers
    {
        /// <summary>
        /// Runs the action on the UI thread and waits for it; on the UI thread itself, or with no
        /// application running, it runs at once.
        /// </summary>
        public static void Invoke(Action action)
        {
            Application application = Application.Current;
            if (application == null || application.Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                application.Dispatcher.Invoke(action);
            }
        }

        /// <summary>
        /// Queues the action on the UI thread and returns without waiting; with no application
        /// running, it runs at once.
        /// </summary>
        public static void BeginInvoke(Action action)
        {
            Application application = Application.Current;
            if (application == null)
            {
                action();
            }
            else
            {
                application.Dispatcher.BeginInvoke(action);
            }
        }

        /// <summary>
        /// Parses, clamps and stores one integer field. It returns true only when the stored value
        /// changes. Text that cannot be parsed returns false and leaves the field and the text box
        /// untouched; a value outside minimumValue..maximumValue is clamped and written back to
        /// the text box.
        /// </summary>
        public static bool GetValidatedInt32EditFieldValue(TextBox textBox, int minimumValue, int maximumValue, ref int actualValue)
        {
            return MainWindow.GetValidatedInt32EditFieldValue(textBox, minimumValue, maximumValue, ref actualValue);
        }
    }
}
