using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MarkupWindowLibrary.Helpers
{
    /// <summary>
    /// Helpers for committing the focused field, comparing records and cloning them one level deep.
    /// </summary>
    public static class ChangeTrackingHelper
    {
        /// <summary>
        /// Sets the binding value on the currently focused element
        /// </summary>
        /// <param name="element">The element that holds the value we check.</param>
        public static void CommitFocusedField(DependencyObject element)
        {
            // Get the currently focused element out of the focus manager
            IInputElement focusedElement = FocusManager.GetFocusedElement(element);
            if (focusedElement == null)
                return;

            // Cast it to a control because InputElement does not implement MoveFocus
            Control control = focusedElement as Control;

            if (control != null)
            {
                // Force the focus to change to the next
                // This will cause the binding to update since the focus has now changed
                control.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));

                // Set focus back to the control so that the flow isn't changed.
                control.Focus();
            }
        }

        /// <summary>
        /// Detect if the original object has changed from the
        /// current object
        /// </summary>
        /// <typeparam name="TSource">The type of the object we are checking.</typeparam>
        /// <param name="original">The original object.</param>
        /// <param name="current">The current object.</param>
        /// <returns>True if there were any changes, otherwise false.</returns>
        public static bool HasChanges<TSource>(TSource original, TSource current)
        {
            // A null current with a non-null original counts as no change, so this is not
            // symmetric.
            if (original == null && current == null)
                return false;

            if (original == null && current != null)
                return true;

            if (current == null)
                return false;

            // Properties come from the original's runtime type, so current must have the same
            // properties or GetValue throws.
            var type = original.GetType();

            // IList is just a generic for IEnumerable that supports indexing
            if (original is IList && current is IList)
            {
                var originalList = original as IList;
                var currentList = current as IList;

                // If they don't have the same number of items
                // then we know it changed
                if (originalList.Count != currentList.Count)
                    return true;

                // We need to recursively check every item because
                // our helper only works on properties
                for (int i = 0; i < originalList.Count; i++)
                {
                    var originalListValue = originalList[i];
                    var currentListValue = currentList[i];

                    // Strings and primitives have no properties to compare, so they are compared
                    // by value.
                    if (originalListValue != null && currentListValue != null && (originalListValue is string || originalListValue.GetType().IsPrimitive))
                    {
                        if (!originalListValue.Equals(currentListValue))
                            return true;
                        continue;
                    }

                    if (HasChanges(originalListValue, currentListValue))
                        return true;
                }
            }
            else
            {
                // Get all the properties that can be read and written as
                // well as only primitive, string, datetime (and nullable types)
                // to ignore properties like RowError for the DataRowView.
                // We ignore complex types because our method
                // only does one level deep checking anyway

                var properties = type.GetProperties()
                    .Where(v => v.CanRead && v.CanWrite &&
                        ((v.PropertyType.IsPrimitive ||
                         v.PropertyType == typeof(string) ||
                         v.PropertyType == typeof(DateTime)) ||
                         (v.PropertyType.IsGenericType &&
                          (v.PropertyType == typeof(int?) ||
                           v.PropertyType == typeof(long?) ||
                           v.PropertyType == typeof(double?) ||
                           v.PropertyType == typeof(DateTime?) ||
                           v.PropertyType == typeof(float?)))));

                // Only simple read-write properties are compared; nested objects and other
                // nullable types, e.g. bool?, are ignored.
                foreach (var property in properties)
                {
                    var originalValue = property.GetValue(original, null);
                    var currentValue = property.GetValue(current, null);

                    // A null original with a non-null current is caught by the Equals test below.
                    if (currentValue == null && originalValue != null)
                        return true;

                    if (currentValue != null && !currentValue.Equals(originalValue))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// This is some magical mapper that will take every property from the
        /// original object and move it everything in the clone. We did this
        /// because we don't want to update the original until the save to the server works.
        /// However, it also has to be clone and NOT the same reference otherwise
        /// it will change the original and we don't want that.
        /// </summary>
        /// <typeparam name="T">The type of the object we are cloning.</typeparam>
        /// <param name="original">The original object.</param>
        /// <returns>A cloned object of the same type passed in.</returns>
        public static T Clone<T>(T original) where T : class
        {
            // Uses the declared type T, so properties only found on a derived runtime type are not
            // copied.
            var type = typeof(T);

            // T must have a public parameterless constructor; otherwise GetConstructor returns
            // null and Invoke throws.
            var clone = type.GetConstructor(Type.EmptyTypes).Invoke(null) as T;

            if (clone != null)
            {
                var properties = type.GetProperties()
                   .Where(v => v.CanRead && v.CanWrite &&
                       ((v.PropertyType.IsPrimitive ||
                        v.PropertyType == typeof(string) ||
                        v.PropertyType == typeof(DateTime)) ||
                        (v.PropertyType.IsGenericType &&
                         (v.PropertyType == typeof(int?) ||
                          v.PropertyType == typeof(long?) ||
                          v.PropertyType == typeof(double?) ||
                          v.PropertyType == typeof(DateTime?) ||
                          v.PropertyType == typeof(float?)))));

                // Only simple read-write properties are copied, so reference-type members of the
                // clone keep their constructor values.
                foreach (var property in properties)
                {
                    var originalValue = property.GetValue(original, null);
                    property.SetValue(clone, originalValue, null);
                }
            }

            return clone;
        }
    }
}
