namespace DalveVan.UI.Common.User
{
    /// <summary>
    /// 登录用户信息
    /// </summary>
    public class UserInfo
    {
        /// <summary>
        /// 店铺名称
        /// </summary>
        public string ShopName { get; set; }

        /// <summary>
        /// 激活码
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// 机器码（不带“-”）
        /// </summary>
        public string UUID { get; set; }

        /// <summary>
        /// 本机IP
        /// </summary>
        public string LocalIp { get; set; }

        /// <summary>
        /// 是否新用户
        /// </summary>
        public bool IsNewUser { get; set; }
    }
}
