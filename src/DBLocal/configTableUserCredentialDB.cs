/*
 * Keeps saved credentials in the user database and resolves which row belongs to the active user.
 * get prefers the row whose uuid equals the UserActive preference and falls back to the first row.
 * put and putAfterChangeModule read through get, rebuild the whole row and write it back with
 * Update. Failures are logged and swallowed, so callers get null or no change without an
 * exception.
 */
using System.Linq;
using Monitor_Mobile.DBLocal.Table;

namespace Monitor_Mobile.DBLocal
{
    public class configTableUserCredentialDB
    {
        SQLite.SQLiteConnection connection;

        public configTableUserCredentialDB()
        {
            try
            {
                connection = new SQLite.SQLiteConnection(credencialesUserDB.DatabasePath, credencialesUserDB.flags);
                connection.CreateTable<userCredentialTable_V2>();
                System.Console.WriteLine("Tabla credencialesUserDB creada o iniciada");
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine($"Error en constructor credencialesUserDB {e}");
            }
        }
        /// <summary>
        /// With UserActive "u2" and rows u1 and u2, u2 is returned. With UserActive "u9", the first
        /// row the table yields comes back. An empty table gives null.
        /// </summary>
        public userCredentialTable_V2 get()
        {
            try
            {
                string uuidUserActive = Microsoft.Maui.Storage.Preferences.Get("UserActive", string.Empty);

                // The whole table is loaded and then filtered in memory.
                var userActive = connection.Table<userCredentialTable_V2>().ToList().Where(user => user.uuid == uuidUserActive).FirstOrDefault();
                System.Collections.Generic.List<userCredentialTable_V2> result = connection.Table<userCredentialTable_V2>().ToList();

                if (userActive != null)
                {
                    return userActive;
                }
                else
                {
                    return connection.Table<userCredentialTable_V2>().FirstOrDefault();
                }

            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"Fallo en el metodo get {ex.Message}");
                return null;
            }
        }
        public void post(userCredentialTable_V2 userCredentialTable)
        {
            try
            {
                // A failed insert is only logged, so the caller gets no signal.
                connection.Insert(userCredentialTable);
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"Fallo en el metodo post {ex.Message}");
            }
        }
        /// <summary>
        /// A null password keeps the stored one. With no row, get returns null, reading
        /// getUser.uuid throws, and nothing is written.
        /// </summary>
        public void put(bool accesBiometric, string password = null)
        {
            try
            {
                userCredentialTable_V2 getUser = get();
                connection.Update(new userCredentialTable_V2()
                {
                    uuid = getUser.uuid,
                    name = getUser.name,
                    password = (password == null) ? getUser.password : password,
                    accesBiometric = accesBiometric
                });
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"Fallo en el metodo put {ex.Message}");
            }
        }
        /// <summary>
        /// Replaces only the name of the row that get resolves. uuid, password and the biometric
        /// flag are copied unchanged.
        /// </summary>
        public void putAfterChangeModule(string user)
        {
            try
            {
                userCredentialTable_V2 getUser = get();
                connection.Update(new userCredentialTable_V2()
                {
                    uuid = getUser.uuid,
                    name = user,
                    password = getUser.password,
                    accesBiometric = getUser.accesBiometric
                });
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"Fallo en el metodo put {ex.Message}");
            }
        }
        public void delete()
        {
            try
            {
                // Removes every credential row, for all users.
                connection.Execute("DELETE FROM userCredentialTable_V2");
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"Fallo en el metodo delete {ex.Message}");
            }
        }
    }
}
