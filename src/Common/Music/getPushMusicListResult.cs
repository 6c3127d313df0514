using System.Runtime.Serialization;
using DalveVan.UI.Common.Entities;

namespace DalveVan.UI.Common.Music
{
    /// <summary>
    /// 推送列表的返回结果，result 为 0 表示成功
    /// </summary>
    public class getPushMusicListResult
    {
        [DataMember]
        public int result { get; set; }

        [DataMember]
        public PushMusicListInfo info { get; set; }
    }
}
