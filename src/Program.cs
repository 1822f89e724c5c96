/*
 * The entry point first ends any running PeachUpd process and waits two seconds. It then rebuilds
 * its own command line and hands it to AppLauncher, which runs the program named in
 * UpdateSetup.ini. Any exception is swallowed.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Sage.Zenvato.UpdateSetup
{
    class UpdateSetupApp
    {
        const string OnlineUpdateAppName = "PeachUpd";
        const string UpdateSetupIniFile = "UpdateSetup.ini";

        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                // Kill OnlineUpdateApp
                KillProcess proc = new KillProcess(OnlineUpdateAppName, 2000);
                proc.Execute();

                // Arguments containing spaces are re-quoted and blank ones become empty entries;
                // for a, "b c" and a blank, the joined text is a "b c" plus a trailing space that
                // Trim removes.
                string paramString = args == null ? 
                    string.Empty : 
                    String.Join(" ", args.Select((a) => string.IsNullOrWhiteSpace(a) ? 
                        string.Empty : a.Contains(" ") ? "\"" + a + "\"" : a)).Trim();

                //Find out which application to launch
                AppLauncher SetupApp = new AppLauncher(UpdateSetupIniFile);
                SetupApp.LaunchApp(paramString);
            }
            catch (Exception)
            {
            }
        }
    }
    class Win32
    {
        const string KERNEL32_DLL = "kernel32.dll";

        [DllImport(KERNEL32_DLL, EntryPoint = "GetPrivateProfileStringA")]
        public static extern int GetPrivateProfileString(string lpApplicationName, 
           string lpKeyName, string lpDefault, StringBuilder lpReturnedString, 
           int nSize, string lpFileName);
    }
}
