// Stand-in for Mamut's API: a product, row of product.
namespace Interop.GBA
{
    /// <summary>
    /// A new product, and product look-ups.
    /// </summary>
    public class ProductClass
    {
        gbaClass _gba;

        /// <summary>
        /// The product id, set by save.
        /// </summary>
        public int Prodid { get; private set; }

        /// <summary>
        /// The product number.
        /// </summary>
        public string Prodno { get; set; }

        /// <summary>
        /// The description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The price.
        /// </summary>
        public double Price { get; set; }

        /// <summary>
        /// Starts a new product.
        /// </summary>
        public void newinit(gbaClass gba)
        {
            _gba = gba;
        }

        /// <summary>
        /// Saves the product.
        /// </summary>
        public int save()
        {
            Prodid = _gba.Insert("INSERT INTO product (prodno, description, price) VALUES ($0, $1, $2)", Prodno, Description, Price);
            return 1;
        }

        /// <summary>
        /// Finds a product by an SQL condition.
        /// </summary>
        /// <returns>Its product number, empty when none.</returns>
        public string lookup(string where)
        {
            return (_gba.Scalar("SELECT prodno FROM product WHERE (" + where + ")") ?? "").ToString();
        }
    }
}
