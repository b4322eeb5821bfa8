/*
 * Starts the main form only if no other process holds the named mutex; otherwise it shows a
 * message and exits. WaitOne(0) tests ownership without waiting, and the mutex is held for as long
 * as Application.Run keeps the form open.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace MQXMLReaderEF
{
    static class Program
    {
        /// <summary>
        /// Главная точка входа для приложения.
        /// </summary>
        [STAThread]

        static void Main()
        {

            string mName = "{8F6F0AC4-B9A1-45fd-A8CF-72F04E6BDE8F}";
            using (Mutex mutex = new Mutex(false, mName))
            {
                if (!mutex.WaitOne(0, false))
                {
                    MessageBox.Show("An instance of the application already running");
                }

                else
                {
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    Application.Run(new FormMain());
                }
            }
        }
    }
}
