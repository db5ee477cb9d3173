using System;
using System.IO;
using System.Reflection;

namespace Selletec.ErpLink
{
    /// <summary>
    /// An interop assembly that ERP components are created from.
    /// </summary>
    public class Library
    {
        readonly Assembly _assembly;

        private Library(Assembly assembly)
        {
            _assembly = assembly;
        }

        /// <summary>
        /// Loads the interop assembly from the folder of the ERP library.
        /// </summary>
        /// <param name="assemblyFile">The interop assembly's file name.</param>
        /// <param name="assemblyNamespace">The namespace of the components.</param>
        /// <param name="libraryPath">The path of the ERP library.</param>
        /// <param name="register">Not used.</param>
        public static Library Load(string assemblyFile, string assemblyNamespace, string libraryPath, bool register)
        {
            string directory = Path.GetDirectoryName(Path.GetFullPath(libraryPath));
            return new Library(Assembly.LoadFrom(Path.Combine(directory, assemblyFile)));
        }

        /// <summary>
        /// Creates an instance of the component type.
        /// </summary>
        /// <param name="typeName">The full type name.</param>
        public object CreateComponent(string typeName)
        {
            return Activator.CreateInstance(_assembly.GetType(typeName, true));
        }
    }
}
