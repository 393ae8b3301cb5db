/*
 * Turns the downloaded guest file into GuestInfo objects: the text is cut into CRLF lines, each
 * line into semicolon fields, and only well-formed rows are kept.
 */
using System.Collections.Generic;
using LormeDor.Front.PelriRen.DTOs;

namespace LormeDor.Front.PelriRen.Csv
{
    internal static class CsvProcessor
    {
        public static List<GuestInfo> Deserialize(string serializedCsv)
        {
            var customersList = new List<GuestInfo>();

            var data = serializedCsv.Split(new[] {"\r\n"}, System.StringSplitOptions.None);
            foreach (var c in data)
            {
                var customerData = c.Split(';');

                // Rows with any other field count, such as blank lines, are skipped, and fields
                // are not trimmed.
                if (customerData.Length == 5)
                {
                    // Card ids longer than 7 characters are dropped, matching CardValidator, which
                    // cuts every track down to at most 7 characters.
                    if (customerData[0].Length <= 7)
                    {
                        customersList.Add(new GuestInfo()
                        {
                            CardId = customerData[0],
                            Surname = customerData[1],
                            Name = customerData[2],
                            Patname = customerData[3],
                            Discount = customerData[4],
                        });
                    }
                }
            }

            return customersList;
        }
    }
}
