/*
 * Row shape for the Orders table, filled by Dapper by column name; DepartureDate stays yyyy-MM-dd
 * HH:mm text, and Class holds the Classes enum's integer value.
 */
namespace FlightsDAL
{
    public class Order
    {
        public int OrderNumber { get; set; }

        public string CustomerName { get; set; }

        public string DepartureDate { get; set; }

        public int FlightNumber { get; set; }

        public int TicketsOrdered { get; set; }

        public int Class { get; set; }

        public string AgentsName { get; set; }

        public string SendSignatureWithOrder { get; set; }
    }
}
