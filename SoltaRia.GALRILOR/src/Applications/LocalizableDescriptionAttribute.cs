using System;
using System.ComponentModel;
using System.Reflection;
using System.Resources;

namespace SoltaRia.GALRILOR.Applications
{
    /// <summary>
    /// Description read, in the current UI culture, from the ResourceManager of a resource class
    /// under the given key; the key itself when the resource is missing.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class LocalizableDescriptionAttribute : DescriptionAttribute
    {
        private readonly Type resourceType;

        public LocalizableDescriptionAttribute(string key, Type resourceType) : base(key)
        {
            this.resourceType = resourceType;
        }

        public override string Description
        {
            get
            {
                var manager = resourceType?.GetProperty("ResourceManager", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)
                    ?.GetValue(null) as ResourceManager;
                return manager?.GetString(DescriptionValue) ?? DescriptionValue;
            }
        }
    }
}
