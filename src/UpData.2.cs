/*
 * Holds the fixed relative folders the updater uses and two helpers. GetDirs walks a folder tree
 * and appends every subfolder path, parents before children, to the static PathDir. CopyFiles
 * copies a single folder's own files into a target folder. Callers walk first, then copy each
 * listed folder, and must clear PathDir between walks themselves.
 */
using System.Collections.Generic;
using System.IO;

namespace Updatedemo
{
    class UpData
    {
        public static string Programpath="./"; //程序文件路径
        public static string Backupspath = "./Backups";  //备份地址
        public static string Silentpath = "./SilentTemp";    //静默更新地址
        public static string Pathtemp = "./UpdateTemp"; //更新文件路径
        public static List<string> PathDir = new List<string>(); //获取各个文件夹名称
        /// <summary>
        /// 获取备份目录
        /// </summary>
        /// <param name="dirPath">指定路径</param>
        public void GetDirs(string dirPath)
        {
            if (Directory.GetDirectories(dirPath).Length > 0)
            {
                string[] dir = Directory.GetDirectories(dirPath);
                for (int i = 0; i < dir.Length; i++)
                {
                    string path = dir[i];
                    // An exact string match against "./Backups" skips that folder and its whole
                    // subtree.
                    if (path != Backupspath) //不会备份之前备份的文件
                    {
                        PathDir.Add(path);
                        GetDirs(path);
                    }                    
                }
            }
        }
        /// <summary>
        ///  文件复制
        /// </summary>
        /// <param name="Filepath">路径</param>
        /// <param name="ToPath">目标路径</param>
        public void CopyFiles(string Filepath, string ToPath)
        {
            if (!Directory.Exists(ToPath))
                Directory.CreateDirectory(ToPath);

            string[] files = Directory.GetFiles(Filepath);
            for (int i = 0; i < files.Length; i++)
            {
                string file = files[i];
                // Subfolders are not copied here, and true overwrites existing target files.
                File.Copy(file, ToPath + "/" + Path.GetFileName(file), true);
            }
        }
    }
}
