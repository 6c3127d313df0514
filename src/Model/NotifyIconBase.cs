/*
 * Lazily creates one shared TaskbarIcon with double-checked locking; the private constructor keeps
 * the class from being built from outside.
 */
using Hardcodet.Wpf.TaskbarNotification;

namespace DalveVan.UI.Model
{
    public class NotifyIconBase
    {
        public static TaskbarIcon uniqueInstance;
        private static readonly object locker = new object();

        NotifyIconBase() { }

        public static TaskbarIcon GetInstance()
        {
            // The outer check skips locking once the icon exists; the inner check stops two
            // waiting threads from both creating one.
            if (uniqueInstance == null)
            {
                lock (locker)
                {
                    if (uniqueInstance == null)
                    {
                        uniqueInstance = new TaskbarIcon();
                    }
                }
            }
            return uniqueInstance;
        }
    }
}
