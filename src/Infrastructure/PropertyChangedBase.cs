using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace SolviRel.Infrastructure
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged for the properties they name.
    /// </summary>
    public abstract class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        internal void RaisePropertyChanged(string propertyName)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    public static class PropertyChangedBaseExtensions
    {
        /// <summary>
        /// Raises PropertyChanged on obj with the name of the member that property selects.
        /// </summary>
        public static void NotifyPropertyChanged<T, TProperty>(this T obj, Expression<Func<T, TProperty>> property) where T : PropertyChangedBase
        {
            obj.RaisePropertyChanged(((MemberExpression)property.Body).Member.Name);
        }
    }
}
