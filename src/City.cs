/*
 * Row shape for the Cities table, which Dapper fills by matching column names.
 */
namespace FlightsDAL
{
    public class City
    {
        public string CityInitials { get; set; }

        public string CityName { get; set; }
    }
}
