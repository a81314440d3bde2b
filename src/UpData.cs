/*
 * Holds fixed relative folder names and a static list that GetDirs fills by walking a folder tree
 * depth first, skipping the Backups folder. CopyFiles copies the files of one folder but not its
 * subfolders, so callers loop over the list to copy a whole tree. The list keeps growing across
 * calls until a caller clears it.
 */
using System.Collections.Generic;
using System.IO;


namespace Updatedemo
{
    class UpData
    {

        /// <summary>
        /// This is the root scanned for the backup; the root itself is never added by GetDirs.
        /// </summary>
        public static string Programpath = "./";
        public static string Backupspath = "./Backups";
        public static string Silentpath = "./SilentTemp";

        /// <summary>
        /// Used only for the existence check; Program spells the same path out literally when it
        /// copies.
        /// </summary>
        public static string Pathtemp = "./UpdateTemp";

        /// <summary>
        ///利用泛形读取路径中的文件夹
        /// </summary>
        public static List<string> PathDir = new List<string>();
        
        /// <summary>
        /// 获取路径中的文件夹。利用递归的方法读取所有的文件夹
        /// </summary>
        /// <param name="dirPath"></param>
        public void GetDirs(string dirPath)
        {
            //查询路径中是否有文件夹，如果有返回一个当前路径的文件夹数组
            if (Directory.GetDirectories(dirPath).Length > 0)
            {

                string [] strarrDirectory = Directory.GetDirectories(dirPath);
                for (int i = 0; i < strarrDirectory.Length; i++)
                {
               
                        string PathDirection = strarrDirectory[i];//取得数组中的值
                        // This is a plain string comparison, so Backups is skipped only when its
                        // path reads exactly ./Backups, as it does when ./ is scanned. Its
                        // subfolders are skipped as well, because the recursion stops there.
                        if (PathDirection != Backupspath)
                        {
                            //将当前目录下的文件夹路径加入泛形中
                            PathDir.Add(PathDirection);
                            //回调当前目录下的文件夹
                            GetDirs(PathDirection);
                        }
                
                }
                


            }

        }

        ///<summary>
        ///复制文件到目标目录中，文件名会和Filepath中的文件的文件名一致
        ///</summary>
        /// Filepath 源文件夹路径
        ///ToPath 目标文件夹路径
        public void CopyFiles(string Filepath, string ToPath)
        {

            //判断ToPath文件夹路径中是否存在，不存在创建
            if (!Directory.Exists(ToPath))
                Directory.CreateDirectory(ToPath);

            //windows操作系统中的复制方式
            //将Filepath文件夹中的文件路径写入数组并返回
            string [] strarrFile =  Directory.GetFiles(Filepath);
            // Only files directly in Filepath are copied, and targets with the same name are
            // overwritten. An empty folder still gets its target folder created above.
            for (int i = 0; i < strarrFile.Length; i++)
            {
                
                string SourceFile = strarrFile[i];//取得数组中的值
                //复制文件方法需要获取文件名
                //File.Copy(文件名， 目标文件夹路径 + “/” + 文件名, 是否替换)
                //Path.GetFileName(获取文件名)
                File.Copy(SourceFile, ToPath + "/" + Path.GetFileName(SourceFile), true);
                
            }

        }




    }
}
