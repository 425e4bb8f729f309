/*
 * Builds a MEF container over the application assembly's types, keeping only types whose members'
 * attributes can be read, and adds the test types given.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using SoltaRia.GALRILOR.Applications.Controllers;

namespace SoltaRia.GALRILOR.Tests
{
    /// <summary>
    /// The container the start builds over the program's assembly, less the WPF types that Mono can't load, plus the test doubles given.
    /// </summary>
    internal static class TestContainer
    {
        public static CompositionContainer Create(params Type[] extraTypes)
        {
            Type[] types;
            try
            {
                // GetTypes throws if any type fails to load. The exception still lists the loaded
                // types, with null for the rest, and the nulls are dropped.
                types = typeof(ApplicationController).Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }
            return new CompositionContainer(new TypeCatalog(types.Where(t => !t.Name.Contains("<") && Loads(t)).Concat(extraTypes)));
        }

        private static bool Loads(Type type)
        {
            try
            {
                // Reading every member's custom attributes forces the types they refer to to
                // resolve. Any exception marks the whole type as not loadable and keeps it out of
                // the catalog.
                foreach (var member in type.GetMembers(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static))
                {
                    member.GetCustomAttributes(false);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
