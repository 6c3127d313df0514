using System;
using System.IO;
using DalveVan.UI.Common.Helpers;
using DalveVan.UI.Common.User;

namespace DalveVan.UI.Common.Utils
{
    /// <summary>
    /// 公用工具：程序目录、用户信息的保存与读取
    /// </summary>
    public class CommonTools
    {
        /// <summary>
        /// 默认的歌曲下载目录
        /// </summary>
        public static readonly string MusicFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), "DalveVan");

        /// <summary>
        /// 程序数据目录，保存用户信息和运行参数的JSON文件
        /// </summary>
        public static string _dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DalveVan", "Data");

        private const string UserInfoFile = "UserInfo.json";
        private const string AppParaFile = "AppPara.json";

        /// <summary>
        /// 删除目录下的所有文件和子目录
        /// </summary>
        public static void DeleteFilesAndFolders(string dir)
        {
            if (!Directory.Exists(dir))
                return;
            foreach (string file in Directory.GetFiles(dir))
            {
                File.Delete(file);
            }
            foreach (string sub in Directory.GetDirectories(dir))
            {
                Directory.Delete(sub, true);
            }
        }

        /// <summary>
        /// 将用户信息和运行参数（连同当前播放位置）写入数据目录，断网时由 ConnectionService 的 JSON 函数读回
        /// </summary>
        public static void SaveUserInfo()
        {
            Directory.CreateDirectory(_dataFolder);
            SettingsInfo.ItemsAppPara.playingPos = SystemConfig.playingPos.ToString();
            File.WriteAllText(Path.Combine(_dataFolder, UserInfoFile), JsonHelper.ToJson(SettingsInfo.ItemsUser));
            File.WriteAllText(Path.Combine(_dataFolder, AppParaFile), JsonHelper.ToJson(SettingsInfo.ItemsAppPara));
        }

        /// <summary>
        /// 读回 SaveUserInfo 保存的运行参数；没有保存过或文件损坏时返回 null
        /// </summary>
        public static ApplicationParameter ReadAppPara()
        {
            try
            {
                return JsonHelper.FromJson<ApplicationParameter>(File.ReadAllText(Path.Combine(_dataFolder, AppParaFile)));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
