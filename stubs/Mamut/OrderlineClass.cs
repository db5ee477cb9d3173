// Stand-in for Mamut's API: an order line.
using System;

namespace Interop.GBA
{
    /// <summary>
    /// A line of an order.
    /// </summary>
    public class OrderlineClass
    {
        internal int Prodid { get; private set; }

        /// <summary>
        /// The quantity.
        /// </summary>
        public int Quantity { get; set; }

        /// <summary>
        /// The price.
        /// </summary>
        public double Price { get; set; }

        /// <summary>
        /// Starts a line of the product.
        /// </summary>
        /// <exception cref="InvalidOperationException">No product has that number.</exception>
        public void newinit(string prodno, OrderheaderClass order)
        {
            object prodid = order.Gba.Scalar("SELECT prodid FROM product WHERE prodno = $0", prodno);
            if (prodid == null)
            {
                throw new InvalidOperationException(String.Format("Product \"{0}\" not found.", prodno));
            }
            Prodid = Convert.ToInt32(prodid);
        }
    }
}
