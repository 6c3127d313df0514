using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace DalveVan.UI.Common.Utils
{
    /// <summary>
    /// 请求参数，ToString 得到URL编码后的查询串
    /// </summary>
    public class Parameters
    {
        private readonly bool isEncrypt;
        private readonly List<KeyValuePair<string, string>> items = new List<KeyValuePair<string, string>>();

        /// <param name="isEncrypt">参数值是否先用 Encryption 加密</param>
        public Parameters(bool isEncrypt)
        {
            this.isEncrypt = isEncrypt;
        }

        public string this[string name]
        {
            get { return items.Where(p => p.Key == name).Select(p => p.Value).FirstOrDefault(); }
            set
            {
                items.RemoveAll(p => p.Key == name);
                items.Add(new KeyValuePair<string, string>(name, value));
            }
        }

        public override string ToString()
        {
            return string.Join("&", items.Select(p => WebUtility.UrlEncode(p.Key) + "="
                + WebUtility.UrlEncode(isEncrypt && p.Value != null ? Encryption.Encrypt(p.Value) : p.Value)));
        }
    }
}
