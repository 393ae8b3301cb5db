using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LormeDor.Front.PelriRen.DTOs;
using LormeDor.Front.PelriRen.Helpers;
using LormeDor.Front.PelriRen.Properties;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;

namespace LormeDor.Front.PelriRen
{
    /// <summary>
    /// Класс точки входа в плагин
    /// </summary>
    [PluginLicenseModuleId(21016318)]
    public class PelriRenPlugin : IFrontPlugin

    {
        /// <summary>
        /// Путь для кэширования файла с данными
        /// </summary>
        public static string CustomersDbPath =
            PluginContext.Integration.GetDataStorageDirectoryPath() + "/Customers.csv";

        /// <summary>
        /// КЛюч сохранения внешних данных в заказ
        /// </summary>
        public static string ReportDataExternalDataKey = "ee8d856f-370f-4960-8748-d2a2dd546edf";

        /// <summary>
        /// Список с подписками на уведомления.
        /// </summary>
        private List<IDisposable> _subscriptions { get; set; }

        /// <summary>
        /// Кеширование данных из файла с данными о скидке
        /// </summary>
        public static List<GuestInfo> CustomersData { get; set; }

        public static FileInfo FileInfo { get; set; }

        /// <summary>
        /// Конструктор класса. Тут производятся подписки на получение уведомлений об определенных событиях.
        /// </summary>
        public PelriRenPlugin()
        {
            // Handlers are attached first so that exceptions from the subscriptions and the timer
            // below are logged.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

            try
            {
                // Every handle goes into this list so that Dispose can remove all of them
                // together.
                _subscriptions = new List<IDisposable>

                {
                    #region Notifications

                    // Закрытие кафе с формирование сверки 
                    PluginContext.Notifications.CafeSessionClosing.Subscribe(Subscription.OnCafeSessionClosing),

                    // Открытие смены с выгрузкой файла со скидками
                    PluginContext.Notifications.CafeSessionOpening.Subscribe(Subscription.OnCafeSessionOpening),

                    // Событие нажатия карты
                    PluginContext.Notifications.OrderEditCardSlided.Subscribe(Subscription.OnCardSlided),

                    #endregion

                    #region Buttons

                    PluginContext.Operations.AddButtonToPluginsMenu("EvlaRo: Загрузить гостей",
                        (viewManager) =>
                        {
                            Subscription.DownloadCustomers();
                        }),


                    PluginContext.Operations.AddButtonToOrderEditScreen("EvlaRo: Ввод карты",
                        (argsOrder) =>
                        {
                            Subscription.OnManualSearchCustomer(argsOrder);
                        })

                    #endregion
                };

                PluginContext.Log.Info("All subscriptions added");

                // On a first start there is no local cache, so it is fetched before it is read. If
                // the download throws, the catch below skips the rest of the setup and unloads the
                // plug-in.
                if (!File.Exists(CustomersDbPath))
                {
                    Subscription.DownloadCustomers();
                }

                // A zero interval turns periodic download off. Otherwise the timer also fires once
                // at once, so the file may be rewritten while it is read below.
                if (Settings.Default.DownloadCustomersTimer != TimeSpan.Zero)
                {
                    TimerForNoMainTerminal.StartDownloadTimer();
                }

                FileInfo = new FileInfo(CustomersDbPath);

                // The cache is read with the system ANSI code page, while DownloadCustomers writes
                // it in code page 1252.
                CustomersData = Csv.CsvProcessor.Deserialize(File.ReadAllText(FileInfo.FullName, System.Text.Encoding.Default));

                PluginContext.Log.Info($"Customers from file - {CustomersData.Count()}");

                // Validation runs after CustomersData is loaded, because the discount check is
                // built from it.
                CheckData();
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"Error in plugin constructor! \n {ex}");
                Dispose();
            }
        }

        /// <summary>
        /// Checks the settings, then checks that every discount in the guest list exists. If either
        /// check fails, all subscriptions and buttons are removed.
        /// </summary>
        private void CheckData()
        {
            try
            {
                var inspector = new SourceDataInspector();


                if (!inspector.IsConfigValidCheck())
                {
                    PluginContext.Log.Error($"Plugin not running! Fill in the configuration file!");
                    PluginContext.Operations.AddNotificationMessage(
                        "PelriRenPlugin не запущен! Заполните конфигурационыый файл!", "EvlaRo Loyalty");

                    Dispose();
                    return;
                }

                var discountsFromIiko = PluginContext.Operations.GetDiscountTypes().Select(d => d.Name).ToList();
                // A guest with Discount "10" needs a discount type named exactly "EvlaRo10".
                // Duplicates are dropped so that each missing type is logged once.
                var discountsFromSource = CustomersData.Select(d => $"EvlaRo{d.Discount}").Distinct().ToList();

                if (!inspector.CompareDiscounts(discountsFromIiko, discountsFromSource))
                {
                    PluginContext.Log.Error($"Plugin not running! Create Discounts!");
                   
                    PluginContext.Operations.AddNotificationMessage(
                        "PelriRenPlugin не запущен! Создайте скидки! Подробнее в логе", "EvlaRo Loyalty");
                    Dispose();
                    return;
                }
                else
                {
                    PluginContext.Log.Info("Plugin started!");

                    PluginContext.Operations.AddNotificationMessage(
                        "PelriRenPlugin запущен!", "EvlaRo Loyalty");
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"CheckData Error \n{ex}");
            }
        }

        /// <summary>
        /// Метод перехватчик не перехваченных задач
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            PluginContext.Log.Error("Unobserver exception in task scheduler", e.Exception);
        }


        /// <summary>
        /// Метод перехватчик не перехваченных исключений
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            PluginContext.Log.Error("Unhandled exception in app domain", (Exception) e.ExceptionObject);
        }

        /// <summary>
        /// Can be called twice: by the constructor or CheckData on a failure and later by the host.
        /// Each stored subscription is disposed again each time.
        /// </summary>
        public void Dispose()
        {
            foreach (var subscription in _subscriptions)
                subscription.Dispose();

            TimerForNoMainTerminal.StopDownloadTimer();
            AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException -= TaskScheduler_UnobservedTaskException;
        }
    }
}
