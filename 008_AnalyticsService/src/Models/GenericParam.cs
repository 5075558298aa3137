/*
 * Property bag holding a named value, an SQL statement and a separate day, month and year.
 */
namespace Analytics.Service.Models
{
    public class GenericParam
    {
        public string SqlStatement { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }

        public int Day { get; set; }

        public int Month { get; set; }

        public int Year { get; set; }
    }
}
