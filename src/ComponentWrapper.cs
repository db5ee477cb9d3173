using System;
using System.Globalization;
using System.Reflection;
using System.Text;
using log4net;

namespace Selletec.ErpLink.Mamut
{
    /// <summary>
    /// Инкапсулирует доступ к интерфейсу Интеропа
    /// </summary>
    public class ComponentWrapper
    {
        private const string ASSEMBLY_NAMESPACE = "Interop.GBA";

        /// <summary>
        /// Загруженная библиотека interop, в которой создаются компоненты
        /// </summary>
        private static Library _library;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="component">Основной объект</param>
        public ComponentWrapper(object component)
        {
            // The wrapper never holds a null component, so its members do not need to check for
            // one.
            if (component == null)
            {
                throw new ArgumentNullException("component");
            }
            Component = component;
        }

        /// <summary>
        /// Обернутый компонент
        /// </summary>
        public dynamic Component { get; private set; }

        /// <summary>
        /// Logger
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(typeof(ComponentWrapper));

        /// <summary>
        /// Инициализировать библиотеку
        /// </summary>
        /// <param name="gbaPath">Путь к библиотеке</param>
        public static void InitializeLibrary(string gbaPath)
        {
            // This replaces the static library for the whole process; components created earlier
            // keep whatever object they already hold.
            _library = Library.Load("Interop.gbaapi.dll", ASSEMBLY_NAMESPACE, gbaPath, false);
        }

        /// <summary>
        /// Создать основной компонент в библиотеке
        /// </summary>
        public static ComponentWrapper CreateGba()
        {
            return CreateComponent("gbaClass");
        }

        /// <summary>
        /// Создать компонент параметров подключения
        /// </summary>
        public static ComponentWrapper CreateConnectInfo()
        {
            return CreateComponent("ConnectinfoClass");
        }

        /// <summary>
        /// Создать заголовок заказа
        /// </summary>
        /// <param name="gba">Основной компонент</param>
        public static ComponentWrapper CreateOrder(ComponentWrapper gba)
        {
            return CreateBusinessComponent("OrderheaderClass", gba.Component);
        }

        /// <summary>
        /// Создать строку заказа
        /// </summary>
        /// <param name="productId">Идентификатор товара</param>
        /// <param name="orderheader">Заголовок заказа</param>
        public static ComponentWrapper CreateOrderLine(string productId, ComponentWrapper orderheader)
        {
            // The product id comes before the order header in the newinit arguments.
            return CreateBusinessComponent("OrderlineClass", productId, orderheader.Component);
        }

        /// <summary>
        /// Создать товар
        /// </summary>
        /// <param name="gba">Основной компонент</param>
        public static ComponentWrapper CreateProduct(ComponentWrapper gba)
        {
            return CreateBusinessComponent("ProductClass", gba.Component);
        }

        /// <summary>
        /// Создать контакт
        /// </summary>
        /// <param name="gba">Основной компонент</param>
        public static ComponentWrapper CreateContact(ComponentWrapper gba)
        {
            return CreateBusinessComponent("ContactClass", gba.Component);
        }

        /// <summary>
        /// Создать объект закупки
        /// </summary>
        /// <param name="gba">Основной компонент</param>
        public static ComponentWrapper CreatePurchase(ComponentWrapper gba)
        {
            // The procedure file has to be set before pur_GetObject runs, since the second
            // statement goes through the same main component right after it; swapping the two
            // calls breaks that order.
            gba.Component.executestatement("sys_SetProc(\"Purchase\\Prgs\\pur_Functions\")");
            return new ComponentWrapper(
                gba.Component.executestatement("pur_GetObject(\"pur_clsPurchase\", \"MBSPurchase\\Purchase\\Prgs\\pur_PurchaseObjects.prg\")"
                    ));
        }

        /// <summary>
        /// Создать объект товара для закупки
        /// </summary>
        /// <param name="gba">Основной компонент</param>
        public static ComponentWrapper CreatePurchaseProduct(ComponentWrapper gba)
        {
            // Same order as for purchases: sys_SetProc comes first, then log_GetObject returns the
            // product object that gets wrapped.
            gba.Component.executestatement("sys_SetProc(\"Logistic\\Prgs\\log_Functions\")");
            return new ComponentWrapper(
                gba.Component.executestatement("log_GetObject(\"clsProduct\", \"MBSLogistic\\Product\\Prgs\\prg_ProductObjects.prg\")"));
        }

        /// <summary>
        /// Создать новый компонент используя библиотеку interop
        /// </summary>
        /// <param name="name">Название компонента</param>
        /// <returns>Созданный компонент</returns>
        private static ComponentWrapper CreateComponent(string name)
        {
            // Every factory method goes through here, so InitializeLibrary must run before any
            // component is created, otherwise this throws.
            if (_library == null)
            {
                throw new InvalidOperationException("Interop library is not initialzied.");
            }

            // создать компонент
            return new ComponentWrapper(_library.CreateComponent(ASSEMBLY_NAMESPACE + "." + name));
        }

        /// <summary>
        /// Создать и инициализировать бизнес компонент используя библиотеку interop
        /// </summary>
        /// <param name="name">Название компонента</param>
        /// <param name="initArgs">Начальные параметры</param>
        /// <returns>Созданный компонент</returns>
        private static ComponentWrapper CreateBusinessComponent(string name, params object[] initArgs)
        {
            // создать компонент
            ComponentWrapper component = CreateComponent(name);

            // вызвать метод newinit
            component.Invoke("newinit", initArgs);

            return component;
        }

        /// <summary>
        /// Приведение значения к заданному типу. Если тип неизвестен, без изменений возвращается исходное значение
        /// </summary>
        /// <param name="value">Значение</param>
        /// <param name="typeCode">Код типа данных</param>
        /// <returns>Приведенное значение</returns>
        public static object ConvertToType(object value, TypeCode typeCode)
        {
            // A null value stays null for every type code rather than becoming a default such as 0
            // or false.
            if (value == null)
            {
                return null;
            }

            switch (typeCode)
            {
                case TypeCode.String:
                    // Conversions use the invariant culture, so a string like "1.5" reads the same
                    // whatever the machine locale is; text that cannot be converted throws the
                    // Convert exception.
                    return Convert.ToString(value, CultureInfo.InvariantCulture);

                case TypeCode.Int32:
                    return Convert.ToInt32(value, CultureInfo.InvariantCulture);

                case TypeCode.DateTime:
                    return Convert.ToDateTime(value, CultureInfo.InvariantCulture);

                case TypeCode.Boolean:
                    return Convert.ToBoolean(value, CultureInfo.InvariantCulture);

                case TypeCode.Double:
                    return Convert.ToDouble(value, CultureInfo.InvariantCulture);

                // Type codes other than the five handled ones return the value exactly as it came
                // in, without any conversion.
                default:
                    return value;
            }
        }

        /// <summary>
        /// Установить значение свойства
        /// </summary>
        /// <param name="name">Название свойства</param>
        /// <param name="value">Значение свойства</param>
        public void SetProperty(string name, object value)
        {
            // A null value is skipped quietly and never reaches the component, so a property
            // cannot be cleared to null through this method.
            if (value == null)
            {
                return;
            }

            _log.Debug(string.Format("set [{0}]:{1}='{2}'", name, value.GetType().Name, value));
            // IgnoreCase lets callers spell property names in any case; InvokeMember goes through
            // reflection on the runtime type rather than dynamic binding.
            Component.GetType().InvokeMember(name, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty, null, Component, new object[] { value });
        }

        /// <summary>
        /// Получить значение свойства
        /// </summary>
        /// <param name="name">Название свойства</param>
        /// <param name="writeLog">Параметр определяющий нужно ли выполнять фиксацию в логе</param>
        /// <returns>Значение свойства</returns>
        public object GetProperty(string name, bool writeLog)
        {
            try
            {
                object result = Component.GetType().InvokeMember(name, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, Component, null);

                if (writeLog)
                {
                    _log.Debug(string.Format("get [{0}] = '{1}'", name, result));
                }

                return result;
            }
            catch (Exception)
            {
                // The failed read is logged even when writeLog is false, and then the exception is
                // passed on unchanged.
                _log.Debug(string.Format("get [{0}]", name));
                throw;
            }
        }

        /// <summary>
        /// Получить значение свойства
        /// </summary>
        /// <param name="name">Название свойства</param>
        /// <returns>Значение свойства</returns>
        public object GetProperty(string name)
        {
            return GetProperty(name, true);
        }

        /// <summary>
        /// Вызвать метод
        /// </summary>
        /// <param name="writeLog">Параметр определяющий нужно ли выполнять фиксацию в лог файле</param>
        /// <param name="methodName">Название метода</param>
        /// <param name="arguments">Параметры метода</param>
        /// <returns>Результат вызова метода</returns>
        public object Invoke(bool writeLog, string methodName, params object[] arguments)
        {
            try
            {
                // Unlike properties, method names are bound without IgnoreCase, so the case of
                // methodName must match the member exactly.
                object retValue = Component.GetType().InvokeMember(methodName, BindingFlags.InvokeMethod, null, Component, arguments);

                if (writeLog)
                {
                    _log.DebugFormat("{0}( {1} ) = {2}", methodName, ToString(arguments), retValue);
                }

                return retValue;
            }
            catch (Exception)
            {
                // On failure the call is always logged without a return value, whatever writeLog
                // says, and the original exception is rethrown with its stack intact.
                _log.DebugFormat("{0}( {1} )", methodName, ToString(arguments));
                throw;
            }
        }

        /// <summary>
        /// Вызвать метод
        /// </summary>
        /// <param name="methodName">Название метода</param>
        /// <param name="arguments">Параметры метода</param>
        /// <returns>Результат вызова метода</returns>
        public object Invoke(string methodName, params object[] arguments)
        {
            return Invoke(true, methodName, arguments);
        }

        /// <summary>
        /// Вызвать метод закупки; при результате меньше 1 выбрасывается исключение с текстом статуса
        /// </summary>
        /// <param name="writeLog">Параметр определяющий нужно ли выполнять фиксацию в лог файле</param>
        /// <param name="methodName">Название метода</param>
        /// <param name="arguments">Параметры метода</param>
        public void InvokePurchase(bool writeLog, string methodName, params object[] arguments)
        {
            object retValue = Invoke(writeLog, methodName, arguments);

            // The unboxing cast needs the call to return a boxed int; any other type or null makes
            // the cast itself throw before the status check. Results of 1 and above count as
            // success, while 0 and negative values are passed to StatusTextFromID to build the
            // error text.
            if ((int)retValue < 1)
            {
                throw new InvalidOperationException(Component.StatusTextFromID((int)retValue));
            }
        }

        /// <summary>
        /// Вызвать метод закупки; при результате меньше 1 выбрасывается исключение с текстом статуса
        /// </summary>
        /// <param name="methodName">Название метода</param>
        /// <param name="arguments">Параметры метода</param>
        public void InvokePurchase(string methodName, params object[] arguments)
        {
            InvokePurchase(true, methodName, arguments);
        }

        /// <summary>
        /// Выполнить команду
        /// </summary>
        /// <param name="query">Команда</param>
        public void ExecuteCommand(string query)
        {
            Invoke("ExecuteCommand", query);
        }

        /// <summary>
        /// Преобразовать аргументы в строку
        /// </summary>
        /// <param name="args">Аргументы</param>
        /// <returns>Аргументы через запятую</returns>
        protected static string ToString(object[] args)
        {
            // нет аргументов
            if (args == null || args.Length == 0)
            {
                return string.Empty;
            }

            StringBuilder builder = new StringBuilder();

            // добавить каждый аргумент через запятую
            foreach (object arg in args)
            {
                builder.Append(arg);
                builder.Append(",");
            }

            // Every argument is followed by a comma, so dropping the last character removes only
            // the trailing one; for example, arguments 5 and "A" give "5,A,", which is cut to
            // "5,A". Empty input returns earlier, so the length here is always at least 1.
            return builder.ToString(0, builder.Length - 1);
        }
    }
}
