/*
 * Reads and clears the older endpoint table, keyed by name, in the same server database file that
 * configTableServerDB uses. The constructor creates the table when it is missing, so get on a
 * device without old data returns an empty list instead of failing. get returns null when the
 * connection or query fails.
 */
using SQLite;

namespace Monitor_Mobile.DBLocal
{
    public class GetDataFromOldTableConnectionEndPoint
    {
        SQLiteConnection connection;

        public GetDataFromOldTableConnectionEndPoint()
        {
            try
            {
                connection = new SQLiteConnection(credencialesServerDB.DatabasePath, credencialesServerDB.flags);
                connection.CreateTable<Table.dConnectionEndpoint>();
                System.Console.WriteLine("Tabla dConnectionEndpoint creada o iniciada");
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine($"Error en constructor GetDataFromOldTableUser {e}");
            }
        }
        public System.Collections.Generic.List<Table.dConnectionEndpoint> get()
        {
            try
            {
                return connection.Table<Table.dConnectionEndpoint>().ToList();

            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"Fallo en el metodo get {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Empties the old table but leaves it in the file.
        /// </summary>
        public void Delete()
        {
            try
            {
                connection.Execute("DELETE FROM dConnectionEndpoint");
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"Fallo en el metodo delete {ex.Message}");
            }
        }

    }

}
