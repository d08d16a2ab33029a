/*
 * Holds shared helpers for the data layer: a result type that pairs a new order with its ticket
 * price, and the "not set" values the DAO uses for optional filters and updates. It also formats
 * dates as SQLite text, reads enum descriptions, and maps a seating class to a price multiplier.
 */
using System;
using System.Collections.Generic;

namespace FlightsDAL
{
    public class NewOrderDetails
    {
        public NewOrderDetails(Order order, float orderPrice)
        {
            this.order = order;
            this.orderPrice = orderPrice;
        }

        public Order order { get; set; }
        public float orderPrice { get; set; }
    };

    public class FlightsDalUtil
    {
        /// <summary>
        /// DateTime.MinValue marks "no date"; the DAO compares against it to decide whether to add
        /// a date filter.
        /// </summary>
        public static readonly DateTime DATE_TIME_EMPTY = DateTime.MinValue;
        public static readonly string NO_CUSTOMER = "none";
        public const int NO_FLIGHT_NUMBER = 0;
        public const int NUMBER_OF_TICKETS_NOT_UPDATED = 0;
        public const int CLASS_NOT_UPDATED = 0;

        public static string dateTimeToSQLiteStr(DateTime datetime)
        {
            // Seconds are dropped; for example, 14:30:45 on a given day formats as yyyy-MM-dd
            // 14:30 for that day.
            return datetime.ToString("yyyy-MM-dd HH:mm");
        }

        public static DateTime addTimeStrToDate(DateTime date, string timeStr)
        {
            // A time-only string is parsed with the current culture onto today's date, and only
            // its TimeOfDay is kept. The time of date is discarded, so "08:15" with a date at
            // 17:00 gives that date at 08:15.
            DateTime timeToAdd = Convert.ToDateTime(timeStr);
            return date.Date + timeToAdd.TimeOfDay;
        }

        public static string getEnumDescription(Enum e)
        {
            var attribute =
                Attribute.GetCustomAttribute(e.GetType().GetField(e.ToString()), typeof(System.ComponentModel.DescriptionAttribute))
                    as System.ComponentModel.DescriptionAttribute;

            // Falls back to the member name when no DescriptionAttribute is present;
            // Cities.Los_Angeles gives "Los Angeles".
            return attribute == null ? e.ToString() : attribute.Description;
        }

        public static List<string> getEnumDescriptions(Type type)
        {
            List<string> descriptionList = new List<string>();
            // The order follows Enum.GetNames, which sorts by underlying value; for Cities, None
            // contributes an empty string first.
            string[] names = Enum.GetNames(type);
            foreach (string name in names)
            {
                object[] descriptions = type.GetField(name).GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), true);
                foreach (System.ComponentModel.DescriptionAttribute description in descriptions)
                {
                    descriptionList.Add(description.Description);
                }
            }
            return descriptionList;
        }

        /// <summary>
        /// Economy gives 1, Business 2 and First 3; any other code, including 0, falls back to 1.
        /// </summary>
        public static int getFlightPriceFactor(int flightClass)
        {
            Classes orderClass = (Classes)flightClass;
            switch (orderClass)
            {
                case Classes.Economy:
                    return 1;
                case Classes.Business:
                    return 2;
                case Classes.First:
                    return 3;
                default:
                    return 1;
            }
        }
    }
}
