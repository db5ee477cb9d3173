namespace Selletec.ErpLink
{
    /// <summary>
    /// The order format asked of the web shop.
    /// </summary>
    public enum ImportProgram
    {
        /// <summary>
        /// Orders in the AlvaDor format.
        /// </summary>
        AlvaDor
    }
}
