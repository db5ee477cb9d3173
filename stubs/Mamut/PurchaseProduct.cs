// Stand-in for Mamut's API: the product object of log_GetObject, for purchases.
namespace Interop.GBA
{
    /// <summary>
    /// A product with its vendors.
    /// </summary>
    public class PurchaseProduct
    {
        readonly gbaClass _gba;

        internal PurchaseProduct(gbaClass gba)
        {
            _gba = gba;
        }

        /// <summary>
        /// The vendors, after LoadData.
        /// </summary>
        public ProductVendors Vendors { get; private set; }

        /// <summary>
        /// Loads the product.
        /// </summary>
        /// <returns>1, or 0 when there is no such product.</returns>
        public int LoadData(int prodid)
        {
            if (_gba.Scalar("SELECT prodid FROM product WHERE prodid = $0", prodid) == null)
            {
                return 0;
            }
            Vendors = new ProductVendors(_gba, prodid);
            return 1;
        }

        /// <summary>
        /// Saves the product; its vendors are saved as they change.
        /// </summary>
        public int Update()
        {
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
