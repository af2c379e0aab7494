using System;

namespace RalreTra.Helpers
{
	/// <summary>
	/// Raised when an item is picked by its id (e.g. a sample to open).
	/// </summary>
	public class GenericSelectedEventArgs : EventArgs
	{
		public GenericSelectedEventArgs(int id)
		{
			Id = id;
		}

		public int Id { get; }
	}

	/// <summary>
	/// Raised when a client is picked in a client search.
	/// </summary>
	public class ClientSelectedEventArgs : EventArgs
	{
		public ClientSelectedEventArgs(int clientId, bool isActive, string clientEmail)
		{
			ClientId = clientId;
			IsActive = isActive;
			ClientEmail = clientEmail;
		}

		public int ClientId { get; }
		public bool IsActive { get; }
		public string ClientEmail { get; }
	}
}
