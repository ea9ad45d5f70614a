/*
 * Keeps per-user alert viewer filter settings in the user database, with the date range stored as
 * a JSON string. init seeds a default row for today when the table is empty. get and getDateParams
 * read the active user's row, or the first row when no user is active, and put changes one column.
 * post replaces the whole table with one row and is the only method that rethrows.
 */
using System.Linq;
using Monitor_Mobile.DBLocal.Table;
using Monitor_Mobile.Entities;
using SQLite;

namespace Monitor_Mobile.DBLocal
{
    public class configTableViewerAlertConfig
    {
        SQLiteConnection connection;

        public configTableViewerAlertConfig()
        {
            try
            {
                connection = new SQLiteConnection(credencialesUserDB.DatabasePath, credencialesUserDB.flags);
                connection.CreateTable<viewerAlertConfig_table>();
                System.Console.WriteLine("Tabla viewerAlertConfig_table creada o iniciada");
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine($"Error en contructor viewerAlertConfig_table {e}");
            }
        }
        public void init()
        {
            try
            {
                // Seeds only when the table has no row at all, so a row for another user already
                // prevents seeding for the active one.
                if (connection.Table<viewerAlertConfig_table>().FirstOrDefault() == null)
                {
                    // Uses local device time. The range spans that calendar day, from 00:00:00 to
                    // 23:59:59, whatever hour init runs.
                    var date = System.DateTime.Now;
                    var dateParams = new eDateParams
                    {
                        intervalName = MVVM.Models.getTranslation.getTag("T_intervalTime"),
                        intervalValue = 1,
                        startDate = new DateTimePlus
                        {
                            year = date.Year,
                            month = date.Month,
                            day = date.Day,
                            hour = 0,
                            minute = 0,
                            second = 0
                        },
                        endDate = new DateTimePlus
                        {
                            year = date.Year,
                            month = date.Month,
                            day = date.Day,
                            hour = 23,
                            minute = 59,
                            second = 59
                        },
                    };
                    // uuidUser comes from UserActive, and an empty preference stores an empty
                    // uuidUser that a later lookup by a real uuid will not match. Every text field
                    // starts empty, and dateParams holds the serialized range.
                    var viewerAltConf = new viewerAlertConfig_table()
                    {
                        uuidUser = Microsoft.Maui.Storage.Preferences.Get("UserActive", string.Empty),
                        uuidEvent = string.Empty,
                        uuidStructureViewerAlert = string.Empty,
                        keyFilter = string.Empty,
                        keyFilterDescription = string.Empty,
                        keyFilterName = string.Empty,
                        keyFilterValue = string.Empty,
                        nameEvent = string.Empty,
                        nameStructureViewerAlert = string.Empty,
                        signalStatus = string.Empty,
                        dateParams = Newtonsoft.Json.JsonConvert.SerializeObject(dateParams)
                    };

                    connection.Insert(viewerAltConf);
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Returns the active user's row, or the first row when no user is active. It returns null
        /// when nothing matches or the query fails.
        /// </summary>
        public viewerAlertConfig_table get()
        {
            try
            {
                string uuidUser = Microsoft.Maui.Storage.Preferences.Get("UserActive", string.Empty);
                if (uuidUser == string.Empty)
                {
                    return connection.Table<viewerAlertConfig_table>().FirstOrDefault();
                }
                else
                {
                    return connection.Table<viewerAlertConfig_table>().Where(x => x.uuidUser == uuidUser).FirstOrDefault();
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"Fallo en el metodo get {ex.Message}");
                return null;
            }
        }
        public eDateParams getDateParams()
        {
            try
            {
                string uuidUser = Microsoft.Maui.Storage.Preferences.Get("UserActive", string.Empty);
                viewerAlertConfig_table conf;
                if (uuidUser == string.Empty)
                {
                    conf = connection.Table<viewerAlertConfig_table>().FirstOrDefault();
                }
                else
                {
                    conf = connection.Table<viewerAlertConfig_table>().Where(x => x.uuidUser == uuidUser).FirstOrDefault();
                }
                // With no matching row, conf is null, reading dateParams throws, and the catch
                // returns null. Text that is not valid JSON ends the same way.
                return Newtonsoft.Json.JsonConvert.DeserializeObject<eDateParams>(conf.dateParams);
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"Fallo en el metodo get {ex.Message}");
                return null;
            }
        }
        /// <summary>
        /// Deletes the rows of every user, not only the active one, before inserting. delete
        /// swallows its own errors, so the insert still runs. An insert failure is logged and
        /// rethrown after the table has already been emptied.
        /// </summary>
        public void post(viewerAlertConfig_table viewerAlertConfig_table)
        {
            try
            {
                delete();
                connection.Insert(viewerAlertConfig_table);
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"Fallo en el metodo post {ex.Message}");
                throw;
            }
        }
        public void put(string campo, string valor)
        {
            try
            {
                // campo is concatenated into the SQL because a column name cannot be bound as a
                // parameter, so it must first match a mapped column. An unknown name is logged and
                // nothing is written, while the value itself is bound with ?.
                if (connection.GetMapping<viewerAlertConfig_table>().FindColumn(campo) == null)
                {
                    System.Console.WriteLine($"Fallo en el metodo put columna desconocida");
                    return;
                }

                string uuidUser = Microsoft.Maui.Storage.Preferences.Get("UserActive", string.Empty);

                string sql = string.Empty;

                // With no active user, every row gets the value. Otherwise only that uuidUser's
                // rows change: put("signalStatus", "1") with UserActive "u1" updates u1's row
                // only.
                if (uuidUser == string.Empty)
                {
                    sql = "UPDATE viewerAlertConfig_table SET " + campo + " = ?";
                    connection.Execute(sql, valor);
                }
                else
                {
                    sql = $"UPDATE viewerAlertConfig_table SET {campo} = ? where {"uuidUser"} = ?";
                    _ = connection.Execute(sql, valor, uuidUser);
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
                // Clears the table for all users, which post relies on before its insert.
                connection.Execute("DELETE FROM viewerAlertConfig_table");
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"Fallo en el metodo delete {ex.Message}");
            }
        }
    }
}
