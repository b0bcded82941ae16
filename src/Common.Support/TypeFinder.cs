/*
 * Looks up a type by its full name across a fixed array of assemblies. It returns the first match
 * in array order, so that order decides which type wins when two assemblies define the same name.
 * It returns null when no assembly has the type.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Common.Support
{
    public class TypeFinder
    {
        private readonly Assembly[] _assemblies;

        public TypeFinder(Assembly[] assemblies)
        {
            _assemblies = assemblies;
        }

        public Type GetTypeFromFullName(string fullName)
        {
            return _assemblies
                .Select(assembly => assembly.GetType(fullName))
                .FirstOrDefault(type => type != null);
        }
    }
}
