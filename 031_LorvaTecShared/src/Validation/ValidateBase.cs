/*
 * Validates a BaseDataError-derived object. Validate runs ExtraValidate and succeeds only when
 * Data then holds no errors. ValidateProperty calls a matching public static check method found by
 * reflection.
 */
using System;
using System.Linq.Expressions;

namespace LorvaTec.Shared.Validation
{
    public abstract class ValidateBase<T> where T : BaseDataError
    {
        protected T Data;

        protected abstract void ExtraValidate();

        protected ValidateBase(T data)
        {
            Data = data;
        }

        public bool Validate()
        {
            // Errors already on Data still count, because nothing clears them first.
            ExtraValidate();

            return !Data.HasErrors;
        }

        public void ValidateProperty<P>(Expression<Func<P>> propertyExpression)
        {
            ValidateProperty(BaseDataError.GetPropertyName(propertyExpression));
        }

        public void ValidateProperty(string propertyName)
        {
            // For "Email" this looks up CheckEmail on the concrete type; if none is found, nothing
            // happens.
            var method = GetType().GetMethod(string.Format("Check{0}", propertyName),
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);

            if (method != null)
            {
                method.Invoke(null, null);
            }
        }
    }
}
