using System;
using System.Diagnostics;
using System.Linq;

namespace PDA.UtilFunctions.winapi
{
    /// <summary>
    /// Keeps a single running instance of the program
    /// </summary>
    public class OneInstance
    {
        /// <summary>
        /// Ends this process when another process of the same program is already running
        /// </summary>
        public OneInstance()
        {
            if (OtherInstances().Length != 0)
            {
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Ends every other running process of the same program, so that this one stays
        /// </summary>
        public static void KillInstance()
        {
            foreach (Process process in OtherInstances())
            {
                process.Kill();
                process.WaitForExit();
            }
        }

        private static Process[] OtherInstances()
        {
            Process current = Process.GetCurrentProcess();
            return Process.GetProcessesByName(current.ProcessName).Where(p => p.Id != current.Id).ToArray();
        }
    }
}
