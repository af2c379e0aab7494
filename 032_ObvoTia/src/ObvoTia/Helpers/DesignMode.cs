using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace ObvoTia.Helpers
{
    /// <summary>
    /// Tells whether the code runs inside a XAML designer, where view model locators hand out
    /// design-time data instead of calling services.
    /// </summary>
    public static class DesignMode
    {
        public static bool InDesignMode
        {
            get
            {
                try
                {
                    return IsInWpfDesigner();
                }
                catch (Exception)
                {
                    // No WPF presentation assemblies to load (e.g. under Mono): not a designer.
                    return false;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsInWpfDesigner()
        {
            return DesignerProperties.GetIsInDesignMode(new DependencyObject());
        }
    }
}
