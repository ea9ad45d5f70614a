/*
 * Stores one login profile row per user, server and module in the user database and keeps the
 * UserActive preference pointing at the matching profile. post inserts a profile only when no row
 * has the same server, username and module. When one does, UserExxits switches UserActive to that
 * row's uuidUser as a side effect. Reads pick a row by uuidUser or fall back to the first row, the
 * put methods issue raw UPDATE statements, and every method logs and swallows its exception.
 */
using Monitor_Mobile.DBLocal.Table;
using Monitor_Mobile.Entities;
using SQLite;

namespace Monitor_Mobile.DBLocal
{
    public class configTableUserDB
    {
        SQLiteConnection connection;

        public configTableUserDB()
        {
            try
            {
                // Opens the same file as the credential and alert tables, so they all share one
                // SQLite database.
                connection = new SQLiteConnection(credencialesUserDB.DatabasePath, credencialesUserDB.flags);
                connection.CreateTable<dGetLoginConfig>();
                System.Console.WriteLine("Tabla dGetLoginConfig creada o iniciada");
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine($"Error en contructor _readUserInformation {e}");
            }
        }
        /// <summary>
        /// An empty uuidUser returns the first row the table yields. An unknown uuid, or any
        /// failure, gives null.
        /// </summary>
        public dGetLoginConfig getByUuid(string uuidUser)
        {
            try
            {
                if (uuidUser != string.Empty)
                {
                    return connection.Table<dGetLoginConfig>().Where(x => x.uuidUser == uuidUser).FirstOrDefault();
                }
                else
                {
                    return connection.Table<dGetLoginConfig>().FirstOrDefault();
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"Fallo en el metodo get {ex.Message}");
                return null;
            }
        }
        /// <summary>
        /// Returns the whole table, or null on failure.
        /// </summary>
        public System.Collections.Generic.List<dGetLoginConfig> getAll()
        {
            try
            {
                return connection.Table<dGetLoginConfig>().ToList();
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"Fallo en el metodo get {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// The result means "already present", not "saved". It is true when a matching profile
        /// existed and UserActive was switched to it, and false after inserting a new row or on
        /// failure. For a new row, UserActive is not changed here. If getAll fails, UserExxits gets
        /// null, throws inside its own try and reports false, so a row is inserted anyway.
        /// </summary>
        public bool post(eDatosGetLoginConfig eDatosGetLoginConfig, string uuiduser, string nameServer)
        {
            try
            {
                System.Collections.Generic.List<dGetLoginConfig> allUser = getAll();
                bool exittsUser = UserExxits(eDatosGetLoginConfig, nameServer, allUser);

                if (!exittsUser)
                {
                    connection.Insert(new dGetLoginConfig()
                    {
                        uuidUser = uuiduser,
                        success = eDatosGetLoginConfig.success,
                        avatar = eDatosGetLoginConfig.avatar,
                        nameLanguage = eDatosGetLoginConfig.nameLanguage,
                        nameModule = eDatosGetLoginConfig.nameModule,
                        nameNode = eDatosGetLoginConfig.nameNode,
                        nameRole = eDatosGetLoginConfig.nameRole,
                        nickNameModule = eDatosGetLoginConfig.nickNameModule,
                        nickNameNode = eDatosGetLoginConfig.nickNameNode,
                        userFullName = eDatosGetLoginConfig.userFullName,
                        username = eDatosGetLoginConfig.username,
                        uuidBridge = eDatosGetLoginConfig.uuidBridge,
                        uuidLanguage = eDatosGetLoginConfig.uuidLanguage,
                        uuidModule = eDatosGetLoginConfig.uuidModule,
                        uuidNode = eDatosGetLoginConfig.uuidNode,
                        uuidRole = eDatosGetLoginConfig.uuidRole,
                        ValueServer = nameServer
                    });
                }
                // Also reached after the insert, so a newly saved row still yields false.
                return exittsUser;
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"Fallo en el metodo post {ex.Message}");
                return false;
            }
        }
        /// <summary>
        /// A profile matches only when ValueServer, username and nameModule all equal the new ones
        /// by ordinal comparison. Stored (srvA, ana, M1) matches a new (srvA, ana, M1) but not
        /// (srvB, ana, M1), which becomes a separate row. The first match wins, and its uuidUser is
        /// written to UserActive before returning.
        /// </summary>
        private bool UserExxits(eDatosGetLoginConfig newUser, string nameServer, System.Collections.Generic.List<dGetLoginConfig> allUser)
        {
            try
            {
                for (int i = 0; i < allUser.Count; i++)
                {
                    if (allUser[i].ValueServer == nameServer &&
                          allUser[i].username == newUser.username && allUser[i].nameModule == newUser.nameModule)
                    {
                        Microsoft.Maui.Storage.Preferences.Set("UserActive", allUser[i].uuidUser);
                        return true;
                    }
                }
                return false;
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"Fallo en el UserExxits post {ex.Message}");
                return false;
            }
        }
        /// <summary>
        /// Copies the profile's fields onto the row keyed by its uuidUser, one UPDATE per column
        /// with no transaction. A failure partway leaves the earlier columns already changed.
        /// userFullName and success are never updated here. Returns false when an update failed.
        /// </summary>
        public bool put(dGetLoginConfig profile)
        {
            try
            {
                // Every statement filters on uuidUser, so an unknown uuidUser changes nothing and
                // the method still returns true. The scalar results are discarded.
                connection.ExecuteScalar<dGetLoginConfig>("UPDATE dGetLoginConfig set avatar = ? where uuidUser = ?",
               profile.avatar,
               profile.uuidUser);

                connection.ExecuteScalar<dGetLoginConfig>("UPDATE dGetLoginConfig set nameLanguage = ? where uuidUser = ?",
                       profile.nameLanguage,
                       profile.uuidUser);

                connection.ExecuteScalar<dGetLoginConfig>("UPDATE dGetLoginConfig set nameModule = ? where uuidUser = ?",
                       profile.nameModule,
                       profile.uuidUser);

                connection.ExecuteScalar<dGetLoginConfig>("UPDATE dGetLoginConfig set nameNode = ? where uuidUser = ?",
                       profile.nameNode,
                       profile.uuidUser);

                connection.ExecuteScalar<dGetLoginConfig>("UPDATE dGetLoginConfig set nameRole = ? where uuidUser = ?",
                        profile.nameRole,
                        profile.uuidUser);

                connection.ExecuteScalar<dGetLoginConfig>("UPDATE dGetLoginConfig set nickNameModule = ? where uuidUser = ?",
                      profile.nickNameModule,
                      profile.uuidUser);

                connection.ExecuteScalar<dGetLoginConfig>("UPDATE dGetLoginConfig set nickNameNode = ? where uuidUser = ?",
                     profile.nickNameNode,
                     profile.uuidUser);

                connection.ExecuteScalar<dGetLoginConfig>("UPDATE dGetLoginConfig set username = ? where uuidUser = ?",
                     profile.username,
                     profile.uuidUser);

                connection.ExecuteScalar<dGetLoginConfig>("UPDATE dGetLoginConfig set uuidBridge = ? where uuidUser = ?",
                    profile.uuidBridge,
                    profile.uuidUser);

                connection.ExecuteScalar<dGetLoginConfig>("UPDATE dGetLoginConfig set uuidLanguage = ? where uuidUser = ?",
                   profile.uuidLanguage,
                   profile.uuidUser);

                connection.ExecuteScalar<dGetLoginConfig>("UPDATE dGetLoginConfig set uuidModule = ? where uuidUser = ?",
                  profile.uuidModule,
                  profile.uuidUser);

                connection.ExecuteScalar<dGetLoginConfig>("UPDATE dGetLoginConfig set uuidNode = ? where uuidUser = ?",
                  profile.uuidNode,
                  profile.uuidUser);

                connection.ExecuteScalar<dGetLoginConfig>("UPDATE dGetLoginConfig set uuidRole = ? where uuidUser = ?",
                   profile.uuidRole,
                   profile.uuidUser);
                   
                // publicKey, ValueServer and uuidToken are overwritten as well, so null values in
                // profile clear these columns.
                connection.ExecuteScalar<dGetLoginConfig>("UPDATE dGetLoginConfig set publicKey = ? where uuidUser = ?",
                  profile.publicKey,
                  profile.uuidUser);
                  
                  connection.ExecuteScalar<dGetLoginConfig>("UPDATE dGetLoginConfig set ValueServer = ? where uuidUser = ?",
                  profile.ValueServer,
                  profile.uuidUser);
                  
                  connection.ExecuteScalar<dGetLoginConfig>("UPDATE dGetLoginConfig set uuidToken = ? where uuidUser = ?",
                  profile.uuidToken,
                  profile.uuidUser);
                return true;
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"Fallo en el metodo put {ex.Message}");
                return false;
            }
        }
        /// <summary>
        /// uuidUser is only checked for emptiness, and the UPDATE filters on ValueServer, so every
        /// profile of that server gets the key. For example, two users on srvA both receive it.
        /// With an empty or null uuidUser every row changes, and a null ValueServer matches no row
        /// because = NULL is never true in SQL.
        /// </summary>
        public void putPublicKey(string publicKey, string uuidUser, string ValueServer)
        {
            try
            {
                if (!string.IsNullOrEmpty(uuidUser))
                {
                    connection.ExecuteScalar<dGetLoginConfig>("UPDATE dGetLoginConfig set publicKey = ? where ValueServer = ?",
                                     publicKey, ValueServer);
                }
                else
                {
                    connection.ExecuteScalar<dGetLoginConfig>("UPDATE dGetLoginConfig set publicKey = ?",
                               publicKey);
                }

            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"Fallo en el metodo put {ex.Message}");
            }
        }

        /// <summary>
        /// Renames the profile key from uuidUser to NewUuid. With an empty or null uuidUser every
        /// row receives NewUuid, so all profiles then carry one uuid. UserActive is not updated
        /// here.
        /// </summary>
        public void putUuidUser(string NewUuid, string uuidUser)
        {
            try
            {
                if (!string.IsNullOrEmpty(uuidUser))
                {
                    connection.ExecuteScalar<dGetLoginConfig>("UPDATE dGetLoginConfig set uuidUser = ? where uuidUser = ?",
                                     NewUuid, uuidUser);
                }
                else
                {
                    connection.ExecuteScalar<dGetLoginConfig>("UPDATE dGetLoginConfig set uuidUser = ?",
                               NewUuid);
                }

            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"Fallo en el metodo put {ex.Message}");
            }
        }

        /// <summary>
        /// Stores the token on the row with this uuidUser, or on every row when uuidUser is empty
        /// or null. A uuid with no row changes nothing.
        /// </summary>
        public void putToken(string NewToken, string uuidUser)
        {
            try
            {
                if (!string.IsNullOrEmpty(uuidUser))
                {
                    connection.ExecuteScalar<dGetLoginConfig>("UPDATE dGetLoginConfig set uuidToken = ? where uuidUser = ?",
                                     NewToken, uuidUser);
                }
                else
                {
                    connection.ExecuteScalar<dGetLoginConfig>("UPDATE dGetLoginConfig set uuidToken = ?",
                               NewToken);
                }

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
                // Removes the profiles of all users. UserActive keeps its value, so a later
                // getByUuid with it returns null.
                connection.Execute("DELETE FROM dGetLoginConfig");
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"Fallo en el metodo delete {ex.Message}");
            }
        }
    }
}
