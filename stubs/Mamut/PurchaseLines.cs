// Stand-in for Mamut's API: the lines of a purchase, rows of purchaseline.
namespace Interop.GBA
{
    /// <summary>
    /// The lines of a purchase; properties are those of the line inserted last.
    /// </summary>
    public class PurchaseLines
    {
        readonly gbaClass _gba;
        readonly int _purchaseId;
        int _lineId;
        int _fkProd;
        double _quantity;

        internal PurchaseLines(gbaClass gba, int purchaseId)
        {
            _gba = gba;
            _purchaseId = purchaseId;
        }

        /// <summary>
        /// The product id.
        /// </summary>
        public int Fk_Prod
        {
            get { return _fkProd; }
            set { _fkProd = value; Save(); }
        }

        /// <summary>
        /// The quantity.
        /// </summary>
        public double Quantity
        {
            get { return _quantity; }
            set { _quantity = value; Save(); }
        }

        /// <summary>
        /// Adds a line.
        /// </summary>
        public int Insert()
        {
            _lineId = _gba.Insert("INSERT INTO purchaseline (purchaseid) VALUES ($0)", _purchaseId);
            _fkProd = 0;
            _quantity = 0;
            return 1;
        }

        void Save()
        {
            _gba.Command("UPDATE purchaseline SET prodid = $1, quantity = $2 WHERE lineid = $0", _lineId, _fkProd, _quantity).ExecuteNonQuery();
        }
    }
}
