/*
 * Runs Updater.exe under mono as a separate process, with a temporary root folder as its working
 * folder, and checks what it copies from root/assembly into root/misc/updater. A first run must
 * copy every listed file byte for byte. A second run must overwrite a file whose content changed.
 * A run with a file missing must exit non-zero with FileNotFoundException on standard error.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace UpdateTools.Tests
{
    public class UpdaterTests
    {
        private static readonly string[] StagedFiles =
        {
            "installlogicupdate.exe", "installlogicupdate.exe.config", "pda.config.dll", "GetNormalWindowPlacement.dll",
            "PDA.LOGic.License.dll", "pda.encryption2.dll", "PDA.UtilFunctions.dll"
        };

        [Fact]
        public void UpdaterStagesTheInstallerFilesReplacesThemOnARerunAndFailsOnAMissingOne()
        {
            string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            string assembly = Directory.CreateDirectory(Path.Combine(root, "assembly")).FullName;
            string staged = Path.Combine(root, "misc", "updater");
            try
            {
                // Only the installer is a real file, taken from the test's output folder; the
                // others get their own names as content, which is enough for the byte comparison.
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "installlogicupdate.exe"), Path.Combine(assembly, StagedFiles[0]));
                foreach (string name in StagedFiles.Skip(1))
                {
                    File.WriteAllText(Path.Combine(assembly, name), name);
                }

                Assert.Equal(0, RunUpdater(root, out _));
                foreach (string name in StagedFiles)
                {
                    Assert.Equal(File.ReadAllBytes(Path.Combine(assembly, name)), File.ReadAllBytes(Path.Combine(staged, name)));
                }

                // Changing one file's content checks that a rerun replaces an existing staged copy
                // rather than keeping the old one.
                File.WriteAllText(Path.Combine(assembly, "pda.config.dll"), "changed");
                Assert.Equal(0, RunUpdater(root, out _));
                Assert.Equal("changed", File.ReadAllText(Path.Combine(staged, "pda.config.dll")));

                File.Delete(Path.Combine(assembly, "pda.encryption2.dll"));
                Assert.NotEqual(0, RunUpdater(root, out string error));
                Assert.Contains("FileNotFoundException", error);
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        private static int RunUpdater(string root, out string error)
        {
            // The path is quoted so a base directory containing spaces stays one argument; the
            // test expects the updater's folders under the working directory it is given.
            var startInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Updater.exe") + "\"")
            {
                WorkingDirectory = root,
                UseShellExecute = false,
                RedirectStandardError = true
            };
            // MONO_IOMAP=all makes mono treat file paths case-insensitively and accept backslash
            // separators.
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process updater = Process.Start(startInfo))
            {
                // Standard error is read to the end before WaitForExit, since waiting first could
                // block if the updater fills the pipe's buffer.
                error = updater.StandardError.ReadToEnd();
                updater.WaitForExit();
                return updater.ExitCode;
            }
        }
    }
}
