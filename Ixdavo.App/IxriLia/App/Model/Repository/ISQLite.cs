/*
 * Returns a sqlite-net SQLiteConnection through which local data is read and written.
 */
using SQLite;

namespace IxriLia.App.Model.Repository
{
	public interface ISQLite
	{

		SQLiteConnection GetConnection();
	}
}
