/*
 * Empties a folder tree by hand: it deletes the files first, then recurses into each subfolder,
 * and it logs any exception instead of throwing it.
 */
using System;

namespace Sense.Algorithm.Silicon
{
    /// <summary>
    /// 文件操作
    /// </summary>
    public static class FileExec
    {
        public static void DeleteDirRecu(string path)  //这个应该不会用
        {
            try
            {
                System.IO.DirectoryInfo fatherFolder = new System.IO.DirectoryInfo(path);
                System.IO.DirectoryInfo[] childFolders = fatherFolder.GetDirectories();
                System.IO.FileInfo[] childFiles = fatherFolder.GetFiles();
                // A folder is removed only when it is already empty at the moment it is listed, so
                // a folder that held files is left empty but still in place.
                if (childFolders.Length + childFiles.Length == 0)
                {
                    System.IO.Directory.Delete(path, true);
                }
                if (childFiles.Length != 0)
                {
                    for (int j = 0; j < childFiles.Length; j++)
                    {
                        // Child paths are built by joining with "/" and the child's name.
                        string tempPath = path + "/" + childFiles[j].Name.ToString();
                        System.IO.File.Delete(tempPath);
                    }
                }
                if (childFolders.Length != 0)
                {
                    for (int j = 0; j < childFolders.Length; j++)
                    {
                        string tempPath = path + "/" + childFolders[j].Name.ToString();
                        DeleteDirRecu(tempPath);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure ends only the current call, so the rest of its files and subfolders
                // are skipped; a failure inside a recursive call is caught there, and the parent
                // goes on.
                AppLog.Error("删除文件:" + ex.Message);
            }
        }
    }
}
