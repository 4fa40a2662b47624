using System;
using System.Linq.Expressions;

namespace SQLite
{
    /// <summary>
    /// The low values match SQLite's native open flags bit for bit.
    /// </summary>
    [Flags]
    public enum SQLiteOpenFlags
    {
        ReadOnly = 1,           // open the database in read-only mode
        ReadWrite = 2,          // open the database for reading and writing
        Create = 4,             // allow creation of new databases

        NoMutex = 0x8000,       // open the database in multi-thread threading mode as long as SQLite was compiled in that mode and it can be disabled at runtime.
        FullMutex = 0x10000,    // open the database in serialized threading mode unless it was already disabled at compile time or runtime.
        SharedCache = 0x20000,  // open the database with a shared cache. Avoid using if possible, use a connection pool instead with private caches.
        PrivateCache = 0x40000, // open the database with a private cache
        /// <summary>
        /// The protection values share one field in bits 20 to 22. For example, 0x300000 equals
        /// Complete | CompleteUnlessOpen, so set only one of the four.
        /// </summary>
        ProtectionComplete = 0x00100000, // File protection set to NSFileProtectionComplete
        ProtectionCompleteUnlessOpen = 0x00200000, // File protection set to NSFileProtectionCompleteUnlessOpen
        ProtectionCompleteUntilFirstUserAuthentication = 0x00300000, // File protection set to NSFileProtectionCompleteUntilFirstUserAuthentication
        ProtectionNone = 0x00400000, // File protection set to NSFileProtectionNone
    }
}
