/*
 * Keeps an in-memory list of client types, seeded with two entries. Reads hand out copies, and
 * saves either append a new entry or replace a matching one. Both methods share that list.
 */
namespace ClientManagementModule.MockClientService.Clients
{
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
	using ClientManagementModule.Interfaces.Clients;
	using ClientManagementModule.Shared.Models.Clients;

	public class ClientTypeService : IClientTypeService
	{
		private List<ClientType> dataStore;

		public ClientTypeService()
		{
			this.dataStore = new List<ClientType>
							{
								new ClientType { Id = 1, Name = "Hosted", CanAccessPortal = true, HasSubscription = false },
								new ClientType { Id = 2, Name = "Basic", CanAccessPortal = false, HasSubscription = false }
							};
		}

		public async Task<IEnumerable<ClientType>> ReturnClientTypes()
		{
			// The Select is deferred, so the copies are built when the caller enumerates the
			// result, not inside Task.Run. Each enumeration yields fresh objects, so edits to them
			// never reach the list.
			return await Task.Run(
				() => this.dataStore.Select(v => new ClientType
											{
												Id = v.Id,
												CanAccessPortal = v.CanAccessPortal,
												HasSubscription = v.HasSubscription,
												Name = v.Name
											}));
		}

		public async Task<ClientType> SaveChanges(ClientType data)
		{
			return await Task.Run(() =>
								  {
									  // A negative Id marks a new record; an Id of 0 or above
									  // takes the replace path.
									  if (data.Id < 0)
									  {
										  // new record has no Id allocated from database
										  if (!this.dataStore.Where(v => v.Id == data.Id).Any())
										  {
											  // Push back the new Id with record
											  data.Id = this.dataStore.Max(v => v.Id) + 1;
											  // The caller's own object is stored, not a copy.
											  this.dataStore.Add(data);
										  }
									  }
									  else
									  {
										  var existing = this.dataStore.Where(v => v.Id == data.Id);
										  if (existing.Any())
										  {
											  var old = existing.First();
											  int location = this.dataStore.IndexOf(old);

											  this.dataStore.Remove(old);
											  // Reinserting at the old index keeps list order. An
											  // unmatched non-negative Id stores nothing, and the
											  // data comes back unchanged.
											  this.dataStore.Insert(location, data);
										  }
									  }

									  return data;
								  });
		}
	}
}
