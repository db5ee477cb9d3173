// Stand-in for Mamut's API: the recordset of a query, holding its rows.
using System.Collections.Generic;
using Microsoft.Data.Sqlite;

namespace Interop.GBA
{
    /// <summary>
    /// A query's rows, with a cursor on the first.
    /// </summary>
    public class Recordset
    {
        readonly List<Dictionary<object, Field>> _rows = new List<Dictionary<object, Field>>();
        int _row;

        internal Recordset(SqliteDataReader reader)
        {
            while (reader.Read())
            {
                var fields = new Dictionary<object, Field>();
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    var field = new Field(reader.GetValue(i));
                    fields[i] = field;
                    fields[reader.GetName(i)] = field;
                }
                _rows.Add(fields);
            }
        }

        /// <summary>
        /// The cursor is past the last row.
        /// </summary>
        public bool EOF
        {
            get { return _row >= _rows.Count; }
        }

        /// <summary>
        /// The current row's fields by name and by index.
        /// </summary>
        public Dictionary<object, Field> Fields
        {
            get { return EOF ? new Dictionary<object, Field>() : _rows[_row]; }
        }

        /// <summary>
        /// Moves the cursor to the next row.
        /// </summary>
        public void MoveNext()
        {
            _row++;
        }
    }
}
