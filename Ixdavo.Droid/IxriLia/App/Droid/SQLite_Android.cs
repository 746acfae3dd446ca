using SQLite;
using IxriLia.App.Model.Repository;
using System;
using System.IO;

[assembly: Xamarin.Forms.Dependency(typeof(IxriLia.App.Droid.SQLite_Android))]

namespace IxriLia.App.Droid
{
    public class SQLite_Android : ISQLite
    {

        public SQLite_Android()
        {
        }
        /// <summary>
        /// Each call opens a new connection to the same file in the app's personal folder, and the
        /// caller owns it.
        /// </summary>
        public SQLiteConnection GetConnection()
        {
            var sqliteFilename = "Ixdavo.db3";

            string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            
            var path = Path.Combine(documentsPath, sqliteFilename);

            // true stores DateTime values as ticks; changing it would misread rows already
            // written.
            return new SQLiteConnection(path, true);
        }
    }
}
