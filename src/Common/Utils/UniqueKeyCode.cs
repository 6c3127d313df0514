using System;
using System.Management;
using Microsoft.Win32;

namespace DalveVan.UI.Common.Utils
{
    /// <summary>
    /// 机器码和升级记录
    /// </summary>
    public class UniqueKeyCode
    {
        /// <summary>
        /// 升级记录在注册表中的位置
        /// </summary>
        private static readonly string UpdateKey = @"Software\" + ProductInformation.ApplicationName + @"\Update";

        /// <summary>
        /// 机器码：CPU编号-主板序列号；读不到时返回空字符串
        /// </summary>
        public static string Value()
        {
            try
            {
                string cpu = ReadFirst("SELECT ProcessorId FROM Win32_Processor", "ProcessorId");
                string board = ReadFirst("SELECT SerialNumber FROM Win32_BaseBoard", "SerialNumber");
                return string.IsNullOrEmpty(cpu) || string.IsNullOrEmpty(board) ? string.Empty : cpu + "-" + board;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        private static string ReadFirst(string query, string property)
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
            {
                foreach (ManagementBaseObject item in searcher.Get())
                {
                    object value = item[property];
                    if (value != null)
                        return value.ToString().Trim();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// 读取升级程序记录的信息，如 updateSoftwareFileName；没有时返回空字符串
        /// </summary>
        public static string GetLastUpdateInfo(string key)
        {
            using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(UpdateKey))
            {
                return regKey == null ? string.Empty : (regKey.GetValue(key) as string ?? string.Empty);
            }
        }

        /// <summary>
        /// 升级程序记录信息
        /// </summary>
        public static void SetLastUpdateInfo(string key, string value)
        {
            using (RegistryKey regKey = Registry.CurrentUser.CreateSubKey(UpdateKey))
            {
                regKey.SetValue(key, value);
            }
        }
    }
}
