/*
 * Stores named server endpoints in a local SQLite file and picks the endpoint URL for a name. get
 * reads the active login profile from the user database through configTableUserDB. When that
 * profile has a server value, get keeps only endpoints whose value contains it. post, put and
 * delete change the endpoint table, and every public method logs and swallows its exception
 * instead of throwing.
 */
using System.Linq;
using Monitor_Mobile.DBLocal.Table;
using Monitor_Mobile.Entities;
using SQLite;

namespace Monitor_Mobile.DBLocal
{
    public class configTableServerDB
    {
        /// <summary>
        /// If the constructor throws before this is assigned, it stays null. Every public method
        /// then throws inside its own try and takes its fallback.
        /// </summary>
        SQLiteConnection connection;

        public configTableServerDB()
        {
            try
            {
                connection = new SQLiteConnection(credencialesServerDB.DatabasePath, credencialesServerDB.flags);
                // The table is created only when it is missing, so building this class on each use
                // keeps existing rows.
                connection.CreateTable<dConnectionEndpoint_V2>();
                System.Console.WriteLine("Tabla readServerInformation creada o iniciada");
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine($"Error en contructor readServerInformation {e}");
            }
        }

        /// <summary>
        /// Returns the value of the first matching endpoint, or null when none matches. It returns
        /// an empty string when anything throws.
        /// </summary>
        public string get(string name)
        {
            try
            {
                configTableUserDB ConfigTableUserDB = new configTableUserDB();
                // The active user comes from the UserActive preference, and an empty preference
                // makes getByUuid return the first profile row. With no profile row at all,
                // userActive is null, reading ValueServer throws, and the catch returns an empty
                // string.
                dGetLoginConfig userActive = ConfigTableUserDB.getByUuid(Microsoft.Maui.Storage.Preferences.Get("UserActive", string.Empty));
                ConfigTableUserDB.getAll();
                var results = getAllEndPoint();
                string response = string.Empty;
                if (userActive.ValueServer == null)
                {
                    response = (results.Where(s => s.name.Equals(name))
                .Select(s => s.value)).FirstOrDefault();
                    return response;
                }
                else
                {
                    // Contains is a substring test. With ValueServer "alpha", both "alpha-api" and
                    // "alpha2-api" pass, and the first row the table yields wins.
                    response = (results.Where(s => s.name.Equals(name) && s.value.Contains(userActive.ValueServer))
                  .Select(s => s.value)).FirstOrDefault();
                }
                return response;

            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"Fallo en el metodo get {ex.Message}");
                return string.Empty;
            }
        }
        /// <summary>
        /// Returns every endpoint row, or null on failure. A caller that uses the null list then
        /// throws and falls into its own catch.
        /// </summary>
        public System.Collections.Generic.List<dConnectionEndpoint_V2> getAllEndPoint()
        {
            try
            {
                return connection.Table<dConnectionEndpoint_V2>().ToList();
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"Fallo en el metodo getAllEndPoint {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Adds endpoints whose value is not already stored. value is the primary key, so two names
        /// can share one URL only as a single row. Returns false when the insert failed.
        /// </summary>
        public bool post(System.Collections.Generic.List<eDatosConnectionEndpoint> eDatosConnectionEndpoint)
        {
            try
            {
                System.Collections.Generic.List<dConnectionEndpoint_V2> serverList = getAllEndPoint();
                System.Collections.Generic.List<dConnectionEndpoint_V2> items =
                eDatosConnectionEndpoint.Select(endpoint => new dConnectionEndpoint_V2()
                {
                    name = endpoint.name,
                    value = endpoint.value
                }).ToList();

                // When the table is empty the whole list is inserted in one transaction. Duplicate
                // values inside the incoming list then make that transaction fail and roll back,
                // and the catch block logs the error and returns false.
                if (serverList.Count > 0)
                {
                    // serverList is the snapshot read before the loop, so a value repeated inside
                    // items is not seen as stored. Its second Insert breaks the primary key and
                    // the catch returns false, while rows already inserted in this loop stay.
                    for (int i = 0; i < items.Count; i++)
                    {
                        if (!ExisstValueServer(items[i].value, serverList))
                        {
                            connection.Insert(items[i]);
                        }
                    }
                }
                else
                {
                    connection.InsertAll(items, true);
                }
                return true;
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"Fallo en el metodo post {ex.Message}");
                return false;
            }
        }
        /// <summary>
        /// Compares newServer with each stored value by case-sensitive ordinal equality and stops
        /// at the first hit.
        /// </summary>
        private bool ExisstValueServer(string newServer, System.Collections.Generic.List<dConnectionEndpoint_V2> serverList)
        {
            try
            {
                for (int i = 0; i < serverList.Count; i++)
                {
                    if (serverList[i].value == newServer)
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"Fallo en el metodo ExisstValueServer {ex.Message}");
                return false;
            }
        }
        /// <summary>
        /// UpdateAll matches rows by the primary key value, so only the name of an already stored
        /// URL can change. Items whose value is not stored update nothing, and all updates run in
        /// one transaction. Errors are only logged.
        /// </summary>
        public void put(System.Collections.Generic.List<eDatosConnectionEndpoint> eDatosConnectionEndpoint)
        {
            try
            {
                System.Collections.Generic.List<dConnectionEndpoint_V2> items =
                eDatosConnectionEndpoint.Select(endpoint => new dConnectionEndpoint_V2()
                {
                    name = endpoint.name,
                    value = endpoint.value
                }).ToList();
                connection.UpdateAll(items, true);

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
                // Removes every endpoint row and keeps the table itself.
                connection.Execute("DELETE FROM dConnectionEndpoint_V2");
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"Fallo en el metodo delete {ex.Message}");
            }
        }
    }
}
