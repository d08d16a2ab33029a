/*
 * Checks the static helpers of FlightsDalUtil: enum labels, SQLite date text, time strings added
 * to dates, and the price factor for each class.
 */
using System;
using Xunit;

namespace FlightsDAL.Tests
{
    public class FlightsDalUtilTests
    {
        [Fact]
        public void Helpers_GiveLabelsPriceFactorsAndSQLiteDates()
        {
            Assert.Equal("Los Angeles", FlightsDalUtil.getEnumDescription(Cities.Los_Angeles));
            Assert.Equal("Business", FlightsDalUtil.getEnumDescription(Classes.Business));
            // Minutes are kept and seconds dropped.
            Assert.Equal("2027-01-09 14:05", FlightsDalUtil.dateTimeToSQLiteStr(new DateTime(2027, 1, 9, 14, 5, 0)));
            // The time string replaces the date's time, so 23:00 becomes 08:15 on the same day.
            Assert.Equal(new DateTime(2027, 1, 9, 8, 15, 0), FlightsDalUtil.addTimeStrToDate(new DateTime(2027, 1, 9, 23, 0, 0), "08:15"));
        }

        [Theory]
        [InlineData(Classes.First, 3)]
        [InlineData(Classes.Business, 2)]
        [InlineData(Classes.Economy, 1)]
        [InlineData((Classes)99, 1)]
        public void GetFlightPriceFactor_DependsOnTheClass(Classes flightClass, int factor)
        {
            // Class value 99, outside the enum, gets factor 1, the same as Economy.
            Assert.Equal(factor, FlightsDalUtil.getFlightPriceFactor((int)flightClass));
        }
    }
}
