using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using DalveVan.UI.Common;
using DalveVan.UI.Common.Api;
using DalveVan.UI.Common.Entities;
using DalveVan.UI.Common.Enums;
using DalveVan.UI.Common.Player;
using DalveVan.UI.Common.User;
using DalveVan.UI.Common.Utils;
using DalveVan.UI.Model;
using DalveVan.UI.Properties;
using DalveVan.UI.ViewsModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;

namespace DalveVan.UI.ViewModel
{
    /// <summary>
    /// 主界面：登录后加载播放计划，心跳检查计划变化和推送，下载计划中的歌曲
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// 心跳间隔（毫秒）
        /// </summary>
        private const double HeartbeatInterval = 60 * 1000;

        /// <summary>
        /// 一首歌最多下载几次
        /// </summary>
        private const int MaxDownloadTimes = 3;

        private readonly object locker = new object();
        private bool _isLoginStarted;
        private bool _isPlanChange;
        private bool _isDownloading;
        private Timer _heartbeatTimer;

        /// <param name="isLogin">是否已登录；登录后的加载在收到 IsLoginCommand 时开始</param>
        public MainViewModel(bool isLogin)
        {
            RegisterMessage();
        }

        readonly ObservableCollection<DownloadListViewModel> _downloadList = new ObservableCollection<DownloadListViewModel>();
        /// <summary>
        /// 下载列表
        /// </summary>
        public ObservableCollection<DownloadListViewModel> DownloadList
        {
            get { return _downloadList; }
        }

        #region 消息
        private void RegisterMessage()
        {
            Messenger.Default.Register<bool>(this, ViewModelMessages.IsLoginCommand, isLogin =>
            {
                if (isLogin)
                {
                    Login();
                }
            });
            Messenger.Default.Register<string>(this, ViewModelMessages.LoadDataCommand, o => LoadData());
            Messenger.Default.Register<string>(this, ViewModelMessages.LoadPushDataCommand, o => LoadPushData());
            Messenger.Default.Register<bool>(this, ViewModelMessages.CheckPlanNowCommand, o => RunInBackground(() =>
            {
                if (ConnectionService.GetInstance().GetPlayListBuffer(Settings.Default.TerminalId) == null)
                {
                    ConnectionService.GetInstance().GetSoundNameFromJSON();
                }
            }, "检查播放计划"));
            Messenger.Default.Register<bool>(this, ViewModelMessages.IsViewModelPlanChangeCommand, o => _isPlanChange = false);
            Messenger.Default.Register<string>(this, ViewModelMessages.DownLoadCommand, path =>
            {
                PlayItem item = MediaList.Items.FirstOrDefault(i => i.Path == path);
                if (item != null && item.DownLoadStatus != eDownLoadStatus.DownLoading)
                {
                    RunInBackground(() => DownloadItem(item), "下载歌曲");
                }
            });
        }

        /// <summary>
        /// 登录后只执行一次：上报版本，加载播放计划（连不上服务器时读回保存的），然后开始心跳
        /// </summary>
        private void Login()
        {
            if (_isLoginStarted)
                return;
            _isLoginStarted = true;

            Messenger.Default.Send<string>("店音管家 - " + Settings.Default.ShopName, ViewModelMessages.ChangeMainWindowTitle);
            Messenger.Default.Send<string>("正在加载播放计划...", ViewModelMessages.SetIsBusyTitleCommand);
            Messenger.Default.Send<string>("", ViewModelMessages.IsBusyCommand);
            RunInBackground(() =>
            {
                ConnectionService connection = ConnectionService.GetInstance();
                try
                {
                    connection.SendVersionToServer();
                    if (connection.GetPlayListBuffer(Settings.Default.TerminalId) == null)
                    {
                        SystemConfig.playingPos = connection.GetPlayingSongPosByJSON();
                        connection.GetPlayStatusFromJSON();
                        connection.GetSoundNameFromJSON();
                    }
                }
                finally
                {
                    Messenger.Default.Send<string>("", ViewModelMessages.IsFreeCommand);
                }
                _heartbeatTimer = new Timer(HeartbeatInterval);
                _heartbeatTimer.AutoReset = false;
                _heartbeatTimer.Elapsed += (s, e) => Heartbeat();
                _heartbeatTimer.Start();
            }, "登录加载播放计划");
        }

        /// <summary>
        /// 播放计划已更新：换上新列表，开始播放和下载
        /// </summary>
        private void LoadData()
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    ReplaceMediaList(SettingsInfo.ItemsAppPara.CurrentPlayingList.info.musicList);
                    SystemConfig.IsLocalData = false;
                    SystemConfig.DownInfo = 0;
                    CommonTools.SaveUserInfo();
                    if (_isPlanChange)
                    {
                        Messenger.Default.Send<bool>(true, ViewModelMessages.IsPlanChangeCommand);
                        _isPlanChange = false;
                    }
                    else
                    {
                        Messenger.Default.Send<int>(SystemConfig.playingPos, ViewModelMessages.StartPlayInternetSongIndexCommand);
                    }
                    StartDownloads();
                }
                catch (Exception ex)
                {
                    EmailServer.SendMail("加载播放计划" + ex.ToString());
                }
            }));
        }

        /// <summary>
        /// 收到推送：换上推送的歌曲并开始播放
        /// </summary>
        private void LoadPushData()
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                ReplaceMediaList(SettingsInfo.ItemsAppPara.CurrentPushPlayingList.info.musicList);
                SystemConfig.IsLocalData = false;
                SystemConfig.DownInfo = 1;
                Messenger.Default.Send<string>("", ViewModelMessages.StartPlayCommand);
            }));
        }

        private static void ReplaceMediaList(IEnumerable<MusicInfo> songs)
        {
            MediaList.Items.Clear();
            foreach (MusicInfo song in songs ?? Enumerable.Empty<MusicInfo>())
            {
                MediaList.Items.Add(new PlayItem
                {
                    musicInfoId = song.musicInfoId,
                    SortNum = song.sortNum,
                    Title = song.name,
                    Artist = song.singer,
                    Album = song.album,
                    Path = song.url
                });
            }
        }
        #endregion

        #region 心跳
        /// <summary>
        /// 上报播放状态；计划有变化时重新获取播放计划，推送打开时获取推送
        /// </summary>
        private void Heartbeat()
        {
            try
            {
                Messenger.Default.Send<string>("", ViewModelMessages.UpdateCurrentSongInfoCommand);
                ConnectionService connection = ConnectionService.GetInstance();
                string terminalId = Settings.Default.TerminalId;
                PlanListInfoResult status = connection.GetPlayStatus(terminalId);
                if (status == null || status.info == null)
                    return;

                ApplicationParameter para = SettingsInfo.ItemsAppPara;
                if (status.info.planId != para.PlanId || status.info.planTime != para.planTime || status.info.lastMusicUpdate != para.lastMusicUpdate)
                {
                    para.PlanId = status.info.planId;
                    para.planTime = status.info.planTime;
                    para.lastMusicUpdate = status.info.lastMusicUpdate;
                    _isPlanChange = true;
                    connection.GetPlayListBuffer(terminalId);
                }
                if (status.info.pushStatus == "0")
                {
                    connection.getPushMusicList(terminalId, "1");
                }
            }
            catch (Exception ex)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => EmailServer.SendMail("心跳" + ex.ToString())));
            }
            finally
            {
                _heartbeatTimer.Start();
            }
        }
        #endregion

        #region 下载
        /// <summary>
        /// 后台逐首下载等待下载的歌曲；已在下载时不再开始
        /// </summary>
        private void StartDownloads()
        {
            lock (locker)
            {
                if (_isDownloading)
                    return;
                _isDownloading = true;
            }
            RunInBackground(() =>
            {
                try
                {
                    PlayItem item;
                    while ((item = Application.Current.Dispatcher.Invoke(() =>
                        MediaList.Items.FirstOrDefault(i => i.DownLoadStatus == eDownLoadStatus.Pending))) != null)
                    {
                        DownloadItem(item);
                    }
                }
                finally
                {
                    lock (locker)
                    {
                        _isDownloading = false;
                    }
                }
            }, "下载歌曲");
        }

        /// <summary>
        /// 下载一首歌，在下载列表中显示一行：-1 已完成，-2 出现问题，-3 多次下载都没有结果
        /// </summary>
        private void DownloadItem(PlayItem item)
        {
            item.DownLoadStatus = eDownLoadStatus.DownLoading;
            DownloadListViewModel row = new DownloadListViewModel { Title = item.Title };
            Application.Current.Dispatcher.BeginInvoke(new Action(() => DownloadList.Add(row)));

            // 歌曲在当前播放计划中的位置；推送的歌曲不在计划中，无法下载
            var playingList = SettingsInfo.ItemsAppPara.CurrentPlayingList;
            int order = playingList == null ? -1 : playingList.info.musicList.FindIndex(song => song.url == item.Path);
            for (int times = 1; ; times++)
            {
                if (order >= 0 && ConnectionService.GetInstance().DownloadMp3ByOrder(order))
                {
                    row.Progress = 100;
                    row.Tag = -1;
                    break;
                }
                if (times >= MaxDownloadTimes)
                {
                    row.Tag = -3;
                    break;
                }
                row.Tag = -2;
            }
            item.DownLoadStatus = eDownLoadStatus.Done;
        }
        #endregion

        private static void RunInBackground(Action action, string where)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => EmailServer.SendMail(where + ex.ToString())));
                }
            }).ContinueWith(t =>
            {
                try
                {
                    var exception = t.Exception;
                }
                catch (Exception) { }
            }, TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
