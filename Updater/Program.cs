namespace Updater
{
    internal class Program
    {
        private static void Main(string[] args)
        {
			System.IO.Directory.CreateDirectory(System.IO.Path.Combine("misc", "updater"));
			// A missing source file throws, ending the program before the launch.
			System.IO.File.Copy("assembly\\installlogicupdate.exe", "misc\\updater\\installlogicupdate.exe",true);
			System.IO.File.Copy ("assembly\\installlogicupdate.exe.config", "misc\\updater\\installlogicupdate.exe.config",true);
			System.IO.File.Copy("assembly\\pda.config.dll","misc\\updater\\pda.config.dll",true);
			System.IO.File.Copy ("assembly\\GetNormalWindowPlacement.dll", "misc\\updater\\GetNormalWindowPlacement.dll",true);
			System.IO.File.Copy ("assembly\\PDA.LOGic.License.dll", "misc\\updater\\PDA.LOGic.License.dll",true);
			System.IO.File.Copy ("assembly\\pda.encryption2.dll", "misc\\updater\\pda.encryption2.dll",true);
			System.IO.File.Copy ("assembly\\PDA.UtilFunctions.dll", "misc\\updater\\PDA.UtilFunctions.dll",true);
			// Start does not wait, so Main returns while the updater runs.
			System.Diagnostics.Process.Start("misc\\updater\\installlogicupdate.exe");
        }
    }
}
