/*
 * Row shape for the Flights table, filled by Dapper from SELECT * by column name. DayOfWeek holds
 * an English weekday name, and DepartureTime is text that is parsed when an order is reserved.
 */
using System;

namespace FlightsDAL
{
    public class Flight
    {
        public int FlightNumber { get; set; }

        public string DepartureInitials { get; set; }

        public string Departure { get; set; }

        public string DayOfWeek { get; set; }

        public string ArrivalInitials { get; set; }

        public string Arrival { get; set; }

        public string DepartureTime { get; set; }

        public string ArrivalTime { get; set; }

        public string Airline { get; set; }

        public int SeatsAvailable { get; set; }

        public float TicketPrice { get; set; }
    }
}
