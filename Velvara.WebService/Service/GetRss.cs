using System;
using System.Web;
using System.Xml;
using System.Text;
using System.Collections.Generic;
using Velvara.Common;
using Velvara.Data;
using Velvara.Model;

namespace Velvara.WebService.Service
{
    public class GetRss
    {
        public void OutWrite()
        {
            HttpResponse Response = HttpContext.Current.Response;
            // An empty CID gives the site-wide feed; any other value is converted with Fetch.ToInt
            // and used as a category filter.
            string CID = Factory.Request("CID");
            XmlDocument xmlDoc = new XmlDocument();
            // Encoding.UTF8.BodyName yields utf-8, which matches the UTF-8 writer used at the end.
            XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", Encoding.UTF8.BodyName, "yes");
            xmlDoc.AppendChild(xmldecl);
            XmlElement nodeRss = xmlDoc.CreateElement("rss");
            nodeRss.SetAttribute("version", "2.0");
            xmlDoc.AppendChild(nodeRss);
            XmlElement nodeChannel = xmlDoc.CreateElement("channel");
            nodeRss.AppendChild(nodeChannel);
            XmlElement nodeField = xmlDoc.CreateElement("title");
            XmlNode node = xmlDoc.CreateTextNode(SiteLoad.Scheme.SiteTitle);
            nodeField.AppendChild(node);
            nodeChannel.AppendChild(nodeField);
            nodeField = xmlDoc.CreateElement("link");
            // Every URL in the feed is SiteUrl followed directly by a path that begins with /.
            node = xmlDoc.CreateTextNode(SiteLoad.Scheme.SiteUrl+"/");
            nodeField.AppendChild(node);
            nodeChannel.AppendChild(nodeField);
            nodeField = xmlDoc.CreateElement("language");
            node = xmlDoc.CreateTextNode("zh-CN");
            nodeField.AppendChild(node);
            nodeChannel.AppendChild(nodeField);
            nodeField = xmlDoc.CreateElement("copyright");
            node = xmlDoc.CreateTextNode(SiteLoad.Scheme.CopyRight);
            nodeField.AppendChild(node);
            nodeChannel.AppendChild(nodeField);
            nodeField = xmlDoc.CreateElement("description");
            node = xmlDoc.CreateTextNode(SiteLoad.Scheme.Description);
            nodeField.AppendChild(node);
            nodeChannel.AppendChild(nodeField);
            XmlElement nodeImage = xmlDoc.CreateElement("image");
            nodeChannel.AppendChild(nodeImage);
            nodeField = xmlDoc.CreateElement("title");
            node = xmlDoc.CreateTextNode(SiteLoad.Scheme.SiteTitle);
            nodeField.AppendChild(node);
            nodeImage.AppendChild(nodeField);
            nodeField = xmlDoc.CreateElement("url");
            node = xmlDoc.CreateTextNode(SiteLoad.Scheme.SiteUrl+ "/Images/Common/Logo.jpg");
            nodeField.AppendChild(node);
            nodeImage.AppendChild(nodeField);
            nodeField = xmlDoc.CreateElement("link");
            node = xmlDoc.CreateTextNode(SiteLoad.Scheme.SiteUrl+ "/");
            nodeField.AppendChild(node);
            nodeImage.AppendChild(nodeField);
            if (string.IsNullOrEmpty(CID))
            {
                // The values 15, 1 and false are passed to GetList unchanged, and the empty filter
                // string leaves the list unrestricted by category.
                List<Velvara.Model.Comic> recordData = new Velvara.Data.Comic().GetList(15,1,"",false);
                foreach (Velvara.Model.Comic d in recordData)
                {
                    XmlElement nodeData = xmlDoc.CreateElement("item");
                    nodeChannel.AppendChild(nodeData);
                    nodeField = xmlDoc.CreateElement("link");
                    // Comic pages are bucketed by thousands, with the folder number being
                    // ComicID/1000 rounded up. ComicID 1234 gives 1.234, rounded up to 2, so the
                    // link ends /2/1234/Index.<Ext>; IDs 1 to 1000 all land in folder 1.
                    node = xmlDoc.CreateTextNode(SiteLoad.Scheme.SiteUrl + "/Cartoon/" + new Velvara.Data.Category().GetModel(d.CategoryID).SaveName + "/" + Math.Ceiling((Convert.ToDouble(d.ComicID) / 1000)) + "/" + d.ComicID + "/Index." + SiteLoad.Scheme.Ext);
                    nodeField.AppendChild(node);
                    nodeData.AppendChild(nodeField);
                    nodeField = xmlDoc.CreateElement("title");
                    node = xmlDoc.CreateTextNode(d.ComicName);
                    nodeField.AppendChild(node);
                    nodeData.AppendChild(nodeField);
                    nodeField = xmlDoc.CreateElement("author");
                    node = xmlDoc.CreateTextNode(d.Author);
                    nodeField.AppendChild(node);
                    nodeData.AppendChild(nodeField);
                    nodeField = xmlDoc.CreateElement("category");
                    // The category is fetched again here, so each item costs two Category.GetModel
                    // calls.
                    node = xmlDoc.CreateTextNode(new Velvara.Data.Category().GetModel(d.CategoryID).CategoryName);
                    nodeField.AppendChild(node);
                    nodeData.AppendChild(nodeField);
                    nodeField = xmlDoc.CreateElement("pubDate");
                    // The r format gives the RFC 1123 date pattern that RSS uses for pubDate.
                    node = xmlDoc.CreateTextNode(d.LastTime.ToString("r"));
                    nodeField.AppendChild(node);
                    nodeData.AppendChild(nodeField);
                    nodeField = xmlDoc.CreateElement("description");
                    node = xmlDoc.CreateTextNode(d.Intro);
                    nodeField.AppendChild(node);
                    nodeData.AppendChild(nodeField);
                }
            }
            else
            {
                Velvara.Model.Category model = new Data.Category().GetModel(Fetch.ToInt(CID));
                // CID passes through Fetch.ToInt before it is joined into the filter, so only its
                // integer form reaches the condition. The loop below repeats the unfiltered branch
                // line for line, so any change to item fields must be made in both loops.
                List<Velvara.Model.Comic> recordData = new Velvara.Data.Comic().GetList(15, 1,"[CategoryID]=" + Fetch.ToInt(CID), false);
                foreach (Velvara.Model.Comic d in recordData)
                {
                    XmlElement nodeData = xmlDoc.CreateElement("item");
                    nodeChannel.AppendChild(nodeData);
                    nodeField = xmlDoc.CreateElement("link");
                    node = xmlDoc.CreateTextNode(SiteLoad.Scheme.SiteUrl + "/Cartoon/" + new Velvara.Data.Category().GetModel(d.CategoryID).SaveName + "/" + Math.Ceiling((Convert.ToDouble(d.ComicID) / 1000)) + "/" + d.ComicID + "/Index." + SiteLoad.Scheme.Ext);
                    nodeField.AppendChild(node);
                    nodeData.AppendChild(nodeField);
                    nodeField = xmlDoc.CreateElement("title");
                    node = xmlDoc.CreateTextNode(d.ComicName);
                    nodeField.AppendChild(node);
                    nodeData.AppendChild(nodeField);
                    nodeField = xmlDoc.CreateElement("author");
                    node = xmlDoc.CreateTextNode(d.Author);
                    nodeField.AppendChild(node);
                    nodeData.AppendChild(nodeField);
                    nodeField = xmlDoc.CreateElement("category");
                    node = xmlDoc.CreateTextNode(new Velvara.Data.Category().GetModel(d.CategoryID).CategoryName);
                    nodeField.AppendChild(node);
                    nodeData.AppendChild(nodeField);
                    nodeField = xmlDoc.CreateElement("pubDate");
                    node = xmlDoc.CreateTextNode(d.LastTime.ToString("r"));
                    nodeField.AppendChild(node);
                    nodeData.AppendChild(nodeField);
                    nodeField = xmlDoc.CreateElement("description");
                    node = xmlDoc.CreateTextNode(d.Intro);
                    nodeField.AppendChild(node);
                    nodeData.AppendChild(nodeField);
                }
            }
            //建立XML文档输入对象
            XmlTextWriter xmlWriter = new XmlTextWriter(Response.OutputStream, Encoding.UTF8);
            xmlWriter.Formatting = Formatting.Indented;
            xmlWriter.Indentation = 4;
            //将建立的文档对象写入到对象中
            xmlDoc.WriteTo(xmlWriter);
            // Flush pushes the buffered XML into Response.OutputStream before Close releases the
            // writer.
            xmlWriter.Flush();
            xmlWriter.Close();
        }
    }
}
