/*
 * Wraps one delegate so a migration step can be held and later run through Execute.
 */
using System;

namespace BribeRen.Model
{
    public class MigrationStatement
    {
        public MigrationStatement(Action migrationAction)
        {
            MigrationAction = migrationAction;
        }

        public Action MigrationAction { get; set; }

        internal void Execute()
        {
            MigrationAction();
        }
    }
}
