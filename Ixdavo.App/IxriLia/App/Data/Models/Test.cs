/*
 * A plain data class with one settable string property.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace IxriLia.App.Data.Models
{
    public class Test
    {
        public string Item { get; set; }
    }
}
