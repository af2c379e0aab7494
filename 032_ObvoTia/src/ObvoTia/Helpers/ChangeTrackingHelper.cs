using System;
using System.Collections;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ObvoTia.Helpers
{
    /// <summary>
    /// Commits the focused field, compares a record with its baseline and copies records one level
    /// deep.
    /// </summary>
    public static class ChangeTrackingHelper
    {
        /// <summary>
        /// Moves focus away and back so that an edit held by the focused control is committed
        /// before it is read.
        /// </summary>
        public static void CommitFocusedField(DependencyObject element)
        {
            var focused = FocusManager.GetFocusedElement(element);
            Control ctrl = focused as Control;
            if (ctrl != null)
            {
                ctrl.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                ctrl.Focus();
            }
        }

        /// <summary>
        /// Null rules: both null gives false, only original null gives true, only current null
        /// gives false. Lists are compared by count, then item by item.
        /// </summary>
        public static bool HasChanges<TSource>(TSource original, TSource current)
        {
            if (original == null && current == null)
            {
                return false;
            }
            if (original == null)
            {
                return true;
            }
            if (current == null)
            {
                return false;
            }
            IList originalList = original as IList;
            IList currentList = current as IList;
            if (originalList != null && currentList != null)
            {
                if (originalList.Count != currentList.Count)
                {
                    return true;
                }
                for (int i = 0; i < originalList.Count; i++)
                {
                    // Strings and primitives have no properties to compare, so they are compared
                    // by value.
                    if (originalList[i] != null && currentList[i] != null && (originalList[i] is string || originalList[i].GetType().IsPrimitive))
                    {
                        if (!originalList[i].Equals(currentList[i]))
                        {
                            return true;
                        }
                        continue;
                    }
                    if (HasChanges<object>(originalList[i], currentList[i]))
                    {
                        return true;
                    }
                }
                return false;
            }
            foreach (PropertyInfo property in SimpleProperties(original.GetType()))
            {
                object originalValue = property.GetValue(original, null);
                object currentValue = property.GetValue(current, null);
                if (currentValue == null && originalValue != null)
                {
                    return true;
                }
                if (currentValue != null && !currentValue.Equals(originalValue))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A new T (public parameterless constructor) holding original's simple properties.
        /// </summary>
        public static T Clone<T>(T original) where T : class
        {
            Type type = typeof(T);
            T destination = type.GetConstructor(Type.EmptyTypes).Invoke(null) as T;
            if (destination != null)
            {
                foreach (PropertyInfo property in SimpleProperties(type))
                {
                    property.SetValue(destination, property.GetValue(original, null), null);
                }
            }
            return destination;
        }

        /// <summary>
        /// Copies source's scalar values (value types, strings, byte arrays) onto an existing
        /// target, e.g. a tracked database row, so that saving the target stores them. A [Key]
        /// already set on the target is kept, since a tracked row's key cannot change; an unset
        /// one is taken from the source.
        /// </summary>
        public static void Clone<T>(this T source, T target) where T : class
        {
            if (source == null || target == null)
            {
                return;
            }
            var properties = typeof(T).GetProperties()
                .Where(v => v.CanRead && v.CanWrite && v.GetIndexParameters().Length == 0 && IsScalar(v.PropertyType));
            foreach (PropertyInfo property in properties)
            {
                if (property.IsDefined(typeof(KeyAttribute), true))
                {
                    object targetKey = property.GetValue(target, null);
                    if (targetKey != null && !targetKey.Equals(DefaultOf(property.PropertyType)))
                    {
                        continue;
                    }
                }
                property.SetValue(target, property.GetValue(source, null), null);
            }
        }

        private static PropertyInfo[] SimpleProperties(Type type)
        {
            return type.GetProperties().Where(v => v.CanRead && v.CanWrite && v.GetIndexParameters().Length == 0 &&
                (v.PropertyType.IsPrimitive || v.PropertyType == typeof(string) || v.PropertyType == typeof(DateTime) ||
                 v.PropertyType == typeof(int?) || v.PropertyType == typeof(long?) || v.PropertyType == typeof(double?) ||
                 v.PropertyType == typeof(DateTime?) || v.PropertyType == typeof(bool?) || v.PropertyType == typeof(float?))).ToArray();
        }

        private static bool IsScalar(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsValueType || type == typeof(string) || type == typeof(byte[]);
        }

        private static object DefaultOf(Type type)
        {
            return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
        }
    }
}
