/*
 * Base class that gives SQLite entities a nullable, auto-incremented integer primary key.
 */
using SQLite;

namespace BribeRen.Model
{
    public abstract class AutoincrementEntity
    {
        #region Model Properties

        [AutoIncrement, PrimaryKey]
        public int? Id { get; set; }
        #endregion
    }
}
