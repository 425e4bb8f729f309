/*
 * Validation attribute that accepts null or empty values and otherwise passes the value's string
 * form to Common.ISBN.CheckISBN10.
 */
using System.ComponentModel.DataAnnotations;

namespace SoltaRia.GALRILOR.Domain
{
    public class ISBN10Correct : ValidationAttribute
    {
        public string ISBN10 { get; set; }

        public ISBN10Correct(string isbn10)
        {
            ISBN10 = isbn10;
        }
        public override bool IsValid(object value)
        {
            // Treating empty as valid leaves the field optional.
            if (value == null || string.IsNullOrEmpty(value.ToString()))
                return true;
            return Common.ISBN.CheckISBN10(value.ToString());

        }


        public void Refresh()
        {
            
        }
    }
}
