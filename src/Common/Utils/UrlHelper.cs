using System;
using System.Diagnostics;

namespace DalveVan.UI.Common.Utils
{
    /// <summary>
    /// 网址
    /// </summary>
    public class UrlHelper
    {
        /// <summary>
        /// 用默认浏览器打开网址
        /// </summary>
        public static void OpenLink(string url)
        {
            try
            {
                Process.Start(url);
            }
            catch (Exception ex)
            {
                EmailServer.SendMail("打开网址" + ex.ToString());
            }
        }
    }
}
