/*
 * Supplies the user database location and open flags, shared by the credential, profile and alert
 * tables, with the same flags as the server database.
 */
using SQLite;

namespace Monitor_Mobile.DBLocal
{
    public class credencialesUserDB
    {
        private const string DBFileName = "UserDBLocal.db3";
        public const SQLiteOpenFlags flags =
            SQLiteOpenFlags.ReadWrite |
            SQLiteOpenFlags.Create |
            SQLiteOpenFlags.SharedCache;

        public static string DatabasePath =>
            System.IO.Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, DBFileName);
    }
}
