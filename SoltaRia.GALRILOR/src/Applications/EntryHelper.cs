/*
 * Resets each property's modified flag on an Entity Framework entry by comparing current to
 * original values, so a property assigned an equal value is not saved as changed.
 */
using System;
using System.Data.Entity.Infrastructure;
using System.Linq;

namespace SoltaRia.GALRILOR.Applications
{
    public class EntryHelper
    {

        public static void CheckIfPropertiesChanged(DbEntityEntry entry)
        {
            try
            {
                foreach (var propertyName in
                       entry.OriginalValues.PropertyNames
                        )
                {
                    var property = entry.Property(propertyName);

                    // Byte arrays compare element by element; if the original is not a byte array,
                    // the flag is left untouched.
                    if (property.CurrentValue is Byte[])
                    {
                        var currentValue = (Byte[])property.CurrentValue;

                        if (property.OriginalValue is Byte[])
                        {
                            var orgValue = (Byte[])property.OriginalValue;
                            property.IsModified = !currentValue.SequenceEqual(orgValue);
                        }
                        continue;
                    }
                    // Other values compare as text with null read as an empty string, so null and
                    // an empty string count as unchanged.
                    var currentVal = (property.CurrentValue ?? string.Empty).ToString();

                    var originalVal = (property.OriginalValue ?? string.Empty).ToString();

                    property.IsModified = !string.Equals(currentVal, originalVal, StringComparison.InvariantCulture);

                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }


        }

    }
}
