/*
 * Checks three things: ComponentWrapper.ConvertToType parses strings with the invariant culture,
 * and it passes null and unconverted type codes through; creating a component before the interop
 * library is set throws.
 */
using System;
using System.Reflection;
using Xunit;

namespace Selletec.ErpLink.Mamut.Tests
{
    [Collection("Mamut")]
    public class ComponentWrapperTests
    {
        [Fact]
        public void ConvertToTypeUsesInvariantCultureAndKeepsOtherTypes()
        {
            Assert.Null(ComponentWrapper.ConvertToType(null, TypeCode.Int32));
            Assert.Equal(42, ComponentWrapper.ConvertToType("42", TypeCode.Int32));
            Assert.Equal(1.5, ComponentWrapper.ConvertToType("1.5", TypeCode.Double));
            Assert.Equal(true, ComponentWrapper.ConvertToType("True", TypeCode.Boolean));
            Assert.Equal(new DateTime(2024, 3, 1), ComponentWrapper.ConvertToType("2024-03-01", TypeCode.DateTime));
            Assert.Equal("7", ComponentWrapper.ConvertToType(7, TypeCode.String));
            // Decimal is not among the converted codes: the string comes back unchanged.
            Assert.Equal("7", ComponentWrapper.ConvertToType("7", TypeCode.Decimal));
            Assert.Throws<FormatException>(() => ComponentWrapper.ConvertToType("x", TypeCode.Int32));
        }

        [Fact]
        public void ComponentBeforeInitializeLibraryThrows()
        {
            // Clears the private static _library by reflection; the exact message text is
            // asserted, so any change to that message fails this test.
            typeof(ComponentWrapper).GetField("_library", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

            Assert.Equal("Interop library is not initialzied.", Assert.Throws<InvalidOperationException>(() => ComponentWrapper.CreateGba()).Message);
        }
    }
}
