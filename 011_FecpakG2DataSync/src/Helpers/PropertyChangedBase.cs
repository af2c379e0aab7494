/*
 * Base for objects that raise PropertyChanged and get their [Inject] fields filled at
 * construction. The constructor resolves every runtime field marked [Inject] through
 * DependecyStorage. If any type cannot be resolved, it throws NotImplementedException naming all
 * of them.
 */
using FecpakG2DataSync.Helpers.Attributes;
using System;
using System.Linq.Expressions;
using System.Reflection;
using ObvoTia.Extensions;
using ValvaRex.Validation;
using System.Text;
using ObvoTia;
using ObvoTia.Helpers;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace FecpakG2DataSync.Helpers
{
    public class PropertyChangedBase : INotifyPropertyChanged
    {

        public PropertyChangedBase()
        {
            // Runs in the base constructor, before any derived constructor body, so derived bodies
            // already see the injected fields; a derived body that assigns one of them replaces
            // the injected value.
            ResolveDependencies();
        }

        public virtual event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName]String propertyName = "")
        {
            // Empty or blank names are dropped, so the all-properties form of the event, which
            // uses an empty name, is never raised from here.
            if (string.IsNullOrWhiteSpace(propertyName)) return;
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected void RaisePropertyChanged<P>(Expression<Func<P>> propertyExpression)
        {
            this.RaisePropertyChanged(this.GetPropertyName(propertyExpression));
        }

        protected string GetPropertyName<P>(Expression<Func<P>> propertyExpression)
        {
            return BaseValidate.GetPropertyName(propertyExpression);
        }


        private void ResolveDependencies()
        {
            var missingInterfaces = new StringBuilder();

            var types = this.GetType();

            foreach (FieldInfo field in types.GetRuntimeFields())
            {

                var attributes = field.GetCustomAttributes<InjectAttribute>(true);
                if (attributes != null && attributes.Any())
                {
                    object instance = DependecyStorage.ResolveDependcy(field.FieldType);
                    if (instance == null)
                    {
                        // Missing names are joined with commas, so two unresolved types give
                        // "Interfaces ILog, IStore are not implemented"; the null is still stored
                        // in the field before the throw.
                        if (missingInterfaces.Length != 0) missingInterfaces.Append(", ");
                        missingInterfaces.AppendFormat("{0}", field.FieldType.Name);
                    }
                    field.SetValue(this, instance);
                }
            }

            if (missingInterfaces.Length != 0) throw new NotImplementedException("Interfaces " + missingInterfaces.ToString() + " are not implemented");

        }


    }
}
