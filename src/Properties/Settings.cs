using System.Configuration;

namespace DalveVan.UI.Properties
{
    /// <summary>
    /// 用户设置，保存在当前用户的配置文件中
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// 店铺名称
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ShopName
        {
            get { return (string)this["ShopName"]; }
            set { this["ShopName"] = value; }
        }

        /// <summary>
        /// 终端ID
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string TerminalId
        {
            get { return (string)this["TerminalId"]; }
            set { this["TerminalId"] = value; }
        }

        /// <summary>
        /// 激活码
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ActiveCode
        {
            get { return (string)this["ActiveCode"]; }
            set { this["ActiveCode"] = value; }
        }

        /// <summary>
        /// 第一次登录成功时的机器码
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string UserGUID
        {
            get { return (string)this["UserGUID"]; }
            set { this["UserGUID"] = value; }
        }

        /// <summary>
        /// 歌曲下载到本地的路径
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SaveSongsPath
        {
            get { return (string)this["SaveSongsPath"]; }
            set { this["SaveSongsPath"] = value; }
        }

        /// <summary>
        /// 窗体颜色
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("#FF1BA1E2")]
        public string Background
        {
            get { return (string)this["Background"]; }
            set { this["Background"] = value; }
        }

        /// <summary>
        /// 每首歌换一种随机颜色
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool RandomColor
        {
            get { return (bool)this["RandomColor"]; }
            set { this["RandomColor"] = value; }
        }
    }
}
