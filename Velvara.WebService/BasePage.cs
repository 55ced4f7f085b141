/*
 * Base class for front-end pages that fills SkinTheme labels and blocks shared across the site. A
 * derived page calls these setters before RunParse, as DefaultList does. Each block is declared
 * with SetBlock(name, count) and then filled with labels named Block.Field_i, counting from 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velvara.Data;
using Velvara.Template;
using Velvara.Common;

namespace Velvara.WebService
{
    /// <summary>
    /// 类名：BasePage
    /// 说明：前台页面继承类
    /// </summary>
    public class BasePage
    {
        /// <summary>
        /// 公共方法
        /// </summary>
        protected void SetCommon()
        {
            // Site-wide settings from SiteLoad.Scheme become Common.* labels.
            SkinTheme.SetLabel("Common.Keywords",SiteLoad.Scheme.KeyWords);
            SkinTheme.SetLabel("Common.Description",SiteLoad.Scheme.Description);
            SkinTheme.SetLabel("Common.SiteUrl",SiteLoad.Scheme.SiteUrl);
            SkinTheme.SetLabel("Common.Theme",SiteLoad.Scheme.Theme);
            SkinTheme.SetLabel("Common.SiteTitle", SiteLoad.Scheme.SiteTitle);
            // The block count comes from GetCount while the rows come from a separate GetList
            // call, so the two are independent queries.
            SkinTheme.SetBlock("CategoryList",new Category().GetCount());
            List<Model.Category> listCategory = new Category().GetList();
            int i = 0;
            foreach (var item in listCategory)
            {
                SkinTheme.SetLabel(string.Format("CategoryList.SaveName_{0}",i),item.SaveName);
                SkinTheme.SetLabel(string.Format("CategoryList.Name_{0}", i), Fetch.HtmlEncode(item.CategoryName));
                i++;
            }
            SkinTheme.SetLabel("Common.Ext",SiteLoad.Scheme.Ext);
            SkinTheme.SetLabel("Common.SaveFace", SiteLoad.Scheme.SaveFace);
            SkinTheme.SetLabel("Common.CopyRight", Fetch.HtmlDeCode(SiteLoad.Scheme.CopyRight));
            SkinTheme.SetLabel("Common.BottomDesc", Fetch.HtmlDeCode(SiteLoad.Scheme.BottomDesc));
        }
        /// <summary>
        /// 人气排行
        /// </summary>
        protected void SetTopList()
        {
            // Popularity ranking: up to 15 reviewed comics, highest Visit first.
            List<Model.Comic> listComic = new Comic().GetList("SELECT TOP 15 * FROM [Velvara_Comic] WHERE [IsCheck]='True' ORDER BY [Visit] DESC");
            SkinTheme.SetBlock("TopList",listComic.Count);
            int i = 0;
            foreach (var item in listComic)
            {
                // j is the 1-based rank shown to readers; Top and ID both receive it.
                int j = i + 1;
                SkinTheme.SetLabel(string.Format("TopList.Top_{0}",i),j.ToString());
                SkinTheme.SetLabel(string.Format("TopList.ID_{0}", i), j.ToString());
                SkinTheme.SetLabel(string.Format("TopList.SaveName_{0}", i), new Category().GetModel(item.CategoryID).SaveName);
                // TID is the bucket folder ceiling(ComicID/1000), the same formula AdminComic uses
                // for covers; ComicID 2001 gives 3.
                SkinTheme.SetLabel(string.Format("TopList.TID_{0}", i), Math.Ceiling(Convert.ToDouble(item.ComicID) / 1000).ToString());
                SkinTheme.SetLabel(string.Format("TopList.CID_{0}", i), item.ComicID.ToString());
                SkinTheme.SetLabel(string.Format("TopList.Name_{0}", i), item.ComicName);
                SkinTheme.SetLabel(string.Format("TopList.Visit_{0}", i), item.Visit.ToString());
                i++;
            }
        }
        /// <summary>
        /// 编辑推荐
        /// </summary>
        protected void SetRecommList()
        {
            // Recommended comics must be both promoted (IsTop) and reviewed, at most 15, ordered
            // by Visit.
            List<Model.Comic> listComic = new Comic().GetList("SELECT TOP 15 * FROM [Velvara_Comic] WHERE [IsTop]='True' AND [IsCheck]='True' ORDER BY [Visit] DESC");
            SkinTheme.SetBlock("RecommList",listComic.Count);
            int i = 0;
            foreach (var item in listComic)
            {
                SkinTheme.SetLabel(string.Format("RecommList.SaveName_{0}", i), new Category().GetModel(item.CategoryID).SaveName);
                SkinTheme.SetLabel(string.Format("RecommList.CID_{0}", i), item.ComicID.ToString());
                SkinTheme.SetLabel(string.Format("RecommList.TID_{0}", i), Math.Ceiling(Convert.ToDouble(item.ComicID) / 1000).ToString());
                SkinTheme.SetLabel(string.Format("RecommList.FaceExt_{0}", i), item.FaceExt);
                SkinTheme.SetLabel(string.Format("RecommList.Name_{0}", i), item.ComicName);
                SkinTheme.SetLabel(string.Format("RecommList.LastName_{0}", i), new Volume().GetLastVolume(item.ComicID).VolumeName);
                SkinTheme.SetLabel(string.Format("RecommList.State_{0}", i), new Comic().GetState(item.State));
                i++;
            }
        }
    }
}
