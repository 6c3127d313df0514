/*
 * Declares the operations for exchanging data with the server. A terminal is first bound with IP,
 * MAC, name and activation code. Its ID is then used to query play status, report and read song
 * position, and fetch the music list. Other members send the version, download MP3s by order and
 * check local files. A final group reads the same kinds of data from JSON files.
 */
using DalveVan.UI.Common.Entities;
using DalveVan.UI.Common.Music;
using DalveVan.UI.Common.Player;
using DalveVan.UI.Views;
using System;

namespace DalveVan.UI.Common.Api
{

    /// <summary>
    /// 接口服务。于服务器数据交互，
    /// </summary>
    public interface IConnectionService
    {
        /// <summary>
        /// 将一个终端和一家院系绑定。返回ID值，可以从这个ID值中获取点阅的列表等信息。
        /// </summary>
        /// <param name="szIP">IP地址</param>
        /// <param name="szMac">MAC地</param>
        /// <param name="szShopName">商户名称，或绑定密钥</param>
        /// <param name="szActivationCode">激活码</param>
        /// <returns>返回一个int类型或bool等等</returns>
        int RegeditPlayShop(string szIP, string szMac, string szShopName, string szActivationCode);



        PlanListInfoResult GetPlayStatus(string szID);
        /// <summary>
        /// Sends both the index of the playing song and the seek offset within it for the given ID.
        /// </summary>
        bool SendPlayingSongPos(string szID, int nPlayingSongPos, int nPlayingSeek);
        /// <summary>
        /// Returns only the song index; the seek offset sent above has no matching getter in this
        /// interface.
        /// </summary>
        int GetPlayingSongPos(string szID);
        /// <summary>
        /// Mp3播放顺序重置请求
        /// </summary>
        /// <param name="szID"></param>
        /// <param name="pushFlag"></param>
        void getPushMusicList(String szID, String pushFlag);
        getPlanMusicListResult GetPlayListBuffer(string szID);
       bool SendVersionToServer();
       bool DownloadMp3ByOrder(int nOrder);
       string GetNameNoPathByFullName(string szPathFileName);
       bool IsExistFile(string pszFileName);
        #region 读 read json 文件函数 *******************************************************
        /// <summary>
        /// These readers take no ID and return only a success flag or a position, so any data they
        /// load must be exposed by the implementing class.
        /// </summary>
        bool GetSoundNameFromJSON();
        bool GetPlayStatusFromJSON();
        int GetPlayingSongPosByJSON();
        bool GetJSON_RegeditID();
        #endregion
    }
}
