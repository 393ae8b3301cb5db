/*
 * Handles the plug-in's point-of-sale events. A swiped or typed card is reduced to a guest id,
 * matched against the cached guest list, turned into a discount card of the matching EvlaRo type
 * if none exists, and applied to the order along with a timestamp and id stored as order external
 * data. At session close, that stored data from closed orders is joined with each order total and
 * the warehouse into a report sent by FTP. Session opening, the timer and the menu button refresh
 * the guest file through DownloadCustomers.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;

using LormeDor.Front.PelriRen.Csv;
using LormeDor.Front.PelriRen.Ftp;
using LormeDor.Front.PelriRen.Helpers;
using LormeDor.Front.PelriRen.Properties;

using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.Messages;
using Resto.Front.Api.UI;

namespace LormeDor.Front.PelriRen
{
    public static class Subscription
    {
        /// <summary>
        /// Событие нажатия карты. Если в заказ не вноситься карточный номер, его можно ввести вручную.
        /// Ввод вручную - так же использует это событие.
        /// </summary>
        /// <param name="arg">Номер карты</param>
        /// <returns></returns>
        public static bool OnCardSlided((CardInputDialogResult, IOrder, IOperationService, IViewManager) arg)
        {
            string cardId;

            try
            {
                PluginContext.Log.Info("Card slided...");

                var operationService = arg.Item3;
                var cardInputResult = arg.Item1;

                var order = arg.Item2;

                // The raw track is kept for the card search and card creation; only the reduced
                // cardId is used to find the guest.
                var track = cardInputResult.Track2;
                PluginContext.Log.Info($"  ===  Card slided in order#{order.Number}, track: {track}  === ");

                // On failure TryValidate has already logged the error and shown a notification, so
                // nothing more is reported here.
                if (!CardValidator.TryValidate(track, out cardId))
                {
                    return false;
                }
                else
                {
                    // DownloadCustomers only rewrites the file, so the in-memory list is reread
                    // from disk here only when it is empty; a non-empty list keeps its earlier
                    // contents.
                    if (PelriRenPlugin.CustomersData.Count == 0)
                    {
                        PelriRenPlugin.CustomersData =
                            CsvProcessor.Deserialize(
                                File.ReadAllText(PelriRenPlugin.FileInfo.FullName, System.Text.Encoding.Default));
                    }
                    // Matching is exact on the reduced id; for example, track "7777712345670"
                    // reduces to "1234567" through Substring(5, 7), and the first row with that
                    // CardId wins.
                    var customerFromCache = PelriRenPlugin.CustomersData.FirstOrDefault(c => c.CardId == cardId);
                    // Only one EvlaRo discount is allowed per order. It is detected by the name
                    // prefix, the same prefix that CheckData requires.
                    if (customerFromCache != null && !order.Discounts.Any(d => d.DiscountType.Name.StartsWith("EvlaRo")))
                    {
                        PluginContext.Log.Info("Serching for discount card");

                        // The search uses the full track rather than cardId, so a card created
                        // below under that track is found on the next swipe.
                        var discountCard = operationService.SearchDiscountCardByNumber(track);

                        if (discountCard == null)
                        {
                            // The discount card is registered under the full track and bound to
                            // the type "EvlaRo" + the guest's discount. The delay gives the new
                            // card time to become available before it is used.
                            discountCard = PluginContext.Operations.CreateDiscountCard(track,
                            customerFromCache.Name, null, operationService.GetDiscountTypes()
                                .FirstOrDefault(dt => dt.Name == "EvlaRo" + customerFromCache.Discount));

                            PluginContext.Operations.AddNotificationMessage($"Гость {customerFromCache.Name} создан!",
                                "EvlaRo Loyalty");
                            PluginContext.Log.Info($"Guest {customerFromCache.Name} with card track {customerFromCache.CardId} was created!");

                            Thread.Sleep(2000);
                        }

                        PluginContext.Log.Info($"Got discont card from iiko: {discountCard.CardNumber}");

                        // The order passed in is read again by its Id so the external data is
                        // written against its current state; this happens again before the
                        // discount is added, because the external-data call has changed the order.
                        order = operationService.GetOrderById(order.Id);

                        PluginContext.Log.Info($"Order id: {order.Id}");

                        // The trailing semicolon leaves room for OnCafeSessionClosing to append
                        // the sum and warehouse, so "<time>;1234567;" becomes
                        // "<time>;1234567;150.46;9".
                        string externalDataValue = $"{DateTime.Now.ToString("yyyy-MM-dd HH:mm")};{cardId};";
                        
                        operationService.AddOrderExternalData(PelriRenPlugin.ReportDataExternalDataKey,externalDataValue, true, order, operationService.AuthenticateByPin(Settings.Default.Pin));

                        PluginContext.Log.Info($"ExternalData {externalDataValue} was added to order with id {order.Id}");
                        if (discountCard != null)
                        {
                            order = operationService.GetOrderById(order.Id);
                            // The discount is applied by the full track and the card found or
                            // created above, authenticated with the configured Pin.
                            operationService.AddDiscountByCardNumber(track, order, discountCard,
                                operationService.AuthenticateByPin(Settings.Default.Pin));
                            PluginContext.Log.Info(
                                $"Discont {discountCard.DiscountType.Name} was added to order with id {order.Id}");

                            PluginContext.Operations.AddNotificationMessage("Гость добавлен к заказу.",
                                    "PelriRen", TimeSpan.FromSeconds(10));
                        }
                    }
                    else
                    {
                        // This branch covers both an unknown card and an order that already has an
                        // EvlaRo discount; the message tells the two apart, and both cases return
                        // false.
                        if (order.Discounts.Any(d => d.DiscountType.Name.StartsWith("EvlaRo")))
                        {
                            PluginContext.Operations.AddErrorMessage("В заказе уже есть гость.", "PelriRen",
                                TimeSpan.FromSeconds(10));
                        }
                        else
                        {
                            PluginContext.Operations.AddErrorMessage("Гость не найден в списке.", "PelriRen",
                            TimeSpan.FromSeconds(10));
                        }

                        PluginContext.Log.Error($"Could not find user with card track {cardId} in .csv");
                        return false;
                    }
                }
            }
            catch (EntityUsingException ex)
            {
                // Reached when a platform call in the try block throws EntityUsingException, which
                // the message attributes to discount settings that forbid applying a discount by
                // card number.
                PluginContext.Operations.AddErrorMessage(
                    "Скидка не может применяться по номеру карты. Проверьте настройки скидки.", "PelriRen", TimeSpan.FromSeconds(10));
                PluginContext.Log.Error($"Скидка не может применяться по номеру карты. Проверьте настройки скидки.\n{ex}");
                return false;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"OnCardSlided error\n{ex}");
                return false;
            }
            // True only when the guest was found and the order had no EvlaRo discount; validation
            // failures, misses and exceptions return false.
            return true;
        }


        /// <summary>
        /// Событие нажатия кнопки "Ввод карты"
        /// </summary>
        /// <param name="arg">Активный заказ</param>
        /// <returns></returns>
        public static bool OnManualSearchCustomer((IOrder, IOperationService, IViewManager) arg)
        {
            try
            {
                var dialogSettings = new ExtendedInputDialogSettings
                {
                    EnableNumericString = true,
                    TabTitleNumericString = "Ввод номера карты"
                };
                var result = arg.Item3.ShowExtendedInputDialog("Ручной ввод номера карты",
                                                    "Введите номер карты клиента", dialogSettings)
                    as StringInputDialogResult;
                

                // The as-cast yields null whenever the dialog result is not a
                // StringInputDialogResult, and then no card lookup is done.
                if (result == null)
                    return false;

                // The typed number is wrapped in a CardInputDialogResult so that manual entry runs
                // through the same validation, lookup and discount steps as a swiped card.
                return OnCardSlided(
                    (new CardInputDialogResult(null, result.Result, null, null) , arg.Item1, arg.Item2, arg.Item3));
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"Error manual entered card\n{ex}");
                return false;
            }
        }


        /// <summary>
        /// Событие закрытия кассовой (торговой) смены. Здесь необходимо формировать сверку и отправлять ее по FTP.
        /// </summary>
        /// <param name="obj">Объекты печати и диалогов</param>
        public static void OnCafeSessionClosing((IReceiptPrinter, IViewManager) obj)
        {
            try
            {
                PluginContext.Log.Info("  === OnCafeSessionClosing called ===  ");
                var data = string.Empty;
                var orders = PluginContext.Operations.GetOrders(false);
                foreach (var order in orders)
                {
                    // Only Closed orders that carry the report external data, meaning those a
                    // guest card was applied to, produce a line.
                    if (order.Status == OrderStatus.Closed)
                    {
                        var reportValues = PluginContext.Operations.TryGetOrderExternalDataByKey(order,
                            PelriRenPlugin.ReportDataExternalDataKey);
                        if (reportValues != null)
                        {
                            // Each line is the stored "time;cardId;" prefix plus the total rounded
                            // to 2 places (150.456 becomes 150.46, formatted with the current
                            // culture) and the warehouse, and it ends with a bare \n.
                            reportValues += $"{Math.Round(order.ResultSum, 2)};{Settings.Default.Warehouse}";
                            data += reportValues;
                            data += "\n";
                        }
                    }
                }

                if (!string.IsNullOrEmpty(data))
                {
                    PluginContext.Log.Info("REPORT BODY: \n" + data);
                    var ftpClient = new FtpClient(Settings.Default.FtpUserName, Settings.Default.FtpPass,
                        Settings.Default.FtpHost);

                    // Reports go into a folder named after the warehouse, one file per day; for
                    // example, warehouse "9" gives "/9/<yyyyMMdd>.csv", and a second close on the
                    // same day targets the same name.
                    var filepath = $"/{Settings.Default.Warehouse}/{DateTime.Now.ToString("yyyyMMdd")}.csv";
                    ftpClient.FileUpload(filepath, data);
                    PluginContext.Log.Info("Report was sended successfully!");
                }
                else
                {
                    PluginContext.Log.Info("Report wasn't send because it was empty =(");
                }
            }
            catch (Exception e)
            {
                // FileUpload rethrows after logging, so an FTP failure ends up here and is logged
                // again without the exception leaving this handler.
                PluginContext.Log.Error($"OnCafeSessionClosing error \n {e}");
            }
        }

        /// <summary>
        /// Событие открытия кассовой (торговой) смены. Здесь необходимо загружать файл с данными скидок.
        /// </summary>
        /// <param name="obj">Объекты печати и диалогов</param>
        public static void OnCafeSessionOpening((IReceiptPrinter, IViewManager) obj)
        {
            try
            {
                PluginContext.Log.Info("  === OnCafeSessionOpening called === ");
                // A failed download leaves the existing local file untouched, because the file is
                // only opened after the data has arrived.
                DownloadCustomers();
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"OnCafeSessionOpening error \n {e}");
            }
        }


        /// <summary>
        /// Метод, позволяющий произвести кастомную загрузку файла.
        /// </summary>
        public static void DownloadCustomers()
        {
            // There is no exception handling here: failures go to the caller, which is the
            // constructor, the timer callback, the session-opening handler or the menu button.
            var ftpClient = new FtpClient(Settings.Default.FtpUserName, Settings.Default.FtpPass, Settings.Default.FtpHost);
            string data = ftpClient.DataDownload("/basa/out.csv");

            // FileMode.Create replaces any existing file, so each download overwrites the whole
            // cache file.
            using (var stream = new FileStream(PelriRenPlugin.CustomersDbPath, FileMode.Create))
            {
                // The text is written back with the same code page 1252 that FtpClient used to
                // decode it.
                byte[] bytes = System.Text.Encoding.GetEncoding(1252).GetBytes(data);
                stream.Write(bytes, 0, bytes.Length);
                PluginContext.Log.Info("Guest info downloaded!");
            }

            PluginContext.Operations.AddNotificationMessage("Guest info downloaded!", "EvlaRo", TimeSpan.FromSeconds(10));
        }
    }
}
