// Stand-in for Mamut's API: the recordset of a query, holding its first row.
using System.Collections.Generic;
using Microsoft.Data.Sqlite;

namespace Interop.GBA
{
    /// <summary>
    /// A query's first row.
    /// </summary>
    public class Recordset
    {
        internal Recordset(SqliteDataReader reader)
        {
            Fields = new Dictionary<object, Field>();
            EOF = !reader.Read();
            for (int i = 0; !EOF && i < reader.FieldCount; i++)
            {
                var field = new Field(reader.GetValue(i));
                Fields[i] = field;
                Fields[reader.GetName(i)] = field;
            }
        }

        /// <summary>
        /// The query found no row.
        /// </summary>
        public bool EOF { get; private set; }

        /// <summary>
        /// The fields by name and by index.
        /// </summary>
        public Dictionary<object, Field> Fields { get; private set; }
    }
}
