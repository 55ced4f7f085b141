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
            string CID = Factory.Request("CID");
            XmlDocument xmlDoc = new XmlDocument();
            XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", Encoding.UTF8.BodyName, "yes");
            xmlDoc.AppendChild(xmldecl);
            XmlElement nodeRss = xmlDoc.CreateElement("rss");
            nodeRss.SetAttribute("version", "2.0");
            xmlDoc.AppendChild(nodeRss);
            XmlElement nodeChannel = xmlDoc.CreateElement("channel");
            nodeRss.AppendChild(nodeChannel);
            XmlElement nodeTitle = xmlDoc.CreateElement("title");
            XmlNode node = xmlDoc.CreateTextNode(SiteLoad.Scheme.SiteTitle);
            nodeTitle.AppendChild(node);
            nodeChannel.AppendChild(nodeTitle);
            nodeTitle = xmlDoc.CreateElement("link");
            node = xmlDoc.CreateTextNode(SiteLoad.Scheme.SiteUrl+"/");
            nodeTitle.AppendChild(node);
            nodeChannel.AppendChild(nodeTitle);
            nodeTitle = xmlDoc.CreateElement("language");
            node = xmlDoc.CreateTextNode("zh-CN");
            nodeTitle.AppendChild(node);
            nodeChannel.AppendChild(nodeTitle);
            nodeTitle = xmlDoc.CreateElement("copyright");
            node = xmlDoc.CreateTextNode(SiteLoad.Scheme.CopyRight);
            nodeTitle.AppendChild(node);
            nodeChannel.AppendChild(nodeTitle);
            nodeTitle = xmlDoc.CreateElement("description");
            node = xmlDoc.CreateTextNode(SiteLoad.Scheme.Description);
            nodeTitle.AppendChild(node);
            nodeChannel.AppendChild(nodeTitle);
            XmlElement nodeImage = xmlDoc.CreateElement("image");
            nodeChannel.AppendChild(nodeImage);
            nodeTitle = xmlDoc.CreateElement("title");
            node = xmlDoc.CreateTextNode(SiteLoad.Scheme.SiteTitle);
            nodeTitle.AppendChild(node);
            nodeImage.AppendChild(nodeTitle);
            nodeTitle = xmlDoc.CreateElement("url");
            node = xmlDoc.CreateTextNode(SiteLoad.Scheme.SiteUrl+ "/Images/Common/Logo.jpg");
            nodeTitle.AppendChild(node);
            nodeImage.AppendChild(nodeTitle);
            nodeTitle = xmlDoc.CreateElement("link");
            node = xmlDoc.CreateTextNode(SiteLoad.Scheme.SiteUrl+ "/");
            nodeTitle.AppendChild(node);
            nodeImage.AppendChild(nodeTitle);
            if (string.IsNullOrEmpty(CID))
            {
                List<Velvara.Model.Comic> recordData = new Velvara.Data.Comic().GetList(15,1,"",false);
                foreach (Velvara.Model.Comic d in recordData)
                {
                    XmlElement nodeData = xmlDoc.CreateElement("item");
                    nodeChannel.AppendChild(nodeData);
                    nodeTitle = xmlDoc.CreateElement("link");
                    node = xmlDoc.CreateTextNode(SiteLoad.Scheme.SiteUrl + "/Cartoon/" + new Velvara.Data.Category().GetModel(d.CategoryID).SaveName + "/" + Math.Ceiling((Convert.ToDouble(d.ComicID) / 1000)) + "/" + d.ComicID + "/Index." + SiteLoad.Scheme.Ext);
                    nodeTitle.AppendChild(node);
                    nodeData.AppendChild(nodeTitle);
                    nodeTitle = xmlDoc.CreateElement("title");
                    node = xmlDoc.CreateTextNode(d.ComicName);
                    nodeTitle.AppendChild(node);
                    nodeData.AppendChild(nodeTitle);
                    nodeTitle = xmlDoc.CreateElement("author");
                    node = xmlDoc.CreateTextNode(d.Author);
                    nodeTitle.AppendChild(node);
                    nodeData.AppendChild(nodeTitle);
                    nodeTitle = xmlDoc.CreateElement("category");
                    node = xmlDoc.CreateTextNode(new Velvara.Data.Category().GetModel(d.CategoryID).CategoryName);
                    nodeTitle.AppendChild(node);
                    nodeData.AppendChild(nodeTitle);
                    nodeTitle = xmlDoc.CreateElement("pubDate");
                    node = xmlDoc.CreateTextNode(d.LastTime.ToString("r"));
                    nodeTitle.AppendChild(node);
                    nodeData.AppendChild(nodeTitle);
                    nodeTitle = xmlDoc.CreateElement("description");
                    node = xmlDoc.CreateTextNode(d.Intro);
                    nodeTitle.AppendChild(node);
                    nodeData.AppendChild(nodeTitle);
                }
            }
            else
            {
                Velvara.Model.Category model = new Data.Category().GetModel(Fetch.ToInt(CID));
                List<Velvara.Model.Comic> recordData = new Velvara.Data.Comic().GetList(15, 1,"[CategoryID]=" + Fetch.ToInt(CID), false);
                foreach (Velvara.Model.Comic d in recordData)
                {
                    XmlElement nodeData = xmlDoc.CreateElement("item");
                    nodeChannel.AppendChild(nodeData);
                    nodeTitle = xmlDoc.CreateElement("link");
                    node = xmlDoc.CreateTextNode(SiteLoad.Scheme.SiteUrl + "/Cartoon/" + new Velvara.Data.Category().GetModel(d.CategoryID).SaveName + "/" + Math.Ceiling((Convert.ToDouble(d.ComicID) / 1000)) + "/" + d.ComicID + "/Index." + SiteLoad.Scheme.Ext);
                    nodeTitle.AppendChild(node);
                    nodeData.AppendChild(nodeTitle);
                    nodeTitle = xmlDoc.CreateElement("title");
                    node = xmlDoc.CreateTextNode(d.ComicName);
                    nodeTitle.AppendChild(node);
                    nodeData.AppendChild(nodeTitle);
                    nodeTitle = xmlDoc.CreateElement("author");
                    node = xmlDoc.CreateTextNode(d.Author);
                    nodeTitle.AppendChild(node);
                    nodeData.AppendChild(nodeTitle);
                    nodeTitle = xmlDoc.CreateElement("category");
                    node = xmlDoc.CreateTextNode(new Velvara.Data.Category().GetModel(d.CategoryID).CategoryName);
                    nodeTitle.AppendChild(node);
                    nodeData.AppendChild(nodeTitle);
                    nodeTitle = xmlDoc.CreateElement("pubDate");
                    node = xmlDoc.CreateTextNode(d.LastTime.ToString("r"));
                    nodeTitle.AppendChild(node);
                    nodeData.AppendChild(nodeTitle);
                    nodeTitle = xmlDoc.CreateElement("description");
                    node = xmlDoc.CreateTextNode(d.Intro);
                    nodeTitle.AppendChild(node);
                    nodeData.AppendChild(nodeTitle);
                }
            }
            //建立XML文档输入对象
            XmlTextWriter xmlWriter = new XmlTextWriter(Response.OutputStream, Encoding.UTF8);
            xmlWriter.Formatting = Formatting.Indented;
            xmlWriter.Indentation = 4;
            //将建立的文档对象写入到对象中
            xmlDoc.WriteTo(xmlWriter);
            xmlWriter.Flush();
            xmlWriter.Close();
        }
    }
}
