/*
 * Runs an update in one of two modes, chosen by whether the SilentTemp folder exists. Silent mode
 * copies the stage's root files and each subfolder's files into the working directory and then
 * deletes the stage. Otherwise it kills HSPET processes, backs up the working tree into Backups,
 * and copies UpdateTemp over the tree. It then deletes both temporary folders and restarts
 * HSPET.exe. Every copy loop reads UpData's static PathDir list, which GetDirs fills just before
 * it.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;



namespace Updatedemo
{
    class Program
    {
        static void Main(string[] args)
        {
            
            // Silent mode is chosen only because the staging folder exists; nothing inside it is
            // checked first.
            bool isSilent = Directory.Exists(UpData.Silentpath);

            if (isSilent)
            {
                UpData upData = new UpData();
                
                upData.GetDirs(UpData.Silentpath);
                
                foreach (string pathto in UpData.PathDir)
                {

                     // GetDirs returns paths that begin with the scanned root, so the root is
                     // found at index 0 and cut off. For example, ./SilentTemp\lib becomes \lib
                     // and then .\lib under the working directory.
                     int index = pathto.IndexOf(UpData.Silentpath);
                    string rpath = pathto.Substring(index + UpData.Silentpath.Length);			
                    string namestr = "." + rpath;
                    upData.CopyFiles(pathto, namestr);

 
                }
                upData.CopyFiles(UpData.Silentpath, "./");
                
                    DirectoryInfo tdirInfo = new DirectoryInfo(UpData.Silentpath);
                    // The stage is deleted recursively only after every listed folder has been
                    // copied.
                    tdirInfo.Delete(true);
            
            }
            else
            {
			
                Process[] processesList = Process.GetProcesses();
			
                // Both the hosted name and the plain name are killed. The process list is a
                // snapshot taken before the loop.
                for (int nn = 0; nn <= processesList.Length - 1; nn++)
                {

                    if (processesList[nn].ProcessName == "HSPET.vshost")
                    {
                        processesList[nn].Kill();
                    }
                    else
                    {
                        if (processesList[nn].ProcessName == "HSPET")
                        {
                            processesList[nn].Kill();
                        }
                    }
                }

                // After half a second a fresh snapshot is taken and the same names are killed
                // again, so processes that still show up in it are stopped too.
                Thread.Sleep(500);

                Process[] processesList2 = Process.GetProcesses();
            

                for (int nn = 0; nn <= processesList2.Length - 1; nn++)
                {

                    if (processesList2[nn].ProcessName == "HSPET.vshost")
                    {
                        processesList2[nn].Kill();
                    }
                    else
                    {
                        if (processesList2[nn].ProcessName == "HSPET")
                        {
                            processesList2[nn].Kill();
                        }
                    }
                }


                bool backupsExist = Directory.Exists(UpData.Backupspath);
                if (!backupsExist)
                {
                    //创建如果不存在，Backups文件夹，作为备份
                    Directory.CreateDirectory(UpData.Backupspath);
                }

                Console.WriteLine(UpData.Backupspath);

                UpData upData = new UpData();
                //首现读取更目录中的所有文件夹，并写入PathDir
                upData.GetDirs(UpData.Programpath);
                //添加根目录，因为GetDirs不会读取根目录
                UpData.PathDir.Add("./");

                //备份文件和目录
                foreach (string pathto in UpData.PathDir)
                {

                    // For ./lib the first dot is at index 0, which gives /lib and then
                    // ./Backups/lib. The root entry ./ maps to ./Backups/. Because the scan starts
                    // at ./, UpdateTemp is backed up as well.
                    int index = pathto.IndexOf(".");
                    string rpath = pathto.Substring(index + 1);//此处剔除“.”开始位置的字符，只要../FaBan的名字
                    string namestr = UpData.Backupspath + rpath;//此处组合成 ./Backups/FaBan名字

                    //复制文件
                    upData.CopyFiles(pathto, namestr);

 
                }

                UpData.PathDir.Clear();//清除以前的数据，因为后面还要读取./UpdateTemp中的文件夹信息
			
                //扫描是否有更新文件
                bool updateExists = Directory.Exists(UpData.Pathtemp);


                // With no update folder the run ends here, so the backup stays in place and HSPET
                // is not restarted.
                if (!updateExists)
                {
				
                    return;
                }

                //重新写入更新文件夹的目录
                upData.GetDirs("./UpdateTemp");

                //更新文件和目录
                foreach (string sr in UpData.PathDir)
                {

                        // With ./UpdateTemp cut off, ./UpdateTemp\lib gives \lib and
                        // then .\lib.
                        int index = sr.IndexOf("./UpdateTemp");
                        string rpath = sr.Substring(index + UpData.Pathtemp.Length);//此处剔除“./UpdateTemp”开始位置的字符，只要/.../FaBan名字
                        string namestr = "." + rpath;//此处组合成 ./FaBan名字

                        upData.CopyFiles(sr, namestr);

                }
                //文件根目录特殊处理，不然UpData.PathDir读取不了
                upData.CopyFiles("./UpdateTemp", "./");

                //删除临时文件夹
                DirectoryInfo dirInfo = new DirectoryInfo("./UpdateTemp");
                dirInfo.Delete(true);

                DirectoryInfo bdelete = new DirectoryInfo(UpData.Backupspath);
                // The backup is removed only after the update has been copied. It remains only if
                // an earlier step returns or throws.
                bdelete.Delete(true);

			   Process.Start("HSPET.exe");
			   System.Windows.Forms.Application.Exit();
            }
        }
    }
}
