// Stand-in for Mamut's API: the vendors of a product, rows of productvendor.
using System;
using System.Collections.Generic;
using Microsoft.Data.Sqlite;

namespace Interop.GBA
{
    /// <summary>
    /// The vendors of a product; properties are those of the current row.
    /// </summary>
    public class ProductVendors
    {
        readonly gbaClass _gba;
        readonly int _prodId;
        readonly List<int> _ids = new List<int>();
        int _position;

        internal ProductVendors(gbaClass gba, int prodId)
        {
            _gba = gba;
            _prodId = prodId;
            using (SqliteDataReader reader = gba.Command("SELECT id FROM productvendor WHERE prodid = $0 ORDER BY id", prodId).ExecuteReader())
            {
                while (reader.Read())
                {
                    _ids.Add(reader.GetInt32(0));
                }
            }
        }

        /// <summary>
        /// The number of vendors.
        /// </summary>
        public int RecordCount
        {
            get { return _ids.Count; }
        }

        /// <summary>
        /// The vendor of the current row.
        /// </summary>
        public int VendorID
        {
            get { return Convert.ToInt32(Get("vendorid")); }
        }

        /// <summary>
        /// The vendor's product number.
        /// </summary>
        public string Vendorprodno
        {
            get { return Get("vendorprodno") as string; }
            set { Set("vendorprodno", value); }
        }

        /// <summary>
        /// The vendor's price.
        /// </summary>
        public double Price
        {
            get { return Convert.ToDouble(Get("price")); }
            set { Set("price", value); }
        }

        /// <summary>
        /// Goes to the first row.
        /// </summary>
        public int MoveFirst()
        {
            _position = 0;
            return 1;
        }

        /// <summary>
        /// Goes to the next row, also past the last.
        /// </summary>
        public int MoveNext()
        {
            _position++;
            return 1;
        }

        /// <summary>
        /// Adds the vendor and goes to its row.
        /// </summary>
        public int Insert(int vendorId)
        {
            _ids.Add(_gba.Insert("INSERT INTO productvendor (prodid, vendorid) VALUES ($0, $1)", _prodId, vendorId));
            _position = _ids.Count - 1;
            return 1;
        }

        object Get(string column)
        {
            return _gba.Scalar("SELECT " + column + " FROM productvendor WHERE id = $0", _ids[_position]);
        }

        void Set(string column, object value)
        {
            _gba.Command("UPDATE productvendor SET " + column + " = $1 WHERE id = $0", _ids[_position], value).ExecuteNonQuery();
        }
    }
}
