// Stand-in for Mamut's API: an order, row of orderheader with its orderline rows.
using System;
using System.Collections.Generic;

namespace Interop.GBA
{
    /// <summary>
    /// A new order, and order look-ups.
    /// </summary>
    public class OrderheaderClass
    {
        readonly List<OrderlineClass> _lines = new List<OrderlineClass>();

        internal gbaClass Gba { get; private set; }

        /// <summary>
        /// The order id, set by save.
        /// </summary>
        public int Orderid { get; private set; }

        /// <summary>
        /// The contact id.
        /// </summary>
        public int Contid { get; set; }

        /// <summary>
        /// The reference.
        /// </summary>
        public string Reference { get; set; }

        /// <summary>
        /// Starts a new order.
        /// </summary>
        public void newinit(gbaClass gba)
        {
            Gba = gba;
        }

        /// <summary>
        /// Adds a line.
        /// </summary>
        public void addline(OrderlineClass line)
        {
            _lines.Add(line);
        }

        /// <summary>
        /// Adds a line of the product, made when no product has that number.
        /// </summary>
        public OrderlineClass NewLineCheckCreateProduct(string prodno)
        {
            if (Gba.Scalar("SELECT prodid FROM product WHERE prodno = $0", prodno) == null)
            {
                Gba.Insert("INSERT INTO product (prodno) VALUES ($0)", prodno);
            }
            var line = new OrderlineClass();
            line.newinit(prodno, this);
            addline(line);
            return line;
        }

        /// <summary>
        /// Saves the order and its lines.
        /// </summary>
        /// <returns>1, or 0 when no contact has the contact id.</returns>
        public int save(bool showErrors)
        {
            if (Gba.Scalar("SELECT contid FROM g_contac WHERE contid = $0", Contid) == null)
            {
                return 0;
            }
            Orderid = Gba.Insert("INSERT INTO orderheader (contid, reference) VALUES ($0, $1)", Contid, Reference);
            foreach (OrderlineClass line in _lines)
            {
                Gba.Insert("INSERT INTO orderline (orderid, prodid, quantity, price) VALUES ($0, $1, $2, $3)", Orderid, line.Prodid, line.Quantity, line.Price);
            }
            return 1;
        }

        /// <summary>
        /// Finds an order by an SQL condition.
        /// </summary>
        /// <returns>Its order id, 0 when none.</returns>
        public int lookup(string where)
        {
            return Convert.ToInt32(Gba.Scalar("SELECT orderid FROM orderheader WHERE (" + where + ")"));
        }
    }
}
