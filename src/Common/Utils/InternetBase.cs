using System;
using System.Net;
using DalveVan.UI.Common.Api;

namespace DalveVan.UI.Common.Utils
{
    /// <summary>
    /// 网络检测
    /// </summary>
    public class InternetBase
    {
        /// <summary>
        /// 地址是否有应答（任何HTTP状态都算）；url 为空时检测接口服务器
        /// </summary>
        public static bool CheckUrlIsEnable(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                url = ConnectionService.GetInstance().ApiURLS;
            }
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "HEAD";
                request.Timeout = 5000;
                using (request.GetResponse())
                {
                    return true;
                }
            }
            catch (WebException ex)
            {
                return ex.Response != null;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
