/*
 * Applies a staged update by copying tmp/app.zip over resources/app.asar under the working
 * directory and then deleting tmp, then starts the main executable with fixed arguments and exits.
 * A failure in either step is printed and waits for a key press, but does not stop the rest of the
 * run.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace TaokeUpdate
{
    class Program
    {
        static void Main(string[] args)
        {
            // All paths resolve against the current working directory, not the updater's own
            // location, so it must be started from the application folder.
            string appDir = Environment.CurrentDirectory;
            string zipName = "app.zip";
            string asarName = "app.asar";
            string exeName = "taokezhushou.exe";
            string arguments = "release release update";

            // 临时目录
            string tmpDir = Path.Combine(appDir, "tmp");
            string sourceZip = Path.Combine(tmpDir, zipName);

            // resources 目标目录
            string resourcesDir = Path.Combine(appDir, "resources");
            string targetAsar = Path.Combine(resourcesDir, asarName);

            // 如果 tmp 和 zip 存在
            if (Directory.Exists(tmpDir) && File.Exists(sourceZip))
            {
                // If the copy throws, the delete is skipped and tmp stays for the next run.
                try
                {
                    // 拷贝并覆盖 app.asar
                    File.Copy(sourceZip, targetAsar, overwrite: true);

                    // 删除 tmp 目录
                    Directory.Delete(tmpDir, recursive: true);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("文件拷贝或删除失败：" + ex.Message);
                    Console.WriteLine("按任意键继续...");
                    Console.ReadKey();
                }
            }

            // 启动 exe
            string exePath = Path.Combine(appDir, exeName);
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo(exePath, arguments);
                // Start does not wait, so the launched application keeps running after this
                // process exits.
                Process.Start(psi); // 启动主应用
            }
            catch (Exception ex)
            {
                Console.WriteLine("无法启动程序，" + ex.Message+exePath);
                Console.WriteLine("按任意键退出...");
                Console.ReadKey();
            }


            // 更新助手时，更新助手需要退出
            Environment.Exit(0);
        }
    }
}
