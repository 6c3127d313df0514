using System.Runtime.Serialization;

namespace DalveVan.UI.Common.Entities
{
    /// <summary>
    /// 服务器记录的播放位置
    /// </summary>
    public class SongPositionInfo
    {
        [DataMember]
        public int playingPos { get; set; }
    }
}
