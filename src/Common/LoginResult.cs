namespace DalveVan.UI.Common
{
    /// <summary>
    /// 绑定终端的返回结果：result 为 eRegeditErrorType 的值，info 为终端ID
    /// </summary>
    public class LoginResult : BaseGetResult
    {
    }
}
