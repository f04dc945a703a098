/*
 * Finds types across the current application domain by scanning every loaded assembly for types
 * that can be assigned to a given type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BRARETEC.Reflection {
    public static class ReflectionHelper {

        /// <summary>
        /// Includes baseType itself, and for interfaces every implementing type. The assembly list
        /// is taken when this is called, but the types are read lazily during enumeration, where
        /// GetTypes can throw for assemblies with types that cannot be loaded.
        /// </summary>
        public static IEnumerable<Type> GetInheritingTypes(this Type baseType) {
            var derivedTypes = from domainAssembly in AppDomain.CurrentDomain.GetAssemblies()
                               from assemblyType in domainAssembly.GetTypes()
                               where baseType.IsAssignableFrom(assemblyType)
                               select assemblyType;
            return derivedTypes;
        }

    }

}
