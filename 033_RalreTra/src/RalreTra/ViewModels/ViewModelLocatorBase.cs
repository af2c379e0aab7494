/*
 * Service locator base that registers factories in a shared storage, keyed by type and owner. A
 * static instance count creates the storage with the first locator and drops it when the last one
 * is finalized. Registration goes through the static DependecyStorage methods, which receive this
 * locator as owner. Dispose removes every registration owned by that locator.
 */
using System;
using FecpakG2DataSync.Helpers.Attributes;

namespace RalreTra.ViewModels
{
	public class ViewModelLocatorBase : IDisposable
	{
		#region Reference Counting

		private static int instanceCount;

		#region Constructor

		/// <summary>
		/// The count is increased and the storage exists before the virtual RegisterServices hook
		/// runs, so overrides can register immediately.
		/// </summary>
		public ViewModelLocatorBase()
		{
			instanceCount++;
			if (dependencyStorage == null)
			{
				dependencyStorage = new DependecyStorage();
			}

			RegisterServices();
		}

		#endregion

		#region Destructor
		/// <summary>
		/// This runs during finalization, not during Dispose, so the shared storage outlives
		/// explicitly disposed locators until every instance is collected.
		/// </summary>
		~ViewModelLocatorBase()
		{
			instanceCount--;
			if (instanceCount == 0)
			{
				dependencyStorage = null;
			}
		}

		#endregion
		#endregion
		#region Register service

		public void RegisterService(Type type, Func<object> createInstance)
		{
			DependecyStorage.AddDependency(type, createInstance, this);
		}

		public void UnregisterService(Type type)
		{
			DependecyStorage.RemoveDependency(type, this);
		}

		public virtual void RegisterServices()
		{
		}

		#endregion
		#region IDisposible Members

		private static DependecyStorage dependencyStorage;

		public void Dispose()
		{
			DependecyStorage.RemoveByOwner(this);
		}

		#endregion
	}
}
