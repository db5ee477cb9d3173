// Stand-in for Mamut's API: the main object, over one SQLite file named by MAMUT_STANDIN_DB.
using System;
using Microsoft.Data.Sqlite;

namespace Interop.GBA
{
    /// <summary>
    /// The main API object: connection, queries, statements and registers.
    /// </summary>
    public class gbaClass
    {
        const string SCHEMA = @"
CREATE TABLE IF NOT EXISTS g_contac (contid INTEGER PRIMARY KEY, custid INTEGER, name TEXT, email TEXT);
CREATE TABLE IF NOT EXISTS product (prodid INTEGER PRIMARY KEY, prodno TEXT, description TEXT, price REAL);
CREATE TABLE IF NOT EXISTS orderheader (orderid INTEGER PRIMARY KEY, contid INTEGER, reference TEXT);
CREATE TABLE IF NOT EXISTS orderline (lineid INTEGER PRIMARY KEY, orderid INTEGER, prodid INTEGER, quantity INTEGER, price REAL);
CREATE TABLE IF NOT EXISTS productgroup (groupid INTEGER PRIMARY KEY, level INTEGER, parent INTEGER, name TEXT);
CREATE TABLE IF NOT EXISTS stdreg (regid INTEGER PRIMARY KEY, number INTEGER, name TEXT);
CREATE TABLE IF NOT EXISTS purchase (purchaseid INTEGER PRIMARY KEY, vendorid INTEGER, reference TEXT);
CREATE TABLE IF NOT EXISTS purchaseline (lineid INTEGER PRIMARY KEY, purchaseid INTEGER, prodid INTEGER, quantity REAL);
CREATE TABLE IF NOT EXISTS productvendor (id INTEGER PRIMARY KEY, prodid INTEGER, vendorid INTEGER, vendorprodno TEXT, price REAL);";

        SqliteConnection _connection;

        /// <summary>
        /// Errors always throw here.
        /// </summary>
        public bool Raiseexceptiononerror { get; set; }

        /// <summary>
        /// The API version.
        /// </summary>
        public string APIVersion
        {
            get { return "12 (stand-in)"; }
        }

        /// <summary>
        /// The Mamut version.
        /// </summary>
        public string Mamutversion
        {
            get { return "12 (stand-in)"; }
        }

        /// <summary>
        /// Opens the database; the connection info names no other.
        /// </summary>
        public int OpenConnection(ConnectinfoClass connectInfo)
        {
            _connection = new SqliteConnection("Data Source=" + (Environment.GetEnvironmentVariable("MAMUT_STANDIN_DB") ?? "mamut.db"));
            _connection.Open();
            Command(SCHEMA).ExecuteNonQuery();
            return 1;
        }

        /// <summary>
        /// Opens the database of a client installation.
        /// </summary>
        public int setclientpath(string clientPath)
        {
            return OpenConnection(null);
        }

        /// <summary>
        /// Runs a query; the recordset holds its rows.
        /// </summary>
        public Recordset ExecuteQueryADORS(string query, string filter, string format, int options)
        {
            using (SqliteDataReader reader = Command(query).ExecuteReader())
            {
                return new Recordset(reader);
            }
        }

        /// <summary>
        /// Runs a statement: sets a procedure file or gets a purchase or product object.
        /// </summary>
        public object executestatement(string statement)
        {
            if (statement.StartsWith("sys_SetProc("))
            {
                return 1;
            }
            if (statement.StartsWith("pur_GetObject("))
            {
                return new Purchase(this);
            }
            if (statement.StartsWith("log_GetObject("))
            {
                return new PurchaseProduct(this);
            }
            throw new NotSupportedException(String.Format("Statement not supported: {0}", statement));
        }

        /// <summary>
        /// Runs an SQL command.
        /// </summary>
        public int ExecuteCommand(string sql)
        {
            return Command(sql).ExecuteNonQuery();
        }

        /// <summary>
        /// Gets the id of a product group, made when missing.
        /// </summary>
        public int CheckCreateProductGroup(int level, int parent, string name)
        {
            return FindOrInsert("SELECT groupid FROM productgroup WHERE level = $0 AND parent = $1 AND name = $2",
                "INSERT INTO productgroup (level, parent, name) VALUES ($0, $1, $2)", level, parent, name);
        }

        /// <summary>
        /// Gets the id of a standard register entry, made when missing.
        /// </summary>
        public int CheckCreateStdReg(int number, string name)
        {
            return FindOrInsert("SELECT regid FROM stdreg WHERE number = $0 AND name = $1",
                "INSERT INTO stdreg (number, name) VALUES ($0, $1)", number, name);
        }

        internal static string StatusText(int status)
        {
            return String.Format("Status {0}: the record was not found.", status);
        }

        internal SqliteCommand Command(string sql, params object[] values)
        {
            SqliteCommand command = _connection.CreateCommand();
            command.CommandText = sql.Replace("ISNULL(", "IFNULL(", StringComparison.OrdinalIgnoreCase);
            for (int i = 0; i < values.Length; i++)
            {
                command.Parameters.AddWithValue("$" + i, values[i] ?? DBNull.Value);
            }
            return command;
        }

        internal object Scalar(string sql, params object[] values)
        {
            return Command(sql, values).ExecuteScalar();
        }

        internal int Insert(string sql, params object[] values)
        {
            Command(sql, values).ExecuteNonQuery();
            return Convert.ToInt32(Scalar("SELECT last_insert_rowid()"));
        }

        int FindOrInsert(string find, string insert, params object[] values)
        {
            object id = Scalar(find, values);
            return id != null ? Convert.ToInt32(id) : Insert(insert, values);
        }
    }
}
