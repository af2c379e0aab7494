using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace LanviZa.Simulator.Helpers
{
    /// <summary>
    /// Base for the simulator's bindable objects: raises PropertyChanged by name or by property expression.
    /// </summary>
    public class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            RaisePropertyChanged(((MemberExpression)propertyExpression.Body).Member.Name);
        }
    }
}
