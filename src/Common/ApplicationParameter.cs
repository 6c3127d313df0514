/*
 * Serializable holder for one terminal's state: shop name, terminal and plan ids, update and plan
 * times, push flag, local and online song indexes, playback position and seek, the current plan
 * and push lists, the download folder and the custom path flag. Each value sits in a private field
 * behind a plain get/set property, with no checks or change events. Indexes and positions are kept
 * as text, so any numeric use needs parsing. Only three fields have non-default starting values:
 * the download folder, the login time and the push flag.
 */
using System;
using DalveVan.UI.Common.Music;
using DalveVan.UI.Common.Utils;

namespace DalveVan.UI.Common
{
    /// <summary>
    /// Runtime serialization writes every instance field, including the two list results, so those
    /// field types must be serializable too or serializing an instance fails.
    /// </summary>
    [Serializable]
    public class ApplicationParameter
    {
        /// <summary>
        /// Static, so it belongs to no instance and is not written when an instance is serialized.
        /// </summary>
        public static string tempShopName;
        private string _currentShopName;
        /// <summary>
        /// Starts at the shared music folder, so a new instance already has a usable download
        /// location.
        /// </summary>
        private string _downLoadUrl = CommonTools.MusicFolder;
        /// <summary>
        /// Set when the instance is built, so a fresh object reports its creation time until a
        /// login overwrites it.
        /// </summary>
        private DateTime _lastLoginTime = DateTime.Now;
        private string _lastMusicUpdate; // 最后更新的歌曲时间
        private string _planTime;
        /// <summary>
        /// The flag is a string, so callers compare against "0" as text rather than testing a bool.
        /// </summary>
        private string _pushStatus = "0"; //是否开启推送，0为打开
        private string _songSubFolder;
        private string _TerminalId; //终端ID
        private string _PlanId;
        private string _currentSongIndex;//正在播放的本地歌曲索引
        private string _playingPos;
        private string _playSeek;
        private string _CurrentHttpSongIndex;//正在播放的线上歌曲索引
        private getPlanMusicListResult _CurrentPlayingList;//正在播放的计划列表
        private getPushMusicListResult _CurrentPushPlayingList;//正在播放的推送列表
        private string _pcCodeNum;
        private bool _isWritePath; //存储是否修改自定义存储路径


        public DateTime LastLoginTime
        {
            get { return _lastLoginTime; }
            set { _lastLoginTime = value; }
        }

        public string CurrentShopName
        {
            get { return _currentShopName; }
            set { _currentShopName = value; }
        }

        public string songSubFolder
        {
            get { return _songSubFolder; }
            set { _songSubFolder = value; }
        }

        public string TerminalId
        {
            get { return _TerminalId; }
            set { _TerminalId = value; }
        }
        public string PlanId
        {
            get { return _PlanId; }
            set { _PlanId = value; }
        }
        public string lastMusicUpdate
        {
            get { return _lastMusicUpdate; }
            set { _lastMusicUpdate = value; }
        }

        public string planTime
        {
            get { return _planTime; }
            set { _planTime = value; }
        }

        public string pushStatus
        {
            get { return _pushStatus; }
            set { _pushStatus = value; }
        }

        public string currentSongIndex
        {
            get { return _currentSongIndex; }
            set { _currentSongIndex = value; }
        }

        public string playingPos
        {
            get { return _playingPos; }
            set { _playingPos = value; }
        }

        public string playSeek
        {
            get { return _playSeek; }
            set { _playSeek = value; }
        }

        /// <summary>
        /// The setter only stores the value and raises no notification, so bound views do not
        /// refresh on their own.
        /// </summary>
        public string CurrentHttpSongIndex
        {
            get { return _CurrentHttpSongIndex; }
            set
            {
                _CurrentHttpSongIndex = value;
            }
        }

        public getPlanMusicListResult CurrentPlayingList
        {
            get { return _CurrentPlayingList; }
            set
            {
                _CurrentPlayingList = value;
            }
        }
        public getPushMusicListResult CurrentPushPlayingList
        {
            get { return _CurrentPushPlayingList; }
            set
            {
                _CurrentPushPlayingList = value;
            }
        }


        public string pcCodeNum
        {
            get { return _pcCodeNum; }
            set { _pcCodeNum = value; }
        }

        public string DownLoadUrl
        {
            get { return _downLoadUrl; }
            set { _downLoadUrl = value; }
        }

        public bool IsWritePath
        {
            get { return _isWritePath; }
            set { _isWritePath = value; }
        }
    }
}
