namespace DalveVan.UI.Common.Enums
{
    /// <summary>
    /// 绑定终端错误类型
    /// </summary>
    public enum eRegeditErrorType
    {
        Success = 0,    //绑定成功
        ErrorName = 1,  //密钥输入错误
        PasswordError = 2, //激活码不存在
        AccountArrears = 3,  //该激活码已被使用
        /// <summary>
        /// Negative, unlike the other codes; only Success (0) means the terminal is bound.
        /// </summary>
        internetError = -2
    }
}
