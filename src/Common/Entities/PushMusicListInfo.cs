using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DalveVan.UI.Common.Entities
{
    /// <summary>
    /// 推送的歌曲列表
    /// </summary>
    public class PushMusicListInfo
    {
        [DataMember]
        public List<MusicInfo> musicList { get; set; }
    }
}
