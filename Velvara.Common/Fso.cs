/*
 * Static file and directory helpers. Most methods pass their path through Factory.MapPath before
 * touching the disk, while Exists, ReadFile and WriteFile use the path exactly as given, so
 * callers must supply the matching kind of path. Reads and writes default to UTF-8 and open and
 * close a stream on every call.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.IO;
using System.Text;


namespace Velvara.Common
{
  public   static  class Fso
    {
        /// <summary>
        /// 文件是否存在
        /// </summary>
        /// <param name="FilePath"></param>
        /// <returns></returns>
        public static bool Exists(string FilePath)
        {
            // FileInfo.Exists is false for a directory, so only files count.
            FileInfo fso = new FileInfo(FilePath);
            return fso.Exists; 
        }
        /// <summary>
        /// 复制文件
        /// </summary>
        /// <param name="OldPath"></param>
        /// <param name="NewPath"></param>
        public static void CopyFile(string OldPath, string NewPath)
        {
            // The source check only decides whether the target is deleted first; in both branches
            // CopyTo's overwrite flag replaces an existing target.
            if (Exists(Factory.MapPath(OldPath)))
            {
                DeleteFile(NewPath); 
                FileInfo fso = new FileInfo(Factory.MapPath(OldPath));
                fso.CopyTo(Factory.MapPath(NewPath), true);
            }
            else
            {
                FileInfo fso = new FileInfo(Factory.MapPath(OldPath));
                fso.CopyTo(Factory.MapPath(NewPath), true); 
            }
        }
        /// <summary>
        /// 移动文件
        /// </summary>
        /// <param name="OldPath"></param>
        /// <param name="NewPath"></param>
        public static void MoveFile(string OldPath, string NewPath)
        {
            
                // The directory comes from the unmapped NewPath, and CreateDirectory maps it
                // before creating it.
                string dirpath = Path.GetDirectoryName(NewPath); 
            if(!Exists ( dirpath ) )  
            CreateDirectory(dirpath ); 
            if (Exists(Factory.MapPath(OldPath)))
            {
                // FileInfo.MoveTo throws when the target already exists, so any existing target is
                // deleted first.
                DeleteFile(NewPath); 
                FileInfo fso = new FileInfo(Factory.MapPath(OldPath));
                fso.MoveTo(Factory.MapPath(NewPath));
            }
            else
            {
                FileInfo fso = new FileInfo(Factory.MapPath(OldPath));
                fso.MoveTo(Factory.MapPath(NewPath)); 
            }
        }
        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="FilePath"></param>
        public static void DeleteFile(string FilePath)
        {
            FileInfo fso = new FileInfo(Factory.MapPath(FilePath));
            if (fso.Exists)
            {
                // An absent file is a no-op rather than an error.
                fso.Delete();
            }
        }

        /// <summary>
        /// 创建文件夹
        /// </summary>
        /// <param name="DirPath"></param>
        public static void CreateDirectory(string DirPath)
        {
            string path = Factory.MapPath(DirPath);
            DirectoryInfo fso = new DirectoryInfo(path);
            if (!fso.Exists)
            {
                // Directory.CreateDirectory also creates any absent parent folders.
                Directory.CreateDirectory(path); 
            }
        }
        /// <summary>
        /// 删除文件夹
        /// </summary>
        /// <param name="DirPath"></param>
        public static void DeleteDirectory(string DirPath)
        {
            DirectoryInfo fso = new DirectoryInfo(Factory.MapPath(DirPath));
            if (fso.Exists)
            {
               // Recursive delete: all files and subfolders are removed with the folder.
               fso .Delete (true ); 
            }
        }

        public static long FileSize(string FilePath)
        {
            FileInfo fso = new FileInfo(Factory.MapPath(FilePath));
            if (fso.Exists)
            {
              return   fso.Length;  
            }
            // Absent and empty files both report 0 bytes.
            return 0; 
        }
        public static string ReadFile(string FilePath)
        {
            return ReadFile(FilePath, Encoding .GetEncoding ("UTF-8"  ));  
        }
        public static string ReadFile(string FilePath, Encoding  Encode)
        {
            if (Exists(FilePath))
            {
                // This StreamReader constructor still honours a byte order mark, so a file that
                // has one is decoded by that mark rather than by Encode.
                StreamReader sr = new StreamReader(FilePath, Encode);
                string file = sr.ReadToEnd();
                sr.Close(); sr.Dispose();
                return file;
            } 
            // An absent file and an empty file both produce an empty string.
            return "";
        }
        public static void WriteFile(string FilePath, string Content)
        {
            WriteFile(FilePath, Content, false, Encoding .GetEncoding ("UTF-8"  ));  
        }
        /// <summary>
        /// 写入文件
        /// </summary>
        /// <param name="FilePath"></param>
        /// <param name="Content"></param>
        /// <param name="Append"></param>
        public static void WriteFile(string FilePath, string Content, bool Append)
        {
            WriteFile(FilePath, Content, Append, Encoding .GetEncoding ("UTF-8"  ));  
        }

        public static void WriteFile(string FilePath, string Content, bool Append,Encoding Encode)
        {

            // Append false creates or truncates the file, and true adds to its end; the folder
            // must already exist, because StreamWriter does not create it.
            StreamWriter wt = new StreamWriter(FilePath, Append, Encode);//追加写入文件
            wt.Write(Content);
            wt.Close(); wt.Dispose();

        }


    }
}
