using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Solmevio.Utils.Reflection {
    /// <summary>
    /// Provides utilities for finding Types by type or by Assembly
    /// </summary>
    public class TypeFindingUtils {

        /// <summary>
        /// Returns all the currenly loaded Assemblies
        /// </summary>
        /// <returns>Currently loaded Assemblies</returns>
        public static Assembly[] GetAllAssemblies() {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        /// <summary>
        /// Returns all inherited types of the given parent
        /// </summary>
        /// <param name="pParentType">Parent type</param>
        /// <returns>List of inherited classes</returns>
        public static Type[] GetAllInheritedTypes(Type pParentType, bool bCanAbstract = false, bool bIncludeParent = false) {
            Assembly[] assemblies = TypeFindingUtils.GetAllAssemblies();
            List<Type> classList = new List<Type>();
            for (int i = 0; i < assemblies.Length; i++) {
                Assembly assembly = assemblies[i];
                Type[] types = assembly.GetTypes();
                foreach (Type type in types) {
                    // IsSubclassOf excludes pParentType itself and is false for classes that only
                    // implement an interface, so an interface parent yields nothing.
                    if (type.IsSubclassOf(pParentType)) {
                        if (!bCanAbstract && type.IsAbstract) {
                            continue;
                        }
                        if (!classList.Contains(type)) {
                            classList.Add(type);
                        }
                    }
                }
            }
            if (bIncludeParent) {
                // The parent is added after the abstract filter, so it is kept even when abstract.
                // It cannot appear twice because a type is never its own subclass.
                classList.Add(pParentType);
            }
            return classList.ToArray();
        }
        public static Type GetType(string sTypeName) {
            Assembly[] asms = TypeFindingUtils.GetAllAssemblies();
            foreach (Assembly ass in asms) {
                Type[] _types = ass.GetTypes();
                foreach (Type _type in _types) {
                    // Matches the short name only, so the first match in assembly order wins.
                    // Returns null when nothing matches.
                    if (_type.Name == sTypeName) {
                        return _type;
                    }
                }
            }
            return null;
        }
    }
}
