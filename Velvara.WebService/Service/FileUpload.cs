using System;
using System.IO;
using System.Web;
using Velvara.Common;
using Velvara.Data;
using Velvara.Model;

namespace Velvara.WebService.Service
{
    /// <summary>
    /// Service文件控制页
    /// </summary>
    public class FileUpload
    {
        /// <summary>
        /// 文件上传处理
        /// </summary>
        public void OutWrite()
        {
            string Mod = Velvara.Common.Factory.Request("Mod");
            string Folder = Velvara.Common.Factory.Request("CID");
            string Volume = Velvara.Common.Factory.Request("VID");
            HttpFileCollection Files = HttpContext.Current.Request.Files;
            HttpResponse Response = HttpContext.Current.Response;
            HttpPostedFile Files1 = null;
            try
            {
                Files1 = Files[0];
            }
            catch
            {
                Response.Write("102");
                Response.End();
            }

            Response.Cache.SetNoStore();
            Response.ContentType = "text/html";

            switch (Mod)
            {
                case "Editor": //Fckeditor编辑器
                    string FileStat = "0";
                    string FileUrl = string.Empty;
                    if (SiteLoad.Admin.AdminID <= 0)
                    {
                        FileStat = "101";//您尚未登录
                    }
                    else
                    {
                        if (Files1 == null)
                        {
                            FileStat = "102";//文件未上传
                        }
                        else if (Files1.ContentLength == 0)
                        {
                            FileStat = "102";//文件上传失败
                        }
                        else if (!Factory.CheckFile(Factory.FilterFile(Path.GetExtension(Files1.FileName).ToLower()), "jpg,gif,jpeg,png,bmp,rar,zip,tar,gz,txt"))
                        {
                            FileStat = "202";//文件类型不在允许范围
                        }
                        else
                        {
                            string Path = "Files/Attach/Month_" + DateTime.Now.ToString("yyMM");
                            string AbsPath = System.IO.Path.Combine(Factory.RootPath, Path);
                            if (!Directory.Exists(AbsPath))
                            {
                                Directory.CreateDirectory(AbsPath);
                            }
                            string FileName = DateTime.Now.ToString("yyMM") + "_" + Fetch.ToMd5(DateTime.Now.Year + "" + DateTime.Now.Month + DateTime.Now.Day + DateTime.Now.Hour + DateTime.Now.Minute + DateTime.Now.Second + DateTime.Now.Millisecond) + System.IO.Path.GetExtension(Files1.FileName);
                            Files1.SaveAs(System.IO.Path.Combine(AbsPath, FileName));
                            FileUrl = SiteLoad.Scheme.SiteUrl + "/" + Path + "/" + FileName;
                        }
                    }
                    Response.Write("<script type=\"text/javascript\">window.parent.OnUploadCompleted(" + FileStat + ",'" + FileUrl + "') ;</script>");
                    break;
                case "Face"://个人资料头像
                    string FileMsg = "#JN&UF*#$Y@&*#";
                    string Path2 = string.Empty;
                    if (SiteLoad.Admin.AdminID <= 0)
                    {
                        FileMsg = "101";//您尚未登录
                    }
                    else if (Files1 == null)
                    {
                        FileMsg = "102";//文件未上传
                    }
                    else if (Files1.ContentLength == 0)
                    {
                        FileMsg = "102";//文件上传失败
                    }
                    else if (!Factory.CheckFile(Factory.FilterFile(Path.GetExtension(Files1.FileName).ToLower()), "jpg,gif,jpeg,png,bmp"))
                    {
                        FileMsg = "202";//文件类型不在允许范围
                    }
                    else
                    {
                        string Path3Temp = SiteLoad.Scheme.SaveFace;
                        string AbsPath = System.IO.Path.Combine(Factory.RootPath, Path3Temp);
                        if (!Directory.Exists(AbsPath))
                        {
                            Directory.CreateDirectory(AbsPath);
                        }
                        string FileName = DateTime.Now.ToString("yyMM") + "_" + Fetch.ToMd5(System.DateTime.Now.Year + "" + System.DateTime.Now.Month + System.DateTime.Now.Day + System.DateTime.Now.Hour + System.DateTime.Now.Minute + System.DateTime.Now.Second + System.DateTime.Now.Millisecond) + System.IO.Path.GetExtension(Files1.FileName);
                        Files1.SaveAs(System.IO.Path.Combine(AbsPath, FileName));
                        Path2 = Path3Temp + "/" + FileName;
                    }
                    Response.Write(FileMsg == "#JN&UF*#$Y@&*#" ? Path2 : FileMsg);
                    break;
                case "Chapter"://漫画图片上传
                    string MsgShow = "#JN&UF*#$Y@&*#";
                    string MsgShow1 = string.Empty;
                    if (SiteLoad.Admin.AdminID <= 0)
                    {
                        MsgShow = "101";//您尚未登录
                    }
                    else if (!string.IsNullOrEmpty(Folder) && !string.IsNullOrEmpty(Volume))
                    {
                        try
                        {
                        for (int i = 0; i < Files.Count; i++)
                        {
                            HttpPostedFile PostedFiles = Files[i];
                            if (PostedFiles == null)
                            {
                                MsgShow += PostedFiles.FileName + "文件为空";
                                continue;
                            }
                            if (PostedFiles.ContentLength == 0)
                            {
                                MsgShow += PostedFiles.FileName + "文件为空";
                                continue;
                            }
                            if (!Factory.CheckFile(Factory.FilterFile(Path.GetExtension(PostedFiles.FileName).ToLower()), "jpg,gif,jpeg,png,bmp"))
                            {
                                MsgShow += PostedFiles.FileName + "为不允许文件类型";
                                continue;
                            }
                            string Path3 = "Files/Cartoon/";
                            Path3 += Folder + "/" + Volume;

                            string AbsPath = System.IO.Path.Combine(Factory.RootPath, Path3);

                            if (!IsInFolder(System.IO.Path.Combine(Factory.RootPath, "Files/Cartoon"), AbsPath))
                            {
                                MsgShow += PostedFiles.FileName + "保存路径无效";
                                continue;
                            }

                            if (!Directory.Exists(AbsPath))
                            {
                                Directory.CreateDirectory(AbsPath);
                            }
                            string FileName = DateTime.Now.ToString("yyMM") + "_" + Fetch.ToMd5(DateTime.Now.Year + "" + DateTime.Now.Month + DateTime.Now.Day + DateTime.Now.Hour + DateTime.Now.Minute + DateTime.Now.Second + DateTime.Now.Millisecond + "_" + i) + System.IO.Path.GetExtension(PostedFiles.FileName);

                            PostedFiles.SaveAs(System.IO.Path.Combine(AbsPath, FileName));

                            Velvara.Model.Chapter Model = new Velvara.Model.Chapter();
                            Model.ImgPath = Path3 + "/" + FileName;
                            Model.VolumeID = Fetch.ToLong(Volume);
                            Velvara.Data.Chapter DataBase = new Velvara.Data.Chapter();

                            if (DataBase.Add(Model))
                            {
                                MsgShow1 += PostedFiles.FileName + "上传成功<br />";
                            }
                        }
                        }
                        catch (Exception ex)
                        {
                            MsgShow += ex.Message;
                        }
                    }
                    Response.Write(MsgShow == "#JN&UF*#$Y@&*#" ? MsgShow1 : MsgShow);
                    break;
                case "ChapterEdit"://单图片编辑
                    string MsgShow2 = "#JN&UF*#$Y@&*#";
                    string MsgShow3 = string.Empty;
                    if (!string.IsNullOrEmpty(Volume))
                    {
                        string TopID = new Velvara.Data.Volume().GetModel(Fetch.ToLong(Volume)).ComicID.ToString();
                        if (SiteLoad.Admin.AdminID <= 0)
                        {
                            MsgShow2 = "101";//您尚未登录
                        }
                        else if (Files1 == null)
                        {
                            MsgShow2 += Files1.FileName + "文件为空";
                        }
                        else if (Files1.ContentLength == 0)
                        {
                            MsgShow2 += Files1.FileName + "文件为空";
                        }
                        else if (!Factory.CheckFile(Factory.FilterFile(Path.GetExtension(Files1.FileName).ToLower()), "jpg,gif,jpeg,png,bmp"))
                        {
                            MsgShow2 += Files1.FileName + "为不允许文件类型";
                        }
                        else if (!IsInFolder(System.IO.Path.Combine(Factory.RootPath, "Files/Cartoon"), System.IO.Path.Combine(Factory.RootPath, "Files/Cartoon/" + TopID + "/" + Volume)))
                        {
                            MsgShow2 += Files1.FileName + "保存路径无效";
                        }
                        else
                        {
                            string Path3 = "Files/Cartoon/";
                            Path3 += TopID + "/" + Volume;

                            string AbsPath = System.IO.Path.Combine(Factory.RootPath, Path3);

                            if (!Directory.Exists(AbsPath))
                            {
                                Directory.CreateDirectory(AbsPath);
                            }
                            string FileName = DateTime.Now.ToString("yyMM") + "_" + Fetch.ToMd5(DateTime.Now.Year + "" + DateTime.Now.Month + DateTime.Now.Day + DateTime.Now.Hour + DateTime.Now.Minute + DateTime.Now.Second + DateTime.Now.Millisecond) + System.IO.Path.GetExtension(Files1.FileName);

                            Files1.SaveAs(System.IO.Path.Combine(AbsPath, FileName));

                            MsgShow3 += Path3 + "/" + FileName;
                        }
                        Response.Write(MsgShow2 == "#JN&UF*#$Y@&*#" ? MsgShow3 : MsgShow2);
                    }
                    break;
            }
        }

        /// <summary>
        /// 判断路径是否位于指定目录之内
        /// </summary>
        private static bool IsInFolder(string baseFolder, string path)
        {
            try
            {
                string fullBase = System.IO.Path.GetFullPath(baseFolder).TrimEnd('\\', '/') + System.IO.Path.DirectorySeparatorChar;
                string fullPath = System.IO.Path.GetFullPath(path).TrimEnd('\\', '/') + System.IO.Path.DirectorySeparatorChar;
                return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }
    }
}
