/*
 * Periodically refreshes the local guest file by calling Subscription.DownloadCustomers from a
 * thread-pool timer; the first run fires at once and later runs follow every configured interval.
 */
using System;
using System.Threading;
using LormeDor.Front.PelriRen.Properties;
using Resto.Front.Api;

namespace LormeDor.Front.PelriRen.Helpers
{
    public class TimerForNoMainTerminal
    {
        /// <summary>
        /// Read once when the type is first initialized, so a changed setting only takes effect
        /// after the type is initialized again.
        /// </summary>
        private static readonly TimeSpan _interval = Settings.Default.DownloadCustomersTimer;
        private static Timer _timer;


        public static void DownloadCustomers(object obj)
        {
            try
            {
                Subscription.DownloadCustomers();
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"Timer DownloadCustomers error \n {ex}");
            }
        }

        public static void StartDownloadTimer()
        {
            _timer = new Timer(DownloadCustomers, null, TimeSpan.Zero, _interval);
        }

        public static void StopDownloadTimer()
        {
            _timer?.Dispose();
        }
    }
}
