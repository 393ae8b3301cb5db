using System;
using Resto.Front.Api;

namespace LormeDor.Front.PelriRen.Helpers
{

    /// <summary>
    /// Класс необходим для обработки номера карточки, введенного гостем.
    /// Т.к. определение магнитной карточки производится по едентификатору Track2, а не по идентификатору Track1,
    /// этот класс обработает номер карточки в соответствии с одной из возможных трансформаций.
    /// </summary>
    internal static class CardValidator
    {
        /// <summary>
        /// Универсальный метод обработки номера карточки
        /// </summary>
        /// <param name="cardTrack">Изначальный полученный номер карточки</param>
        /// <param name="result">Результат</param>
        /// <returns>Готов к обработке ли номер карточки</returns>
        public static bool TryValidate(string cardTrack, out string result)
        {
            // Maps a track to the short id. Up to 7 characters it is kept as is. "77777" followed
            // by "1234567..." gives "1234567". Otherwise characters 6 to 11 are taken and one
            // leading zero is dropped: "123456012345" gives "12345".
            try
            {
                if (string.IsNullOrEmpty(cardTrack))
                {
                    throw new Exception("Card track is null or empty.");
                }

                else if (cardTrack.Length <= 7)
                {
                    result = cardTrack;
                }

                else if (cardTrack.StartsWith("77777"))
                {
                    // A track of 8 to 11 characters throws here or at Substring(6, 6), and so
                    // lands in the catch block as invalid.
                    result = cardTrack.Substring(5, 7);
                }

                else if (cardTrack.Substring(6, 6).StartsWith("0"))
                {
                    result = cardTrack.Substring(6, 6).Substring(1);
                }
                else
                {
                    result = cardTrack.Substring(6, 6);
                }

                return true;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"Validating card track error. Length: {cardTrack?.Length ?? 0}" +
                    $"\nCard: {cardTrack}" +
                    $"\n{ex}");

                PluginContext.Operations.AddNotificationMessage($"{cardTrack} - is not valid card. Check card number and try again.", "EvlaRo", TimeSpan.FromSeconds(10));

                result = null;
                return false;
            }
        }
    }
}
