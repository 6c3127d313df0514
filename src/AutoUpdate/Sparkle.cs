using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;
using DalveVan.UI.Common;
using DalveVan.UI.Common.Utils;
using DalveVan.UI.ViewsModel;
using GalaSoft.MvvmLight.Messaging;

namespace DalveVan.AutoUpdate
{
    /// <summary>
    /// 自动升级。版本文件的格式：
    /// &lt;versionInfo&gt;&lt;version&gt;1.0.0.1&lt;/version&gt;&lt;url&gt;安装程序地址&lt;/url&gt;&lt;mandatory&gt;true&lt;/mandatory&gt;&lt;/versionInfo&gt;
    /// </summary>
    public class Sparkle
    {
        /// <summary>
        /// 记录已下载的安装程序文件名的键
        /// </summary>
        public const string UpdateFileNameKey = "updateSoftwareFileName";

        private static bool _checkedOnce;
        private readonly string _appcastUrl;

        /// <param name="appcastUrl">版本文件地址</param>
        public Sparkle(string appcastUrl)
        {
            _appcastUrl = appcastUrl;
        }

        /// <summary>
        /// 开始检查升级
        /// </summary>
        /// <param name="doInitialCheck">是否立即检查</param>
        /// <param name="forceInitialCheck">本次运行已检查过时是否仍然检查</param>
        public void StartLoop(bool doInitialCheck, bool forceInitialCheck)
        {
            if (!doInitialCheck || (_checkedOnce && !forceInitialCheck))
                return;
            _checkedOnce = true;
            Task.Factory.StartNew(CheckForUpdate).ContinueWith(t =>
            {
                try
                {
                    var exception = t.Exception;
                }
                catch (Exception) { }
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// 有新版本时下载并启动安装程序；强制升级的版本下载后先通知界面，由界面再次检查时启动
        /// </summary>
        private void CheckForUpdate()
        {
            try
            {
                XElement info;
                using (WebClient client = new WebClient())
                {
                    info = XElement.Parse(client.DownloadString(_appcastUrl));
                }
                Version version = new Version((string)info.Element("version"));
                if (version <= Assembly.GetExecutingAssembly().GetName().Version)
                {
                    Messenger.Default.Send<bool>(false, ViewModelMessages.updateMsgCommand);
                    return;
                }

                string url = (string)info.Element("url");
                string fileName = Path.GetFileName(new Uri(url).AbsolutePath);
                string path = Path.Combine(Path.GetTempPath(), fileName);
                if (!File.Exists(path) || UniqueKeyCode.GetLastUpdateInfo(UpdateFileNameKey) != fileName)
                {
                    using (WebClient client = new WebClient())
                    {
                        client.DownloadFile(url, path);
                    }
                    UniqueKeyCode.SetLastUpdateInfo(UpdateFileNameKey, fileName);
                    if ((bool?)info.Element("mandatory") == true)
                    {
                        Messenger.Default.Send<bool>(true, ViewModelMessages.MandatoryUpgradeCommand);
                        return;
                    }
                }
                Process.Start(path);
            }
            catch (Exception ex)
            {
                Messenger.Default.Send<bool>(true, ViewModelMessages.updateMsgCommand);
                EmailServer.SendMail("自动升级" + ex.ToString());
            }
        }
    }
}
