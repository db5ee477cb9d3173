/*
 * Runs an XSLT that calls the importer's extension functions in the urn:mamut namespace and
 * compares the text output on an empty database with the output after a contact, product and order
 * are imported. Transform builds and opens a new Importer each time, registers its extensions in
 * an XsltArgumentList and applies the stylesheet to an empty document.
 */
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using Selletec.ErpLink.Mamut.v12;
using Xunit;

namespace Selletec.ErpLink.Mamut.Tests
{
    [Collection("Mamut")]
    public class TransformationExtensionTests
    {
        /// <summary>
        /// The second argument '-' of each lookup is what appears in the output when nothing
        /// matches, as the first assert shows.
        /// </summary>
        const string XSLT = @"<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform' xmlns:mamut='urn:mamut'>
  <xsl:output method='text'/>
  <xsl:template match='/'>
    <xsl:value-of select=""concat(mamut:GetNextCustomerId(10000), ' ', mamut:GetNextCustomerAfter(5000), ' ', mamut:UsePurchaseApi(), ' ',
      mamut:CheckCreateProductGroup(1, 0, 'Tea'), ' ', mamut:CheckCreateStdReg(5, 'Pcs'), ' ',
      mamut:GetContactId(&quot;email = 'a@b'&quot;, '-'), ' ', mamut:GetProductId(&quot;prodno = 'P-1'&quot;, '-'), ' ',
      mamut:ExecuteScalar('SELECT name FROM g_contac', '-'), ' ', mamut:GetOrderId(&quot;reference = 'R-1'&quot;, '-'))""/>
  </xsl:template>
</xsl:stylesheet>";

        readonly StandIns _standIns;

        public TransformationExtensionTests(StandIns standIns)
        {
            _standIns = standIns;
            _standIns.Reset();
        }

        string Transform()
        {
            var importer = new Importer(_standIns.Connection);
            importer.Open();
            var arguments = new XsltArgumentList();
            importer.AddXsltExtensions(arguments);
            var transform = new XslCompiledTransform();
            transform.Load(XmlReader.Create(new StringReader(XSLT)));
            var output = new StringWriter();
            // The input is an empty document; only the '/' template runs, so the output depends
            // solely on the extension calls.
            transform.Transform(new XmlDocument().CreateNavigator(), arguments, output);
            return output.ToString();
        }

        [Fact]
        public void FunctionsAnswerFromMamutOrWithTheirDefaults()
        {
            // On the empty database, the next-customer functions return their arguments 10000 and
            // 5000, and every lookup yields '-'.
            Assert.Equal("10000 5000 true 1 1 - - - -", Transform());

            // The order's Contid of 1 relies on the contact being the first saved in this test's
            // fresh database.
            _standIns.Import("<import><contact><set name='Custid' type='int'>10000</set><set name='Name'>Kari</set><set name='Email'>a@b</set><invoke method='save'/></contact>" +
                "<product><set name='Prodno'>P-1</set><invoke method='save'/></product>" +
                "<order><set name='Contid' type='int'>1</set><set name='Reference'>R-1</set></order></import>");

            // With customer 10000 saved, both next-customer functions give 10001. The lookups now
            // return contact id 1, the product number P-1, the contact's name and order id 1.
            Assert.Equal("10001 10001 true 1 1 1 P-1 Kari 1", Transform());
        }
    }
}
