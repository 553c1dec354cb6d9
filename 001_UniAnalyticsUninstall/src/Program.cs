/*
 * Finds "/u=<id>" command-line entries and, for each one, starts msiexec /x from the system folder
 * to uninstall that product, without waiting for it.
 */
using System;
using System.Diagnostics;

namespace UniAnalytics_Uninstall
{
    class Program
    {
        //uninstall.exe /u={ProductID that installed}
        static void Main(string[] args)
        {
            String[] arguments = Environment.GetCommandLineArgs();
            foreach (var argument in arguments)
            {
                String[] parameters = argument.Split('=');
                // The key match ignores case, and text after a second '=' is dropped, so "/U=a=b"
                // yields "a".
                if (parameters[0].ToLower() == "/u" && parameters.Length > 1)
                {
                    String ProductId = parameters[1];
                    String SystemFolder = Environment.GetFolderPath(Environment.SpecialFolder.System);
                    Process cmd = new Process();
                    cmd.StartInfo.FileName = SystemFolder + @"\msiexec.exe";
                    // Embedded quotes are removed so the id stays one quoted argument.
                    cmd.StartInfo.Arguments = " /x \"" + ProductId.Replace("\"", "") + "\"";

                    cmd.Start();
                }
            }
        }
    }
}
