/*
 * Ends the application, and first starts the entry executable again with the "restart" argument
 * when asked to rerun.
 */
using System.Diagnostics;
using System.Reflection;
using System.Windows;

namespace DalveVan.UI.Model
{
   public class WindowHelper
   {
       /// <summary>
       /// 重新启动进程后关闭当前进程
       /// </summary>
       public const string restartCommand = "restart";

       /// <summary>
       /// 返回上一页面并刷新
       /// </summary>
       /// <param name="isRerun">是否重新启动进程</param>
       public static void ReturnApplication(bool isRerun = true)
       {
           Assembly assembly = Assembly.GetEntryAssembly();

           if (isRerun)
           {
               // The new process starts before this one exits, so for a short time both run.
               Process.Start(assembly.Location, restartCommand);
           }

           // Without a WPF Application the method returns and this process keeps running, even if
           // a new instance was just started.
           if (Application.Current != null)
           {
               System.Environment.Exit(0);
           }
       }
   }
}
