/*
 * Starts a program named in an ini file beside this executable and blocks until that program
 * exits. The constructor fixes the ini path. LaunchApp reads the name, derives a process name and
 * a full path from it, and passes the path of any running copy ahead of the caller's arguments.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace Sage.Zenvato.UpdateSetup
{
    class AppLauncher
    {
        const string m_appLaunchSection = "AppLauncher";
        const string m_appLaunchKey = "AppToLaunch";
        const int m_appLaunchSBCapacity = 1024;
        string m_appName = null;
        string m_processName = null;
        string m_iniFileName = null;
        string m_fileNameToPutIntoRunOnce = string.Empty;

        public AppLauncher(string iniFileName)
        {
            // The application base text and the ini name are joined into one string before Combine
            // sees it, so the name is appended directly with no separator added.
            m_iniFileName = System.IO.Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + iniFileName);
        }
        public bool LaunchApp(string parameters)
        {
            //Read the ini file
            m_appName = ReadAppNameFromFile();
            if (string.IsNullOrEmpty(m_appName))
            {
                return false;
            }
            // Process lookup uses the bare name, so "Setup.exe" and "sub\Setup.exe" both give
            // "Setup".
            m_processName = System.IO.Path.GetFileNameWithoutExtension(m_appName);
            // Combine returns the ini value unchanged when it is already a rooted path.
            m_appName = System.IO.Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase , m_appName);

            try
            {
                Process[] processes = System.Diagnostics.Process.GetProcessesByName(m_processName);
                if (processes.Length != 0)
                {
                    // Only the first matching process is used; when its main module can't be read
                    // (access denied, other bitness, or it has exited), no EXEPATH is passed.
                    try
                    {
                        m_fileNameToPutIntoRunOnce = processes[0].MainModule.FileName;
                    }
                    catch (System.ComponentModel.Win32Exception)
                    {
                    }
                    catch (InvalidOperationException)
                    {
                    }
                }
                // With a running copy at C:\App\Setup.exe and parameters "/q", the final arguments
                // are EXEPATH="C:\App\Setup.exe" /q; either part is dropped when blank.
                string exePathParam = string.IsNullOrWhiteSpace(m_fileNameToPutIntoRunOnce) ? string.Empty : "EXEPATH=\"" + m_fileNameToPutIntoRunOnce + "\"";
                string param = 
                    string.IsNullOrWhiteSpace(parameters) ? exePathParam : 
                    (string.IsNullOrWhiteSpace(exePathParam) ? parameters : exePathParam + " " + parameters);
                Process p = System.Diagnostics.Process.Start(m_appName, param);
                // This polls every two seconds instead of waiting on an event, so LaunchApp
                // returns only after the started program ends.
                while (!p.HasExited)
                {
                    p.Refresh();
                    Thread.Sleep(2000);
                }
                return true;
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
            catch (System.ComponentModel.Win32Exception)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }
        private string ReadAppNameFromFile()
        {
            // A missing key or file yields the empty default, which makes LaunchApp return false;
            // longer values are cut to fit the 1024-character buffer.
            StringBuilder iniData = new StringBuilder(m_appLaunchSBCapacity);
            Win32.GetPrivateProfileString(m_appLaunchSection, m_appLaunchKey,
            "", iniData, m_appLaunchSBCapacity, m_iniFileName);

            return iniData.ToString();
        }
    }
}
