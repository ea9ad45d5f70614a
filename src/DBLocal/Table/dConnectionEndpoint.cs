/*
 * Row shape of the older endpoint table, keyed by name.
 */
using SQLite;

namespace Monitor_Mobile.DBLocal.Table
{
    public class dConnectionEndpoint
    {
        [PrimaryKey, Unique]
        public string name { get; set; }
        public string value { get; set; }
    }
}
