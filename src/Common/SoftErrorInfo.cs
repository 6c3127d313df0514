namespace DalveVan.UI.Common
{
    /// <summary>
    /// 上报错误的返回结果，info 为服务器的说明
    /// </summary>
    public class SoftErrorInfo : BaseGetResult
    {
    }
}
