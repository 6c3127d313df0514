/*
 * Process-wide static settings: playback flags, volume and position, login state and the terminal
 * identity (terminal id, shop name, activation code, computer code, song folder).
 * InitalizeSystemConfig fills the identity from the first Config element of Config.xml in
 * XmlHelper.ConfigFolder, using Properties.Settings values for missing elements. SaveXmlConfigInfo
 * writes nonblank values back through XmlHelper, and the identity fields stop being written once
 * IsSaveYet is true. Nothing is locked, so threads that read and write these statics need their
 * own ordering. Both methods report errors through EmailServer on the UI dispatcher instead of
 * throwing.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Xml.Linq;
using DalveVan.UI.Common.Helpers;
using DalveVan.AutoUpdate;


namespace DalveVan.UI.Common
{
    /// <summary>
    /// 系统配置类，用于同步Xml配置信息,非线程安全
    /// </summary>
    public class SystemConfig
    {
        public static Sparkle _sparkle;
        #region 属性
        /// <summary>
        /// 是否需要手动切换歌曲播放
        /// </summary>
        static private bool _isChangePlanByHand = false;

        /// <summary>
        /// 是否需要手动切换歌曲播放
        /// </summary>
        public static bool IsChangePlanByHand
        {
            get { return SystemConfig._isChangePlanByHand; }
            set { SystemConfig._isChangePlanByHand = value; }
        }

        /// <summary>
        /// 当前登录网络状态
        /// </summary>
        static int _netInfo = 0;

        /// <summary>
        /// 当前登录网络状态  0正常//1 出错退出//2 点播正常
        /// </summary>
        public static int NetInfo
        {
            get { return SystemConfig._netInfo; }
            set { SystemConfig._netInfo = value; }
        }

        /// <summary>
        /// 歌曲类型  0主播放//1 推送//2 点播//3点歌
        /// </summary>
        static int _downInfo = 0;

        /// <summary>
        /// 歌曲类型  0主播放//1 推送//2 点播//3点歌
        /// </summary>
        public static int DownInfo
        {
            get { return SystemConfig._downInfo; }
            set { SystemConfig._downInfo = value; }
        }
        /// <summary>
        /// Once true, SaveXmlConfigInfo stops writing TerminalId, ActiveCode and PcCodeNum but
        /// still writes ShopName and SaveSongsPath.
        /// </summary>
        static private bool _isSaveYet = false;
        public static bool IsSaveYet {
            get
            {
                return SystemConfig._isSaveYet;
            }
            set
            {
                SystemConfig._isSaveYet = value;
            }
        }

        /// <summary>
        /// 是否正在播放插播的本地歌曲
        /// </summary>
        public static bool IsLocalData = false;

        /// <summary>
        /// 程序退出后是继续后台运行(true)还是直接退出(false)
        /// </summary>
        static private bool _isSave = true;

        /// <summary>
        /// 程序退出后是继续后台运行(true)还是直接退出(false)
        /// </summary>
        public static bool IsSave
        {
            // Defaults to true, so the program keeps running in the background unless this is set
            // false.
            get { return SystemConfig._isSave; }
            set { SystemConfig._isSave = value; }
        }

        /// <summary>
        /// 店铺名称
        /// </summary>
        public static string ShopName { get; set; }

        /// <summary>
        /// 终端唯一标识
        /// </summary>
        static private string _TerminalId;

        /// <summary>
        /// 终端唯一标识
        /// </summary>
        public static string TerminalId
        {
            get { return SystemConfig._TerminalId; }
            set { SystemConfig._TerminalId = value; }
        }

        /// <summary>
        /// 二维码唯一激活码
        /// </summary>
        static private string _ActiveCode;

        /// <summary>
        /// 二维码唯一激活码
        /// </summary>
        public static string ActiveCode
        {
            get { return SystemConfig._ActiveCode; }
            set { SystemConfig._ActiveCode = value; }
        }

        /// <summary>
        /// 电脑码
        /// </summary>
        static private string _pcCodeNum;

        /// <summary>
        /// 电脑码
        /// </summary>
        public static string PcCodeNum
        {
            get { return SystemConfig._pcCodeNum; }
            set { SystemConfig._pcCodeNum = value; }
        }

        /// <summary>
        /// 歌曲下载到本地的路径
        /// </summary>
        static private string _saveSongsPath;

        /// <summary>
        /// 歌曲下载到本地的路径
        /// </summary>
        public static string SaveSongsPath
        {
            get { return SystemConfig._saveSongsPath; }
            set { SystemConfig._saveSongsPath = value; }
        }

        /// <summary>
        /// 是否登录成功
        /// </summary>
        static private bool _isLogin = false;

        /// <summary>
        /// 是否登录成功
        /// </summary>
        public static bool IsLogin
        {
            get { return _isLogin; }
            set { _isLogin = value; }
        }

        /// <summary>
        /// 获取当前播放器播放程序集中的版本号
        /// </summary>
        /// <returns></returns>
        public static string GetVersion()
        {
            // Reads the version of the assembly that holds this class.
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }


        /// <summary>
        /// Kept as a decimal here, while ApplicationParameter keeps its seek value as text.
        /// </summary>
        static private decimal _playSeek = 0;
        /// <summary>
        /// 中断时的播放进度
        /// </summary>
        public static decimal playSeek
        {
            get { return _playSeek; }
            set
            {
                _playSeek = value;
            }
        }
        static private int _playingPos=0;
        /// <summary>
        /// 播放器进度
        /// </summary>
        public static int playingPos
        {
            get { return SystemConfig._playingPos; }
            set { SystemConfig._playingPos = value; }
        }
        /// <summary>
        /// 是否是第一次登录
        /// </summary>
        static private bool _isFirstLogin = false;
       /// <summary>
       /// 是否是第一次登录
       /// </summary>
        public static bool IsFirstLogin
        {
            get { return SystemConfig._isFirstLogin; }
            set { SystemConfig._isFirstLogin = value; }
        }
        //是否允许改变播放进度
        static private bool _isCanChangeSeek=false;

        public static bool IsCanChangeSeek
        {
            get { return SystemConfig._isCanChangeSeek; }
            set { SystemConfig._isCanChangeSeek = value; }
        }
        /// <summary>
        /// Starts at half volume; the setter accepts any double with no range check.
        /// </summary>
        static private double _Volume=0.5;

        public static double Volume
        {
            get { return SystemConfig._Volume; }
            set { SystemConfig._Volume = value; }
        }
        #endregion
        /// <summary>
        /// 初始化系统配置信息
        /// </summary>
        public static void InitalizeSystemConfig()
        {
       
            try
            {
              
                // A missing or malformed file makes Load throw; the catch reports it and every
                // property keeps its earlier value.
                XDocument doc = XDocument.Load(xmlPath);
                if (doc.Root == null) return;

                // Each Config element is mapped to one record; an absent child falls back to
                // Properties.Settings (PcCodeNum to UserGUID), SaveSongsPath to "", and a present
                // but empty child gives "".
                var allConfig = from element in doc.Root.Elements("Config")
                                select new
                                {
                                    TerminalId = (element.Element("TerminalId") == null) ? Properties.Settings.Default.TerminalId :
                                    (string)element.Element("TerminalId"),
                                    ShopName = (element.Element("ShopName") == null) ? Properties.Settings.Default.ShopName :
                                    (string)element.Element("ShopName"),
                                    ActiveCode = (element.Element("ActiveCode") == null) ? Properties.Settings.Default.ActiveCode :
                                    (string)element.Element("ActiveCode"),
                                    pcCodeNum = (element.Element("PcCodeNum") == null) ? Properties.Settings.Default.UserGUID :
                                    (string)element.Element("PcCodeNum"),
                                    SaveSongsPath = (element.Element("SaveSongsPath") == null) ? "" :
                                    (string)element.Element("SaveSongsPath"),
                                };

                // Only the first Config element is used; with none, the method returns and nothing
                // changes.
                var info = allConfig.FirstOrDefault();
                if (info == null) return;

                // Dots are removed and spaces trimmed, e.g. " Shop.A " becomes "ShopA"; a null
                // settings value makes Replace throw and the catch reports it.
                TerminalId = info.TerminalId.Replace(".", "").Trim();
                ShopName = info.ShopName.Replace(".", "").Trim();
                ActiveCode = info.ActiveCode.Replace(".", "").Trim();
                PcCodeNum = info.pcCodeNum.Replace(".", "").Trim();
                // The song path is only trimmed, so dots in folder or file names stay.
                SaveSongsPath = info.SaveSongsPath.Trim();
            }
            catch (Exception ex)
            {
                // The report shows the current values, which may be partly updated because the
                // assignments stop at the line that threw; it needs Application.Current to exist.
                Application.Current.Dispatcher.BeginInvoke(new Action(() => EmailServer.SendMail("InitalizeSystemConfig 主要信息为：TerminalId:" + TerminalId + ",ShopName:"+ShopName+",ActiveCode:"+ActiveCode+",pcCodeNum:"+PcCodeNum+",SaveSongsPath:"+SaveSongsPath+"其他信息：" + ex.ToString())));
            }
        }

        /// <summary>
        /// 配置初始化后保存配置信息
        /// </summary>
        public static void SaveXmlConfigInfo()
        {
            // Without a terminal id nothing is saved at all, not even the shop name or song path.
            if (String.IsNullOrWhiteSpace(TerminalId))
                return;
            try
            {
                // The folder is not created here; if it is missing the method silently writes
                // nothing.
                if (Directory.Exists(XmlHelper.ConfigFolder))
                {
                    string path = xmlPath;

                    if (!String.IsNullOrWhiteSpace(ShopName))
                    {
                        XmlHelper.CreateOrUpdateXmlNodeByXPath(path, "Root/Config", "ShopName", ShopName);
                    }
                    if (!String.IsNullOrWhiteSpace(SaveSongsPath))
                    {
                        XmlHelper.CreateOrUpdateXmlNodeByXPath(path, "Root/Config", "SaveSongsPath", SaveSongsPath);
                    }
                    // This method never sets IsSaveYet, so the identity fields are written on
                    // every call until another part of the program sets it.
                    if(!IsSaveYet)
                    {
                        XmlHelper.CreateOrUpdateXmlNodeByXPath(path, "Root/Config", "TerminalId", TerminalId);
                        if (!String.IsNullOrWhiteSpace(ActiveCode))
                        {
                            XmlHelper.CreateOrUpdateXmlNodeByXPath(path, "Root/Config", "ActiveCode", ActiveCode);
                        }
                        if (!String.IsNullOrWhiteSpace(PcCodeNum))
                        {
                            XmlHelper.CreateOrUpdateXmlNodeByXPath(path, "Root/Config", "PcCodeNum", PcCodeNum);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // Any error from XmlHelper is reported on the UI dispatcher and the method returns
                // normally.
                Application.Current.Dispatcher.BeginInvoke(new Action(() => EmailServer.SendMail("保存用户XML信息在非C盘"+ex.ToString())));
            }
        }

        /// <summary>
        /// 系统配置信息保存的XML文件绝对路径 
        /// </summary>
        public static string xmlPath = Path.Combine(XmlHelper.ConfigFolder, "Config.xml");
    }
}
