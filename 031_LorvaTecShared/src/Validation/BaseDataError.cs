using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Text;

namespace LorvaTec.Shared.Validation
{
    /// <summary>
    /// Keeps one message per property name, with names stored lower-case so lookups ignore case.
    /// </summary>
    public class BaseDataError : IBaseDataError
    {
        private Dictionary<string, string> _ValidationErrors;

        public BaseDataError()
        {
        }

        public virtual void ClearErrors()
        {
            ValidationErrors.Clear();
        }

        /// <summary>
        /// Adds an error to the ValidationErrors based in the property name 
        /// within an expression.
        /// </summary>
        /// <typeparam name="P">The type of the property within the expression.</typeparam>
        /// <param name="propertyExpression">Expression that contains the property name to be validated.</param>
        /// <param name="errorMessage">The error that is being added.</param>
        public virtual void AddError<P>(Expression<Func<P>> propertyExpression, string errorMessage)
        {
            AddError(GetPropertyName(propertyExpression), errorMessage);
        }

        /// <summary>
        /// Adds an error to the ValidationErrors.
        /// </summary>
        /// <param name="columnName">The name of the property being validate.</param>
        /// <param name="errorMessage">The error that is being added.</param>
        public virtual void AddError(string columnName, string errorMessage)
        {
            // Guard Conditions
            if (string.IsNullOrWhiteSpace(columnName)) return;

            // Keys are lower-cased on add, remove and lookup alike, so "Name" and "NAME" share one
            // entry; changing this in one place only would make errors unreachable.
            columnName = columnName.ToLower();

            // A second error for the same property replaces the first rather than adding to it, so
            // only the latest message is kept.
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
        /// Removes an error from the ValidationErrors based in the property name 
        /// within an expression.
        /// </summary>
        /// <typeparam name="P">The type of the property within the expression.</typeparam>
        /// <param name="propertyExpression">Expression that contains the property name to be validated.</param>
        public virtual void RemoveError<P>(Expression<Func<P>> propertyExpression)
        {
            RemoveError(GetPropertyName(propertyExpression));
        }

        /// <summary>
        /// Removes an error from the ValidationsErrors.
        /// </summary>
        /// <param name="columnName">Name of the property within the validation error list to delete.</param>
        public virtual void RemoveError(string columnName)
        {
            // Guard Conditions
            if (string.IsNullOrWhiteSpace(columnName)) return;

            columnName = columnName.ToLower();

            if (ValidationErrors.ContainsKey(columnName))
            {
                ValidationErrors.Remove(columnName);
            }
        }

        [DataMember]
        public virtual bool HasErrors
        {
            get
            {
                // Any entry counts as an error, even one whose message is null or empty.
                return ValidationErrors.Any();
            }
        }

        /// <summary>
        /// Returns an error message indicating what is wrong with this object.
        /// </summary>
        public virtual string Error
        {
            get
            {
                var text = new StringBuilder();

                // Only add stuff if there are errors. Otherwise return an empty string.
                if (HasErrors)
                {
                    text.AppendLine("Errors exist:");
                    // Entries are written back to back with no separator between them, only the
                    // heading ends with a line break.
                    foreach (KeyValuePair<string, string> error in ValidationErrors)
                    {
                        if (error.Key != null) text.Append(error.Key);
                        text.Append(": ");
                        if (error.Value != null) text.Append(error.Value);
                    }
                }
                return text.ToString();
            }
        }

        /// <summary>
        /// Validation Error.
        /// </summary>
        /// <param name="columnName">Name of the cloumn being validated.</param>
        /// <returns>null if the columnName does not exist. string.empty if there are no errors.</returns>
        public virtual string this[string columnName]
        {
            get
            {
                // Guard Conditions
                if (string.IsNullOrWhiteSpace(columnName)) return null;

                columnName = columnName.ToLower();

                if (ValidationErrors.ContainsKey(columnName))
                {
                    return ValidationErrors[columnName];
                }
                return string.Empty;
            }
        }

        [DataMember]
        public virtual Dictionary<string, string> ValidationErrors
        {
            // Created on first read so callers never see null, including after a setter assigned
            // null or deserialization left the field unset.
            get { return _ValidationErrors ?? (_ValidationErrors = new Dictionary<string, string>()); }
            set { _ValidationErrors = value; }
        }

        /// <summary>
        /// Gets the name of the property from the Expression.
        /// </summary>
        /// <typeparam name="P">The type of the property being evaluated.</typeparam>
        /// <param name="expression">Expression that contains the property.</param>
        /// <returns>The name of the property.</returns>
        public static string GetPropertyName<P>(Expression<Func<P>> expression)
        {
            if (expression.Body is UnaryExpression)
            {
                var unaryExpression = (UnaryExpression)expression.Body;

                if (unaryExpression.NodeType == ExpressionType.Convert)
                    return ((MemberExpression)unaryExpression.Operand).Member.Name;
            }

            return ((MemberExpression)expression.Body).Member.Name;
        }
    }

    public class TGRegularExpressions
    {
        public static bool IsValidEmail(string strIn)
        {
            // Return true if strIn is in valid e-mail format.
            if (string.IsNullOrWhiteSpace(strIn)) return false;

            return System.Text.RegularExpressions.Regex.IsMatch(strIn, @"^(?!_@)[^\s.@]+(\.[^\s.@]+)*@[^\s.@]+(\.[^\s.@]+)+$");
        }
    }
}
