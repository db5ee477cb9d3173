/*
 * Provides lookup and id-generation helpers over an injected ComponentWrapper. They cover next
 * customer numbers, contact, product and order ids found by expression, and check-or-create calls
 * for product groups and standard registers. SQL-based lookups build a query string and pass it
 * through ExecuteScalar, which sends it to ApiHelper.ExecuteScalar and substitutes a default for a
 * null result. Product and order lookups create a fresh product or order wrapper from the same
 * component on each call and invoke its "lookup" member.
 */
using System;
using System.Linq;

using log4net;

namespace Selletec.ErpLink.Mamut.v12
{
    public class TransformationExtension
    {
        private readonly ComponentWrapper _gba;
        private static readonly ILog _log = LogManager.GetLogger(typeof(TransformationExtension));

        public TransformationExtension(ComponentWrapper gba)
        {
            // Rejecting null here lets every method use _gba without further checks.
            if (gba == null) 
                throw new ArgumentNullException("gba");

            _gba = gba;
        }

        public string GetNextCustomerId(int defaultCustomerId)
        {
            _log.Debug(string.Format("GetNextCustomerId( {0} )", defaultCustomerId));
            // With a highest CustID of 57 this yields "58". On an empty table MAX is NULL, so
            // ISNULL returns defaultCustomerId, e.g. "1000".
            string query = string.Format("SELECT ISNULL( MAX( CustID ) + 1, {0}) FROM g_contac", defaultCustomerId);
            return ExecuteScalar(query, null);
        }

        public string GetNextCustomerAfter(int minCustomerId)
        {
            _log.Debug(string.Format("GetNextCustomerAfter( {0} )", minCustomerId));
            // Only ids at or above the minimum count: with rows 5, 1200 and 1201 and a minimum of
            // 1000 this gives "1202". With no such rows it gives "1000", and the minimum is also
            // the fallback for a null scalar.
            string query = string.Format("SELECT ISNULL( MAX( CustID ) + 1, {0}) FROM g_contac WHERE ( CustID >= {0} )", minCustomerId);
            return ExecuteScalar(query, Convert.ToString(minCustomerId));
        }

        public bool UsePurchaseApi()
        {
            return true;
        }

        public int CheckCreateProductGroup(int level, int parent, string name)
        {
            try
            {
                // If the component throws or the result cannot be cast to int, the catch logs the
                // arguments without a result and rethrows the original exception.
                int result = (int)_gba.Component.CheckCreateProductGroup(level, parent, name);
                _log.DebugFormat("CheckCreateProductGroup( {0}, {1}, {2} ) = {3}", level, parent, name, result);
                return result;
            }
            catch (Exception)
            {
                _log.DebugFormat("CheckCreateProductGroup( {0}, {1}, {2} )", level, parent, name);
                throw;
            }
        }

        public int CheckCreateStdReg(int number, string name)
        {
            try
            {
                // Same pattern as CheckCreateProductGroup: cast to int, log, and rethrow on
                // failure.
                int result = (int)_gba.Component.CheckCreateStdReg(number, name);
                _log.DebugFormat("CheckCreateStdReg( {0}, {1} ) = {2}", number, name, result);
                return result;
            }
            catch (Exception)
            {
                _log.DebugFormat("CheckCreateStdReg( {0}, {1} )", number, name);
                throw;
            }
        }

        public string GetContactId(string expression, string defaultValue)
        {
            if (expression == null)
                throw new ArgumentNullException("expression");

            expression = expression.Trim();

            _log.Debug(string.Format("GetContactId('{0}','{1}')", expression, defaultValue));

            // The trimmed expression is inserted verbatim as the where condition, so callers must
            // pass a valid SQL predicate on g_contac.
            string query = string.Format("select g_contac.contid from g_contac where({0})", expression);
            return ExecuteScalar(query, defaultValue);
        }

        public string GetProductId(string expression, string defaultValue)
        {
            if (expression == null)
                throw new ArgumentNullException("expression");

            expression = expression.Trim();

            ComponentWrapper cwProduct = ComponentWrapper.CreateProduct(_gba);

            _log.Debug(string.Format("GetProductId('{0}','{1}')", expression, defaultValue));
            // A whitespace-only result is trimmed to empty and treated as not found.
            string result = cwProduct.Invoke("lookup", new object[] { expression }).ToString();
            result = result.Trim();

            _log.Debug("result:" + string.Format("'{0}'", result));
            if (string.IsNullOrEmpty(result))
                return defaultValue;
            
            return result;
        }

        public string ExecuteScalar(string query, string defaultValue)
        {
            if (String.IsNullOrEmpty(query))
                throw new ArgumentNullException("query");

            query = query.Trim();

            _log.Debug(String.Format("ExecuteScalar('{0}','{1}')", query, defaultValue));
            string result = ApiHelper.ExecuteScalar(_gba, query);
            _log.Debug(string.Format("result: '{0}'", result ?? "<null>"));
            
            // Only null is replaced by the default; an empty string is returned as is.
            return result?? defaultValue;
        }

        public string GetOrderId(string expression, string defaultValue)
        {
            if (expression == null)
                throw new ArgumentNullException("expression");

            expression = expression.Trim();

            ComponentWrapper cwOrder = ComponentWrapper.CreateOrder(_gba);

            _log.Debug(string.Format("GetOrderId('{0}','{1}')", expression, defaultValue));
            int result = (int)cwOrder.Invoke("lookup", new object[] { expression });

            _log.Debug("result:" + result);
            // Zero from the order lookup means not found; any other id is returned as its decimal
            // string.
            if (result == 0)
                return defaultValue;

            return Convert.ToString(result);
        }
    }
}
