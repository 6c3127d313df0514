using System;

namespace DalveVan.UI.Common
{
    public sealed class ProductInformation
    {   
        /// <summary>
        /// 程序集GUID号
        /// </summary>
        public static string ApplicationGuid = "C1CD0F06-5570-4BB7-84E6-B9C419B79A38";
        /// <summary>
        /// 程序名
        /// </summary>
        public static string ApplicationName = "DalveVan.UI";
        /// <summary>
        /// 版权信息
        /// </summary>
        public static string Copyright = "Copyright Symeren © 2014-" + DateTime.Now.Year;
    }
}
