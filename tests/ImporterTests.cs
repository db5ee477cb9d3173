/*
 * Runs XML import scripts through Importer on a fresh database for each test, then checks the
 * returned order id, the rows left in SQLite and which exceptions escape. Each child element of
 * import targets one component such as contact, product, order, orderLine, ProductVendor or
 * Purchase. Inside it, set writes fields, invoke calls methods and get stores a value under a
 * result key. A later valueOf or an ID/number attribute reads that key back, so the order of
 * elements in a script matters.
 */
using System;
using System.Reflection;
using Xunit;

namespace Selletec.ErpLink.Mamut.Tests
{
    [Collection("Mamut")]
    public class ImporterTests
    {
        /// <summary>
        /// CONTACT saves customer 20000 and stores its Contid under the key 'contact'. ORDER reads
        /// that key through valueOf, so it only works because it starts with CONTACT.
        /// </summary>
        const string CONTACT = "<contact><set name='Custid' type='int'>20000</set><invoke method='save' expected='1'/><get name='Contid' result='contact'/></contact>";
        const string ORDER = CONTACT + "<order><set name='Contid'><valueOf>contact</valueOf></set></order>";

        readonly StandIns _standIns;

        public ImporterTests(StandIns standIns)
        {
            _standIns = standIns;
            // Gives each test a new database file, so the asserted ids such as "1" and a prodid of
            // 1 assume nothing was saved before.
            _standIns.Reset();
        }

        [Fact]
        public void ScriptDrivesComponentsPurchasesAndProductVendors()
        {
            // Traced: product P-1 is saved and its id and number are stored as productId and
            // productNo. The order line finds it through productNo. The SQL update sets its
            // description, and lookup on that description stores a value as found, which the
            // asserts show becomes vendor number P-1. The purchase line then uses productId with
            // price 9 and quantity 5.
            string orderId = _standIns.Import("<import>" + CONTACT +
                "<product><set name='Prodno'>P-1</set><set name='Price' type='double'>12.5</set><invoke method='save' expected='1'/>" +
                "<get name='Prodid' result='productId'/><get name='Prodno' result='productNo'/></product>" +
                "<order><set name='Contid'><valueOf>contact</valueOf></set><set name='Reference'>R-1</set></order>" +
                "<orderLine number='productNo'><set name='Quantity' type='int'>4</set><set name='Price' type='double'>11.25</set></orderLine>" +
                "<product><execute query=\"UPDATE product SET description = 'tea' WHERE prodno = 'P-1'\"/>" +
                "<invoke method='lookup' result='found'><arg>description = 'tea'</arg></invoke></product>" +
                "<ProductVendor vendorID='7' ID='productId'><set name='Vendorprodno'><valueOf>found</valueOf></set></ProductVendor>" +
                "<Purchase vendorID='7'><Line><Product ID='productId'><set name='Price' type='double'>9</set></Product>" +
                "<set name='Quantity' type='double'>5</set></Line><set name='Reference'>PO-1</set><get name='Purchaseid' result='purchase'/></Purchase>" +
                "</import>");

            Assert.Equal("1", orderId);
            // The line's own price 11.25 is what lands in orderline, not the product's 12.5.
            Assert.Equal("R-1 4 11.25", _standIns.Sql("SELECT reference || ' ' || quantity || ' ' || price FROM orderheader JOIN orderline USING (orderid)"));
            // The vendor price 9.0 comes from the Price set on the purchase line's Product, not
            // from ProductVendor itself.
            Assert.Equal("7 P-1 9.0", _standIns.Sql("SELECT group_concat(vendorid || ' ' || vendorprodno || ' ' || price) FROM productvendor"));
            Assert.Equal("PO-1 1 5.0", _standIns.Sql("SELECT reference || ' ' || prodid || ' ' || quantity FROM purchase JOIN purchaseline USING (purchaseid)"));
        }

        [Fact]
        public void ErrorAfterTheOrderExistsIsLoggedAndTheImportGoesOn()
        {
            // The bad field name fails only after ORDER has created the order, and Import still
            // returns its id.
            Assert.Equal("1", _standIns.Import("<import>" + ORDER + "<product><set name='NoSuch'>x</set></product></import>"));
        }

        [Fact]
        public void ErrorBeforeTheOrderOrInALineStopsTheImport()
        {
            // Converting "soon" as a date fails before any order exists, and the FormatException
            // reaches the caller unwrapped.
            Assert.Throws<FormatException>(() => _standIns.Import("<import><contact><set name='Name' type='date'>soon</set></contact><order/></import>"));

            // The failure inside the order line arrives wrapped in a TargetInvocationException, so
            // its message is read from InnerException.
            var lineError = Assert.Throws<TargetInvocationException>(() => _standIns.Import("<import>" + ORDER +
                "<product><set name='Prodno'>NONE</set><get name='Prodno' result='p'/></product><orderLine number='p'/></import>"));
            Assert.Equal("Product \"NONE\" not found.", lineError.InnerException.Message);
        }

        [Fact]
        public void ScriptChecksThrow()
        {
            // save returns 1 here, so expecting 2 fails the check.
            Assert.Equal("Error in invoking of method 'ContactClass.save', expected result '2' but was '1'",
                Assert.Throws<ApplicationException>(() => _standIns.Import("<import><contact><invoke method='save' expected='2'/></contact></import>")).Message);
            Assert.Equal("Could not find key 'none'",
                Assert.Throws<ApplicationException>(() => _standIns.Import("<import><contact><set name='Name'><valueOf>none</valueOf></set></contact></import>")).Message);
            // The key 'contact' holds a contact id, which is passed as the product ID of a
            // ProductVendor.
            Assert.Equal("Status 0: the record was not found.",
                Assert.Throws<InvalidOperationException>(() => _standIns.Import("<import>" + CONTACT + "<ProductVendor vendorID='7' ID='contact'/></import>")).Message);
            // No contact 99 exists in the empty database, so saving the order fails.
            Assert.Equal("Order save error",
                Assert.Throws<InvalidOperationException>(() => _standIns.Import("<import><order><set name='Contid' type='int'>99</set></order></import>")).Message);
        }
    }
}
