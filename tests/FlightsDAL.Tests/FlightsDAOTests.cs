/*
 * Tests for FlightsDAO, run against the database that FlightsDAO.Instance copies into the data
 * folder TestDataFolder empties before the run. All tests share one instance and one database
 * file, so orders made by one test stay visible to the others. Tests therefore use unique customer
 * names, membership checks or before-and-after counts rather than exact totals. Dates come from
 * FirstFromTomorrow so that reservations fall after today and on the weekday of the chosen flight.
 * Flight numbers, weekdays, seats and prices are those of the shipped flight table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace FlightsDAL.Tests
{
    public class FlightsDAOTests
    {
        /// <summary>
        /// Reads Instance again on every use, so after the first test clears the cached instance by
        /// reflection, the next access builds a new one.
        /// </summary>
        static FlightsDAO Dao => FlightsDAO.Instance;

        // The first date from tomorrow on that fits.
        static DateTime FirstFromTomorrow(Func<DateTime, bool> fits)
        {
            // Starting tomorrow keeps every date clear of the refusal of orders for today or
            // earlier.
            var date = DateTime.Today.AddDays(1);
            while (!fits(date))
                date = date.AddDays(1);
            return date;
        }

        /// <summary>
        /// Never returns today: when today is Monday, Next(DayOfWeek.Monday) is seven days ahead.
        /// </summary>
        static DateTime Next(DayOfWeek day) => FirstFromTomorrow(date => date.DayOfWeek == day);

        static Order Reserve(string customer, DateTime date)
        {
            // Takes the first flight listed for the date's weekday, so the weekday check in
            // reserveOrder passes; First throws if no flight departs that day.
            var flight = Dao.getFlights(null, null, date.DayOfWeek.ToString()).First();
            return Dao.reserveOrder(customer, date, Classes.Economy, flight.FlightNumber, 1).order;
        }

        static int[] Numbers(IEnumerable<Order> orders) => orders.Select(o => o.OrderNumber).ToArray();

        [Fact]
        public void Instance_CopiesTheShippedDatabaseOnce_AndCloseConnectionClosesIt()
        {
            Assert.NotNull(Dao);
            // The copy sits under UFT/Demo inside the emptied data folder, so finding it proves
            // Instance created it.
            Assert.True(File.Exists(Path.Combine(TestDataFolder.Path, "UFT", "Demo", "flights.db")));
            int number = Reserve("Copy Kept", Next(DayOfWeek.Monday)).OrderNumber;

            Dao.closeConnection();
            // Once the connection is closed, getCities is expected to return null rather than
            // throw.
            Assert.Null(Dao.getCities());

            // Open again, as a new run of the program would: the existing copy is kept, not replaced.
            typeof(FlightsDAO).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // The private instance field was set to null just above, so Dao opens anew; the order
            // reserved before closing is still found, so the existing file was kept.
            Assert.Equal("Copy Kept", Dao.getOrder(number).CustomerName);
        }

        [Fact]
        public void GetCities_ListsTheCitiesOfTheCitiesEnum()
        {
            var expected = Enum.GetValues<Cities>().Where(c => c != Cities.None).Select(c => FlightsDalUtil.getEnumDescription(c));
            // Both sides are sorted because only the set of names matters, not the order getCities
            // returns them in.
            Assert.Equal(expected.OrderBy(n => n), Dao.getCities().Select(c => c.CityName).OrderBy(n => n));
        }

        [Fact]
        public void GetFlights_FiltersByCitiesAndWeekday()
        {
            Assert.Equal(15, Dao.getFlights().Count);
            Assert.Equal(new[] { 1101, 1102, 1103, 1104 }, Dao.getFlights("DEN", "LON").Select(f => f.FlightNumber));
            // The weekday filter narrows the four Denver–London flights to Friday's 1103.
            Assert.Equal(new[] { 1103 }, Dao.getFlights("DEN", "LON", "Friday").Select(f => f.FlightNumber));
            // A null arrival leaves the arrival city open.
            Assert.Equal(new[] { 1201, 1202, 1203 }, Dao.getFlights("LON", null).Select(f => f.FlightNumber));
            Assert.Equal(new[] { 1203, 3101 }, Dao.getFlights(null, null, "Saturday").Select(f => f.FlightNumber));
            // Given a DateTime, only its weekday is used to filter, Monday here.
            Assert.Equal(new[] { 1101 }, Dao.getFlightsByCityNames("Denver", "London", Next(DayOfWeek.Monday)).Select(f => f.FlightNumber));
            Assert.Equal(new[] { 2201, 2202 }, Dao.getFlightsByCityNames("Paris", "Frankfurt").Select(f => f.FlightNumber));
        }

        [Fact]
        public void GetFlights_RefusesTheSameCityAtBothEnds()
        {
            const string message = "Please select different departure and arrival cities.";
            // Initials are compared without regard to case, so DEN and den count as one city.
            Assert.Equal(message, Assert.Throws<FlightsException>(() => Dao.getFlights("DEN", "den")).Message);
            Assert.Equal(message, Assert.Throws<FlightsException>(() => Dao.getFlightsByCityNames("Paris", "Paris")).Message);
        }

        [Fact]
        public void GetFlight_ReturnsTheFlight_OrRefusesAnUnknownNumber()
        {
            var flight = Dao.getFlight(3101);
            // 3101 has two seats, which the seat tests below rely on.
            Assert.Equal(("SEA", "SFO", "Saturday", "06:50", 2, 215f),
                (flight.DepartureInitials, flight.ArrivalInitials, flight.DayOfWeek, flight.DepartureTime, flight.SeatsAvailable, flight.TicketPrice));
            Assert.Equal("This flight does not exist.", Assert.Throws<FlightsException>(() => Dao.getFlight(9999)).Message);
        }

        [Fact]
        public void ReserveOrder_StoresTheOrderAtTheFlightsDepartureTime()
        {
            var date = Next(DayOfWeek.Wednesday);
            var details = Dao.reserveOrder("Reserve Test", date, Classes.Business, 1102, 2);

            Assert.Equal(748.5f, details.orderPrice);
            var stored = Dao.getOrder(details.order.OrderNumber);
            // DepartureDate is text of the form yyyy-MM-dd HH:mm, taking the date from the
            // argument and the time, 08:15, from flight 1102.
            Assert.Equal(("Reserve Test", date.ToString("yyyy-MM-dd") + " 08:15", 1102, 2, (int)Classes.Business),
                (stored.CustomerName, stored.DepartureDate, stored.FlightNumber, stored.TicketsOrdered, stored.Class));
        }

        [Fact]
        public void ReserveOrder_RefusesWrongDatesSeatsAndFlights_AndStoresNothing()
        {
            // The count taken before the four refused calls must match afterwards, showing that
            // none of them stored an order.
            int before = Dao.getOrders().Count;
            void Refused(string message, Action reserve) => Assert.Equal(message, Assert.Throws<FlightsException>(reserve).Message);

            var today = DateTime.Today;
            Refused("Orders can not be made or changed for the current date or earlier.",
                () => Dao.reserveOrder("Refused", today, Classes.Economy, Dao.getFlights(null, null, today.DayOfWeek.ToString()).First().FlightNumber, 1));
            Refused("This flight is scheduled to depart on a different weekday.",
                () => Dao.reserveOrder("Refused", Next(DayOfWeek.Tuesday), Classes.Economy, 1101, 1));
            Refused("There are no seats available for this flight.",
                () => Dao.reserveOrder("Refused", Next(DayOfWeek.Saturday), Classes.Economy, 3101, 3));
            Refused("This flight does not exist.",
                () => Dao.reserveOrder("Refused", Next(DayOfWeek.Monday), Classes.Economy, 9999, 1));

            Assert.Equal(before, Dao.getOrders().Count);
            // Two tickets on 3101 are accepted where three were refused.
            Assert.Equal(2, Dao.reserveOrder("Last Seats", Next(DayOfWeek.Saturday), Classes.Economy, 3101, 2).order.TicketsOrdered);
        }

        [Fact]
        public void GetOrders_FindsOrdersByNumberCustomerAndDate()
        {
            var date = Next(DayOfWeek.Thursday);
            // The unique customer name lets the exact-match asserts below ignore orders other
            // tests left behind.
            var order = Reserve("Find Me Smith", date);

            Assert.Contains(order.OrderNumber, Numbers(Dao.getOrders()));
            Assert.Equal("Find Me Smith", Dao.getOrder(order.OrderNumber).CustomerName);
            // An empty date and number 0 disable those filters, and the name matches a fragment
            // from its middle.
            Assert.Equal(new[] { order.OrderNumber }, Numbers(Dao.getOrders(FlightsDalUtil.DATE_TIME_EMPTY, "Me Sm", 0)));
            Assert.Contains(order.OrderNumber, Numbers(Dao.getOrders(date, null, 0)));
            // All given filters must hold together, as the two empty results below confirm from
            // each side.
            Assert.Equal(new[] { order.OrderNumber }, Numbers(Dao.getOrders(date, "Find Me", order.OrderNumber)));
            Assert.Empty(Dao.getOrders(date.AddDays(1), "Find Me", 0));
            Assert.Empty(Dao.getOrders(FlightsDalUtil.DATE_TIME_EMPTY, "Nobody", order.OrderNumber));
            Assert.Equal("This order does not exist.", Assert.Throws<FlightsException>(() => Dao.getOrder(999999)).Message);
        }

        [Fact]
        public void GetOrders_ByDate_MatchesTheWholeDayAndOnlyIt()
        {
            var ninth = FirstFromTomorrow(date => date.Day == 9);
            var tenth = FirstFromTomorrow(date => date.Day == 10);
            // The stored order carries the flight's departure time, so finding it by the bare date
            // shows the whole day is searched.
            var onNinth = Reserve("Ninth", ninth);
            var onTenth = Reserve("Tenth", tenth);

            Assert.Contains(onNinth.OrderNumber, Numbers(Dao.getOrders(ninth, null, 0)));
            // The 1st and 10th of one month differ only in the day digits; the order on the 10th
            // must not show up for the 1st.
            Assert.DoesNotContain(onTenth.OrderNumber, Numbers(Dao.getOrders(new DateTime(tenth.Year, tenth.Month, 1), null, 0)));
        }

        [Fact]
        public void UpdateOrder_ChangesWhatIsGiven()
        {
            var order = Reserve("Before Update", Next(DayOfWeek.Friday));

            Assert.True(Dao.updateOrder(order.OrderNumber, "After Update", Classes.First, 3));
            var changed = Dao.getOrder(order.OrderNumber);
            Assert.Equal(("After Update", (int)Classes.First, 3), (changed.CustomerName, changed.Class, changed.TicketsOrdered));

            // A null name and class 0 leave those fields as they were; only the ticket count
            // changes.
            Assert.True(Dao.updateOrder(order.OrderNumber, null, 0, 5));
            changed = Dao.getOrder(order.OrderNumber);
            Assert.Equal(("After Update", (int)Classes.First, 5), (changed.CustomerName, changed.Class, changed.TicketsOrdered));
        }

        [Fact]
        public void UpdateOrder_AnswersNothingGivenAtOnce_AndRefusesSeatsAndUnknownOrders()
        {
            // With nothing to change, the answer is true at once, even for an order that does not
            // exist.
            Assert.True(Dao.updateOrder(999999, null, 0, 0));

            var order = Dao.reserveOrder("Few Seats", Next(DayOfWeek.Saturday), Classes.Economy, 3101, 1).order;
            Assert.Equal("There are no seats available for this flight.",
                Assert.Throws<FlightsException>(() => Dao.updateOrder(order.OrderNumber, null, 0, 3)).Message);
            Assert.Equal(1, Dao.getOrder(order.OrderNumber).TicketsOrdered);
            Assert.Equal("This order does not exist.",
                Assert.Throws<FlightsException>(() => Dao.updateOrder(999999, "Nobody", 0, 0)).Message);
        }

        [Fact]
        public void DeleteOrder_DeletesOneOrder_AndAnswersFalseForAnUnknownOne()
        {
            var order = Reserve("Delete Me", Next(DayOfWeek.Sunday));
            Assert.True(Dao.deleteOrder(order.OrderNumber));
            Assert.Throws<FlightsException>(() => Dao.getOrder(order.OrderNumber));
            // A second delete of the same number answers false.
            Assert.False(Dao.deleteOrder(order.OrderNumber));
        }

        [Fact]
        public void DeleteAllOrders_DeletesEveryOrder()
        {
            // Reserving first makes sure there is a row to delete; the call empties the orders
            // table shared by every later test.
            Reserve("Delete All", Next(DayOfWeek.Sunday));
            Assert.True(Dao.deleteAllOrders());
            Assert.Empty(Dao.getOrders());
            // With no orders left, deleteAllOrders answers false.
            Assert.False(Dao.deleteAllOrders());
        }

        [Fact]
        public void VerifyLogin_IgnoresUsernameCaseOnly_AndRefusesWrongOrEmptyFields()
        {
            Assert.True(Dao.verifyLogin("JOHN", "HP"));
            // The username ignores case, the password does not.
            Assert.False(Dao.verifyLogin("john", "hp"));
            Assert.False(Dao.verifyLogin("john", "Demo"));
            Assert.False(Dao.verifyLogin("", "HP"));
            Assert.False(Dao.verifyLogin("john", null));
            Assert.Equal("John Smith", Dao.getNameByUsername("John"));
            // An unknown username gives an empty string, not null.
            Assert.Equal("", Dao.getNameByUsername("nobody"));
        }
    }
}
