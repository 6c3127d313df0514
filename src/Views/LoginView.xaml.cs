/*
 * A window whose XAML bindings resolve against a LoginViewModel created from the constructor's
 * isLogin flag.
 */
using System.Windows;
using DalveVan.UI.ViewsModel;

namespace DalveVan.UI.Views
{
    /// <summary>
    /// 登录/注册窗体
    /// </summary>
    public partial class LoginView : Window
    {
        /// <param name="isLogin">已登录时带出保存的店铺名称和激活码</param>
        public LoginView(bool isLogin)
        {
            InitializeComponent();
            this.DataContext = new LoginViewModel(isLogin);
        }
    }
}
