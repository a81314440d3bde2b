/*
 * Replaces the files of the HSPET program with staged copies and restarts it. With any argument it
 * only kills every process named HSPET or HSPET.vshost, in two passes 500 ms apart, and starts
 * HSPET.exe again. Without arguments it applies a silent update from ./SilentTemp if that folder
 * exists. Otherwise it backs the program folder up to ./Backups, copies ./UpdateTemp over the
 * program folder, deletes both folders and restarts HSPET.exe. Folder walks go through
 * UpData.GetDirs, which fills the shared static list UpData.PathDir that each copy loop then
 * reads.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace Updatedemo
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                if (args.Length >= 1)  //调用此程序带参数运行
                {
                    Process[] ps = Process.GetProcesses(); //结束程序名
                    // Names are compared exactly, so only processes named HSPET or HSPET.vshost
                    // are killed and every other process is left alone.
                    for (int i = 0; i <= ps.Length - 1; i++)
                    {
                        if (ps[i].ProcessName == "HSPET.vshost")
                        {
                            ps[i].Kill();
                        }
                        else if (ps[i].ProcessName == "HSPET")
                        {
                            ps[i].Kill();
                        }
                    }
                    // Kill does not wait for the process to exit. The pause and second pass catch
                    // an HSPET instance that was still running or starting during the first pass.
                    Thread.Sleep(500);
                    Process[] pss = Process.GetProcesses(); //结束HSPET程序名
                    for (int i = 0; i <= pss.Length - 1; i++)
                    {
                        if (pss[i].ProcessName== "HSPET.vshost")
                        {
                            pss[i].Kill();
                        }
                        else if (pss[i].ProcessName == "HSPET")
                        {
                            pss[i].Kill();
                        }
                    }
                    // Like every path in this program, HSPET.exe is resolved against the current
                    // working directory.
                    Process.Start("HSPET.exe"); //启动HSPET程序
                    Application.Exit();
                }
                else
                {
                    if (Directory.Exists(UpData.Silentpath))
                    {
                        // In the silent branch the processes are killed in a single pass with no
                        // pause before the copying starts.
                        Process[] ps = Process.GetProcesses(); //结束程序名
                        for (int i = 0; i <= ps.Length - 1; i++)
                        {
                            if (ps[i].ProcessName == "HSPET.vshost")
                            {
                                ps[i].Kill();
                            }
                            else if (ps[i].ProcessName == "HSPET")
                            {
                                ps[i].Kill();
                            }
                        }
                        //静默更新
                        UpData up = new UpData();
                        // Lists every subfolder of ./SilentTemp at any depth, parents before their
                        // children. Because CopyFiles creates each target folder, the program tree
                        // gets the same shape.
                        up.GetDirs(UpData.Silentpath);//获取静默更新（Temp）目录
                        foreach (string item in UpData.PathDir)
                        {
                            int index = item.IndexOf(UpData.Silentpath);   //查找文件目录位置 
                            // For example, "./SilentTemp\sub" without the stage's name
                            // becomes "\sub" and is copied to ".\sub".
                            string Filepath = item.Substring(index + UpData.Silentpath.Length); //去掉 ./SilentTemp 
                            string ToPath ="."+ Filepath;  //设置目标路径
                            up.CopyFiles(item, ToPath);
                        }
                        // Subfolders are copied first and the loose files at the top of
                        // ./SilentTemp last. This branch ends after the delete and does not start
                        // HSPET.exe.
                        up.CopyFiles(UpData.Silentpath, "./"); //把Temp目录里面的文件复制到程序文件目录
                        DirectoryInfo di = new DirectoryInfo(UpData.Silentpath);
                        di.Delete(true);  //删除Temp文件目录
                    }
                    else
                    {
                        Process[] ps = Process.GetProcesses(); //结束程序名
                        for (int i = 0; i <= ps.Length - 1; i++)
                        {
                            if (ps[i].ProcessName == "HSPET.vshost")
                            {
                                ps[i].Kill();
                            }
                            else if (ps[i].ProcessName == "HSPET")
                            {
                                ps[i].Kill();
                            }
                        }
                        Thread.Sleep(500);
                        Process[] pss = Process.GetProcesses(); //结束HSPET程序名
                        for (int i = 0; i <= pss.Length - 1; i++)
                        {
                            if (pss[i].ProcessName == "HSPET.vshost")
                            {
                                pss[i].Kill();
                            }
                            else if (pss[i].ProcessName == "HSPET")
                            {
                                pss[i].Kill();
                            }
                        }
                        //备份文件夹不存在，创建文件夹
                        bool isDir = Directory.Exists(UpData.Backupspath);
                        if (!isDir)
                        {
                            Directory.CreateDirectory(UpData.Backupspath);
                        }
                        // Prints "./Backups".
                        Console.WriteLine(UpData.Backupspath);
                        //备份更新程序
                        UpData upp = new UpData();
                        // Walks the whole program folder but skips the ./Backups subtree, so the
                        // backup never copies into itself. ./UpdateTemp is not skipped and is
                        // backed up as well.
                        upp.GetDirs(UpData.Programpath);//获取程序目录
                        // Adding "./" makes the loop also back up the files at the top of the
                        // program folder.
                        UpData.PathDir.Add("./");
                        foreach (string item in UpData.PathDir)
                        {
                            // Every listed path starts with "./", so the first dot is at 0. For
                            // example, "./lib" becomes "/lib" and is copied to "./Backups/lib",
                            // while "./" becomes "/" and goes to "./Backups/".
                            int index = item.IndexOf("."); //查找文件目录位置 
                            string Filepath = item.Substring(index + 1); //去掉 .Backups\ 
                            string ToPath = UpData.Backupspath + Filepath;  //设置目标路径
                            upp.CopyFiles(item, ToPath);
                        }
                        // GetDirs only ever appends to the static list. Without this clear, the
                        // next loop would walk the program folders again as well.
                        UpData.PathDir.Clear();
                        //更新文件

                        bool IsDir = Directory.Exists(UpData.Pathtemp);
                        if (!IsDir)
                        {
                            // With nothing to apply, the program returns here; ./Backups stays on
                            // disk and HSPET.exe is not restarted.
                            return; //退出程序
                        }
                        upp.GetDirs(UpData.Pathtemp);//获取程序目录
                        foreach (string item in UpData.PathDir)
                        {
                            int index = item.IndexOf(UpData.Pathtemp); //查找文件目录位置 
                            // Cutting off "./UpdateTemp" gives the same mapping as
                            // the silent path.
                            string Filepath = item.Substring(index + UpData.Pathtemp.Length); //去掉 ./UpdateTemp 
                            string ToPath = "." + Filepath;  //设置目标路径
                            upp.CopyFiles(item, ToPath);
                        }
                        // As in the silent branch, the top-level files are copied after the
                        // subfolders.
                        upp.CopyFiles(UpData.Pathtemp, "./");
                        DirectoryInfo di = new DirectoryInfo(UpData.Pathtemp);
                        di.Delete(true); //删除temp文件
                        DirectoryInfo dii = new DirectoryInfo(UpData.Backupspath);
                        // The backup is removed only after every copy and the temp-folder delete
                        // have succeeded.
                        dii.Delete(true); //删除backup文件
                        Process.Start("HSPET.exe"); //启动HSPET程序
                        Application.Exit();
                    }
                }
            }
            catch
            {
                // Reached on any exception. Files copied so far stay in place, and ./Backups is
                // left on disk if it was created.
                Application.Exit();
            }
        }
    }
}
