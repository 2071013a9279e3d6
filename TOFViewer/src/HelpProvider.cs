/*
 * Opens a help file that sits in the entry executable's folder, or shows a dialog when it cannot.
 * A missing file and a failed launch each get their own message.
 */
namespace TOFViewer
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Windows;

    public static class HelpProvider
    {
        public static void ShowHelp(string fileName)
        {
            // The path is built from the running program's folder, not the current working
            // directory, so a bare fileName always resolves next to the executable.
            string filePath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\" + fileName;

            // Existence is checked first so the common not-found case shows the install hint
            // without trying a launch.
            if (File.Exists(filePath))
            {
                try
                {
                    System.Diagnostics.Process.Start(filePath);
                }
                catch (Exception exception)
                {
                    // The message is upper-cased before matching, so case does not matter. A
                    // launch that fails with this not-found text gets the same reinstall dialog as
                    // the missing-file branch below. Any other exception shows its raw message
                    // instead.
                    if (exception.Message.ToUpper().Contains("SYSTEM CANNOT FIND THE FILE SPECIFIED"))
                    {
                        MessageBox.Show("The selected ZMX Series help documentation was not found." + Environment.NewLine + "Please verify proper program installation (re-install may be required)." + Environment.NewLine + "Expected file location:" + Environment.NewLine + filePath, "ZMX Series Help Documention Not Found", MessageBoxButton.OK);
                    }
                    else
                    {
                        MessageBox.Show("There was a failure launching ZMX Series help documentation." + Environment.NewLine + "Please contact support to resolve this issue." + Environment.NewLine + "Error Details:" + Environment.NewLine + exception.Message, "ZMX Series Help Documention Launch Error", MessageBoxButton.OK);
                    }
                }
            }
            else
            {
                MessageBox.Show("The selected ZMX Series help documentation was not found." + Environment.NewLine + "Please verify proper program installation (re-install may be required)." + Environment.NewLine + "Expected file location:" + Environment.NewLine + filePath, "ZMX Series Help Documention Not Found", MessageBoxButton.OK);
            }
        }
    }
}
