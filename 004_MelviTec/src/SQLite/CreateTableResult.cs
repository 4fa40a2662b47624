/*
 * Outcome of a table creation call: newly created or migrated.
 */
namespace SQLite
{
    public enum CreateTableResult
    {
        Created,
        Migrated,
    }
}
