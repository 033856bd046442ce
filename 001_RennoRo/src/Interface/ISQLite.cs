/*
 * Hands out an SQLiteConnection from the sqlite-net library to callers.
 */
using SQLite;

namespace RennoRo.Interface
{
    public interface ISQLite
    {
        SQLiteConnection GetConnection();
    }
}
