using System;
using System.IO;
using System.Xml;

namespace DalveVan.UI.Common.Helpers
{
    /// <summary>
    /// 配置XML的读写
    /// </summary>
    public class XmlHelper
    {
        /// <summary>
        /// Config.xml 所在的目录，不存在时创建：有系统盘以外的本地磁盘时放在那里，重装系统后仍在；否则放在应用程序数据目录
        /// </summary>
        public static string ConfigFolder
        {
            get
            {
                string systemDrive = Environment.GetEnvironmentVariable("SystemDrive");
                if (!string.IsNullOrEmpty(systemDrive))
                {
                    foreach (DriveInfo drive in DriveInfo.GetDrives())
                    {
                        if (drive.DriveType != DriveType.Fixed || !drive.IsReady || drive.Name.StartsWith(systemDrive, StringComparison.OrdinalIgnoreCase))
                            continue;
                        try
                        {
                            return Directory.CreateDirectory(Path.Combine(drive.RootDirectory.FullName, ProductInformation.ApplicationName)).FullName;
                        }
                        catch (Exception)
                        {
                            // 该磁盘不能写入，换下一个
                        }
                    }
                }
                string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                return Directory.CreateDirectory(Path.Combine(appData, ProductInformation.ApplicationName)).FullName;
            }
        }

        /// <summary>
        /// 设置 xpath 下名为 name 的节点的值；文件、路径或节点不存在时创建
        /// </summary>
        /// <param name="file">XML文件</param>
        /// <param name="xpath">父节点路径，如 Root/Config</param>
        /// <param name="name">节点名</param>
        /// <param name="value">节点值</param>
        public static void CreateOrUpdateXmlNodeByXPath(string file, string xpath, string name, string value)
        {
            XmlDocument doc = new XmlDocument();
            if (File.Exists(file))
            {
                doc.Load(file);
            }
            XmlNode parent = doc;
            foreach (string part in xpath.Split('/'))
            {
                parent = parent.SelectSingleNode(part) ?? parent.AppendChild(doc.CreateElement(part));
            }
            XmlNode node = parent.SelectSingleNode(name) ?? parent.AppendChild(doc.CreateElement(name));
            node.InnerText = value;
            doc.Save(file);
        }
    }
}
