/*
 * Manages, for one agent, the links between animal types and sample types, and the particle type
 * links under each chosen pair, through lookup-maintenance web endpoints. Choosing an animal type
 * downloads its linked and unlinked sample types. Choosing a linked sample type downloads its
 * linked and unlinked particle types. Four commands send add or remove requests; on reply, the
 * returned item moves between the matching linked and unlinked collections. Each
 * selection-dependent request carries the current selection as user state, and its handler ignores
 * replies whose state no longer matches, while IsUpdating allows one add or remove request in
 * flight at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ObvoTia.Helpers;
using RalreTra.Shared;
using RalreTra.ViewModels;
using Newtonsoft.Json;
using NorvoVio.Models;

namespace NorvoVio.ViewModels
{
	public class AnimalTypeSampleTypeViewModel : ViewModelBase
	{
		/// <summary>
		/// Set once in the constructor and appended as the AgentID query parameter to every request
		/// except the active animal type download.
		/// </summary>
		private Int32 AgentID;
		/// <summary>
		/// Backing field for IsUpdating. It is true from when an add or remove request is sent
		/// until that request's completion handler runs, whether the call succeeded or failed.
		/// </summary>
		private bool _IsUpdating;

		private RelayCommand _AssociateSampleTypeCommand;
		private RelayCommand _DissociateSampleTypeCommand;

		private RelayCommand _AssociateParticleTypeCommand;
		private RelayCommand _DissociateParticleTypeCommand;

		private AnimalTypeCollection _AnimalTypes;
		private AnimalType _SelectedAnimalType;
		private ParticleTypeCollection _NotLinkedParticleTypes;
		/// <summary>
		/// Backs LinkedParticleTypes: the particle types linked to the current animal type and
		/// linked sample type pair.
		/// </summary>
		private ParticleTypeCollection _LinkedSampleTypeParticleTypes;
		private ParticleType _SelectedUnlinkedParticleType;
		private ParticleType _selectedLinkedParticleType;
		private SampleTypeCollection _NotLinkedSampleTypes;
		private SampleTypeCollection _LinkedSampleTypes;
		private SampleType _SelectedUnlinkedSampleType;
		private SampleType _selectedLinkedSampleType;

		private String _SampleTypeName;

		#region constructors
		/// <summary>
		/// Commands are built before the lookup download starts, so a binding view finds them at
		/// once. AnimalTypes stays null until the download handler fills it.
		/// </summary>
		public AnimalTypeSampleTypeViewModel(Int32 AgentID)
		{			
			this.AgentID = AgentID;
			SetupCommands();
			LoadLookups();	
		}
		#endregion

		#region loaders

		private void LoadLookups()
		{
			LoadAnimalTypes();
		}
		#endregion

		private void SetupCommands()
		{
			// Each RelayCommand is given only its execute action, so every Execute method repeats
			// its own CanExecute check and returns quietly when a needed selection is missing.
			DissociateSampleTypeCommand = new RelayCommand(new Action(DissociateSampleTypeCommandExecute));
			AssociateSampleTypeCommand = new RelayCommand(new Action(AssociateSampleTypeCommandExecute));
			DissociateParticleTypeCommand = new RelayCommand(new Action(DissociateParticleTypeCommandExecute));
			AssociateParticleTypeCommand = new RelayCommand(new Action(AssociateParticleTypeCommandExecute));
		}

		#region loading

		private void LoadAnimalTypes() 
		{
			// Returns as soon as the download starts; AnimalTypes is assigned later by the
			// completion handler.
			var wc = WebFactory.ReturnWebClient();
			wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(wc_AnimalTypes_DownloadStringCompleted);
			wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/returnActiveAnimalTypes/"));
		}

		/// <summary>
		/// Detaches itself and disposes the client, so this WebClient serves one request. No user
		/// state is compared here, because the animal type list does not depend on any selection.
		/// </summary>
		void wc_AnimalTypes_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
		{
			var wc = (WebClient)sender;
			wc.DownloadStringCompleted -= new DownloadStringCompletedEventHandler(wc_AnimalTypes_DownloadStringCompleted);
			if (e.Error == null)
			{
				this.AnimalTypes = JsonConvert.DeserializeObject<AnimalTypeCollection>(e.Result);
			}
			else
			{
				// On failure AnimalTypes keeps its previous value, which is null on first load,
				// and the error is handed to WebErrorHelper.
				WebErrorHelper.ProcessWebError(e.Error);
			}
			wc.Dispose();
		}

		#endregion
		#region Properties

		public bool IsUpdating
		{
			get { return _IsUpdating; }
			set
			{
				// PropertyChanged is raised only on a real change, so setting the same value twice
				// notifies once.
				if (value != IsUpdating)
				{
					_IsUpdating = value;
					RaisePropertyChanged(() => IsUpdating);
				}
			}
		}
		#endregion

		#region Commands

		#region AssociateSampleTypeCommand

		public RelayCommand AssociateSampleTypeCommand
		{
			get { return _AssociateSampleTypeCommand; }
			set
			{
				_AssociateSampleTypeCommand = value;
				RaisePropertyChanged(() => AssociateSampleTypeCommand);
			}
		}

		private bool AssociateSampleTypeCommandCanExecute()
		{
			// Linking a sample type needs both the animal type and an unlinked sample type chosen.
			return SelectedUnlinkedSampleType != null && SelectedAnimalType != null;
		}

		private void AssociateSampleTypeCommandExecute()
		{
			if (!AssociateSampleTypeCommandCanExecute())
			{
				return;
			}
			AssociateAnimalTypeSampleType();
		}
		#endregion

		#region DissociateSampleTypeCommand

		public RelayCommand DissociateSampleTypeCommand
		{
			get { return _DissociateSampleTypeCommand; }
			set
			{
				_DissociateSampleTypeCommand = value;
				RaisePropertyChanged(() => DissociateSampleTypeCommand);
			}
		}

		private bool DissociateSampleTypeCommandCanExecute()
		{
			return SelectedLinkedSampleType != null;
		}

		private void DissociateSampleTypeCommandExecute()
		{
			if (!DissociateSampleTypeCommandCanExecute())
			{
				return;
			}
			DissociateAnimalTypeSampleType();
		}
		#endregion

		#region AssociateParticleTypeCommand

		public RelayCommand AssociateParticleTypeCommand
		{
			get { return _AssociateParticleTypeCommand; }
			set
			{
				_AssociateParticleTypeCommand = value;
				RaisePropertyChanged(() => AssociateParticleTypeCommand);
			}
		}

		private bool AssociateParticleTypeCommandCanExecute()
		{
			// All three selections are required because a particle link is keyed by animal type,
			// sample type and particle type together, as the add request's query shows.
			return SelectedUnlinkedParticleType != null && SelectedAnimalType != null && SelectedLinkedSampleType != null;
		}

		private void AssociateParticleTypeCommandExecute()
		{
			if (!AssociateParticleTypeCommandCanExecute())
			{
				return;
			}
			AssociateSampleTypeParticleType();
		}
		#endregion

		#region DissociateParticleTypeCommand

		public RelayCommand DissociateParticleTypeCommand
		{
			get { return _DissociateParticleTypeCommand; }
			set
			{
				_DissociateParticleTypeCommand = value;
				RaisePropertyChanged(() => DissociateParticleTypeCommand);
			}
		}

		private bool DissociateParticleTypeCommandCanExecute()
		{
			return SelectedLinkedParticleType != null;
		}

		private void DissociateParticleTypeCommandExecute()
		{
			if (!DissociateParticleTypeCommandCanExecute())
			{
				return;
			}
			DissociateSampleTypeParticleType();
		}
		#endregion

		/// <summary>
		/// With no animal type chosen the list is cleared and no request is sent. The selected
		/// animal type object goes along as user state so the handler can tell whether the reply
		/// still matches.
		/// </summary>
		private void LoadSampleTypesNotLinked()
		{
			if (SelectedAnimalType == null)
			{
				NotLinkedSampleTypes = null;
				return;
			}
			var wc = WebFactory.ReturnWebClient();
			wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(SampleTypes_wc_DownloadStringCompleted);
			wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/returnSampleTypesNotLinkedByAT/?AnimalTypeID=" + SelectedAnimalType.AnimalTypeID.ToString() + "&AgentID=" + AgentID.ToString()), SelectedAnimalType);
		}

		void SampleTypes_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
		{
			var wc = (WebClient)sender;
			wc.DownloadStringCompleted -= new DownloadStringCompletedEventHandler(SampleTypes_wc_DownloadStringCompleted);
			if (e.Error == null)
			{
				// Drops stale replies. Example: a request is sent for animal type A, then the user
				// picks B; when A's reply arrives, A is compared with B and discarded, and B's own
				// request fills the list.
				if (Equals(e.UserState, SelectedAnimalType))
					NotLinkedSampleTypes = JsonConvert.DeserializeObject<SampleTypeCollection>(e.Result);
			}
			else
			{
				WebErrorHelper.ProcessWebError(e.Error);
			}
			wc.Dispose();
		}
		private void LoadLinkedSampleTypes()
		{
			if (SelectedAnimalType == null)
			{
				LinkedSampleTypes = null;
				return;
			}
			var wc = WebFactory.ReturnWebClient();
			wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(AnimalTypeSampleTypes_wc_DownloadStringCompleted);
			wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/returnSampleTypesByAnimalTypeID/?AnimalTypeID=" + SelectedAnimalType.AnimalTypeID.ToString() + "&AgentID=" + AgentID.ToString()), SelectedAnimalType);
		}

		void AnimalTypeSampleTypes_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
		{
			var wc = (WebClient)sender;
			wc.DownloadStringCompleted -= new DownloadStringCompletedEventHandler(AnimalTypeSampleTypes_wc_DownloadStringCompleted);
			if (e.Error == null)
			{
				// Same stale-reply check as for the unlinked sample types, keyed on the animal
				// type.
				if (Equals(e.UserState, SelectedAnimalType))
					LinkedSampleTypes = JsonConvert.DeserializeObject<SampleTypeCollection>(e.Result);
			}
			else
			{
				WebErrorHelper.ProcessWebError(e.Error);
			}
			wc.Dispose();
		}

		
		/// <summary>
		/// No null check here: the only caller is the SelectedLinkedSampleType setter, and it calls
		/// this only with a non-null value. The query also reads SelectedAnimalType.AnimalTypeID.
		/// The user state is the linked sample type, not the animal type.
		/// </summary>
		private void LoadNotLinkedParticleTypes()
		{
			var wc = WebFactory.ReturnWebClient();
			wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(ParticleTypes_wc_DownloadStringCompleted);
			wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/returnParticleTypesNotLinkedByATST/?SampleTypeID=" + SelectedLinkedSampleType.SampleTypeID.ToString() + "&animalTypeId=" + SelectedAnimalType.AnimalTypeID.ToString() + "&AgentID=" + AgentID.ToString()), SelectedLinkedSampleType); 
		}

		void ParticleTypes_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
		{
			var wc = (WebClient)sender;
			wc.DownloadStringCompleted -= new DownloadStringCompletedEventHandler(ParticleTypes_wc_DownloadStringCompleted);
			if (e.Error == null)
			{
				// Compares with the sample type chosen when the request was sent, so replies for
				// an earlier sample type are discarded.
				if (Equals(e.UserState, SelectedLinkedSampleType))
					NotLinkedParticleTypes = JsonConvert.DeserializeObject<ParticleTypeCollection>(e.Result);
			}
			else
			{
				WebErrorHelper.ProcessWebError(e.Error);
			}
			wc.Dispose();
		}
		/// <summary>
		/// Unlike LoadNotLinkedParticleTypes, this clears its list itself when no linked sample
		/// type is chosen.
		/// </summary>
		private void LoadLinkedParticleTypes()
		{
			if (SelectedLinkedSampleType == null)
			{
				LinkedParticleTypes = null;
				return;
			}
			var wc = WebFactory.ReturnWebClient();
			wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(SampleTypeParticleTypes_wc_DownloadStringCompleted);
			wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/returnParticleTypesByATST/?sampleTypeID=" + SelectedLinkedSampleType.SampleTypeID.ToString() + "&animalTypeId=" + SelectedAnimalType.AnimalTypeID.ToString() + "&AgentID=" + AgentID.ToString()), SelectedLinkedSampleType);
		}

		void SampleTypeParticleTypes_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
		{
			var wc = (WebClient)sender;
			wc.DownloadStringCompleted -= new DownloadStringCompletedEventHandler(SampleTypeParticleTypes_wc_DownloadStringCompleted);
			if (e.Error == null)
			{
				if (Equals(e.UserState, SelectedLinkedSampleType))
					LinkedParticleTypes = JsonConvert.DeserializeObject<ParticleTypeCollection>(e.Result);
			}
			else
			{
				WebErrorHelper.ProcessWebError(e.Error);
			}
			wc.Dispose();
		}
		#endregion

		#region Properties

		#region AnimalTypes

		public AnimalTypeCollection AnimalTypes
		{
			get { return _AnimalTypes; }
			set
			{
				// object.Equals compares collections by reference unless their type overrides
				// Equals. So each freshly deserialized collection counts as a change and notifies
				// the view.
				if (!object.Equals(value, AnimalTypes))
				{
					_AnimalTypes = value;
					RaisePropertyChanged(() => AnimalTypes);
				}
			}
		}

		#endregion
		#region SelectedAnimalType

		public AnimalType SelectedAnimalType
		{
			get { return _SelectedAnimalType; }
			set
			{
				if (!object.Equals(value, SelectedAnimalType))
				{
					_SelectedAnimalType = value;
					RaisePropertyChanged(() => SelectedAnimalType);
					// Both particle lists belong to the previous animal type, so they are cleared
					// at once. The two sample type lists keep their old contents until the new
					// downloads complete.
					LinkedParticleTypes = null;
					NotLinkedParticleTypes = null;
					LoadSampleTypesNotLinked();
					LoadLinkedSampleTypes();
				}
			}
		}

		#endregion	

		public ParticleTypeCollection NotLinkedParticleTypes
		{
			get { return _NotLinkedParticleTypes; }
			set
			{
				if (!object.Equals(value, NotLinkedParticleTypes))
				{
					_NotLinkedParticleTypes = value;
					RaisePropertyChanged(() => NotLinkedParticleTypes);
				}
			}
		}

		public ParticleTypeCollection LinkedParticleTypes
		{
			get { return _LinkedSampleTypeParticleTypes; }
			set
			{
				if (!object.Equals(value, LinkedParticleTypes))
				{
					_LinkedSampleTypeParticleTypes = value;
					RaisePropertyChanged(() => LinkedParticleTypes);
				}
			}
		}

		/// <summary>
		/// Compares against the field rather than the getter, which gives the same result.
		/// </summary>
		public ParticleType SelectedUnlinkedParticleType
		{
			get { return _SelectedUnlinkedParticleType; }
			set
			{
				if (!object.Equals(value, _SelectedUnlinkedParticleType))
				{
					_SelectedUnlinkedParticleType = value;
					RaisePropertyChanged(() => SelectedUnlinkedParticleType);
				}
			}
		}

		public ParticleType SelectedLinkedParticleType
		{
			get { return _selectedLinkedParticleType; }
			set
			{
				if (!object.Equals(value, SelectedLinkedParticleType))
				{
					_selectedLinkedParticleType = value;
					RaisePropertyChanged(() => SelectedLinkedParticleType);
				}
			}
		}


		public SampleTypeCollection NotLinkedSampleTypes
		{
			get { return _NotLinkedSampleTypes; }
			set
			{
				if (!object.Equals(value, NotLinkedSampleTypes))
				{
					_NotLinkedSampleTypes = value;
					RaisePropertyChanged(() => NotLinkedSampleTypes);
				}
			}
		}

		public SampleTypeCollection LinkedSampleTypes
		{
			get { return _LinkedSampleTypes; }
			set
			{
				if (!object.Equals(value, LinkedSampleTypes))
				{
					_LinkedSampleTypes = value;
					RaisePropertyChanged(() => LinkedSampleTypes);
				}
			}
		}

		public SampleType SelectedUnlinkedSampleType
		{
			get { return _SelectedUnlinkedSampleType; }
			set
			{
				if (!object.Equals(value, SelectedUnlinkedSampleType))
				{
					_SelectedUnlinkedSampleType = value;
					RaisePropertyChanged(() => SelectedUnlinkedSampleType);
				}
			}
		}

		public SampleType SelectedLinkedSampleType
		{
			get { return _selectedLinkedSampleType; }
			set
			{
				if (!object.Equals(value, SelectedLinkedSampleType))
				{
					_selectedLinkedSampleType = value;
					RaisePropertyChanged(() => SelectedLinkedSampleType);

					// A non-null choice reloads both particle lists for that sample type. Clearing
					// the choice empties them without any request.
					if (value != null)
					{
						LoadNotLinkedParticleTypes();
						LoadLinkedParticleTypes();
					}
					else
					{
						LinkedParticleTypes = null;
						NotLinkedParticleTypes = null;
					}

				}
			}
		}

		public String SampleTypeName
		{
			get { return _SampleTypeName; }
			set
			{
				if (!String.Equals(value, SampleTypeName))
				{
					_SampleTypeName = value;
					RaisePropertyChanged(() => SampleTypeName);
				}
			}
		}
		#endregion

		
		/// <summary>
		/// Sends the remove request for the chosen animal type and linked sample type. If another
		/// add or remove is still pending, it shows a message and drops the call, so this view
		/// model has at most one change request outstanding.
		/// </summary>
		private void DissociateAnimalTypeSampleType()
		{
			if (IsUpdating)
			{
				System.Windows.MessageBox.Show("Updating in progress. " + Environment.NewLine + "Please wait.");
				return;
			}
			// Set before the request starts and reset only in the completion handler.
			IsUpdating = true;
			var wc = WebFactory.ReturnWebClient();
			wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(DissociateAnimalTypeSampleType_wc_DownloadStringCompleted);
			wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/removeAnimalTypeSampleType/?AnimalTypeID=" + SelectedAnimalType.AnimalTypeID.ToString() + "&SampleTypeID=" + SelectedLinkedSampleType.SampleTypeID.ToString() + "&AgentID=" + AgentID.ToString()), SelectedAnimalType);
		}

		void DissociateAnimalTypeSampleType_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
		{
			// Reset first, so the busy flag is released on both the success and the error path.
			IsUpdating = false; 
			var wc = (WebClient)sender;
			wc.DownloadStringCompleted -= new DownloadStringCompletedEventHandler(DissociateAnimalTypeSampleType_wc_DownloadStringCompleted);
			if (e.Error == null)
			{
				// The server replies with the sample type that was unlinked. A null result leaves
				// both lists unchanged.
				SampleType UnlinkedSampleType = JsonConvert.DeserializeObject<SampleType>(e.Result);
				// If the animal type changed while the request ran, the server-side change stands.
				// The local lists, which now show another animal type, are left alone.
				if (UnlinkedSampleType != null && Equals(e.UserState, SelectedAnimalType))
				{
					NotLinkedSampleTypes.Add(UnlinkedSampleType);
					// Moves the item locally instead of reloading. It is appended to the unlinked
					// list, and the first linked entry with the same SampleTypeID is removed; with
					// no match, only the append happens.
					var tmpItem = LinkedSampleTypes.Where(v => v.SampleTypeID == UnlinkedSampleType.SampleTypeID);
					if (tmpItem.Any())
					{
						LinkedSampleTypes.Remove(tmpItem.First());
					}
				}
			}
			else
			{
				WebErrorHelper.ProcessWebError(e.Error);
			}
			wc.Dispose();
		}

		private void AssociateAnimalTypeSampleType()
		{
			if (IsUpdating)
			{
				System.Windows.MessageBox.Show("Updating in progress. " + Environment.NewLine + "Please wait.");
				return;
			}
			IsUpdating = true;
			var wc = WebFactory.ReturnWebClient();
			wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(addAnimalTypeSampleType_wc_DownloadStringCompleted);
			wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/addAnimalTypeSampleType/?AnimalTypeID=" + SelectedAnimalType.AnimalTypeID.ToString() + "&SampleTypeID=" + SelectedUnlinkedSampleType.SampleTypeID.ToString() + "&AgentID=" + AgentID.ToString()), SelectedAnimalType);
		}

		void addAnimalTypeSampleType_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
		{
			IsUpdating = false;
			var wc = (WebClient)sender;
			wc.DownloadStringCompleted -= new DownloadStringCompletedEventHandler(addAnimalTypeSampleType_wc_DownloadStringCompleted);
			if (e.Error == null)
			{
				// Mirror of the dissociate handler. The returned sample type is appended to the
				// linked list, and its first match by SampleTypeID is removed from the unlinked
				// list.
				SampleType AnimalTypeSampleType = JsonConvert.DeserializeObject<SampleType>(e.Result);
				if (AnimalTypeSampleType != null && Equals(e.UserState, SelectedAnimalType))
				{
					
					LinkedSampleTypes.Add(AnimalTypeSampleType);
					var tmpItem = NotLinkedSampleTypes.Where(v => v.SampleTypeID == AnimalTypeSampleType.SampleTypeID);
					if (tmpItem.Any())
					{
						NotLinkedSampleTypes.Remove(tmpItem.First());
					}
				}
			}
			else
			{
				WebErrorHelper.ProcessWebError(e.Error);
			}
			wc.Dispose();
		}

		private void DissociateSampleTypeParticleType()
		{
			if (IsUpdating)
			{
				System.Windows.MessageBox.Show("Updating in progress. " + Environment.NewLine + "Please wait.");
				return;
			}
			IsUpdating = true;
			var wc = WebFactory.ReturnWebClient();
			wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(RemoveSampleTypeParticleType_wc_DownloadStringCompleted);
			// The user state is the linked sample type, because the particle lists belong to that
			// sample type rather than to the animal type.
			wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/removeAnimalTypeSampleTypeParticleType/?animalTypeID=" + SelectedAnimalType.AnimalTypeID.ToString() + "&SampleTypeID=" + SelectedLinkedSampleType.SampleTypeID.ToString() + "&ParticleTypeID=" + SelectedLinkedParticleType.ParticleTypeID.ToString() + "&AgentID=" + AgentID.ToString()), SelectedLinkedSampleType);
		}

		void RemoveSampleTypeParticleType_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
		{
			IsUpdating = false;
			var wc = (WebClient)sender;
			wc.DownloadStringCompleted -= new DownloadStringCompletedEventHandler(RemoveSampleTypeParticleType_wc_DownloadStringCompleted);
			if (e.Error == null)
			{
				ParticleType removedParticleType = JsonConvert.DeserializeObject<ParticleType>(e.Result);
				// Checked against the sample type, so a reply that arrives after the user chose
				// another linked sample type leaves the particle lists untouched.
				if (removedParticleType != null && Equals(e.UserState, SelectedLinkedSampleType))
				{
					NotLinkedParticleTypes.Add(removedParticleType);
					var tmpItem = LinkedParticleTypes.Where(v => v.ParticleTypeID == removedParticleType.ParticleTypeID);
					if (tmpItem.Any())
					{
						LinkedParticleTypes.Remove(tmpItem.First());
					}
				}
			}
			else
			{
				WebErrorHelper.ProcessWebError(e.Error);
			}
			wc.Dispose();
		}

		private void AssociateSampleTypeParticleType()
		{
			if (IsUpdating)
			{
				System.Windows.MessageBox.Show("Updating in progress. " + Environment.NewLine + "Please wait.");
				return;
			}
			IsUpdating = true;
			var wc = WebFactory.ReturnWebClient();
			wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(addSampleTypeParticleType_wc_DownloadStringCompleted);
			wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/addAnimalTypeSampleTypeParticleType/?animalTypeId=" + SelectedAnimalType.AnimalTypeID.ToString() + "&sampleTypeId=" + SelectedLinkedSampleType.SampleTypeID.ToString() + "&ParticleTypeID=" + SelectedUnlinkedParticleType.ParticleTypeID.ToString() + "&AgentID=" + AgentID.ToString()), SelectedLinkedSampleType);
		}

		void addSampleTypeParticleType_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
		{
			IsUpdating = false;
			var wc = (WebClient)sender;
			wc.DownloadStringCompleted -= new DownloadStringCompletedEventHandler(addSampleTypeParticleType_wc_DownloadStringCompleted);
			if (e.Error == null)
			{
				// The server returns the particle type just linked. It is appended to the linked
				// particle list, and the first unlinked entry with the same ParticleTypeID is
				// removed.
				ParticleType LinkedParticleType = JsonConvert.DeserializeObject<ParticleType>(e.Result);
				if (LinkedParticleType != null && Equals(e.UserState, SelectedLinkedSampleType))
				{
					LinkedParticleTypes.Add(LinkedParticleType);
					var tmpItem = NotLinkedParticleTypes.Where(v => v.ParticleTypeID == LinkedParticleType.ParticleTypeID);
					if (tmpItem.Any())
					{
						NotLinkedParticleTypes.Remove(tmpItem.First());
					}
				}
			}
			else
			{
				WebErrorHelper.ProcessWebError(e.Error);
			}
			wc.Dispose();
		}


		/// <summary>
		/// Disposes the four commands only on an explicit dispose. Each download's WebClient is
		/// disposed by its own completion handler.
		/// </summary>
		protected override void DoDispose(bool disposing)
		{
			if (disposing)
			{
				AssociateSampleTypeCommand.Dispose();
				DissociateSampleTypeCommand.Dispose();
				AssociateParticleTypeCommand.Dispose();
				DissociateParticleTypeCommand.Dispose();
			}
		}
	}
}
