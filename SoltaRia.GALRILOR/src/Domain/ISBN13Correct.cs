/*
 * Validation attribute that accepts null or empty values, so the field stays optional, and
 * otherwise checks the value's string form with Common.ISBN.CheckISBN13.
 */
using System.ComponentModel.DataAnnotations;

namespace SoltaRia.GALRILOR.Domain
{
    public class ISBN13Correct: ValidationAttribute
    {
        public string ISBN13 { get; set; }

        public ISBN13Correct(string isbn13)
        {
            ISBN13 = isbn13;
        }
        public override bool IsValid(object value)
        {
            if (value == null || string.IsNullOrEmpty(value.ToString()))
                return true;
            return Common.ISBN.CheckISBN13(value.ToString());
        }
    }
}
