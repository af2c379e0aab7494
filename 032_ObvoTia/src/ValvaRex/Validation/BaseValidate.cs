/*
 * Collects per-property validation messages in a dictionary keyed by lowercased property name and
 * exposes them through IDataErrorInfo, so data binding can ask about one column through the
 * indexer or about all of them through Error. Subclasses override DoValidation to call AddError
 * and RemoveError, either with a name string or with a lambda such as () => Name, whose property
 * name GetPropertyName extracts. BaseOnValidate runs DoValidation and then, if any entry remains,
 * throws a ValidationException carrying the concatenated Error text. The dictionary is created
 * lazily, so members see an empty set until the first error is added.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Text;

namespace ValvaRex.Validation
{
    public class BaseValidate : IDataErrorInfo
    {
        #region Private Properties
        private Dictionary<string, string> _ValidationErrors;
        #endregion

        #region Constructor
        public BaseValidate()
        {

        }
        #endregion

        #region Protected Implementation     
        /// <summary>
        /// Errors added before this call are not cleared here, so any left from an earlier run also
        /// cause the throw unless DoValidation removes them.
        /// </summary>
        protected virtual void BaseOnValidate(System.Data.Linq.ChangeAction action)
        {
            DoValidation();
            if (HasErrors)
            {
                throw new ValidationException(Error);
            }
        }
        #endregion

        #region Public Methods       
        /// <summary>        
        /// Do validation over here     
        /// </summary>        
        public virtual void DoValidation()
        { }
        #endregion


        #region Validation        
        /// <summary>        
        /// Clear all validation rules        
        /// </summary>        
        public virtual void ClearErrors()
        {
            ValidationErrors.Clear();
        }

        /// <summary>
        /// Resolves the lambda to a member name and then delegates to the string overload, e.g. ()
        /// =&gt; Age yields "Age", which is stored under "age".
        /// </summary>
        public virtual void AddError<P>(Expression<Func<P>> propertyExpression, string errorMessage)
        {
            AddError(GetPropertyName<P>(propertyExpression), errorMessage);
        }

        /// <summary>        
        /// Add Validation        
        /// </summary>        
        /// <param name="columnName"></param>        
        /// <param name="errorMessage"></param>        
        public virtual void AddError(string columnName, string errorMessage)
        {
            if (string.IsNullOrWhiteSpace(columnName))
            {
                return;
            }
            // Keys are lowercased so lookups ignore case; "Name" and "NAME" share one entry, and a
            // later AddError for either replaces the earlier message.
            columnName = columnName.ToLower();
            if (ValidationErrors.ContainsKey(columnName))
            {
                ValidationErrors[columnName] = errorMessage;
            }
            else
            {
                ValidationErrors.Add(columnName, errorMessage);
            }
        }

        /// <summary>        
        /// Remove Validation        
        /// </summary>        
        /// <param name="propertyExpression"></param>        
        public virtual void RemoveError<P>(Expression<Func<P>> propertyExpression)
        {
            RemoveError(GetPropertyName<P>(propertyExpression));
        }

        public virtual void RemoveError(string columnName)
        {
            if (string.IsNullOrWhiteSpace(columnName))
            {
                return;
            }

            // Lowercased to match the key form AddError stores; removing a name that has no entry
            // does nothing.
            columnName = columnName.ToLower();
            if (ValidationErrors.ContainsKey(columnName))
            {
                ValidationErrors.Remove(columnName);
            }
        }
        /// <summary>        
        /// Are there any validations errors        
        /// </summary>        
        [DataMember]
        public virtual bool HasErrors
        {
            get
            {
                return ValidationErrors.Any();
            }
        }

        /// <summary>        
        /// Error Messages. Returns concatenated errors.        
        /// </summary>        
        public virtual string Error
        {
            get
            {
                if (HasErrors)
                {
                    StringBuilder errors = new StringBuilder();
                    errors.AppendLine("Errors exist:");

                    // Each entry is appended as key, colon-space, message, in the dictionary's
                    // enumeration order after the heading line.
                    foreach (KeyValuePair<string, string> item in ValidationErrors)
                    {
                        if (item.Key != null)
                        {
                            errors.Append(item.Key);
                        }
                        errors.Append(": ");
                        if (item.Value != null)
                        {
                            errors.Append(item.Value);
                        }
                    }
                    return errors.ToString();
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>        
        /// Error for specific column name        
        /// </summary>        
        public virtual string this[string columnName]
        {
            get
            {
                // Returns null for a blank name but an empty string for a valid name with no
                // error, so callers can tell the two cases apart.
                if (string.IsNullOrWhiteSpace(columnName))
                {
                    return null;
                }
                columnName = columnName.ToLower();
                if (ValidationErrors.ContainsKey(columnName))
                {
                    return ValidationErrors[columnName];
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>        
        /// Get Dictionary of validation errors        
        /// </summary>        
        [DataMember]
        public virtual Dictionary<string, string> ValidationErrors
        {
            get
            {
                // Created on first access, and recreated if the setter assigned null, so the
                // getter never returns null.
                if (_ValidationErrors == null)
                {
                    _ValidationErrors = new Dictionary<string, string>();
                }
                return _ValidationErrors;
            }
            set
            {
                _ValidationErrors = value;
            }
        }

        public static string GetPropertyName<P>(Expression<Func<P>> expression)
        {
            // When the lambda's result type differs from the property's, as with an int property
            // read through Func<object>, the member access is wrapped in a Convert node and is
            // read from its operand.
            if (expression.Body is UnaryExpression)
            {
                UnaryExpression ue = (UnaryExpression)expression.Body;
                if (ue.NodeType == ExpressionType.Convert)
                {
                    return ((MemberExpression)ue.Operand).Member.Name;
                }
            }
            // Any body that is not a member access, such as a method call or a constant, makes
            // this cast throw InvalidCastException.
            return ((MemberExpression)expression.Body).Member.Name;
        }
        #endregion

    }
}
