// Stand-in for Mamut's API: one field of a recordset.
namespace Interop.GBA
{
    /// <summary>
    /// A field's value.
    /// </summary>
    public class Field
    {
        internal Field(object value)
        {
            Value = value;
        }

        /// <summary>
        /// The value.
        /// </summary>
        public object Value { get; private set; }
    }
}
