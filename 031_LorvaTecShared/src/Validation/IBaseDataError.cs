using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace LorvaTec.Shared.Validation
{
    /// <summary>
    /// Extends IDataErrorInfo with methods to add and remove errors per property, so bound controls
    /// can read the same errors that validation writes.
    /// </summary>
    public interface IBaseDataError : IDataErrorInfo
    {
        /// <summary>
        /// Removes all of the validation errors.
        /// </summary>
        void ClearErrors();

        /// <summary>
        /// Adds an error to the ValidationErrors based in the property name 
        /// within an expression.
        /// </summary>
        /// <typeparam name="P">The type of the property within the expression.</typeparam>
        /// <param name="propertyExpression">Expression that contains the property name to be validated.</param>
        /// <param name="errorMessage">The error that is being added.</param>
        void AddError<P>(Expression<Func<P>> propertyExpression, string errorMessage);

        /// <summary>
        /// Adds an error to the ValidationErrors.
        /// </summary>
        /// <param name="columnName">The name of the property being validate.</param>
        /// <param name="errorMessage">The error that is being added.</param>
        void AddError(string columnName, string errorMessage);

        /// <summary>
        /// Removes an error from the ValidationErrors based in the property name 
        /// within an expression.
        /// </summary>
        /// <typeparam name="P">The type of the property within the expression.</typeparam>
        /// <param name="propertyExpression">Expression that contains the property name to be validated.</param>
        void RemoveError<P>(Expression<Func<P>> propertyExpression);

        /// <summary>
        /// Removes an error from the ValidationsErrors.
        /// </summary>
        /// <param name="columnName">Name of the property within the validation error list to delete.</param>
        void RemoveError(string columnName);

        /// <summary>
        /// Indicates whether or not there is an errors.
        /// </summary>
        [DataMember]
        bool HasErrors { get; }

        /// <summary>
        /// Returns an error message indicating what is wrong with this object.
        /// </summary>
        string Error { get; }

        /// <summary>
        /// Validation Error.
        /// </summary>
        /// <param name="columnName">Name of the cloumn being validated.</param>
        /// <returns>null if the columnName does not exist. string.empty if there are no errors.</returns>
        new string this[string columnName] { get; }

        /// <summary>
        /// Collection of all the validations errors where the key is 
        /// the name of the column and the value is the error message.
        /// </summary>
        [DataMember]
        Dictionary<string, string> ValidationErrors { get; set; }
    }
}
