/*
 * Registers database migrations, each tagged with a version, and runs the ones that a stored
 * database still needs. initalizeMigrations must be called before ExecuteMigrations, or the list
 * is null. ExecuteMigrations reads the stored DatabaseVersion value, keeps the migrations newer
 * than it in ascending version order, and runs them in one transaction. It then empties the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BribeRen.Model
{
    public static class DatabaseMigrationManager
    {
        private static List<DatabaseMigration> migrations;

        private enum MigrationDataTypes
        {
            Boolean,
            String,
            Integer
        }

        public static void initalizeMigrations()
        {
            migrations = new List<DatabaseMigration>();
            List<MigrationStatement> statements;

            statements = new List<MigrationStatement>
            {
                new MigrationStatement(() =>
                {
                    Database.resetBestellfixUpdate();
                })
            };

            // This migration runs only for a database whose stored version is below 1.11.2.0.
            DatabaseMigrationManager.migrations.Add(new DatabaseMigration(statements, new Version(1, 11, 2, 0)));
        }

        internal static void ExecuteMigrations()
        {
            String databaseVersionstring = Database.GetGeneralReferenceValue<String>(GeneralValue.Key.DatabaseVersion);
            // The stored text must be a valid version string; new Version throws on null or on
            // malformed text.
            Version databaseVersion = new Version(databaseVersionstring);
            FilterMigrations(databaseVersion);

            Database.Connection.BeginTransaction();
            foreach (var migration in migrations)
            {
                migration.execute();
            }
            // Once the list is cleared, a second call runs nothing until initalizeMigrations fills
            // it again.
            migrations.Clear();
            Database.Connection.Commit();
        }

        private static void FilterMigrations(Version version)
        {
            migrations = migrations.Where((migration) => migration.applicableVersion > version).OrderBy((migration) => migration.applicableVersion).ToList();
        }
    }
}
