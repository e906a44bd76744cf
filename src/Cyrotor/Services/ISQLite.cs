using SQLite;

namespace Cyrotor.Services
{
    /// <summary>
    /// Database files in the app's data folder; implemented by the platform.
    /// </summary>
    public interface ISQLite
    {
        SQLiteConnection GetConnection(string filename);

        SQLiteAsyncConnection GetAsyncConnection(string filename);

        bool TestFileExists(string folder, string filename);
    }
}
