/*
 * Runs the built updater as a separate process inside a temporary app folder, then checks the
 * files it leaves and the console text it prints. Each test first builds a folder holding
 * tmp/app.zip. Run then starts the process there, feeds it keys and collects all its output.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace TaokeUpdate.Tests
{
    public class UpdateTests
    {
        /// <summary>
        /// Resolved next to the test assembly, so the updater DLL must be copied to the test output
        /// folder.
        /// </summary>
        static string Dll = Path.Combine(AppContext.BaseDirectory, "TaokeUpdate.dll");

        // A fresh app folder with tmp/app.zip
        static string AppFolder()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(dir, "tmp"));
            // These three bytes let the success test recognise the applied content afterwards.
            File.WriteAllBytes(Path.Combine(dir, "tmp", "app.zip"), new byte[] { 1, 2, 3 });
            return dir;
        }

        // Runs the command in the app folder, writes keys to its input and returns its output
        static string Run(string dir, string file, string args, string keys)
        {
            ProcessStartInfo psi = new ProcessStartInfo(file, args);
            psi.WorkingDirectory = dir;
            psi.RedirectStandardInput = true;
            psi.RedirectStandardOutput = true;
            using Process p = Process.Start(psi);
            p.StandardInput.Write(keys);
            // Closing input after the keys gives the process end-of-input instead of a wait for
            // more keys.
            p.StandardInput.Close();
            // Output is read to the end before WaitForExit, so a full output pipe cannot block the
            // child while the test waits.
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output;
        }

        [Fact]
        public void AppliesUpdateAndStartsMainApp()
        {
            string dir = AppFolder();
            Directory.CreateDirectory(Path.Combine(dir, "resources"));
            File.WriteAllBytes(Path.Combine(dir, "resources", "app.asar"), new byte[] { 9 });
            // The executable is copied in so that the launch step can succeed.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "taokezhushou.exe"), Path.Combine(dir, "taokezhushou.exe"));

            string output = Run(dir, "dotnet", Dll, "");
            // The old single byte { 9 } must be replaced by the package bytes { 1, 2, 3 }.
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(dir, "resources", "app.asar")));
            Assert.False(Directory.Exists(Path.Combine(dir, "tmp")));
            Assert.Contains("taokezhushou.exe started: release release update", output);

            // Nothing pending: the main app starts all the same
            Assert.Contains("taokezhushou.exe started: release release update", Run(dir, "dotnet", Dll, ""));
        }

        [Fact]
        public void ReportsFailuresAndKeepsUpdate()
        {
            string dir = AppFolder();
            // ReadKey needs a terminal: script gives it one
            string output = Run(dir, "script", "-qec \"dotnet " + Dll + "\" /dev/null", "ab");
            // This folder has no resources directory and no executable, so both the copy and the
            // launch are expected to fail and be reported.
            Assert.Contains("文件拷贝或删除失败", output);
            Assert.Contains("无法启动程序", output);
            Assert.Contains(Path.Combine(dir, "taokezhushou.exe"), output);
            // After a failed copy, the package is expected to remain in tmp.
            Assert.True(File.Exists(Path.Combine(dir, "tmp", "app.zip")));
        }
    }
}
