using System;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using DalveVan.UI.Common;
using DalveVan.UI.Common.Api;
using DalveVan.UI.Model;
using DalveVan.UI.Properties;
using DalveVan.UI.Views;
using DalveVan.UI.ViewsModel;

namespace DalveVan.UI
{
    /// <summary>
    /// 程序入口：只运行一个实例，初始化配置、托盘图标和主窗体
    /// </summary>
    public partial class App : Application
    {
        private Mutex _mutex;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            #region 单实例
            // 重新启动时（参数 restart）等待旧进程退出
            bool isRestart = e.Args.Contains(WindowHelper.restartCommand);
            _mutex = new Mutex(false, ProductInformation.ApplicationGuid);
            bool isOwned;
            try
            {
                isOwned = _mutex.WaitOne(isRestart ? TimeSpan.FromSeconds(30) : TimeSpan.Zero);
            }
            catch (AbandonedMutexException)
            {
                isOwned = true;
            }
            if (!isOwned)
            {
                _mutex = null;
                ShowRunningInstance();
                Shutdown();
                return;
            }
            #endregion

            new Bootstrapper();
            SystemConfig.InitalizeSystemConfig();
            FillBlankSettings();
            if (string.IsNullOrEmpty(Settings.Default.TerminalId))
            {
                ConnectionService.GetInstance().GetJSON_RegeditID();
            }
            bool isLogin = !string.IsNullOrEmpty(Settings.Default.TerminalId);

            MainWindow mainWindow = new MainWindow(isLogin);
            MainWindow = mainWindow;

            #region 托盘图标
            NotifyIconViewModel notifyIconViewModel = new NotifyIconViewModel();
            var notifyIcon = NotifyIconBase.GetInstance();
            notifyIcon.ToolTipText = "店音管家";
            notifyIcon.ContextMenu = (ContextMenu)FindResource("SysTrayMenu");
            notifyIcon.DataContext = notifyIconViewModel;
            notifyIcon.DoubleClickCommand = notifyIconViewModel.ShowWindowCommand;
            #endregion

            mainWindow.Show();
        }

        /// <summary>
        /// 配置XML中读到的值填入为空的用户设置
        /// </summary>
        private static void FillBlankSettings()
        {
            if (string.IsNullOrEmpty(Settings.Default.TerminalId) && !string.IsNullOrEmpty(SystemConfig.TerminalId))
                Settings.Default.TerminalId = SystemConfig.TerminalId;
            if (string.IsNullOrEmpty(Settings.Default.ShopName) && !string.IsNullOrEmpty(SystemConfig.ShopName))
                Settings.Default.ShopName = SystemConfig.ShopName;
            if (string.IsNullOrEmpty(Settings.Default.ActiveCode) && !string.IsNullOrEmpty(SystemConfig.ActiveCode))
                Settings.Default.ActiveCode = SystemConfig.ActiveCode;
            if (string.IsNullOrEmpty(Settings.Default.UserGUID) && !string.IsNullOrEmpty(SystemConfig.PcCodeNum))
                Settings.Default.UserGUID = SystemConfig.PcCodeNum;
            if (string.IsNullOrEmpty(Settings.Default.SaveSongsPath) && !string.IsNullOrEmpty(SystemConfig.SaveSongsPath))
                Settings.Default.SaveSongsPath = SystemConfig.SaveSongsPath;
        }

        /// <summary>
        /// 通过命名管道让已运行的实例显示主窗体
        /// </summary>
        private static void ShowRunningInstance()
        {
            try
            {
                var address = new EndpointAddress(string.Format("net.pipe://localhost/{0}/CommandService/CommandServiceEndpoint",
                    ProductInformation.ApplicationName));
                using (var factory = new ChannelFactory<ICommandService>(new StrongNetNamedPipeBinding(), address))
                {
                    factory.CreateChannel().ShowMainWindowCommand("");
                }
            }
            catch (Exception ex)
            {
                EmailServer.SendMail("显示已运行的实例" + ex.ToString());
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            if (NotifyIconBase.uniqueInstance != null)
            {
                NotifyIconBase.uniqueInstance.Dispose();
            }
            if (_mutex != null)
            {
                _mutex.ReleaseMutex();
            }
            Settings.Default.Save();
            base.OnExit(e);
        }
    }
}
