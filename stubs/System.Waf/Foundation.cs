// Stand-in for the WPF Application Framework (WAF) System.Waf.Foundation namespace: the model bases
// the entities and view models derive from, written from their callers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;

namespace System.Waf.Foundation
{
    public abstract class Model : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Sets the field and raises PropertyChanged; returns false, raising nothing, when the value is unchanged.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Reports the DataAnnotations rules of the derived class through IDataErrorInfo. Members are get-only or
    /// explicit so that EF does not map them.
    /// </summary>
    public abstract class ValidatableModel : Model, IDataErrorInfo
    {
        public bool HasErrors => ((IDataErrorInfo)this).Error.Length > 0;

        string IDataErrorInfo.Error => Messages(results => Validator.TryValidateObject(this, new ValidationContext(this), results, true));

        string IDataErrorInfo.this[string columnName]
        {
            get
            {
                PropertyDescriptor property = TypeDescriptor.GetProperties(this).Find(columnName, false);
                return property == null ? "" : Messages(results => Validator.TryValidateProperty(property.GetValue(this),
                    new ValidationContext(this) { MemberName = columnName }, results));
            }
        }

        private static string Messages(Func<List<ValidationResult>, bool> validate)
        {
            var results = new List<ValidationResult>();
            validate(results);
            return string.Join(Environment.NewLine, results.Select(r => r.ErrorMessage));
        }
    }

    public static class DataErrorInfoExtensions
    {
        /// <summary>
        /// Returns the error text of the instance, empty when it is valid.
        /// </summary>
        public static string Validate(this IDataErrorInfo instance)
        {
            return instance.Error ?? "";
        }
    }
}
