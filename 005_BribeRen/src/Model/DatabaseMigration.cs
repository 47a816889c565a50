using System;
using System.Collections.Generic;

namespace BribeRen.Model
{
    public class DatabaseMigration
    {
        private readonly List<MigrationStatement> statements;

        public DatabaseMigration(List<MigrationStatement> statements, Version applicableVersion)
        {
            this.statements = statements;
            this.applicableVersion = applicableVersion;
        }

        /// <summary>The migration runs on databases of a lower version.</summary>
        public Version applicableVersion { get; private set; }

        internal void execute()
        {
            foreach (MigrationStatement statement in statements)
            {
                statement.Execute();
            }
        }
    }
}
