using System.Collections.Generic;
using LormeDor.Front.PelriRen.Properties;
using Resto.Front.Api;

namespace LormeDor.Front.PelriRen.Helpers
{
    /// <summary>
    /// Класс необходим, чтобы проверить валидность введеных данных
    /// </summary>
    public class SourceDataInspector
    {
        /// <summary>
        /// Сравнение скидок из IIKO и скидо из кэша, полученных из источника данных
        /// </summary>
        /// <param name="iikoDiscounts">Список скидок из IIKO</param>
        /// <param name="cacheDiscounts">Список скидок из кэша</param>
        /// <returns></returns>
        public bool CompareDiscounts(List<string> iikoDiscounts, List<string> cacheDiscounts)
        {
            bool allDiscountsExist = true;

            PluginContext.Log.Info("IIKO discounts info");

            foreach (var cacheDiscount in cacheDiscounts)
            {
                if (!iikoDiscounts.Contains(cacheDiscount))
                {
                    allDiscountsExist = false;
                    PluginContext.Log.Error(
                        $"!!!!!!!!!!!!!!!Discount {cacheDiscount} does not exist in iiko");
                }
                else
                {
                    PluginContext.Log.Info($"Discount {cacheDiscount} exists in iiko");
                }
            }

            return allDiscountsExist;
        }
        
        /// <summary>
        /// Провероят конфигурационный файл, все ли обязательные настройки указаны
        /// </summary>
        /// <returns></returns>
        public bool IsConfigValidCheck()
        {
            return Settings.Default.Warehouse != null
                   && Settings.Default.FtpUserName != null
                   && Settings.Default.FtpPass != null
                   && Settings.Default.FtpHost != null;
        }
    }
}
