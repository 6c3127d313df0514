/*
 * Opens a WCF host for CommandService on a local named pipe when the bootstrapper is built, so
 * other processes on the same machine can send it commands.
 */
using System;
using System.ServiceModel;
using System.Windows;
using DalveVan.UI.Common.Api;

namespace DalveVan.UI.Common
{
    /// <summary>
    /// 大部分应用初始化任务在此完成
    /// </summary>
    public class Bootstrapper
    {
        ServiceHost host;
        /// <summary>
        /// 构造
        /// </summary>
        public Bootstrapper()
        {
            InitializeWCFServices();
        }

        protected void InitializeWCFServices()
        {
            try
            {
                ServiceHost serviceHost = new ServiceHost(typeof(CommandService),
                    new Uri(string.Format("net.pipe://localhost/{0}/CommandService",
                        ProductInformation.ApplicationName)));

                // The endpoint uses the unsecured large-quota pipe binding, so client and host
                // must both use StrongNetNamedPipeBinding settings.
                serviceHost.AddServiceEndpoint(typeof(ICommandService),
                new StrongNetNamedPipeBinding(), "CommandServiceEndpoint");

                serviceHost.Open();
            }
            catch (Exception ex)
            {
                // A failure to open is reported through EmailServer on the UI dispatcher, so the
                // constructor never throws.
                Application.Current.Dispatcher.BeginInvoke(new Action(() => EmailServer.SendMail("InitializeWCFServices()_单例" + ex.ToString())));
            }
        }

      

       
    }
}
