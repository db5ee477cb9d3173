/*
 * Imports an XML document into Mamut through component wrappers. Each child element of the root is
 * sent to purchase handling, to product-vendor handling or to a generic script of invoke, set, get
 * and execute steps on a component. Values read from components are stored under keys in a
 * per-import dictionary, and later steps read them back through valueOf references, so element
 * order in the document matters. The connection component that Open creates is shared by every
 * step and by the XSLT extension. After all elements run, a stored customer number is passed to
 * the service agent, and the order, if one was built, is saved and its id returned.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Xsl;
using log4net;
using Selletec.ErpLink.Xml;

namespace Selletec.ErpLink.Mamut.v12
{
    public class Importer : IImporter, IExtensionProvider, ISession
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof (Importer));
        /// <summary>
        /// An env key made of this prefix plus a contact id marks the customer number to report
        /// after import; for example, a result stored as "SaveCustomerNo:1001" makes 1001 the
        /// contact id and its value the number.
        /// </summary>
        private const string CUSTOMER_NUMBER_KEY_PREFIX = "SaveCustomerNo:";
        private readonly ConnectionSettings _connection;
        /// <summary>
        /// Set by Open and cleared by Close; every component factory and the execute step work
        /// through it.
        /// </summary>
        private ComponentWrapper _gba;
        /// <summary>
        /// The one order header of the current import: it is reset by Import and created by the
        /// first order element. Whether it exists decides if a failing element aborts the import or
        /// is only logged.
        /// </summary>
        private ComponentWrapper _order;
        /// <summary>
        /// Holds the values of one import. Keys are trimmed and compared case-sensitively, and
        /// storing the same key twice throws.
        /// </summary>
        private Dictionary<string, object> _env;
        /// <summary>
        /// Name of the top-level element being processed, read by the error handler to decide
        /// whether to rethrow.
        /// </summary>
        private string _currentElement;

        public Importer(ConnectionSettings connection)
        {
            if (connection == null)
                throw new ArgumentNullException("connection");
            _connection = connection;
            // The library is loaded from GbaPath once per importer, before Open creates any
            // component.
            ComponentWrapper.InitializeLibrary(_connection.GbaPath);
        }

        private void ConnectSql()
        {
            var connect = ComponentWrapper.CreateConnectInfo();
            if (!_connection.SystemDatabaseID.HasValue || !_connection.CompanyDatabaseID.HasValue)
            {
                throw new InvalidOperationException("SystemDatabaseID or CompanyDatabaseID not configured.");
            }
            // The server, instance and both database ids go into the connect-info object, and its
            // underlying component is then handed to OpenConnection.
            connect.Invoke("SetConnectBasicInfo", _connection.Server, _connection.Instance, _connection.SystemDatabaseID.Value,
                                           _connection.CompanyDatabaseID.Value);
            _gba.Invoke("OpenConnection", connect.Component);
        }

        public void AddXsltExtensions(XsltArgumentList argumentList)
        {
            if (argumentList == null)
                throw new ArgumentNullException("argumentList");
            if (_gba == null)
            {
                throw new ApplicationException("Connection is closed. Use 'Open' method for connect to Mamut.");
            }
            // Stylesheets reach the current connection through the urn:mamut namespace, so this
            // must run after Open.
            argumentList.AddExtensionObject("urn:mamut", new TransformationExtension(_gba));
        }

        public void Open()
        {
            _gba = ComponentWrapper.CreateGba();
            _connection.Validate();
            _gba.SetProperty("Raiseexceptiononerror", true);

            // A non-empty Server selects a SQL connection, which needs both database ids;
            // otherwise the client path is used.
            if (!string.IsNullOrEmpty(_connection.Server))
            {
                ConnectSql();
            }
            else
            {
                _gba.Invoke("setclientpath", _connection.ClientPath);
            }
            _log.Debug(string.Format("ApiVersion: \"{0}\" MamutVersion: \"{1}\"", 
                                     _gba.GetProperty("APIVersion", false), 
                                     _gba.GetProperty("Mamutversion", false)));
        }

        public void Close()
        {
            // Only drops the reference; AddXsltExtensions then refuses to run until Open is called
            // again.
            _gba = null;
        }

        public string Import(XmlDocument orderXml)
        {
            if (orderXml == null)
                throw new ArgumentNullException("orderXml");
            if (orderXml.DocumentElement == null)
                throw new ArgumentException("Root element is missing", "orderXml");
            // Both are reset so that no order header or stored values carry over from a previous
            // document; valueOf keys resolve only within one document.
            _order = null;
            _env = new Dictionary<string, object>(StringComparer.InvariantCulture);
            Process(orderXml.DocumentElement.ChildNodes.OfType<XmlElement>());
            // Runs before the order is saved, so the customer number is already reported even if
            // CommitOrder then throws.
            SaveCustomerNumber();
            // Returns null when the document had no order element.
            return CommitOrder();
        }

        private void Process(IEnumerable<XmlElement> elements)
        {
            foreach (var element in elements)
            {
                try
                {
                    Process(element);
                }
                catch (Exception ex)
                {
                    // A failure inside an orderLine always aborts the import.
                    if (!string.IsNullOrEmpty(_currentElement) &&
                        _currentElement.Equals("orderLine", StringComparison.OrdinalIgnoreCase))
                        throw;

                    // Before an order header exists, any failure aborts the import; after that,
                    // failures in other elements are logged and the loop moves on to the next
                    // element.
                    if (_order == null)
                        throw;
                    _log.Error(ex);
                }
            }
        }

        private void Process(XmlElement element)
        {
            _log.InfoFormat("Importing '{0}'", element.Name);
            _currentElement = element.Name;
            // The names Purchase and ProductVendor must match exactly; every other name goes to
            // the generic path, which throws on names it does not know.
            if (element.Name == "Purchase")
            {
                ProcessPurchase(element);
            }
            else if (element.Name == "ProductVendor")
            {
                ProcessProductVendor(element);
            }
            else
            {
                ProcessComponent(element);
            }
            _log.InfoFormat("Import of \"{0}\" finished.", element.Name);
        }

        private void ProcessComponent(XmlElement element)
        {
            var wrapper = GetComponentWrapper(element);
            // Steps run in document order, and child elements with other names are skipped without
            // error.
            foreach (var childElement in element.ChildNodes.OfType<XmlElement>())
            {
                switch (childElement.Name)
                {
                    case "invoke":
                        Invoke(wrapper, childElement);
                        break;
                    case "set":
                        SetProperty(wrapper, childElement);
                        break;
                    case "get":
                        GetProperty(wrapper, childElement);
                        break;
                    case "execute":
                        // Runs the query attribute directly on the connection, not on the
                        // element's component.
                        _gba.ExecuteCommand(childElement.GetAttribute("query"));
                        break;
                }
            }
        }

        /// <summary>
        /// The header is inserted for the vendor and its lines are added before the header's set
        /// values are applied and Update runs. The get steps come last, so they read the
        /// component's state after Update.
        /// </summary>
        private void ProcessPurchase(XmlElement element)
        {
            // A missing vendorID attribute reads as an empty string, which makes Convert.ToInt32
            // throw a FormatException.
            var vendorId = Convert.ToInt32(element.GetAttribute("vendorID"));
            var purchaseWrapper = ComponentWrapper.CreatePurchase(_gba);
            purchaseWrapper.InvokePurchase("Insert", vendorId);

            GetChildElements(element, "Line")
                .ForEach(lineElement => ProcessPurchaseLine(purchaseWrapper, lineElement, vendorId));

            SetProperties(element, purchaseWrapper);
            purchaseWrapper.InvokePurchase("Update");

            GetProperties(element, purchaseWrapper);
        }

        private void ProcessPurchaseLine(ComponentWrapper purchaseWrapper, XmlElement element, int vendorId)
        {
            _log.InfoFormat("Importing '{0}'", element.Name);
            var productElement = element["Product"];
            if (productElement == null)
            {
                throw new InvalidOperationException("Product element missing.");
            }
            // The product id is resolved, and the vendor is linked to the product, before the line
            // is inserted; that id then becomes the line's Fk_Prod.
            var productId = ProcessProductVendors(productElement, vendorId);
            var lineWrapper = new ComponentWrapper(purchaseWrapper.GetProperty("Lines", false));
            lineWrapper.InvokePurchase("Insert");
            lineWrapper.SetProperty("Fk_Prod", productId);
            SetProperties(element, lineWrapper);
            _log.InfoFormat("Import of \"{0}\" finished.", element.Name);
        }

        private void ProcessProductVendor(XmlElement element)
        {
            var vendorId = Convert.ToInt32(element.GetAttribute("vendorID"));
            ProcessProductVendors(element, vendorId);
        }

        private int ProcessProductVendors(XmlElement element, int vendorId)
        {
            // The ID attribute names an env key, not a literal value; the stored value must be a
            // boxed int, or the cast throws.
            var prodId = (int)GetEnvValue(XmlHelper.GetAttribute(element, "ID", true));
            var productWrapper = ComponentWrapper.CreatePurchaseProduct(_gba);
            productWrapper.InvokePurchase("LoadData", prodId);
            var vendorsWrapper = new ComponentWrapper(productWrapper.GetProperty("Vendors", false));
            FindOrCreateProductVendor(vendorsWrapper, vendorId);
            SetProperties(element, vendorsWrapper);
            productWrapper.InvokePurchase("Update");
            return prodId;
        }

        /// <summary>
        /// Walks the RecordCount records from the first one. On a match it returns with the cursor
        /// left on that record, so the later set steps change it. For example, with 3 records and
        /// the vendor in the second, the loop calls MoveFirst, checks, calls MoveNext, checks and
        /// returns.
        /// </summary>
        private static void FindOrCreateProductVendor(ComponentWrapper vendors, int vendorId)
        {
            var count = (int)vendors.GetProperty("RecordCount");
            if (count > 0)
            {
                vendors.InvokePurchase("MoveFirst");
                for (var i = 0; i < count; i++)
                {
                    if ((int)vendors.GetProperty("VendorID") == vendorId)
                    {
                        return;
                    }
                    vendors.InvokePurchase("MoveNext");
                }
            }
            // Reached when there are no records or none matches the vendor id.
            vendors.InvokePurchase("Insert", vendorId);
        }

        private void SetProperties(XmlElement element, ComponentWrapper wrapper)
        {
            GetChildElements(element, "set")
                .ForEach(setElement =>
                             {
                                 SetProperty(wrapper, setElement);
                             });
        }

        private void GetProperties(XmlElement element, ComponentWrapper wrapper)
        {
            GetChildElements(element, "get")
                .ForEach(getElement => { GetProperty(wrapper, getElement); });
        }

        private static List<XmlElement> GetChildElements(XmlElement element, string name)
        {
            // The name is used as a relative XPath, so only direct children with that name are
            // selected; a null result becomes an empty list.
            var nodes = element.SelectNodes(name);
            if (nodes == null)
            {
                return new List<XmlElement>();
            }
            return nodes.OfType<XmlElement>().ToList();
        }

        private string CommitOrder()
        {
            if (_order == null)
            {
                return null;
            }
            // A save result of 0 is treated as failure; otherwise the header's Orderid is returned
            // as a string.
            var saveResult = _order.Invoke("save", false);
            if ((int)saveResult == 0)
            {
                throw new InvalidOperationException("Order save error");
            }
            return _order.GetProperty("Orderid").ToString();
        }

        private void SaveCustomerNumber()
        {
            // Nothing is reported unless both the contact id and the stored customer number are
            // non-empty.
            var contactId = GetContactId();
            if (string.IsNullOrEmpty(contactId))
            {
                return;
            }

            var customerNumber = GetCustomerNumber(contactId);
            if (string.IsNullOrEmpty(customerNumber))
            {
                return;
            }
            ServiceAgent.Current.SaveCustomerNumber(contactId, customerNumber);
        }

        private ComponentWrapper GetComponentWrapper(XmlElement element)
        {
            var name = element.Name;
            switch (name)
            {
                case "contact":
                    // Contacts and products get a new component for each element, while order
                    // elements all share one header.
                    return ComponentWrapper.CreateContact(_gba);
                case "product":
                    return ComponentWrapper.CreateProduct(_gba);
                case "order":
                    return CreateOrder();
                case "orderLine":
                    return CreateOrderLine(element);
                default:
                    throw new ApplicationException(string.Format("Unknown element: '{0}'", name));
            }
        }

        private ComponentWrapper CreateOrderLine(XmlElement element)
        {
            if (_order == null)
            {
                throw new InvalidOperationException("Order header is not created");
            }

            // The useNewLine attribute defaults to false and selects which of the two ways below
            // creates the line.
            var newLine = XmlHelper.GetBoolAttribute(element, "useNewLine", false);

            // The number attribute is an env key whose stored value must be the product number
            // string.
            var productNumberKey = XmlHelper.GetAttribute(element, "number", true);
            var productNumber = (string) GetEnvValue(productNumberKey);

            if (newLine)
            {
                var line = _order.Invoke("NewLineCheckCreateProduct", productNumber);
                return new ComponentWrapper(line);
            }

            // The line is created for the order and then added to it explicitly with addline.
            var wrapper = ComponentWrapper.CreateOrderLine(productNumber, _order);
            _order.Invoke("addline", wrapper.Component);
            return wrapper;
        }

        private ComponentWrapper CreateOrder()
        {
            // Later order elements reuse the same header. The header is stored under orderObject
            // only once, which also avoids the duplicate-key error that storing a key twice would
            // raise.
            if (_order == null)
            {
                _order = ComponentWrapper.CreateOrder(_gba);
                StoreValue("orderObject", _order);
            }
            return _order;
        }

        private void GetProperty(ComponentWrapper wrapper, XmlElement childElement)
        {
            var name = XmlHelper.GetAttribute(childElement, "name", true);
            var value = wrapper.GetProperty(name);
            // Both name and result are required, and the read value is stored under the result
            // key.
            StoreValue(XmlHelper.GetAttribute(childElement, "result", true), value);
        }

        private void SetProperty(ComponentWrapper wrapper, XmlElement childElement)
        {
            var name = XmlHelper.GetAttribute(childElement, "name", true);
            wrapper.SetProperty(name, GetValue(childElement));
        }

        /// <summary>
        /// Arguments come from the arg children in document order. The result is turned into an
        /// invariant-culture string and compared with expected, ignoring case; for example,
        /// expected "true" matches a boolean result, which becomes "True". On a mismatch it throws
        /// before anything is stored, and the result is stored only when a result key is given.
        /// </summary>
        private void Invoke(ComponentWrapper wrapper, XmlElement childElement)
        {
            var resultKey = XmlHelper.GetAttribute(childElement, "result", false);

            var method = XmlHelper.GetAttribute(childElement, "method", true);
            var expected = XmlHelper.GetAttribute(childElement, "expected", false);
            var arguments = GetArgumentValues(childElement);

            var result = wrapper.Invoke(method, arguments);
            var resultString = Convert.ToString(result, CultureInfo.InvariantCulture);

            if (expected != null && !string.Equals(expected, resultString, StringComparison.OrdinalIgnoreCase))
            {
                throw new ApplicationException(String.Format(
                    "Error in invoking of method '{0}.{1}', expected result '{2}' but was '{3}'",
                    wrapper.Component.GetType().Name,
                    method,
                    expected,
                    resultString));
            }

            if (resultKey != null)
            {
                StoreValue(resultKey, result);
            }
        }

        private object[] GetArgumentValues(XmlElement invokeElement)
        {
            return (from argElement in GetChildElements(invokeElement, "arg") select GetValue(argElement)).ToArray();
        }

        private object GetValue(XmlElement element)
        {
            // A valueOf reference takes priority, and a missing key throws rather than falling
            // back. Only a stored null falls back to the element's trimmed text.
            return GetEnvValue(element) ?? GetElementValue(element);
        }

        private static object GetElementValue(XmlElement element)
        {
            return ComponentWrapper.ConvertToType(element.InnerText.Trim(), GetElementType(element));
        }

        /// <summary>
        /// Without a type attribute the value stays a string. The names date and int are shortcuts;
        /// any other name is parsed as a TypeCode name ignoring case (for example, "decimal" gives
        /// Decimal), and an unknown name makes Enum.Parse throw.
        /// </summary>
        private static TypeCode GetElementType(XmlElement childElement)
        {
            var typeName = XmlHelper.GetAttribute(childElement, "type", false);
            if (typeName == null)
            {
                return TypeCode.String;
            }

            switch (typeName.ToLower())
            {
                case "date":
                    return TypeCode.DateTime;
                case "int":
                    return TypeCode.Int32;
            }

            return (TypeCode)Enum.Parse(typeof(TypeCode), typeName, true);
        }

        /// <summary>
        /// The key and any string value are trimmed. Dictionary.Add throws on a duplicate key, so
        /// each key can be written only once per import.
        /// </summary>
        private void StoreValue(string key, object value)
        {
            if (key == null)
                throw new ArgumentNullException("key");

            key = key.Trim();
            var stringValue = value as string;
            value = stringValue?.Trim() ?? value;
            _log.Debug(string.Format(CultureInfo.InvariantCulture, "Store [{0}]='{1}'", key, value));
            _env.Add(key, value);
        }

        private object GetEnvValue(XmlNode element)
        {
            // A reference counts only when the element's first child node is named valueOf; any
            // other content is treated as a literal value.
            if (element.ChildNodes.Count == 0)
                return null;
            var child = element.ChildNodes[0];
            if (!string.Equals(child.Name, "valueOf", StringComparison.OrdinalIgnoreCase))
                return null;
            var key = child.InnerText.Trim();
            return GetEnvValue(key);
        }

        private object GetEnvValue(string key)
        {
            // An empty key and a key that was never stored both throw, so a misspelt reference
            // stops that element.
            if (string.IsNullOrEmpty(key))
                throw new ArgumentNullException("key");

            key = key.Trim();

            object value;
            if (_env.TryGetValue(key, out value))
            {
                return value;
            }
            throw new ApplicationException(string.Format("Could not find key '{0}'", key));
        }

        private string GetCustomerNumber(string contactId)
        {
            return GetEnvValue(CUSTOMER_NUMBER_KEY_PREFIX + contactId).ToString();
        }

        private string GetContactId()
        {
            // Takes the first key with the prefix, in dictionary enumeration order, and returns
            // the rest of the key; for example, "SaveCustomerNo:1001" gives "1001".
            return _env.Keys.Where(key => key.StartsWith(CUSTOMER_NUMBER_KEY_PREFIX))
                .Select(key => key.Substring(CUSTOMER_NUMBER_KEY_PREFIX.Length)).FirstOrDefault();
        }
    }
}
