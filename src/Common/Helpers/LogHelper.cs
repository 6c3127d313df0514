/*
 * Appends timestamped messages to one UTF-8 text file per day under DalveVan\Logs in the user's
 * Personal folder. GetInstance lazily creates a shared instance under a lock; CreateLog creates
 * the folder if needed, then appends to the file that FileName names for today.
 */
using System;
using System.IO;
using System.Text;

namespace DalveVan.UI.Common.Helpers
{
    public class LogHelper
    {
        public LogHelper()
        {

        }

        private static readonly object locker = new object();

        //定义自己的唯一实例
        private static LogHelper uniqueInstance;

        public static LogHelper GetInstance()
        {
            // Rechecked inside the lock so threads racing past this first check create only one
            // instance.
            if (uniqueInstance == null)
            {
                lock (locker)
                {
                    if (uniqueInstance == null)
                    {
                        uniqueInstance = new LogHelper();
                    }
                }
            }
            return uniqueInstance;
        }
     
        /// <summary>
        /// 日志根目录（我的文档）
        /// </summary>
        public string DocumentsPath
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
        }

        /// <summary>
        /// 文件名（带路径）
        /// </summary>
        public string FileName
        {
            get
            {
                // Rebuilt from the current date on every read, so entries after midnight go to a
                // new file.
                return DocumentsPath + "\\DalveVan\\Logs\\" + DateTime.Now.ToString("yyyyMMdd") + ".txt";
            }
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        public void CreateLog(string strMsg)
        {
            // Failures creating the folder or writing are caught and discarded, so they do not
            // reach the caller.
            try
            {
                string logFolder = DocumentsPath + "\\DalveVan\\Logs\\";

                if (!Directory.Exists(logFolder))
                {
                    Directory.CreateDirectory(logFolder);
                }

                //实例化流对象
                using (StreamWriter sw = new StreamWriter(FileName, true, Encoding.UTF8))
                {
                    try
                    {
                        // Each entry is the timestamp to milliseconds, a comma and the message,
                        // wrapped in equals signs, then a blank separator line.
                        sw.WriteLine("============" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff") + "," + strMsg + "============");
                        sw.WriteLine("");
                    }
                    finally
                    {
                        sw.Close();
                    }
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
