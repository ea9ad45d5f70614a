/*
 * Row shape of the endpoint table, keyed by value, not name.
 */
using SQLite;

namespace Monitor_Mobile.DBLocal.Table
{
	public class dConnectionEndpoint_V2
	{
		public string name { get; set; }
		[PrimaryKey, Unique]
		public string value { get; set; }
	}
}
