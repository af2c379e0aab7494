using System;
using System.Collections.Generic;
using System.Linq;

namespace FecpakG2DataSync.Helpers.Attributes
{
    /// <summary>
    /// Registry of lazily created shared objects keyed by type and owner. The list is static, so at
    /// least one instance must be constructed before any static member is used.
    /// </summary>
    public class DependecyStorage
    {
        private static List<DependencyItem> dependencyItems;

        public DependecyStorage()
        {
            if ( dependencyItems == null )
            {
                dependencyItems = new List<DependencyItem>();
            }
        }

        /// <summary>
        /// Searches newest first, so the last registration of a type wins; returns null when none
        /// exists.
        /// </summary>
        public static object ResolveDependcy( Type type )
        {
            // Loop though the dependency items and return an instance if it exists. 

            //This uses the ' latest is best ' model.

            for ( int i = dependencyItems.Count - 1; i >= 0; i-- )
            {
                DependencyItem item = dependencyItems[i];
                if ( item.ItemType == type )
                {
                    //check for lazy loading stuff, init if not done yet

                    if ( item.ItemInstance == null )
                    {
                        // Created on first request and cached; a factory that returns null is
                        // called again on each later request.
                        item.ItemInstance = item.CreateInstance();
                    }
                    return item.ItemInstance;
                }
            }
            return null;
        }

        public static void RemoveByOwner( object owner )
        {
            var list = from item in dependencyItems where item.Owner == owner select item;
            if ( list.Any() )
            {
                var deadItems = list.ToArray();
                foreach ( var deadItem in deadItems )
                {
                    dependencyItems.Remove( deadItem );
                }
            }
        }

        /// <summary>
        /// Removes all Dependencies of Type typ 
        /// </summary>
        /// <param name="type"> Type to remove </param>
        public static void RemoveDependency( Type type, object owner )
        {
            // A null owner removes every registration of the type regardless of owner.
            var list = from item in dependencyItems where item.ItemType == type select item;
            if ( list.Any() )
            {
                var array = list.ToArray();
                foreach ( var item in array )
                {
                    if ( owner == null || item.Owner == owner )
                    {
                        dependencyItems.Remove( item );
                    }
                }
            }
        }

        /// <summary>
        /// Adds a Type, Instance Creation Method, and the owner it belonging to 
        /// </summary>
        /// <param name="type"></param>
        /// <param name="instance"></param>
        /// <param name="owner"></param>
        public static void AddDependency( Type type, Func<object> instance, object owner )
        {
            // Registering the same type and owner twice keeps the first factory and ignores the
            // new one.
            DependencyItem item = ( from i in dependencyItems where i.ItemType == type && i.Owner == owner select i ).SingleOrDefault();
            if ( item == null )
            {
                dependencyItems.Add( new DependencyItem()
                {
                    ItemType = type,
                    CreateInstance = instance,
                    ItemInstance = null,
                    Owner = owner
                } );
            }
        }
    }
}
