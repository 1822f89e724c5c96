/*
 * Ends at most one running process matching a given name, then optionally sleeps for a set number
 * of milliseconds before reporting whether one was found.
 */
using System.Diagnostics;
using System.Threading;

namespace Sage.Zenvato.UpdateSetup
{
    class KillProcess
    {
        string appToKill;
        int waitPeriod;
        public KillProcess(string appToKill):this(appToKill, 0)
        {
        }
        public KillProcess(string appToKill, int waitPeriod)
        {
            this.appToKill = appToKill;
            this.waitPeriod = waitPeriod;
        }
        public bool Execute()
        {
            Process[] processes = System.Diagnostics.Process.GetProcessesByName(appToKill);
            if (processes != null && processes.Length > 0)
            {
                // Only the first match is killed; other instances with the same name keep running.
                processes[0].Kill();
                if (waitPeriod > 0)
                    Thread.Sleep(waitPeriod);
                return true;
            }
            return false;
        }
    }
}
