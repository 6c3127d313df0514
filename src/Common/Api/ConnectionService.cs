/*
 * Wraps the terminal's HTTP API. Each request method builds a query string with Parameters, posts
 * the current timestamp (yyyyMMddHHmmssfff as UTF-8 bytes) as the body through the ConnectionBase
 * singleton, and reads the JSON reply with JsonHelper. Replies update shared state in
 * SettingsInfo.ItemsAppPara, SystemConfig and Settings.Default, and list changes reach the UI
 * through MvvmLight Messenger tokens. RegeditPlayShop registers the terminal, then calls
 * GetPlayStatus and, when not logged in, GetPlayListBuffer before it saves the new terminal ID.
 * Song files are downloaded from the stored play list into the song folder, and the JSON readers
 * at the end restore saved state from CommonTools.ReadAppPara.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Windows;
using DalveVan.UI.Common.Player;
using DalveVan.UI.Common.Music;
using DalveVan.UI.Common.Utils;
using DalveVan.UI.Common.Helpers;
using DalveVan.UI.Common.Enums;
using DalveVan.UI.Common.User;
using DalveVan.UI.Properties;
using GalaSoft.MvvmLight.Messaging;

namespace DalveVan.UI.Common.Api
{
   /// <summary>
   /// Mostly reached through GetInstance, but the constructor is public, so other instances can be
   /// created and each keeps its own currentTMID counter.
   /// </summary>
   public class ConnectionService : IConnectionService
    {
        /// <summary>
        /// Counts successful GetPlayStatus replies on this instance; only the first one, when the
        /// value becomes 1, seeds the blank push and plan fields.
        /// </summary>
        public  long currentTMID = 0;//服务器当前心态状态ID
        #region Singleton
        private static readonly object locker = new object();

        private static ConnectionService uniqueInstance;

        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists, and
        /// the inner test under locker stops two threads that both saw null from creating two
        /// instances.
        /// </summary>
        public static ConnectionService GetInstance()
        {
            if (uniqueInstance == null)
            {
                lock (locker)
                {
                    if (uniqueInstance == null)
                    {
                        uniqueInstance = new ConnectionService();
                    }
                }
            }
            return uniqueInstance;
        }
        #endregion

        /// <summary>
        /// Only ApiURLS can be overridden from appSettings; a missing or empty key keeps the
        /// default, and ApiURL and tempUrl are not touched here.
        /// </summary>
        public ConnectionService()
        {
            // App.config 中的 ConnectionService.ApiURLS 指定接口服务器时，替换下面的默认地址
            string apiUrl = ConfigurationManager.AppSettings["ConnectionService.ApiURLS"];
            if (!string.IsNullOrEmpty(apiUrl))
            {
                ApiURLS = apiUrl;
            }
        }
        public string tempUrl = "http://www.music-terminal.example/";
        public String ApiURL = "http://www.music-terminal.example/";
        /// <summary>
        /// Prefix of every request URL built in this class.
        /// </summary>
        public String ApiURLS = "https://www.music-terminal.example/";

        /***
        * 取得播放表根据生成ID停止播放信息
        */
        public void GetTerminalDayPlan(string terminalId)
        {
            // Parameters collects the name/value pairs that ToString appends after the "?", while
            // the request body carries only the current timestamp.
            Parameters para = new Parameters(false);
            para["terminalId"] = terminalId;
            // A null from Post is treated as failure here and in every request method below.
            string ret = ConnectionBase.GetInstance().Post(ApiURLS + "/mobinf/planAction!getTerminalPlan.do?" + para.ToString(), System.Text.Encoding.UTF8.GetBytes(DateTime.Now.ToString("yyyyMMddHHmmssfff")));
            if (ret == null) return;
            CurrentSongInfo currentSongInfo = JsonHelper.FromJson<CurrentSongInfo>(ret);
            if (currentSongInfo.result == 0)
            {
                int playingPos = currentSongInfo.info.playingPos;
            }
        }

        /***
       * 取得播单详情
       */
        public void GetDayPlanListDetail(string planScheId)
        {
            Parameters para = new Parameters(false);
            para["planScheId"] = planScheId;

            // Same request pattern as GetTerminalDayPlan, with planScheId as the only parameter.
            string ret =
                 ConnectionBase.GetInstance().Post(ApiURLS + "/mobinf/terminalAction!getPlanScheMusicList.do?" + para.ToString(), System.Text.Encoding.UTF8.GetBytes(DateTime.Now.ToString("yyyyMMddHHmmssfff")));
            if (ret == null) return;
            CurrentSongInfo currentSongInfo = JsonHelper.FromJson<CurrentSongInfo>(ret);
            if (currentSongInfo.result == 0)
            {
                int playingPos = currentSongInfo.info.playingPos;
            }
        }
        /***
         * 取得服务器设置播放位置
         */
        public int GetPlayingSongPos(string szID)
        {
            // An empty ID skips the request and returns 0, the same value as a failed request, so
            // callers cannot tell either case from a real position 0.
            if (szID == "")
                return 0;

            Parameters para = new Parameters(false);
            para["id"] = szID;

            string ret = ConnectionBase.GetInstance().Post(ApiURLS + "mobinf/terminalAction!getMaxPlayingPos.do?" + para.ToString(),
                    System.Text.Encoding.UTF8.GetBytes(DateTime.Now.ToString("yyyyMMddHHmmssfff")));

            if (ret == null)
            {
                return 0; //表示json失败
            }

            CurrentSongInfo currentSongInfo = JsonHelper.FromJson<CurrentSongInfo>(ret);

            if (currentSongInfo.result == 0)
            {
                //成功
                return currentSongInfo.info.playingPos;
            }
            else
            {
                return 0; //表示json失败
            }
        }
         /***
           * 发送心态播放位置
           */
        public bool SendPlayingSongPos(string szID, int nPlayingSongPos, int nPlayingSeek)
        {
            // With an empty ID nothing is sent and false is returned.
            if (szID == "")
                return false;

            bool bResult = false;
            Parameters para = new Parameters(false);
            para["id"] = szID;
            // The position sent comes from SystemConfig.playingPos, which GetPlayListBuffer sets
            // from the server list.
            para["playingPos"] = SystemConfig.playingPos.ToString();
            double dvolume = SystemConfig.Volume;
            // Volume is scaled by 15 and then truncated to an integer: 0.5 becomes 7.5, is
            // formatted as "7.5", converted to 7.5 and cast to 7; 0.66 gives 9.9 and truncates to
            // 9.
            dvolume = double.Parse(dvolume.ToString()) * 15;
            String volume = ((int)System.Convert.ToSingle(dvolume.ToString("0.0").Trim())).ToString();
            para["volume"] = volume;
            // wifiName carries the network info and the download info joined by an underscore.
            para["wifiName"] = SystemConfig.NetInfo.ToString() + "_" + SystemConfig.DownInfo.ToString();
            // The version is sent with its dots removed, so 1.2.3 is sent as 123; the later
            // requests send it the same way.
            para["softVersion"] = SystemConfig.GetVersion().Replace(".", "");

            // Any non-null reply counts as success; its content is not parsed.
            if (ConnectionBase.GetInstance().Post(ApiURLS + "/mobinf/terminalAction!updateTerminal.do?" + para.ToString(),
                    System.Text.Encoding.UTF8.GetBytes(DateTime.Now.ToString("yyyyMMddHHmmssfff"))) == null)
            {
                bResult = false;
            }
            else
            {
                bResult = true;
            }
            return bResult;
        }
        /***
         * 取得播放表
         */

        public getPlanMusicListResult GetPlayListBuffer(string szID)
        {
            try
            {
                if (szID == "")
                    return null;

                // Only page 1 is requested, with at most 300 entries.
                int CurrentOrder = 1;
                Parameters para = new Parameters(false);
                para["id"] = szID;
                //intCurrentOrder default 1
                para["pageNo"] = CurrentOrder.ToString();
                para["pageSize"] = "300";
                string ret = ConnectionBase.GetInstance().Post(ApiURLS + "mobinf/terminalAction!getPlanMusicList.do?" + para.ToString(),
                     System.Text.Encoding.UTF8.GetBytes(DateTime.Now.ToString("yyyyMMddHHmmssfff")));

                if (ret == null)
                    return null;

                getPlanMusicListResult planMusicListResult =
                       JsonHelper.FromJson<getPlanMusicListResult>(ret);

                // On success the whole result becomes the current play list in SettingsInfo, and
                // the UI is told to reload it through the LoadDataCommand token.
                if (planMusicListResult.result == 0)
                {
                    SettingsInfo.ItemsAppPara.CurrentPlayingList = planMusicListResult;
                    // An empty playingPos or playSeek is read as 0; a null or non-numeric value
                    // throws into the catch below, which returns null even though the list was
                    // already stored on the line above.
                    SystemConfig.playingPos = int.Parse(planMusicListResult.info.playingPos == "" ? "0" : planMusicListResult.info.playingPos);
                    SystemConfig.playSeek = decimal.Parse(planMusicListResult.info.playSeek == "" ? "0" : planMusicListResult.info.playSeek);
                    //获取播放列表成功。发送消息给界面更新列表。                          
                    Messenger.Default.Send<string>("", "LoadDataCommand");
                    return planMusicListResult;
                }
                return null;
            }
            catch (Exception ex)
            {
                // The error mail is queued on the UI dispatcher with BeginInvoke, so this method
                // returns null without waiting for it; a null reply from Post returns null without
                // sending any mail.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    EmailServer.SendMail("获取播放计划列表,终端id=" + szID + ex.ToString());

                }));
                return null;
            }
         

        }

        /*
         * 取得推送播放列表
         */
        public void getPushMusicList(string szID, string pushFlag)
        {
            if (szID == "")
                return;

            pushFlag = "1";
            Parameters para = new Parameters(false);
            para["terminalId"] = szID;
            para["pushFlag"] = pushFlag;// "1";

            string ret =
                ConnectionBase.GetInstance().Post(ApiURLS + "mobinf/terminalMusicAction!getPushMusic.do?" + para.ToString(),
                System.Text.Encoding.UTF8.GetBytes(DateTime.Now.ToString("yyyyMMddHHmmssfff")));

            if (ret == null) return;
            getPushMusicListResult pushMusicListResult = JsonHelper.FromJson<getPushMusicListResult>(ret);
            // On success the push list is stored and the UI is told to reload it through the
            // LoadPushDataCommand token.
            if (pushMusicListResult.result == 0)
            {

                SettingsInfo.ItemsAppPara.CurrentPushPlayingList = pushMusicListResult;
                Messenger.Default.Send<string>("", "LoadPushDataCommand");
            }
        }
        /**
          * 取得播放状态
         */
        public PlanListInfoResult GetPlayStatus(string szID)
        {
            if (szID == "")
                return null;

            Parameters para = new Parameters(false);
            para["id"] = szID;
            // Reports the current song index and seek to the server, sending an empty seek as 0.
            para["playingSong"] = SettingsInfo.ItemsAppPara.currentSongIndex;

            para["playSeek"] = SettingsInfo.ItemsAppPara.playSeek == "" ? "0" : SettingsInfo.ItemsAppPara.playSeek;

            string ret = ConnectionBase.GetInstance().Post(ApiURLS + "/mobinf/terminalAction!getTerminalStatus.do?" + para.ToString(),
                   System.Text.Encoding.UTF8.GetBytes(DateTime.Now.ToString("yyyyMMddHHmmssfff")));

            if (ret == null) return null;

            PlanListInfoResult planListInfoResult = JsonHelper.FromJson<PlanListInfoResult>(ret); 

            if (planListInfoResult.result == 0)
            {
                // The first successful reply raises currentTMID to 1 and runs the seeding below;
                // the second raises it to 2 and skips it.
                currentTMID++;
                if (currentTMID == 1)
                {
                    // Each field is filled only while it is blank, so values restored by
                    // GetPlayStatusFromJSON are kept; if info or the member is null, ToString
                    // throws and the field is set to empty instead.
                    if (string.IsNullOrWhiteSpace(SettingsInfo.ItemsAppPara.pushStatus))
                    {
                        try
                        {
                            SettingsInfo.ItemsAppPara.pushStatus = planListInfoResult.info.pushStatus.ToString();
                        }
                        catch
                        {
                            SettingsInfo.ItemsAppPara.pushStatus = "";
                        }
                    }
                    if (string.IsNullOrWhiteSpace(SettingsInfo.ItemsAppPara.PlanId))
                    {
                        try
                        {
                            SettingsInfo.ItemsAppPara.PlanId = planListInfoResult.info.planId.ToString();
                        }
                        catch
                        {
                            SettingsInfo.ItemsAppPara.PlanId = "";
                        }
                    }
                    if (string.IsNullOrWhiteSpace(SettingsInfo.ItemsAppPara.planTime))
                    {
                        try
                        {
                            SettingsInfo.ItemsAppPara.planTime = planListInfoResult.info.planTime.ToString();

                        }
                        catch
                        {
                            SettingsInfo.ItemsAppPara.planTime ="";
                        }
                    }
                    if (string.IsNullOrWhiteSpace(SettingsInfo.ItemsAppPara.lastMusicUpdate))
                    {
                        try
                        {
                            SettingsInfo.ItemsAppPara.lastMusicUpdate = planListInfoResult.info.lastMusicUpdate.ToString();

                        }
                        catch
                        {
                            SettingsInfo.ItemsAppPara.lastMusicUpdate = "";
                        }
                    }  
                }
                return planListInfoResult;
            }
            else
                return null;
        }

        /***
         * shop添加
         */
        public int RegeditPlayShop(string szIP, string szMac, string szShopName, string szActivationCode)
        {
            // An empty activation code returns internetError without contacting the server.
            if (szActivationCode == "")
                return (int)eRegeditErrorType.internetError;

            Parameters para = new Parameters(false);

            para["ip"] = szIP;
            para["code"] = szMac;
            para["name"] = szShopName;
            para["softVersion"] = SystemConfig.GetVersion().Replace(".", "");
            //激活码
            para["activateCode"] = szActivationCode;

            string ret = ConnectionBase.GetInstance().Post(ApiURLS + "mobinf/terminalAction!addTerminal.do?" + para.ToString(),
                    System.Text.Encoding.UTF8.GetBytes(DateTime.Now.ToString("yyyyMMddHHmmssfff")));

            if (ret == null) return (int)eRegeditErrorType.internetError;

            LoginResult loginResult = JsonHelper.FromJson<LoginResult>(ret);

            // On success info holds the terminal ID; GetPlayStatus receives it directly before it
            // is stored anywhere, and the play list is fetched only when SystemConfig.IsLogin is
            // false.
            if (loginResult.result == (int)eRegeditErrorType.Success)
            {
                //添加播放终端成功后取得终端状态.预防终端号变更时，取得播放状态失败
               
                GetPlayStatus(loginResult.info);

                if (!SystemConfig.IsLogin)
                {
                    GetPlayListBuffer(loginResult.info);
                }
                // The ID is written to three places: SettingsInfo, the Settings.Default user
                // settings and SystemConfig.
                SettingsInfo.ItemsAppPara.TerminalId = loginResult.info;

                Settings.Default.TerminalId = loginResult.info;
                SystemConfig.TerminalId = loginResult.info;

                // Blank SystemConfig values are filled from Settings.Default before
                // SaveXmlConfigInfo writes them out.
                if (String.IsNullOrEmpty(SystemConfig.ShopName))
                {
                    SystemConfig.ShopName = Settings.Default.ShopName;
                }
                    
                if (String.IsNullOrEmpty(SystemConfig.ActiveCode))
                {
                    SystemConfig.ActiveCode = Settings.Default.ActiveCode;
                }

                if (String.IsNullOrEmpty(SystemConfig.PcCodeNum))
                {
                    SystemConfig.PcCodeNum = Settings.Default.UserGUID;
                }
                    
                if (String.IsNullOrEmpty(SystemConfig.SaveSongsPath))
                {
                    SystemConfig.SaveSongsPath = Settings.Default.SaveSongsPath;
                }
                //写入配置文件内存
                SystemConfig.SaveXmlConfigInfo();

                return loginResult.result;
            }
            else
            {
                // On failure the returned info is stored as the terminal ID only when no ID was
                // saved before, so a failed registration never replaces an existing ID.
                if (string.IsNullOrEmpty(Settings.Default.TerminalId))
                {                   
                    SettingsInfo.ItemsAppPara.TerminalId = loginResult.info;

                    Settings.Default.TerminalId = loginResult.info;
                    SystemConfig.TerminalId = loginResult.info;
                    SystemConfig.SaveXmlConfigInfo();

                } return loginResult.result;
            }
        }  
        /**
        * 添加错误
        */
        public void postAddSoftError(string szID, string shopName, string errormsg)
        {
            // Without a terminal ID no error is reported.
            if (string.IsNullOrEmpty(szID))
            {
                return;
            }
            if (string.IsNullOrEmpty(shopName))
            {
                shopName = "未知";
            }
            Parameters para = new Parameters(false);

            para["terminalId"] = szID;
            // softCode is "pc" followed by the shop name, with a placeholder name used when none
            // was given.
            para["softCode"] = "pc" + shopName;
            para["softVersion"] = SystemConfig.GetVersion().Replace(".", "");
            para["errormsg"] = errormsg;

       
          
                string ret = ConnectionBase.GetInstance().Post(ApiURLS + "mobinf/softErrormsgAction!addSoftError.do?" + para.ToString(),
                    System.Text.Encoding.UTF8.GetBytes(DateTime.Now.ToString("yyyyMMddHHmmssfff")));

               
                if (ret == null) return;
                SoftErrorInfo softErrorInfo = JsonHelper.FromJson<SoftErrorInfo>(ret);           
                int result = softErrorInfo.result;
        }

        /**
         * 发送版本号
         */
        public bool SendVersionToServer()
        {
            // Takes the terminal ID from Settings.Default instead of a parameter and calls the
            // same endpoint as SendPlayingSongPos, sending only the ID and the version.
            string szID = Settings.Default.TerminalId;
            if (string.IsNullOrEmpty(szID))
                return false;

            Parameters para = new Parameters(false);
            para["id"] = szID;
            para["softVersion"] = SystemConfig.GetVersion().Replace(".", "");

            // 与 SendPlayingSongPos 相同：有应答即为 true
            return ConnectionBase.GetInstance().Post(ApiURLS + "mobinf/terminalAction!updateTerminal.do?" + para.ToString(),
                    System.Text.Encoding.UTF8.GetBytes(DateTime.Now.ToString("yyyyMMddHHmmssfff"))) != null;
        }

        /**
         * 下载当前播放计划中第 nOrder 首歌（从0开始）到歌曲目录
         */
        public bool DownloadMp3ByOrder(int nOrder)
        {
            // Returns false when the list is missing or nOrder falls outside 0..Count-1; for
            // example, nOrder 5 fails on a list of 5 songs.
            getPlanMusicListResult playingList = SettingsInfo.ItemsAppPara.CurrentPlayingList;
            if (playingList == null || playingList.info == null || playingList.info.musicList == null
                || nOrder < 0 || nOrder >= playingList.info.musicList.Count)
                return false;

            string url = playingList.info.musicList[nOrder].url;
            // The local name is the last URL segment, so two URLs that end in the same name share
            // one file.
            string fileName = GetNameNoPathByFullName(url);
            // A file already present counts as downloaded and is not checked any further.
            if (IsExistFile(fileName))
                return true;

            string path = Path.Combine(GetSongFolder(), fileName);
            // Downloading to a ".download" name and moving it only after success means IsExistFile
            // sees complete files only.
            string tempPath = path + ".download";
            try
            {
                // CreateDirectory does nothing when the folder already exists.
                Directory.CreateDirectory(GetSongFolder());
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(url, tempPath);
                }
                File.Move(tempPath, path);
                return true;
            }
            catch (Exception)
            {
                // Any failure removes the partial file and returns false.
                File.Delete(tempPath);
                return false;
            }
        }

        /**
         * 去掉路径（\ 或 /）后的文件名，带扩展名
         */
        public string GetNameNoPathByFullName(string szPathFileName)
        {
            return szPathFileName.Substring(Math.Max(szPathFileName.LastIndexOf('\\'), szPathFileName.LastIndexOf('/')) + 1);
        }

        /**
         * 歌曲目录中是否已有该文件
         */
        public bool IsExistFile(string pszFileName)
        {
            return File.Exists(Path.Combine(GetSongFolder(), pszFileName));
        }

        /**
         * 歌曲目录：设置了 SaveSongsPath 时用它，否则用默认下载目录
         */
        private string GetSongFolder()
        {
            // IsExistFile and DownloadMp3ByOrder both build their paths here, so changing
            // SaveSongsPath also changes where files are looked for.
            return string.IsNullOrWhiteSpace(SystemConfig.SaveSongsPath) ? SettingsInfo.ItemsAppPara.DownLoadUrl : SystemConfig.SaveSongsPath;
        }

        #region 读 read json 文件函数 *******************************************************
        /**
         * 读回保存的播放列表，通知界面加载
         */
        public bool GetSoundNameFromJSON()
        {
            // Each reader below calls ReadAppPara again and reports failure when it returns null.
            ApplicationParameter saved = CommonTools.ReadAppPara();
            if (saved == null || saved.CurrentPlayingList == null)
                return false;

            // Only the list is restored here; the saved position is read separately by
            // GetPlayingSongPosByJSON.
            SettingsInfo.ItemsAppPara.CurrentPlayingList = saved.CurrentPlayingList;
            Messenger.Default.Send<string>("", "LoadDataCommand");
            return true;
        }

        /**
         * 读回保存的推送状态和计划信息
         */
        public bool GetPlayStatusFromJSON()
        {
            ApplicationParameter saved = CommonTools.ReadAppPara();
            if (saved == null)
                return false;

            // Fields are copied exactly as saved, blanks included, so they replace the current
            // values; GetPlayStatus later fills only the ones still blank.
            SettingsInfo.ItemsAppPara.pushStatus = saved.pushStatus;
            SettingsInfo.ItemsAppPara.PlanId = saved.PlanId;
            SettingsInfo.ItemsAppPara.planTime = saved.planTime;
            SettingsInfo.ItemsAppPara.lastMusicUpdate = saved.lastMusicUpdate;
            return true;
        }

        /**
         * 读回保存的播放位置，没有时为0
         */
        public int GetPlayingSongPosByJSON()
        {
            ApplicationParameter saved = CommonTools.ReadAppPara();
            int playingPos;
            // A null result, or a playingPos that is not an integer (an empty one included), gives
            // 0.
            return saved != null && int.TryParse(saved.playingPos, out playingPos) ? playingPos : 0;
        }

        /**
         * 读回保存的终端ID
         */
        public bool GetJSON_RegeditID()
        {
            ApplicationParameter saved = CommonTools.ReadAppPara();
            if (saved == null || string.IsNullOrEmpty(saved.TerminalId))
                return false;

            // The ID goes to the same three places as in RegeditPlayShop, but no config file is
            // saved here.
            SettingsInfo.ItemsAppPara.TerminalId = saved.TerminalId;
            Settings.Default.TerminalId = saved.TerminalId;
            SystemConfig.TerminalId = saved.TerminalId;
            return true;
        }
        #endregion
    }
}
