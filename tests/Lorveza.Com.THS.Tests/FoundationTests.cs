/*
 * Runs two checks with no page shown: saving a local setting twice under one key leaves a single
 * row holding the later value, and the calendar helper turns a Gregorian date into an Ethiopian
 * "day/month/year" string and back, leap-year rule included.
 */
using System;
using System.Linq;
using Lorveza.Com.THS.Data;
using Lorveza.Com.THS.Host;
using Lorveza.Com.THS.Models;
using Lorveza.Com.THS.Utilities;
using Xunit;

namespace Lorveza.Com.THS.Tests
{
    public class FoundationTests
    {
        [Fact]
        public void LocalSettingKeepsOneRowPerKey()
        {
            var settings = DbLocalSettings.Instance;
            HeadlessHost.Run(async () =>
            {
                await settings.SaveItemAsync(new LocalDbSetting { Key = "en-InitialTip", StringValue = "first" });
                await settings.SaveItemAsync(new LocalDbSetting { Key = "en-InitialTip", StringValue = "second" });
            });
            var rows = HeadlessHost.Run(() => settings.GetAllItemsAsync()).Where(r => r.Key == "en-InitialTip").ToList();
            Assert.Single(rows);
            Assert.Equal("second", rows[0].StringValue);
        }

        [Fact]
        public void EthiopianCalendarConvertsBothWays()
        {
            // The Ethiopian year 2014 began on 11 September 2021.
            Assert.Equal("1/1/2014", Calendar.ToJulian(new DateTime(2021, 9, 11)));
            // FromJulian answers in day/month/year order with a two-digit day and month, unlike
            // the unpadded month-first Ethiopian string it was given.
            Assert.Equal("11/09/2021", Calendar.FromJulian("1/1/2014"));
            // The thirteenth month has a sixth day only in a leap year (year % 4 == 3).
            Assert.Null(Calendar.FromJulian("6/13/2014"));
            // 2015 % 4 == 3, so the sixth day of the thirteenth month exists and maps to 11
            // September 2023.
            Assert.Equal("11/09/2023", Calendar.FromJulian("6/13/2015"));
        }
    }
}
