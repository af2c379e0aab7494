/*
 * Wraps the parameterless product request in two overloads that differ only in the error callback.
 */
using System;
using System.Collections.Generic;
using NorvoVio.Models;
using NotificationMessageModule.Data;

namespace NorvoVio.Data
{
    /// <summary>
    /// Loads the product list (api/lookupmaintenance/Products/).
    /// </summary>
    public class ProductLoader : DataLoaderBase<ProductLoader, Product>
    {
        public static void LoadProducts(Action<IEnumerable<Product>> resultAction)
        {
            // Passing null for errorAction leaves failures to DataLoaderBase's own handling.
            LoadProducts(resultAction, null);
        }

        public static void LoadProducts(Action<IEnumerable<Product>> resultAction, Action errorAction)
        {
            LoadDataRelative("api/lookupmaintenance/Products/", resultAction, errorAction);
        }
    }
}
