/*
 * Receives files posted to the service and stores them under the site root, with Mod choosing the
 * kind of upload. Editor handles rich-text editor attachments, Face handles profile pictures,
 * Chapter takes a batch of comic page images recorded as Chapter rows, and ChapterEdit takes one
 * page image. No branch saves a file without a signed-in administrator, a non-empty file and an
 * accepted extension. Each saved file gets a name made of a yyMM prefix plus an MD5 of the current
 * time parts. Chapter and ChapterEdit pass their target folder through IsInFolder so that it stays
 * under Files/Cartoon.
 */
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
            // CID and VID are used only by the Chapter branches; ChapterEdit takes its comic
            // folder from the Volume record instead of from CID.
            string Mod = Velvara.Common.Factory.Request("Mod");
            string Folder = Velvara.Common.Factory.Request("CID");
            string Volume = Velvara.Common.Factory.Request("VID");
            HttpFileCollection Files = HttpContext.Current.Request.Files;
            HttpResponse Response = HttpContext.Current.Response;
            HttpPostedFile FirstFile = null;
            // Indexing an empty Files collection throws, so a request with no file gets "102" and
            // Response.End stops it before any branch runs.
            try
            {
                FirstFile = Files[0];
            }
            catch
            {
                Response.Write("102");
                Response.End();
            }

            // The reply is marked not storable and sent as text/html; for Editor, that reply is a
            // script that runs inside the upload frame.
            Response.Cache.SetNoStore();
            Response.ContentType = "text/html";

            switch (Mod)
            {
                case "Editor": //Fckeditor编辑器
                    // In this branch, 101 means not signed in, 102 a missing or empty file, 202 a
                    // refused extension, and "0" success together with the URL.
                    string FileStat = "0";
                    string FileUrl = string.Empty;
                    if (SiteLoad.Admin.AdminID <= 0)
                    {
                        FileStat = "101";//您尚未登录
                    }
                    else
                    {
                        if (FirstFile == null)
                        {
                            FileStat = "102";//文件未上传
                        }
                        else if (FirstFile.ContentLength == 0)
                        {
                            FileStat = "102";//文件上传失败
                        }
                        else if (!Factory.CheckFile(Factory.FilterFile(Path.GetExtension(FirstFile.FileName).ToLower()), "jpg,gif,jpeg,png,bmp,rar,zip,tar,gz,txt"))
                        {
                            // The extension is lowercased only for this check, so "photo.JPG"
                            // passes as ".jpg" while the saved name below keeps ".JPG".
                            FileStat = "202";//文件类型不在允许范围
                        }
                        else
                        {
                            // Editor attachments are grouped into one folder per month, named with
                            // the same yyMM value used as the file name prefix.
                            string AttachPath = "Files/Attach/Month_" + DateTime.Now.ToString("yyMM");
                            string AbsPath = System.IO.Path.Combine(Factory.RootPath, AttachPath);
                            if (!Directory.Exists(AbsPath))
                            {
                                Directory.CreateDirectory(AbsPath);
                            }
                            // The empty string after Year turns the rest into string
                            // concatenation; without it, Year + Month + Day and the other parts
                            // would be added as integers before hashing.
                            string FileName = DateTime.Now.ToString("yyMM") + "_" + Fetch.ToMd5(DateTime.Now.Year + "" + DateTime.Now.Month + DateTime.Now.Day + DateTime.Now.Hour + DateTime.Now.Minute + DateTime.Now.Second + DateTime.Now.Millisecond) + System.IO.Path.GetExtension(FirstFile.FileName);
                            FirstFile.SaveAs(System.IO.Path.Combine(AbsPath, FileName));
                            // Editor gets an absolute URL built from SiteUrl, while Face and
                            // ChapterEdit return paths relative to the root.
                            FileUrl = SiteLoad.Scheme.SiteUrl + "/" + AttachPath + "/" + FileName;
                        }
                    }
                    // FileStat is written unquoted as a number and FileUrl is written in single
                    // quotes into the parent page's OnUploadCompleted call.
                    Response.Write("<script type=\"text/javascript\">window.parent.OnUploadCompleted(" + FileStat + ",'" + FileUrl + "') ;</script>");
                    break;
                case "Face"://个人资料头像
                    // The marker value means no error yet: if it is still unchanged at the end,
                    // the saved path is written, and otherwise the status code is written.
                    string FileMsg = "#JN&UF*#$Y@&*#";
                    string FacePath = string.Empty;
                    if (SiteLoad.Admin.AdminID <= 0)
                    {
                        FileMsg = "101";//您尚未登录
                    }
                    else if (FirstFile == null)
                    {
                        FileMsg = "102";//文件未上传
                    }
                    else if (FirstFile.ContentLength == 0)
                    {
                        FileMsg = "102";//文件上传失败
                    }
                    else if (!Factory.CheckFile(Factory.FilterFile(Path.GetExtension(FirstFile.FileName).ToLower()), "jpg,gif,jpeg,png,bmp"))
                    {
                        FileMsg = "202";//文件类型不在允许范围
                    }
                    else
                    {
                        // Faces go to the folder set as SaveFace, and only image extensions are
                        // accepted here, unlike Editor, which also allows archives and text.
                        string FaceFolder = SiteLoad.Scheme.SaveFace;
                        string AbsPath = System.IO.Path.Combine(Factory.RootPath, FaceFolder);
                        if (!Directory.Exists(AbsPath))
                        {
                            Directory.CreateDirectory(AbsPath);
                        }
                        string FileName = DateTime.Now.ToString("yyMM") + "_" + Fetch.ToMd5(System.DateTime.Now.Year + "" + System.DateTime.Now.Month + System.DateTime.Now.Day + System.DateTime.Now.Hour + System.DateTime.Now.Minute + System.DateTime.Now.Second + System.DateTime.Now.Millisecond) + System.IO.Path.GetExtension(FirstFile.FileName);
                        FirstFile.SaveAs(System.IO.Path.Combine(AbsPath, FileName));
                        FacePath = FaceFolder + "/" + FileName;
                    }
                    Response.Write(FileMsg == "#JN&UF*#$Y@&*#" ? FacePath : FileMsg);
                    break;
                case "Chapter"://漫画图片上传
                    string MsgShow = "#JN&UF*#$Y@&*#";
                    string SuccessMsg = string.Empty;
                    if (SiteLoad.Admin.AdminID <= 0)
                    {
                        MsgShow = "101";//您尚未登录
                    }
                    else if (!string.IsNullOrEmpty(Folder) && !string.IsNullOrEmpty(Volume))
                    {
                        // A problem with one file appends a message and moves on to the next file,
                        // but an exception ends the loop for all remaining files and adds its
                        // message.
                        try
                        {
                        for (int i = 0; i < Files.Count; i++)
                        {
                            HttpPostedFile PostedFile = Files[i];
                            if (PostedFile == null)
                            {
                                MsgShow += PostedFile.FileName + "文件为空";
                                continue;
                            }
                            if (PostedFile.ContentLength == 0)
                            {
                                MsgShow += PostedFile.FileName + "文件为空";
                                continue;
                            }
                            if (!Factory.CheckFile(Factory.FilterFile(Path.GetExtension(PostedFile.FileName).ToLower()), "jpg,gif,jpeg,png,bmp"))
                            {
                                MsgShow += PostedFile.FileName + "为不允许文件类型";
                                continue;
                            }
                            string SavePath = "Files/Cartoon/";
                            // CID and VID become path segments, so IsInFolder checks the combined
                            // path before any directory is created.
                            SavePath += Folder + "/" + Volume;

                            string AbsPath = System.IO.Path.Combine(Factory.RootPath, SavePath);

                            if (!IsInFolder(System.IO.Path.Combine(Factory.RootPath, "Files/Cartoon"), AbsPath))
                            {
                                MsgShow += PostedFile.FileName + "保存路径无效";
                                continue;
                            }

                            if (!Directory.Exists(AbsPath))
                            {
                                Directory.CreateDirectory(AbsPath);
                            }
                            // The loop index joins the hash input so that files of one batch saved
                            // within the same millisecond still get distinct names.
                            string FileName = DateTime.Now.ToString("yyMM") + "_" + Fetch.ToMd5(DateTime.Now.Year + "" + DateTime.Now.Month + DateTime.Now.Day + DateTime.Now.Hour + DateTime.Now.Minute + DateTime.Now.Second + DateTime.Now.Millisecond + "_" + i) + System.IO.Path.GetExtension(PostedFile.FileName);

                            PostedFile.SaveAs(System.IO.Path.Combine(AbsPath, FileName));

                            // Each saved image becomes a Chapter row holding its root-relative
                            // path and the numeric VolumeID; an Add that returns false only leaves
                            // the file out of SuccessMsg.
                            Velvara.Model.Chapter Model = new Velvara.Model.Chapter();
                            Model.ImgPath = SavePath + "/" + FileName;
                            Model.VolumeID = Fetch.ToLong(Volume);
                            Velvara.Data.Chapter ChapterData = new Velvara.Data.Chapter();

                            if (ChapterData.Add(Model))
                            {
                                SuccessMsg += PostedFile.FileName + "上传成功<br />";
                            }
                        }
                        }
                        catch (Exception ex)
                        {
                            MsgShow += ex.Message;
                        }
                    }
                    // Messages are appended to the marker, so after any problem the response is
                    // the marker text followed by the messages and SuccessMsg is dropped; with no
                    // problem, only SuccessMsg is sent.
                    Response.Write(MsgShow == "#JN&UF*#$Y@&*#" ? SuccessMsg : MsgShow);
                    break;
                case "ChapterEdit"://单图片编辑
                    string EditMsg = "#JN&UF*#$Y@&*#";
                    string EditPath = string.Empty;
                    if (!string.IsNullOrEmpty(Volume))
                    {
                        // The comic folder comes from the Volume record's ComicID, and this lookup
                        // runs before the sign-in check.
                        string ComicID = new Velvara.Data.Volume().GetModel(Fetch.ToLong(Volume)).ComicID.ToString();
                        if (SiteLoad.Admin.AdminID <= 0)
                        {
                            EditMsg = "101";//您尚未登录
                        }
                        else if (FirstFile == null)
                        {
                            EditMsg += FirstFile.FileName + "文件为空";
                        }
                        else if (FirstFile.ContentLength == 0)
                        {
                            EditMsg += FirstFile.FileName + "文件为空";
                        }
                        else if (!Factory.CheckFile(Factory.FilterFile(Path.GetExtension(FirstFile.FileName).ToLower()), "jpg,gif,jpeg,png,bmp"))
                        {
                            EditMsg += FirstFile.FileName + "为不允许文件类型";
                        }
                        else if (!IsInFolder(System.IO.Path.Combine(Factory.RootPath, "Files/Cartoon"), System.IO.Path.Combine(Factory.RootPath, "Files/Cartoon/" + ComicID + "/" + Volume)))
                        {
                            EditMsg += FirstFile.FileName + "保存路径无效";
                        }
                        else
                        {
                            string SavePath = "Files/Cartoon/";
                            SavePath += ComicID + "/" + Volume;

                            string AbsPath = System.IO.Path.Combine(Factory.RootPath, SavePath);

                            if (!Directory.Exists(AbsPath))
                            {
                                Directory.CreateDirectory(AbsPath);
                            }
                            string FileName = DateTime.Now.ToString("yyMM") + "_" + Fetch.ToMd5(DateTime.Now.Year + "" + DateTime.Now.Month + DateTime.Now.Day + DateTime.Now.Hour + DateTime.Now.Minute + DateTime.Now.Second + DateTime.Now.Millisecond) + System.IO.Path.GetExtension(FirstFile.FileName);

                            FirstFile.SaveAs(System.IO.Path.Combine(AbsPath, FileName));

                            EditPath += SavePath + "/" + FileName;
                        }
                        // An empty VID writes nothing; otherwise the response is the root-relative
                        // path on success, or the marker followed by the messages.
                        Response.Write(EditMsg == "#JN&UF*#$Y@&*#" ? EditPath : EditMsg);
                    }
                    break;
            }
        }

        /// <summary>
        /// 判断路径是否位于指定目录之内
        /// </summary>
        private static bool IsInFolder(string baseFolder, string path)
        {
            // GetFullPath resolves "." and ".." segments, so a CID of "../.." ends up outside
            // Files/Cartoon and fails the prefix test.
            try
            {
                // Trimming and then adding one separator makes both paths end the same way, so
                // Files/Cartoon2 does not count as inside Files/Cartoon, while Files/Cartoon
                // itself does.
                string fullBase = System.IO.Path.GetFullPath(baseFolder).TrimEnd('\\', '/') + System.IO.Path.DirectorySeparatorChar;
                string fullPath = System.IO.Path.GetFullPath(path).TrimEnd('\\', '/') + System.IO.Path.DirectorySeparatorChar;
                return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                // Any path that GetFullPath rejects, such as one with invalid characters, counts
                // as outside the base folder.
                return false;
            }
        }
    }
}
