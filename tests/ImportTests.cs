using System;
using System.IO;
using Selletec.ErpLink.Mamut.v12;
using Xunit;

namespace Selletec.ErpLink.Mamut.Tests
{
    [Collection("Mamut")]
    public class ImportTests
    {
        readonly StandIns _standIns;

        public ImportTests(StandIns standIns)
        {
            _standIns = standIns;
            _standIns.Reset();
        }

        void AddOrder(string id, string customerId, string email, string lines)
        {
            File.WriteAllText(Path.Combine(_standIns.ShopFolder, "orders", id + ".xml"), String.Format(
                "<order id='{0}'><customer id='{1}' name='Kari' email='{2}'/>{3}</order>", id, customerId, email, lines));
        }

        void Import()
        {
            new Program().Start(ImportProgram.AlvaDor, new[] { "import", _standIns.SettingsFile });
        }

        string ShopFile(string name)
        {
            return File.ReadAllText(Path.Combine(_standIns.ShopFolder, name));
        }

        [Fact]
        public void ImportBringsPendingOrdersIntoMamutOnce()
        {
            AddOrder("1001", "501", "kari@example.com", "<line sku='TEA' quantity='2' price='49.5'/><line sku='CUP' quantity='1' price='120'/>");
            AddOrder("1002", "501", "kari@example.com", "<line sku='TEA' quantity='3' price='49.5'/>");

            Import();

            Assert.Equal(0, Environment.ExitCode);
            // Each line is the shop order id and the Mamut order id; both orders share one
            // customer, so its number 10000 is posted once and order 1002 keeps contact 1.
            Assert.Equal("1001 1\n1002 2\n", ShopFile("imported.txt"));
            Assert.Equal("501 10000\n", ShopFile("customers.txt"));
            Assert.Equal(1L, _standIns.Sql("SELECT COUNT(*) FROM orderheader WHERE reference = '1002' AND contid = 1"));
            // The orderline price column is REAL, so 120 reads back as 120.0.
            Assert.Equal("TEA 2 49.5, CUP 1 120.0, TEA 3 49.5", _standIns.Sql(
                "SELECT group_concat(prodno || ' ' || quantity || ' ' || orderline.price, ', ') FROM orderline JOIN product USING (prodid)"));

            File.Move(Path.Combine(_standIns.ShopFolder, "imported", "1001.xml"), Path.Combine(_standIns.ShopFolder, "orders", "1001.xml"));
            Import();

            // The re-sent order is marked imported again with an empty body, and no new order
            // header is made.
            Assert.Equal("1001 1\n1002 2\n1001 \n", ShopFile("imported.txt"));
            Assert.Equal(2L, _standIns.Sql("SELECT COUNT(*) FROM orderheader"));
        }

        [Fact]
        public void FailedOrderStaysPendingAndTheNextGoesOn()
        {
            AddOrder("2001", "601", "ola@example.com", "<line sku='TEA' quantity='many' price='1'/>");
            AddOrder("2002", "602", "eva@example.com", "<line sku='TEA' quantity='1' price='1'/>");

            Import();

            // Quantity 'many' fails order 2001, giving exit code 1; order 2002 still goes through
            // as Mamut order 1.
            Assert.Equal(1, Environment.ExitCode);
            Assert.True(File.Exists(Path.Combine(_standIns.ShopFolder, "orders", "2001.xml")));
            Assert.Equal("2002 1\n", ShopFile("imported.txt"));
        }
    }
}
