using System.Runtime.Serialization;
using DalveVan.UI.Common.Entities;

namespace DalveVan.UI.Common.Player
{
    /// <summary>
    /// 终端状态的返回结果，result 为 0 表示成功
    /// </summary>
    public class PlanListInfoResult
    {
        [DataMember]
        public int result { get; set; }

        [DataMember]
        public PlanListInfo info { get; set; }
    }
}
