// Example program: calls each job of FlightsDAL once and prints what comes back.
using System;
using System.Linq;
using FlightsDAL;

var dao = FlightsDAO.Instance;

// Each city is printed as its initials followed by its full name.
Console.WriteLine("Cities: " + string.Join(", ", dao.getCities().Select(c => c.CityInitials + " " + c.CityName)));

// Starts from tomorrow, since reservations for today or earlier are refused, then steps forward to
// a Monday, the day on which the Denver–London search finds flight 1101.
var date = DateTime.Today.AddDays(1);
while (date.DayOfWeek != DayOfWeek.Monday)
    date = date.AddDays(1);
foreach (var f in dao.getFlightsByCityNames("Denver", "London", date))
    Console.WriteLine($"Flight {f.FlightNumber}: {f.Departure} -> {f.Arrival} on {f.DayOfWeek} {f.DepartureTime}, {f.Airline}, {f.SeatsAvailable} seats, {f.TicketPrice}");

var flight = dao.getFlight(1101);
// Returns both the stored order and its price; the date must fall on the flight's weekday.
var reserved = dao.reserveOrder("Jane Doe", date, Classes.Business, flight.FlightNumber, 2);
int number = reserved.order.OrderNumber;
Console.WriteLine($"Reserved order {number} for {reserved.order.DepartureDate}, ticket price {reserved.orderPrice}" +
    $" x{FlightsDalUtil.getFlightPriceFactor(reserved.order.Class)} ({FlightsDalUtil.getEnumDescription((Classes)reserved.order.Class)})");

Console.WriteLine("By number: " + dao.getOrder(number).CustomerName);
// An empty date and order number 0 switch those filters off, leaving a partial match on the
// customer name.
Console.WriteLine("By customer: " + string.Join(", ", dao.getOrders(FlightsDalUtil.DATE_TIME_EMPTY, "Doe", 0).Select(o => o.OrderNumber)));
Console.WriteLine("By date: " + string.Join(", ", dao.getOrders(date, null, 0).Select(o => o.OrderNumber)));

dao.updateOrder(number, "Jane Roe", Classes.First, 3);
var changed = dao.getOrder(number);
Console.WriteLine($"Changed: {changed.CustomerName}, class {changed.Class}, {changed.TicketsOrdered} tickets");

Console.WriteLine("Deleted: " + dao.deleteOrder(number));

Console.WriteLine("Login john/HP: " + dao.verifyLogin("john", "HP") + ", name: " + dao.getNameByUsername("john"));

try
{
    // The same city in a different case is refused with a FlightsException.
    dao.getFlights("DEN", "den");
}
catch (FlightsException e)
{
    Console.WriteLine("Refused: " + e.Message);
}

dao.closeConnection();
