using System.ComponentModel;
using System.Runtime.Serialization;

namespace FlightsDAL
{
    /// <summary>
    /// Classes used to represent different possible desinations
    /// </summary>
    [DataContract]
    public enum Cities
    {   
        // "None" is placed first so that database codes will match
        // above codes
        [EnumMember( Value = "None" ), Description("")]
        None = 0,

        [EnumMember( Value = "Denver" ), Description("Denver")]
        Denver,

        [EnumMember(Value = "Frankfurt"), Description("Frankfurt")]
        Frankfurt,

        [EnumMember(Value = "London"), Description("London")]
        London,

        [EnumMember(Value = "Los Angeles"), Description("Los Angeles")]
        Los_Angeles,

        [EnumMember(Value = "Paris"), Description("Paris")]
        Paris,

        [EnumMember(Value = "Portland"), Description("Portland")]
        Portland,

        [EnumMember(Value = "San Francisco"), Description("San Francisco")]
        San_Francisco,

        [EnumMember(Value = "Seattle"), Description("Seattle")]
        Seattle,

        [EnumMember(Value = "Sydney"), Description("Sydney")]
        Sydney,

        [EnumMember(Value = "Zurich"), Description("Zurich")]
        Zurich,
    }

    /// <summary>
    /// Classes used to represent types of flight seating classes 
    /// </summary>
    [DataContract(Name = "Class")]
    public enum Classes
    {
        [EnumMember(), Description("First")]
        First = 1,

        [EnumMember(), Description("Business")]
        Business,

        [EnumMember(), Description("Economy")]
        Economy,
    }
}
