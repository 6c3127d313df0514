/*
 * Error reporting: SendMail builds a text with emailBody (version, time, local IP, shop, terminal
 * and message), shortens it, writes it to the local log, then posts it to the service on a
 * background task. The post only runs if a fixed site answers. A static counter caps how many
 * reports one process sends. Every failure in the path is caught and dropped, so callers never see
 * an exception.
 */
using System;
using System.Threading.Tasks;
using System.Text;
using DalveVan.UI.Common.Api;
using DalveVan.UI.Common.Helpers;
using DalveVan.UI.Common.Utils;

namespace DalveVan.UI.Common
{
    public class EmailServer
    {
        public static long errorNum = 0;

        public static void SendMail(string ExceptionMsg)
        {
            try
            {
                // errorNum starts at 0 and must be at most 15, so calls 1 to 16 report and the
                // 17th and later calls do nothing.
                if (errorNum <= 15)
                {
                     string currentLog = emailBody(ExceptionMsg);
                     if (currentLog.Length > 0)
                     {
                         // Texts of 4000 characters or more are cut to their first 3500; a
                         // 5000-character text keeps 3500, while one of 3999 stays whole.
                         if (currentLog.Length >= 4000)
                             currentLog = currentLog.Substring(0, 3500);
                     }
                     LogHelper.GetInstance().CreateLog(currentLog);
              
                        Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                // The reachability check runs off the UI thread and the post waits
                                // one more second; the settings read here are the values current
                                // when the task runs.
                                bool result = InternetBase.CheckUrlIsEnable("http://www.symeren.example");
                                System.Threading.Thread.Sleep(1000);
                                if (result)
                                {
                                    ConnectionService.GetInstance()
                               .postAddSoftError(Properties.Settings.Default.TerminalId,
                               Properties.Settings.Default.ShopName, currentLog);
                                }
                            }
                            catch (Exception) { }
                        }
                          ).ContinueWith(t =>
                              {
                                  // 消耗异常
                                  try
                                  {
                                      // Reading t.Exception marks a faulted task's error as
                                      // observed, so it is not raised again when the task is
                                      // finalized.
                                      var error = t.Exception;
                                  }    // 消耗异常，不做处理
                                  catch (Exception) { }
                              }, TaskContinuationOptions.OnlyOnFaulted);
               
                    // The count grows only after logging and scheduling succeed; if either throws,
                    // the outer catch skips it and that call does not count toward the cap.
                    errorNum++;
                }
            }
            catch (Exception) { }
        }


        /// <summary>
        /// 记录信息
        /// </summary>
        /// <param name="msg">异常消息字符串</param>
        /// <returns></returns>
        public static string emailBody(string msg)
        {
            // AppendLine("\r\n") writes two line breaks before the header, so entries stay apart
            // in the log.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("\r\n");
            sb.AppendLine("异常版本:" + EmailServer.GetVersion());
            sb.AppendLine("异常时间:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sb.AppendLine("IP:" + IPAddress.GetLocalIP());
            sb.AppendLine("店铺名称:" + Properties.Settings.Default.ShopName);
            sb.AppendLine("终端ID:" + Properties.Settings.Default.TerminalId);
            sb.AppendLine("异常信息:" + msg);

            return sb.ToString();
        }

        /// <summary>
        /// 获取当前播放器播放程序集中的版本号
        /// </summary>
        /// <returns></returns>
        public static string GetVersion()
        {
            return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }
}
