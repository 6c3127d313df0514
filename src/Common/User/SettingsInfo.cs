namespace DalveVan.UI.Common.User
{
    /// <summary>
    /// 程序运行时的参数和登录用户信息
    /// </summary>
    public class SettingsInfo
    {
        private static ApplicationParameter _itemsAppPara = new ApplicationParameter();

        public static UserInfo _itemsUser = new UserInfo();

        /// <summary>
        /// 程序运行参数
        /// </summary>
        public static ApplicationParameter ItemsAppPara
        {
            get { return _itemsAppPara; }
            set { _itemsAppPara = value; }
        }

        /// <summary>
        /// 登录用户信息
        /// </summary>
        public static UserInfo ItemsUser
        {
            get { return _itemsUser; }
            set { _itemsUser = value; }
        }
    }
}
