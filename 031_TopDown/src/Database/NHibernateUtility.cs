/*
 * Helpers for NHibernate setup: a filtered way to register Fluent mappings from an assembly, and
 * SQLite configuration that switches to Mono drivers when Utility.IsRunningOnMono reports Mono.
 */
using System;
using System.Linq;
using FluentNHibernate;
using FluentNHibernate.Cfg;
using FluentNHibernate.Cfg.Db;
using TopDown.Tools;

namespace TopDown.Database
{
    public static class NHibernateUtility
    {
        /// <summary>
        /// Registers each type in T's assembly that implements IMappingProvider and passes the
        /// predicate. GetTypes includes non-public types, so internal maps qualify too. A null
        /// predicate falls back to the unfiltered overload.
        /// </summary>
        public static FluentMappingsContainer AddFromAssemblyOf<T>(this FluentMappingsContainer mappings,
            Predicate<Type> where)
        {
            if (where == null)
            {
                return mappings.AddFromAssemblyOf<T>();
            }

            var concreteTypeInRelativeAssembly = typeof(T);
            var exportedTypes = concreteTypeInRelativeAssembly.Assembly.GetTypes();
            foreach (
                var type in
                    exportedTypes.Where(
                        x => typeof(IMappingProvider).IsAssignableFrom(x)
                             && where(x)))
            {
                mappings.Add(type);
            }

            return mappings;
        }

        public static SQLiteConfiguration GetSQLiteConfiguration()
        {
            if (Utility.IsRunningOnMono())
            {
                return SQLiteConfiguration.Standard.Driver<MonoSQLiteDriver>();
            }

            return SQLiteConfiguration.Standard;
        }

        /// <summary>
        /// Same Mono switch as above, but also binds the configuration to the database file at
        /// filePath.
        /// </summary>
        public static IPersistenceConfigurer GetPersistenceConfigurerForFile(string filePath)
        {      
            if (Utility.IsRunningOnMono())
            {
                return MonoSQLiteConfiguration.Standard.UsingFile(filePath);
            }

            return SQLiteConfiguration.Standard.UsingFile(filePath);
        }
    }
}
