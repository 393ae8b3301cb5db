/*
 * Checks the helpers that the plug-in's jobs rest on, with no FTP server: how CardValidator
 * reduces a track, which rows CsvProcessor keeps, and how SourceDataInspector compares discount
 * names. xUnit makes a new instance for each test, so each test gets a fresh front and sees only
 * its own messages.
 */
using System.Collections.Generic;
using System.Linq;
using LormeDor.Front.PelriRen.Csv;
using LormeDor.Front.PelriRen.Helpers;
using Resto.Front.Api;
using Xunit;

namespace LormeDor.Front.PelriRen.Tests
{
    /// <summary>The rules that the jobs rest on.</summary>
    public sealed class RuleTests
    {
        // CardValidator shows its refusals through the front.
        private readonly InMemoryFront front = new InMemoryFront(JobTests.DataFolder);

        /// <summary>
        /// Expected reductions. 1234567 stays as it is. 777771234567890 gives 1234567. 123456012345
        /// gives 12345, but 123456123456 gives 123456.
        /// </summary>
        [Theory]
        [InlineData("1234567", "1234567")]
        [InlineData("777771234567890", "1234567")]
        [InlineData("123456012345", "12345")]
        [InlineData("123456123456", "123456")]
        public void CardValidatorReducesATrackToTheShortId(string track, string id)
        {
            Assert.True(CardValidator.TryValidate(track, out var result));
            Assert.Equal(id, result);
        }

        [Theory]
        [InlineData("")]
        [InlineData("77777123")]
        [InlineData("12345678")]
        public void CardValidatorRejectsATrackItCannotReduce(string track)
        {
            Assert.False(CardValidator.TryValidate(track, out var result));
            Assert.Null(result);
            // Exactly one message, the refusal for this track; this relies on the fresh front of
            // this instance.
            Assert.Equal($"{track} - is not valid card. Check card number and try again.", Assert.Single(front.Messages).Text);
        }

        [Fact]
        public void CsvRowsNeedCrLfFiveFieldsAndAnIdOfAtMostSevenCharacters()
        {
            // Only the first and last rows are kept. The second has an eight-character id, the
            // next two have three and six fields, and the empty line is skipped. The last row has
            // no CRLF after it and still counts.
            var guests = CsvProcessor.Deserialize("1234567;Ivanov;Ivan;Ivanovich;10\r\n12345678;A;B;C;5\r\n1;2;3\r\n1;2;3;4;5;6\r\n\r\n7;A;B;C;5");

            Assert.Equal(new[] { "1234567", "7" }, guests.Select(guest => guest.CardId));
            var first = guests[0];
            Assert.Equal(new[] { "Ivanov", "Ivan", "Ivanovich", "10" }, new[] { first.Surname, first.Name, first.Patname, first.Discount });
            // With LF alone no row is taken, not even the first.
            Assert.Empty(CsvProcessor.Deserialize("1;A;B;C;10\n2;A;B;C;5"));
        }

        [Fact]
        public void CompareDiscountsNeedsEveryDiscountOfTheList()
        {
            var inspector = new SourceDataInspector();

            // True when every name in the second list is among the first; an extra name such as
            // Other makes no difference.
            Assert.True(inspector.CompareDiscounts(new List<string> { "EvlaRo5", "EvlaRo10", "Other" }, new List<string> { "EvlaRo10" }));
            Assert.False(inspector.CompareDiscounts(new List<string> { "EvlaRo5" }, new List<string> { "EvlaRo5", "EvlaRo10" }));
        }
    }
}
