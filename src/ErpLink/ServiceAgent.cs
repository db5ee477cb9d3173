using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Xml;

namespace Selletec.ErpLink
{
    /// <summary>
    /// Talks to the web shop over HTTP.
    /// </summary>
    public class ServiceAgent
    {
        readonly HttpClient _client = new HttpClient();
        readonly string _serviceUrl;
        readonly ImportProgram _program;

        /// <summary>
        /// The agent of the running job.
        /// </summary>
        public static ServiceAgent Current { get; set; }

        public ServiceAgent(string serviceUrl, ImportProgram program)
        {
            _serviceUrl = serviceUrl;
            _program = program;
        }

        /// <summary>
        /// Gets the pending orders, each as a document of its own.
        /// </summary>
        public List<XmlDocument> GetOrders()
        {
            var orders = new XmlDocument();
            orders.LoadXml(Send(HttpMethod.Get, "orders", String.Empty, null));
            return orders.DocumentElement.SelectNodes("order").Cast<XmlNode>().Select(order =>
            {
                var document = new XmlDocument();
                document.AppendChild(document.ImportNode(order, true));
                return document;
            }).ToList();
        }

        /// <summary>
        /// Marks the order as imported into the ERP.
        /// </summary>
        public void SetOrderImported(string orderId, string erpOrderId)
        {
            Send(HttpMethod.Post, "orders/" + Uri.EscapeDataString(orderId), String.Empty, Encoding.UTF8.GetBytes(erpOrderId ?? String.Empty));
        }

        /// <summary>
        /// Gives the web shop the ERP customer number of its customer.
        /// </summary>
        public void SaveCustomerNumber(string contactId, string customerNumber)
        {
            Send(HttpMethod.Post, "customers/" + Uri.EscapeDataString(contactId), String.Empty, Encoding.UTF8.GetBytes(customerNumber));
        }

        /// <summary>
        /// Uploads a file to the web shop handler.
        /// </summary>
        public void Upload(string handlerName, string fileName, byte[] content)
        {
            Send(HttpMethod.Post, handlerName, "&file=" + Uri.EscapeDataString(fileName), content);
        }

        private string Send(HttpMethod method, string path, string query, byte[] body)
        {
            var request = new HttpRequestMessage(method, String.Format("{0}{1}?program={2}{3}", _serviceUrl, path, _program, query));
            if (body != null)
            {
                request.Content = new ByteArrayContent(body);
            }

            using (HttpResponseMessage response = _client.Send(request))
            {
                response.EnsureSuccessStatusCode();
                using (var reader = new StreamReader(response.Content.ReadAsStream()))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
