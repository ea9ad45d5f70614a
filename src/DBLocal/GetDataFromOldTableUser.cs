/*
 * Reads and clears the older credential table in the user database file, creating the table first
 * when it is missing.
 */
using SQLite;

namespace Monitor_Mobile.DBLocal
{
    public class GetDataFromOldTableUser
    {
        SQLiteConnection connection;

        public GetDataFromOldTableUser()
        {
            try
            {
                // Uses the same file and flags as the other user-database classes, so these tables
                // share one SQLite file.
                connection = new SQLiteConnection(credencialesUserDB.DatabasePath, credencialesUserDB.flags);

                connection.CreateTable<Table.userCredentialTable>();
                System.Console.WriteLine("Tabla GetDataFromOldTableUser creada o iniciada");
            }
            catch (System.Exception e)
            {

                System.Console.WriteLine($"Error en constructor GetDataFromOldTableUser {e}");
            }
        }
        /// <summary>
        /// Returns only the first stored row, or null when the table is empty or the query fails.
        /// </summary>
        public Table.userCredentialTable get()
        {
            try
            {
                return connection.Table<Table.userCredentialTable>().FirstOrDefault();

            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"Fallo en el metodo get {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Deletes every row of the old credential table. Failures are only logged.
        /// </summary>
        public void Delete()
        {
            try
            {
                connection.Execute("DELETE FROM userCredentialTable");
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"Fallo en el metodo delete {ex.Message}");
            }
        }
    }
}
