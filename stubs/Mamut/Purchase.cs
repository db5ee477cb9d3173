// Stand-in for Mamut's API: the purchase object of pur_GetObject, row of purchase.
namespace Interop.GBA
{
    /// <summary>
    /// A new purchase.
    /// </summary>
    public class Purchase
    {
        readonly gbaClass _gba;

        internal Purchase(gbaClass gba)
        {
            _gba = gba;
        }

        /// <summary>
        /// The lines, after Insert.
        /// </summary>
        public PurchaseLines Lines { get; private set; }

        /// <summary>
        /// The reference, saved by Update.
        /// </summary>
        public string Reference { get; set; }

        /// <summary>
        /// The purchase id, after Insert.
        /// </summary>
        public int Purchaseid { get; private set; }

        /// <summary>
        /// Makes the purchase from a vendor.
        /// </summary>
        public int Insert(int vendorId)
        {
            Purchaseid = _gba.Insert("INSERT INTO purchase (vendorid) VALUES ($0)", vendorId);
            Lines = new PurchaseLines(_gba, Purchaseid);
            return 1;
        }

        /// <summary>
        /// Saves the purchase.
        /// </summary>
        public int Update()
        {
            _gba.Command("UPDATE purchase SET reference = $1 WHERE purchaseid = $0", Purchaseid, Reference).ExecuteNonQuery();
            return 1;
        }

        /// <summary>
        /// The text of a status that a call returned.
        /// </summary>
        public string StatusTextFromID(int status)
        {
            return gbaClass.StatusText(status);
        }
    }
}
