/*
 * Reflection helpers for edit-and-cancel flows. Clone takes a snapshot of an object's simple
 * properties, and HasChanges later compares that snapshot with the edited object.
 * CommitFocusedField pushes a half-typed value out of the focused control before such a check.
 * Both methods use the same property filter, so a fresh Clone compares as unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace NorvoVio.Helpers
{
    public static class ChangeTrackingHelper
    {
        public static void CommitFocusedField(DependencyObject element)
        {
            // Gets the element with logical focus in element's focus scope; when that is null or
            // not a Control, nothing happens.
            var focused = FocusManager.GetFocusedElement(element);
            if (focused != null)
            {
                Control ctrl = focused as Control;
                if (ctrl != null)
                {
                    //focus the next control to commit the one previously focused
                    ctrl.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));

                    //restore focus to original control
                    ctrl.Focus();
                }
            }
        }
        /// <summary>
        /// Null rules: both null means unchanged, and a null original with a non-null current means
        /// changed. A non-null original with a null current returns false.
        /// </summary>
        public static bool HasChanges<TSource>(TSource original, TSource current)
        {
            if (original == null && current == null)
            {
                return false;
            }
            if (original == null && current != null)
            {
                return true;
            }
            if (current == null)
            {
                return false;
            }
            Type originalType = original.GetType();
            IList originalTypeList = original as IList;
            IList editableTypeList = current as IList;
            // Lists are compared first by count, then item by item in order: string and primitive
            // items by value, other items with these same rules.
            if (originalTypeList != null && editableTypeList != null)
            {
                if (originalTypeList.Count != editableTypeList.Count)
                {
                    return true;
                }

                for (int i = 0; i < originalTypeList.Count; i++)
                {
                    object originalListObjectItem = originalTypeList[i];
                    object editableListObjectItem = editableTypeList[i];
                    // Example: [1, 2] against [1, 3] has equal counts, then 2.Equals(3) fails at
                    // index 1 and the method returns true. Equals is type-strict, so a boxed int 1
                    // against a long 1 also counts as a change.
                    if (originalListObjectItem != null && editableListObjectItem != null && (originalListObjectItem is string || originalListObjectItem.GetType().IsPrimitive))
                    {
                        if (!originalListObjectItem.Equals(editableListObjectItem))
                        {
                            return true;
                        }
                        continue;
                    }
                    // Null or non-simple items recurse under the null rules above, so a null
                    // edited item facing a non-null original item reports no change.
                    if (HasChanges<object>(originalListObjectItem, editableListObjectItem))
                    {
                        return true;
                    }
                }
            }
            else
            {
                // Reached when neither side, or only one side, is a list. Only public readable and
                // writable properties of primitive type, string, DateTime, or nullable int, long,
                // double, DateTime, bool or float are compared. They are read through original's
                // runtime type, so current must be that type or derive from it, or GetValue
                // throws.
                PropertyInfo[] sourceProperties = originalType.GetProperties().Where(v => v.CanRead && v.CanWrite && (v.PropertyType.IsPrimitive || v.PropertyType == typeof(string) || v.PropertyType == typeof(DateTime) || (v.PropertyType.IsGenericType && (v.PropertyType == typeof(int?) || v.PropertyType == typeof(long?) || v.PropertyType == typeof(double?) || v.PropertyType == typeof(DateTime?) || v.PropertyType == typeof(bool?) || v.PropertyType == typeof(float?))))).ToArray();
                foreach (PropertyInfo sourceProperty in sourceProperties)
                {
                    object sourceValue = sourceProperty.GetValue(original, null);
                    object editableValue = sourceProperty.GetValue(current, null);

                    // When both values are null, neither check fires and the property counts as
                    // unchanged.
                    if (editableValue == null && sourceValue != null)
                    {
                        return true;
                    }
                    if (editableValue != null && !editableValue.Equals(sourceValue))
                    {
                        return true;
                    }

                }
            }

            return false;
        }

        public static T Clone<T>(T original) where T : class
        {
            Type typeToReflect = typeof(T);
            // Uses the static type T, so a derived instance clones as T. T needs a public
            // parameterless constructor; otherwise GetConstructor returns null and Invoke throws.
            T destination = typeToReflect.GetConstructor((System.Type.EmptyTypes)).Invoke(null) as T;
            if (destination != null)
            {
                PropertyInfo[] sourceProperties = typeToReflect.GetProperties().Where(v => v.CanRead && v.CanWrite && (v.PropertyType.IsPrimitive || v.PropertyType == typeof(string) || v.PropertyType == typeof(DateTime) || (v.PropertyType.IsGenericType && (v.PropertyType == typeof(int?) || v.PropertyType == typeof(long?) || v.PropertyType == typeof(double?) || v.PropertyType == typeof(DateTime?) || v.PropertyType == typeof(bool?) || v.PropertyType == typeof(float?))))).ToArray();
                foreach (PropertyInfo sourceProperty in sourceProperties)
                {
                    // Only the filtered properties are copied; all others keep whatever the
                    // constructor set.
                    object transformValue = sourceProperty.GetValue(original, null);
                    sourceProperty.SetValue(destination, transformValue, null);
                }
            }
            return destination;
        }
    }
}
