using System.Runtime.Serialization;
using DalveVan.UI.Common.Entities;

namespace DalveVan.UI.Common.Player
{
    /// <summary>
    /// 播放位置的返回结果，result 为 0 表示成功
    /// </summary>
    public class CurrentSongInfo
    {
        [DataMember]
        public int result { get; set; }

        [DataMember]
        public SongPositionInfo info { get; set; }
    }
}
