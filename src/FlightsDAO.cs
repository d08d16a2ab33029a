/*
 * Gives the rest of the program one access point to a SQLite flights database, which it reads and
 * updates through Dapper. A lazily created singleton copies the database file from beside the
 * assembly into a per-user folder on first use. It then keeps one open connection for every later
 * call. Read methods build a SELECT from whichever optional filters are given, joined with AND,
 * and pass the values as parameters. The city-name search resolves names to initials and reuses
 * the initials query. Order changes run inside a transaction on that shared connection.
 */
using System;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using System.Configuration;
using System.Collections.Generic;
using Dapper;
using System.Linq;
using System.Globalization;

namespace FlightsDAL
{
    public class FlightsDAO
    {
        /// <summary>
        /// Stays null until Instance is first read; after that, every caller gets this same object.
        /// </summary>
        private static FlightsDAO instance;
        /// <summary>
        /// Opened once in the constructor and shared by every query and transaction below;
        /// closeConnection closes it and clears the field.
        /// </summary>
        private DbConnection dbConn;

        public static FlightsDAO Instance
        {
            get
            {
                // The first read of Instance pays for the constructor's file copy and for opening
                // the connection; later reads return the existing object.
                if (instance == null)
                    instance = new FlightsDAO();
                return instance;
            }
        }

        private FlightsDAO()
        {
            // In a newly constructed object this field is still null, so the block below runs each
            // time the constructor runs.
            if (dbConn == null)
            {
                // SpecialFolderOption.Create makes the framework create the local application data
                // folder if it is missing; the subfolders added below are created only when the
                // database has to be copied.
                var dataDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
                // Make sure the destination directory always exists.
                // This is the only directory that a user normally has write access.
                dataDirectory = Path.Combine(dataDirectory, "UFT", "Demo");

                // Get the relative path of the db from the configuration file.
                string relDbPath = ConfigurationManager.ConnectionStrings["dbConnection"].ConnectionString;

                // Create a full path to the destination
                string dstDbPath = Path.Combine(dataDirectory, relDbPath);

                // If the destination DB does not exist,
                // create a destination folder and copy the source DB over.
                if (!File.Exists(dstDbPath))
                {
                    // Make sure that the destination folder is there
                    var folderPath = Path.GetDirectoryName(dstDbPath);
                    // CreateDirectory also creates missing parents, including any subfolders in
                    // the configured relative path; for example, a path of data\flights.db gives a
                    // folder ending in Demo\data.
                    if (!Directory.Exists(folderPath))
                    {
                        Directory.CreateDirectory(folderPath);
                    }
                    // The source file is expected next to the executing assembly, at the same
                    // relative path as in the connection string. If it is absent, File.Copy
                    // throws, and the exception propagates out of Instance.
                    string srcDbPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), relDbPath);
                    // The copy happens only when the destination is missing, so later runs keep
                    // the per-user file and the orders already written to it.
                    File.Copy(srcDbPath, dstDbPath);
                }

                // Quoting the path keeps it a single connection-string value even if it contains
                // spaces or semicolons; Version=3 selects the SQLite 3 format.
                dbConn = new SQLiteConnection("Data Source=\"" + dstDbPath + "\";Version=3;");
                // The connection stays open for the life of the singleton, and every method below
                // uses it without opening it again.
                dbConn.Open();
            }
        }

        public void closeConnection()
        {
            if (dbConn != null)
            {
                dbConn.Close();
            }
            // The field is cleared even when it was already null, so a second call does nothing
            // further.
            dbConn = null;
        }

        /// <summary>
        /// On any query failure this returns null instead of throwing, so callers must check for
        /// null; an empty table yields an empty list.
        /// </summary>
        public List<City> getCities()
        {
            List<City> cities;

            try
            {
                // get cities from database
                IEnumerable<City> cityResult = dbConn.Query<City>("SELECT * FROM Cities");

                cities = new List<City>(cityResult);
            }
            catch
            {
                return null;
            }

            return cities;
        }

        public List<Order> getOrders()
        {
            // The three "no filter" values make the overload build a query with no WHERE clause,
            // so every order is returned.
            return getOrders(FlightsDalUtil.DATE_TIME_EMPTY, null, 0);
        }

        public Order getOrder(int orderNumber)
        {
            // This passes only the order number; because 0 means "no filter", getOrder(0) returns
            // the first of all orders.
            List<Order> orders = getOrders(FlightsDalUtil.DATE_TIME_EMPTY, null, orderNumber);
            // When no row matches, the caller gets a FlightsException carrying the order_not_exist
            // resource text.
            if (orders == null || !orders.Any())
                throw new FlightsException(StringResources.order_not_exist);
            return orders.First();
        }

        /// <summary>
        /// Each filter is active only when it differs from its "no filter" value: DATE_TIME_EMPTY
        /// for the date, null or empty for the name, and 0 for the number. Active conditions are
        /// appended in the fixed order date, name, number. An AND goes before a condition only when
        /// an earlier condition was added.
        /// </summary>
        public List<Order> getOrders(DateTime flightDate, string customerName, int orderNumber)
        {
            // get matching orders from database
            string customerCondition = "";
            string orderNumberCondition = "";
            string dateCondition = "";
            string and1 = "";
            string and2 = "";
            string flightDateSQLiteStr = "";
            string dayAfterFlightDateSQLiteStr = "";
            Boolean isFirstConditionEmpty = true;

            // WHERE is emitted only if at least one filter is active, so a call with all filters
            // empty produces a plain SELECT * FROM Orders.
            string whereStr =
                flightDate == FlightsDalUtil.DATE_TIME_EMPTY &&
                string.IsNullOrEmpty(customerName) &&
                orderNumber == 0 ? "" : " WHERE ";
            if (flightDate != FlightsDalUtil.DATE_TIME_EMPTY)
            {
                isFirstConditionEmpty = false;
                DateTime datePlusOne = flightDate.AddDays(1);
                // The range starts at flightDate, including its time of day, and ends exactly one
                // day later; both ends are compared as yyyy-MM-dd HH:mm text. A date passed at
                // midnight therefore covers that whole calendar day, and because BETWEEN is
                // inclusive, the end minute matches too.
                flightDateSQLiteStr = FlightsDalUtil.dateTimeToSQLiteStr(flightDate);
                dayAfterFlightDateSQLiteStr = FlightsDalUtil.dateTimeToSQLiteStr(datePlusOne);
                dateCondition = " DepartureDate BETWEEN @flightDateStr AND @dayAfterFlightDateStr";
            }
            if (!string.IsNullOrEmpty(customerName))
            {
                if (!isFirstConditionEmpty)
                    and1 = " AND";
                isFirstConditionEmpty = false;
                // The name is a substring match because the parameter is wrapped in % on both
                // sides below, so "ann" also matches "Joanne". SQLite's LIKE ignores ASCII case by
                // default.
                customerCondition = " CustomerName LIKE @customerName";
            }
            if (orderNumber != 0)
            {
                if (!isFirstConditionEmpty)
                    and2 = " AND";
                isFirstConditionEmpty = false;

                orderNumberCondition = " OrderNumber = @orderNumber";
            }
            // For example, with only a name and an order number this yields "SELECT * FROM Orders
            // WHERE  CustomerName LIKE @customerName AND OrderNumber = @orderNumber".
            string queryStr = "SELECT * FROM Orders" + whereStr + dateCondition + and1 + customerCondition + and2 + orderNumberCondition;
            // All four parameter values are supplied every time, even for inactive filters; only
            // the ones named in the assembled SQL affect the result.
            try
            {
                // get orders from database
                IEnumerable<Order> orderResult =
                    dbConn.Query<Order>(queryStr,
                        new { flightDateStr = flightDateSQLiteStr, dayAfterFlightDateStr = dayAfterFlightDateSQLiteStr, customerName = "%" + customerName + "%", orderNumber = orderNumber });

                return new List<Order>(orderResult);
            }
            catch (Exception exc)
            {
                // A database error becomes a FlightsException that carries only the original
                // message; the original exception is not attached as an inner exception.
                throw new FlightsException(exc.Message);
            }
        }

        public List<Flight> getFlights()
        {
            try
            {
                // Three nulls turn off every filter, so this returns all flights.
                return getFlights(null, null, null);
            }
            catch (FlightsException e)
            {
                // "throw e" rethrows the same FlightsException but restarts its stack trace here;
                // any other exception is wrapped.
                throw e;
            }
            catch (Exception e)
            {
                throw new FlightsException(e.Message);
            }
        }

        public List<Flight> getFlightsByCityNames(string departureCity, string arrivalCity)
        {
            // DATE_TIME_EMPTY leaves the weekday filter off, so flights on any day match.
            return getFlightsByCityNames(departureCity, arrivalCity, FlightsDalUtil.DATE_TIME_EMPTY);
        }

        public List<Flight> getFlightsByCityNames(string departureCity, string arrivalCity, DateTime flightDate)
        {
            string weekDay = "";
            CultureInfo cultureInfo = new CultureInfo("en-US");
            if (flightDate != FlightsDalUtil.DATE_TIME_EMPTY)
            {
                // The en-US culture makes the name English, for example "Tuesday", whatever the
                // machine's language; this is the form reserveOrder later parses as a
                // System.DayOfWeek name.
                weekDay = flightDate.ToString("dddd", cultureInfo);
            }
            try
            {
                // One query fetches both cities; each is then picked out by exact name, because
                // the row order is not tied to the argument order.
                List<City> cities = new List<City>(dbConn.Query<City>(@"SELECT * FROM Cities
                    WHERE CityName = @departureCity OR CityName = @arrivalCity", new { departureCity, arrivalCity }));

                City departure = cities.Find(city => city.CityName == departureCity);
                City arrival = cities.Find(city => city.CityName == arrivalCity);
                // An unknown or null city name maps to an empty string, which getFlights treats as
                // "no filter" for that side. An unrecognized departure city therefore returns
                // flights from every departure city.
                string departueInitials = departure == null ? "" : departure.CityInitials;
                string arrivalInitials = arrival == null ? "" : arrival.CityInitials;

                return getFlights(departueInitials, arrivalInitials, weekDay);
            }
            catch (FlightsException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw new FlightsException(e.Message);
            }
        }

        public List<Flight> getFlights(string departueInitials, string arrivalInitials)
        {
            return getFlights(departueInitials, arrivalInitials, null);
        }

        public List<Flight> getFlights(string departueInitials, string arrivalInitials, string weekDay)
        {
            // The same-city check is case-insensitive and applies only when a departure is given;
            // "den" and "DEN" throw cities_are_same, while two empty values pass through as an
            // unfiltered query.
            if (!string.IsNullOrEmpty(departueInitials) &&
                departueInitials.Equals(arrivalInitials, StringComparison.OrdinalIgnoreCase))
            {
                throw new FlightsException(StringResources.cities_are_same);
            }
            string depCondition = "";
            string arrCondition = "";
            string dayOfWeekCondition = "";
            string and1 = "";
            string and2 = "";
            Boolean isFirstConditionEmpty = true;

            // WHERE is emitted only if at least one of the three filters is present.
            string whereStr =
                string.IsNullOrEmpty(departueInitials) &&
                string.IsNullOrEmpty(arrivalInitials) &&
                string.IsNullOrEmpty(weekDay) ? "" : " WHERE ";
            if (!string.IsNullOrEmpty(departueInitials))
            {
                isFirstConditionEmpty = false;
                depCondition = " DepartureInitials = @departueInitials";
            }
            if (!string.IsNullOrEmpty(arrivalInitials))
            {
                if (!isFirstConditionEmpty)
                    and1 = " AND";

                isFirstConditionEmpty = false;
                arrCondition = " ArrivalInitials = @arrivalInitials";
            }
            // This block leaves isFirstConditionEmpty alone because the weekday condition is
            // always the last one appended.
            if (!string.IsNullOrEmpty(weekDay))
            {
                if (!isFirstConditionEmpty)
                    and2 = " AND";

                dayOfWeekCondition = " DayOfWeek = @weekDay";
            }
            try
            {
                // For example, with only arrival and weekday this yields "SELECT * FROM Flights
                // WHERE  ArrivalInitials = @arrivalInitials AND DayOfWeek = @weekDay".
                string queryStr = "SELECT * FROM Flights" + whereStr
                                            + depCondition + and1
                                            + arrCondition + and2
                                            + dayOfWeekCondition;
                // get flights from database
                IEnumerable<Flight> flightResult =
                   dbConn.Query<Flight>(queryStr, new { departueInitials, arrivalInitials, weekDay });

                return new List<Flight>(flightResult);
            }
            catch (Exception exc)
            {
                throw new FlightsException(exc.Message);
            }
        }

        public Flight getFlight(int flightNumber)
        {
            try
            {
                List<Flight> flights = new List<Flight>(dbConn.Query<Flight>(
                "SELECT * FROM Flights WHERE FlightNumber = @flightNumber",
                new { flightNumber }));
                // When no row matches, the result is FlightsException(flight_not_exist); it passes
                // through the first catch unchanged, while other errors are wrapped.
                if (flights == null || !flights.Any())
                    throw new FlightsException(StringResources.flight_not_exist);
                return flights.First();
            }
            catch (FlightsException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw new FlightsException(e.Message);
            }
        }

        /// <summary>
        /// Checks that the flight exists, that the date is tomorrow or later, that the weekday
        /// matches the flight's DayOfWeek, and that enough seats remain. It then inserts the order
        /// and reads the new row back. The returned price is the flight's TicketPrice as stored,
        /// with no multiplication here.
        /// </summary>
        public NewOrderDetails reserveOrder(string customerName, DateTime departureDate, Classes flightClass, int flightNumber, int numberOfTickets)
        {
            var trans = dbConn.BeginTransaction();
            try
            {
                var flight = getFlight(flightNumber);

                // Do not allow to order flights scheduled earlier than the next day.
                var flightDepartureDate = departureDate.Date;
                // Only calendar dates are compared, so any time on the next local day is accepted
                // and today is rejected. For example, when called on a Monday evening, a Tuesday
                // departure passes and a Monday one throws wrong_date.
                var dayAfterCurrent = DateTime.Now.AddDays(1).Date;
                var compareResult = DateTime.Compare(flightDepartureDate, dayAfterCurrent);
                if (compareResult < 0)
                {
                    throw new FlightsException(StringResources.wrong_date);
                }

                // Enum.Parse requires the stored text to be an exact System.DayOfWeek name such as
                // "Tuesday"; other text throws ArgumentException, which the general catch rolls
                // back and wraps.
                if ((DayOfWeek)Enum.Parse(typeof(DayOfWeek), flight.DayOfWeek) != departureDate.DayOfWeek)
                {
                    throw new FlightsException(StringResources.flight_not_depart_on_date);
                }

                // Requesting exactly the number of remaining seats passes this check; only a
                // larger number is rejected.
                if (flight.SeatsAvailable < numberOfTickets)
                {
                    throw new FlightsException(StringResources.no_seats_available);
                }

                // The stored value combines the chosen calendar date with the flight's
                // DepartureTime. A DepartureTime of "08:15" gives that date at 08:15, in the same
                // text format that the date range in getOrders compares against.
                string departureDateSQLiteStr =
                    FlightsDalUtil.dateTimeToSQLiteStr(
                        FlightsDalUtil.addTimeStrToDate(departureDate, flight.DepartureTime));

                string insertOrderStr =
                    "INSERT INTO Orders " +
                    "( CustomerName, DepartureDate, Class, FlightNumber, TicketsOrdered ) " +
                    "VALUES " +
                    "( @customerName, @departureDate, @flightClass, @flightNumber, @numberOfTickets )";
                // Dapper sends the Classes enum as its underlying integer, which matches the int
                // Class property on Order.
                dbConn.Execute(insertOrderStr,
                    new
                    {
                        customerName = customerName,
                        departureDate = departureDateSQLiteStr,
                        flightClass = flightClass,
                        flightNumber = flightNumber,
                        numberOfTickets = numberOfTickets
                    });

                // last_insert_rowid() is read on the same connection immediately after the insert,
                // so it refers to this order's row; the lookup relies on OrderNumber holding that
                // rowid.
                string selectOrderStr = "SELECT * FROM Orders WHERE OrderNumber = (SELECT last_insert_rowid())";
                List<Order> orders = new List<Order>(dbConn.Query<Order>(selectOrderStr));

                trans.Commit();

                if (orders == null || orders.Count == 0)
                {
                    throw new FlightsException(StringResources.cannot_add_flight_order);
                }

                return new NewOrderDetails(orders.First(), flight.TicketPrice);
            }
            catch (FlightsException e)
            {
                // Validation failures roll back and rethrow; any other exception rolls back and is
                // wrapped as FlightsException.
                trans.Rollback();
                throw e;
            }
            catch (Exception e)
            {
                trans.Rollback();
                throw new FlightsException(e.Message);
            }
        }

        /// <summary>
        /// Returns true only when a row was removed; an unknown order number and a database error
        /// both return false.
        /// </summary>
        public bool deleteOrder(int orderNumber)
        {
            var trans = dbConn.BeginTransaction();
            try
            {
                string deleteOrderStr = "DELETE FROM Orders WHERE OrderNumber=@orderNumber";
                int numberOfDeletedOrders = dbConn.Execute(deleteOrderStr, new { orderNumber });

                trans.Commit();

                if (numberOfDeletedOrders > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                trans.Rollback();
                return false;
            }
        }

        /// <summary>
        /// Returns false both when the table was already empty and when the delete failed.
        /// </summary>
        public bool deleteAllOrders()
        {
            var trans = dbConn.BeginTransaction();
            try
            {
                string deleteOrderStr = "DELETE FROM Orders";
                int numberOfDeletedOrders = dbConn.Execute(deleteOrderStr);

                trans.Commit();

                if (numberOfDeletedOrders > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                trans.Rollback();
                return false;
            }
        }

        /// <summary>
        /// A null or empty name, class 0 and ticket count 0 each mean "leave unchanged", matching
        /// CLASS_NOT_UPDATED and NUMBER_OF_TICKETS_NOT_UPDATED.
        /// </summary>
        public bool updateOrder(int orderNumber, string customerName, Classes flightClass, int numberOfTickets)
        {
            // When nothing is to change, this returns true without touching the database, even for
            // an order number that does not exist.
            if (string.IsNullOrEmpty(customerName) &&
                flightClass == 0 &&
                numberOfTickets == 0)
                // Nothing to update.
                // Just return as if the update succeeded.
                return true;
            var trans = dbConn.BeginTransaction();
            try
            {
                // An unknown order makes getOrder throw FlightsException, which the catch below
                // rolls back and rethrows rather than returning false.
                var order = getOrder(orderNumber);
                var flight = getFlight(order.FlightNumber);
                string customerNameStr = "";
                string flightClassStr = "";
                string numberOfTicketsStr = "";
                Boolean isFirstUpdateValueEmpty = true;
                if (!string.IsNullOrEmpty(customerName))
                {
                    isFirstUpdateValueEmpty = false;
                    customerNameStr = "CustomerName = @customerName ";
                }
                if (flightClass != 0)
                {
                    // Commas go only between active assignments. For example, with class and
                    // tickets only, the statement is "UPDATE Orders SET Class = @flightClass ,
                    // TicketsOrdered = @numberOfTickets WHERE OrderNumber = @orderNumber".
                    flightClassStr = isFirstUpdateValueEmpty ?
                        "Class = @flightClass " : ", Class = @flightClass ";
                    isFirstUpdateValueEmpty = false;
                }
                if (numberOfTickets != 0)
                {
                    // The new total ticket count is compared with the flight's current
                    // SeatsAvailable as a whole, not as the difference from the tickets already
                    // ordered.
                    if (flight.SeatsAvailable < numberOfTickets)
                        throw new FlightsException(StringResources.no_seats_available);
                    numberOfTicketsStr = isFirstUpdateValueEmpty ?
                        "TicketsOrdered = @numberOfTickets " : ", TicketsOrdered = @numberOfTickets ";
                }
                string updateStr = "UPDATE Orders SET "
                                   + customerNameStr
                                   + flightClassStr
                                   + numberOfTicketsStr
                                   + "WHERE OrderNumber = @orderNumber";

                int numberOfUpdatedOrders = dbConn.Execute(updateStr,
                new
                {
                    customerName = customerName,
                    flightClass = flightClass,
                    numberOfTickets = numberOfTickets,
                    orderNumber = orderNumber
                }
                );

                trans.Commit();
                return numberOfUpdatedOrders > 0;
            }
            catch (FlightsException e)
            {
                trans.Rollback();
                throw e;
            }
            catch (Exception e)
            {
                trans.Rollback();
                // Non-validation errors are rolled back and reported as false, whereas validation
                // errors are rethrown.
                return false;
            }
        }

        public bool verifyLogin(string username, string password)
        {
            // An empty username or password returns false without querying the database.
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                return false;
            }

            try
            {
                // COLLATE NOCASE applies to the username comparison only.
                List<long> resultList = new List<long>(dbConn.Query<long>(
                    "SELECT COUNT(*) FROM Users WHERE Username = @username COLLATE NOCASE AND Password = @password",
                    new { username, password }
                    ));
                // COUNT(*) returns one row, and the login succeeds when at least one user row
                // matched; query errors give false.
                return resultList.Any() && (resultList.First() > 0);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the Name of the first case-insensitive username match, or an empty string for
        /// empty input, no match, or a query error.
        /// </summary>
        public string getNameByUsername(string username)
        {
            if (string.IsNullOrEmpty(username))
            {
                return "";
            }

            try
            {
                List<String> resultList = new List<string>(dbConn.Query<String>(
                    "SELECT Name FROM Users WHERE Username = @username COLLATE NOCASE",
                    new { username }
                    ));
                return resultList.Any() ? resultList.First() : "";
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
