/*
 * Helpers for sqlite-net connections: one creates a lookup table from an enum's members, and the
 * other opens a private in-memory database.
 */
using SQLite;
using System;

namespace TopDown
{
    public static class SQLiteExtensions
    {
        public static void CreateEnumTable<T>(this SQLiteConnection conn)
        {
            Type typeParameterType = typeof(T);
            // The table takes the enum type's name. Enum.GetValues throws if T is not an enum.
            conn.Execute($"create table if not exists {typeParameterType.Name} (Id int PRIMARY KEY, Name text NOT NULL)");

            foreach (T item in Enum.GetValues(typeParameterType))
            {
                // Each member becomes one row holding its integer value and its name.
                conn.Execute($"insert into {typeParameterType.Name} values (?, ?);", Convert.ToInt32(item), item.ToString());
            }
        }

        public static SQLiteConnection InMemoryDatabase()
        {
            // ":memory:" gives a database that exists only while this connection stays open.
            return new SQLiteConnection(":memory:");
        }
    }
}
