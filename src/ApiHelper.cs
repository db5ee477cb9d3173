/*
 * Runs a query through a wrapped component and reads the resulting recordset through late-bound
 * reflection calls. ExecuteQuery returns the recordset object; ExecuteScalar checks it with IsEof
 * and reads the first column with GetFieldValue, returning null when no row came back. MoveNext
 * advances a recordset for callers that walk several rows.
 */
namespace Selletec.ErpLink.Mamut
{
    public static class ApiHelper
    {
        public static string ExecuteScalar(ComponentWrapper gba, string query)
        {
            object recordSet = ExecuteQuery(gba, query);

            if (IsEof(recordSet))
            {
                return null;
            }
            else
            {
                // Column 0 is the first field of the current row.
                return GetFieldValue(recordSet, 0).ToString();
            }
        }

        #region Late binding

        public static object GetFieldValue(object recordSet, object column)
        {
            // The value is read as three property gets in turn: Fields, then Item with the given
            // column, then Value.
            var fields = recordSet.GetType().InvokeMember("Fields", System.Reflection.BindingFlags.GetProperty, null, recordSet, null);
            var field = fields.GetType().InvokeMember("Item", System.Reflection.BindingFlags.GetProperty, null, fields, new object[] { column });
            return field.GetType().InvokeMember("Value", System.Reflection.BindingFlags.GetProperty, null, field, null);
        }

        public static bool IsEof(object recordSet)
        {
            return (bool)recordSet.GetType().InvokeMember("EOF", System.Reflection.BindingFlags.GetProperty, null, recordSet, null);
        }

        public static void MoveNext(object recordSet)
        {
            recordSet.GetType().InvokeMember("MoveNext", System.Reflection.BindingFlags.InvokeMethod, null, recordSet, null);
        }

        public static object ExecuteQuery(ComponentWrapper gba, string query)
        {
            // The arguments go to the component's ExecuteQueryADORS method in this order, with the
            // query text first.
            return gba.Invoke(false, "ExecuteQueryADORS", new object[] { query, string.Empty, "ADORS", 1 });
        }

        #endregion
    }
}
