/*
 * Saves, deletes and reads lab-lite records: client companies, representatives, test submissions,
 * samples, individuals and mobs. Each public call opens its own context through
 * Helper.CreateLabLiteContext. A locally created record gets a negative id: the smallest stored
 * negative id is found, raised to -10 if it is higher, and one is subtracted, so ids run -11, -12
 * and so on. An existing record is updated by passing the stored entity to data.Clone and saving,
 * and the stored entity is returned in place of the caller's object. The read helpers wrap each
 * sync object's ReturnData.
 */
using System.Collections.Generic;
using System.Linq;
using FecpakG2DataSync.Entities;
using FecpakG2DataSync.Entities.Shared;
using FecpakG2DataSync.Helpers;
using FecpakG2DataSync.Sync.Interface;
using FecpakG2DataSync.Validation.Shared;
using ObvoTia.Helpers;

namespace FecpakG2DataSync.Sync
{
	public partial class SharedSyncData
	{
		public ClientCompany AddClientCompany(ClientCompany data)
		{
			// A negative id means the company was already created locally, so it takes the update
			// path. If no stored company has that id, UpdateClientCompany returns data unchanged
			// and nothing is saved.
			if (data.Id < 0)
			{
				data = UpdateClientCompany(data);
			}
			else
			{
				using (var context = Helper.CreateLabLiteContext())
				{
					// The filter is on Id, so the minimum is taken over every locally created
					// company, whatever its client.
					var clientCompanies = ReturnClientCompanies(context).Where(v => v.Id < 0);
					var minId = -10;

					if (clientCompanies.Any())
					{
						minId = clientCompanies.Min(v => v.Id);
					}

					// The clamp makes the first local id -11 when no negative ids exist or all are
					// between -9 and -1. Example: stored ids -12 and -15 give a minimum of -15, so
					// the new id is -16; none give -10, so it is -11.
					if (minId > -10)
					{
						minId = -10;
					}

					data.Id = minId - 1;

					clientCompanySync.AddRecord(data, context);
					context.SaveChanges();
				}
			}

			return data;
		}

		public ClientCompany UpdateClientCompany(ClientCompany data)
		{
			using (var context = Helper.CreateLabLiteContext())
			{
				// The match is by id alone; when none is found, the caller's object comes back
				// untouched.
				var clientCompany = ReturnClientCompanies(context).Where(v => v.Id == data.Id);

				if (clientCompany.Any())
				{
					var result = clientCompany.First();
					// The stored entity is tracked by this context, so SaveChanges persists
					// whatever Clone writes into it.
					data.Clone(result);
					context.SaveChanges();
					data = result;
				}

				return data;
			}
		}

		public ClientCompanyRepresentative AddClientCompanyRep(ClientCompanyRepresentative data)
		{
			if (data.Id < 0)
			{
				data = UpdateClientCompanyRepresentative(data);
			}
			else
			{
				using (var context = Helper.CreateLabLiteContext())
				{
					// The minimum here comes from ReturnAllClientCompanyRepresentatives rather
					// than from this context, but the clamp and the decrement are the same as for
					// companies.
					var clientCompanyReps = ReturnAllClientCompanyRepresentatives().Where(v => v.Id < 0);
					var minId = -10;

					if (clientCompanyReps.Any())
					{
						minId = clientCompanyReps.Min(v => v.Id);
					}

					if (minId > -10)
					{
						minId = -10;
					}

					data.Id = minId - 1;

					clientCompanyRepSync.AddRecord(data, context);
					context.SaveChanges();
				}
			}

			return data;
		}

		public ClientCompanyRepresentative UpdateClientCompanyRepresentative(ClientCompanyRepresentative data)
		{
			using (var context = Helper.CreateLabLiteContext())
			{
				var clientCompanyRep = ReturnClientCompanyRepresentatives(context).Where(v => v.Id == data.Id);

				if (clientCompanyRep.Any())
				{
					var result = clientCompanyRep.First();
					data.Clone(result);
					context.SaveChanges();
					data = result;
				}

				return data;
			}
		}

		/// <summary>
		/// Each rule either adds an error or removes that field's error, so running this again on
		/// the same object after edits clears stale messages. A value of -1 in an id marks a "new"
		/// entry that still has to be added. The result is the negation of data.HasErrors after
		/// these updates.
		/// </summary>
		public static bool ValidateTestSubmission(TestSubmissionSync data)
		{
			if (!data.MobID.HasValue)
			{
				data.AddError(() => data.MobID, "A Composite/Mob Name is required");
			}
			else if (data.MobID.Value == -1)
			{
				data.AddError(() => data.MobID, "Please add new Composite/Mob name");
			}
			else
			{
				data.RemoveError(() => data.MobID);
			}

			// IndividualID is checked only for individual submissions; otherwise any earlier error
			// on it is cleared.
			if (data.IsIndividual)
			{
				if (!data.IndividualID.HasValue)
				{
					data.AddError(() => data.IndividualID, "Please select or add an individual.");
				}
				else if (data.IndividualID.HasValue && data.IndividualID.Value == -1)
				{
					data.AddError(() => data.IndividualID, "Please add new Individual name");
				}
				else
				{
					data.RemoveError(() => data.IndividualID);
				}
			}
			else
			{
				data.RemoveError(() => data.IndividualID);
			}

			// BreedID and DrenchID are optional: null passes and only -1 fails.
			if (data.BreedID.HasValue && data.BreedID.Value == -1)
			{
				data.AddError(() => data.BreedID, "Please add new Breed name");
			}
			else
			{
				data.RemoveError(() => data.BreedID);
			}

			if (data.DrenchID.HasValue && data.DrenchID.Value == -1)
			{
				data.AddError(() => data.DrenchID, "Please add new Drench name");
			}
			else
			{
				data.RemoveError(() => data.DrenchID);
			}

			// Null or whitespace-only comments pass; otherwise more than 600 characters fails, so
			// exactly 600 is accepted.
			if (!string.IsNullOrWhiteSpace(data.TestComments))
			{
				if(data.TestComments.Length > 600)
				{
					data.AddError(() => data.TestComments, "The Comments field is limited to 600 characters");
				}
				else
				{
					data.RemoveError(() => data.TestComments);
				}
			}
			else
			{
				data.RemoveError(() => data.TestComments);
			}

			// The Paddock text has the same shape of rule with a 100-character limit.
			if(!string.IsNullOrWhiteSpace(data.Paddock))
			{
				if(data.Paddock.Length > 100)
				{
					data.AddError(() => data.Paddock, "The Paddock field is limited to 100 characters");
				}
				else
				{
					data.RemoveError(() => data.Paddock);
				}
			}
			else
			{
				data.RemoveError(() => data.Paddock);
			}

			// PaddockID may be null; only the -1 placeholder is rejected.
			if (data.PaddockID.HasValue)
			{
				if (data.PaddockID.Value == -1)
				{
					data.AddError(() => data.PaddockID, "Please add new Paddock name");
				}
				else
				{
					data.RemoveError(() => data.PaddockID);
				}
			}
			else
			{
				data.RemoveError(() => data.PaddockID);
			}

			return !data.HasErrors;
		}

		public TestSubmissionFull SaveSubmission(TestSubmissionFull data)
		{
			// On validation errors the object is returned unsaved, and the caller must check
			// HasErrors to tell this apart from a successful save.
			TestSubmissionFullValidation.DoValidation(data);

			if (data.HasErrors)
			{
				return data;
			}

			using (var context = Helper.CreateLabLiteContext())
			{
				// A stored submission with this LabId is updated, and the method returns before
				// any new id is assigned.
				var sub = ReturnSubmission(context, data.LabId);

				if (sub != null)
				{
					data.Clone(sub);
					context.SaveChanges();

					data = sub;

					return data;
				}

				// New LabIds follow the same scheme: stored negatives -11 and -13 give -14.
				var testSubmissions = ReturnSubmissions(context).Where(v => v.LabId < 0);
				var minId = -10;

				if (testSubmissions.Any())
				{
					minId = testSubmissions.Min(v => v.LabId);
				}

				if (minId > -10)
				{
					minId = -10;
				}

				data.LabId = minId - 1;
				// DateReceived is set, in UTC, only when a submission is created; updates keep the
				// stored value.
				data.DateReceived = System.DateTime.UtcNow;

				testSubmissionFullSync.AddRecord(data, context);
				context.SaveChanges();
			}

			return data;
		}

		/// <summary>
		/// Does nothing if no submission has this labId. Each sample is removed through the context
		/// overload, which only marks removals, so one SaveChanges commits the samples and the
		/// submission together.
		/// </summary>
		public void DeleteSubmission(int labId)
		{
			using (var context = Helper.CreateLabLiteContext())
			{
				var sub = ReturnSubmission(context, labId);

				if (sub != null)
				{
					// ToList loads the samples before the loop so the query is not enumerated
					// while entities are being removed.
					var samples = ReturnSamplesForSubmission(context, labId).ToList();

					foreach (var sample in samples)
					{
						DeleteSample(context, sample.SampleId);
					}

					context.TestSubmissions.Remove(sub);
					context.SaveChanges();
				}
			}
		}

		/// <summary>
		/// Wraps the context overload in its own context and commits straight away.
		/// </summary>
		public void DeleteSample(int sampleId)
		{
			using (var context = Helper.CreateLabLiteContext())
			{
				DeleteSample(context, sampleId);
				context.SaveChanges();
			}
		}

		/// <summary>
		/// Marks for removal every MeldatroData row of the sample, together with its status, its
		/// focus-stacked image and its images, and then the sample itself. Nothing is saved here;
		/// the caller must call SaveChanges on the same context.
		/// </summary>
		public void DeleteSample(FecpakG2LabLiteDataSyncContext context, int sampleId)
		{
			var sample = ReturnSample(context, sampleId);

			// ToList copies the rows so that removing them does not change the collection being
			// looped over; ms.Images is copied for the same reason.
			foreach (var ms in context.MeldatroData.Where(v => v.SampleId == sample.SampleId).ToList())
			{
				context.MeldatroStatuses.Remove(ms.Status);

				if (ms.FocusStackedImage != null)
				{
					context.MeldatroImages.Remove(ms.FocusStackedImage);
				}

				foreach (var msI in ms.Images.ToList())
				{
					context.MeldatroImages.Remove(msI);
				}

				context.MeldatroData.Remove(ms);
			}

			context.Samples.Remove(sample);
		}

		/// <summary>
		/// Validation errors return the object unsaved. An existing sample is updated and the
		/// method returns at once, so the individual fields below are copied only when a sample is
		/// first created.
		/// </summary>
		public SampleFull SaveSample(SampleFull data)
		{
			SampleFullValidation.DoValidation(data);

			if (data.HasErrors)
			{
				return data;
			}

			using (var context = Helper.CreateLabLiteContext())
			{
				var sample = ReturnSample(context, data.SampleId);

				if (sample != null)
				{
					data.Clone(sample);
					context.SaveChanges();

					data = sample;

					return data;
				}

				// The filter and the minimum are both on SampleId, so every locally created
				// sample sets the floor for the next id.
				var samples = ReturnSamples(context).Where(v => v.SampleId < 0);
				// Same id scheme as the other records: with no stored negative SampleId the new
				// sample gets -11.
				var minId = -10;

				if (samples.Any())
				{
					minId = samples.Min(v => v.SampleId);
				}

				if (minId > -10)
				{
					minId = -10;
				}

				data.SampleId = minId - 1;

				sampleFullSync.AddRecord(data, context);
				context.SaveChanges();
			}

			// The second context runs only after the sample has been committed.
			using (var context = Helper.CreateLabLiteContext())
			{
				// Non-individual samples, or samples without an IndividualId, leave the individual
				// untouched; an unknown IndividualId is also skipped.
				if (!data.IsIndividual || !data.IndividualId.HasValue)
				{
					return data;
				}

				var individual = ReturnIndividual(context, data.IndividualId.Value);

				if (individual == null)
				{
					return data;
				}

				// The individual takes on the sample's treatment, birth, paddock and drench
				// values, overwriting its own even when the sample's values are null.
				individual.LastTreated = data.LastTreated;
				individual.DateOfBirth = data.DateOfBirth;
				individual.YearOfBirth = data.YearOfBirth;
				individual.PaddockId = data.PaddockId;
				individual.DrenchId = data.DrenchId;

				context.SaveChanges();
			}

			return data;
		}

		public IEnumerable<Individual> ReturnIndividuals(System.Data.Entity.DbContext context)
		{
			return individualSync.ReturnData(context).Select(v => v);
		}

		public IEnumerable<Individual> ReturnIndividuals()
		{
			using (var context = Helper.CreateLabLiteContext())
			{
				return ReturnIndividuals(context).Select(v => v);
			}
		}

		public IEnumerable<ClientCompany> ReturnClientCompanies(System.Data.Entity.DbContext context)
		{
			return clientCompanySync.ReturnData(context).Select(v => v);
		}

		public IEnumerable<ClientCompany> ReturnClientCompanies(System.Data.Entity.DbContext context, int clientId)
		{
			return ReturnClientCompanies(context).Where(v => v.ClientId == clientId);
		}

		public IEnumerable<ClientCompany> ReturnClientCompanies(int clientId)
		{
			using (var context = Helper.CreateLabLiteContext())
			{
				return ReturnClientCompanies(context, clientId).Select(v => v);
			}
		}

		/// <summary>
		/// Compares ServiceTypeId with C# lifted equality, so a null serviceTypeId matches only
		/// submissions whose ServiceTypeId is also null.
		/// </summary>
		public bool ClientCompanyUsed(int clientId, int companyId, int? serviceTypeId)
		{
			return ReturnSubmissionsByClient(clientId).Where(v => v.CompanyId == companyId && v.ServiceTypeId == serviceTypeId).Any();
		}

		private IEnumerable<TestSubmissionFull> ReturnSubmissionsByClient(int clientId)
		{
			return ReturnSubmissions().Where(v => v.ClientId == clientId);
		}

		public bool ClientHasSubmissions(int clientId)
		{
			return ReturnSubmissionsByClient(clientId).Any();
		}

		public IEnumerable<Breed> ReturnBreeds(System.Data.Entity.DbContext context)
		{
			return breedSync.ReturnData(context).Select(v => v);
		}

		public IEnumerable<ClientCompanyRepresentative> ReturnClientCompanyRepresentatives(System.Data.Entity.DbContext context)
		{
			return clientCompanyRepSync.ReturnData(context).Select(v => v);
		}

		public IEnumerable<ClientCompanyRepresentative> ReturnClientCompanyRepresentatives(System.Data.Entity.DbContext context, int clientId)
		{
			return ReturnClientCompanyRepresentatives(context).Where(v => v.ClientId == clientId);
		}

		public IEnumerable<ClientCompanyRepresentative> ReturnClientCompanyRepresentatives(int clientId)
		{
			using (var context = Helper.CreateLabLiteContext())
			{
				return ReturnClientCompanyRepresentatives(context, clientId).Select(v => v);
			}
		}

		/// <summary>
		/// Returns the first individual with this id, or null when there is none.
		/// </summary>
		public Individual ReturnIndividual(System.Data.Entity.DbContext context, int id)
		{
			var items = ReturnIndividuals(context).Where(v => v.Id == id);

			if (items.Any())
			{
				return items.First();
			}

			return null;
		}

		public Individual ReturnIndividual(int id)
		{
			using (var context = Helper.CreateLabLiteContext())
			{
				return ReturnIndividual(context, id);
			}
		}

		/// <summary>
		/// Individuals with no MobId are left out.
		/// </summary>
		public IEnumerable<Individual> ReturnIndividualsByMob(System.Data.Entity.DbContext context, int mobId)
		{
			return ReturnIndividuals(context).Where(v => v.MobId.HasValue && v.MobId.Value == mobId);
		}

		public IEnumerable<Individual> ReturnIndividualsByMob(int mobId)
		{
			using (var context = Helper.CreateLabLiteContext())
			{
				return ReturnIndividualsByMob(context, mobId);
			}
		}

		public IEnumerable<Mob> ReturnMobs(System.Data.Entity.DbContext context)
		{
			return mobSync.ReturnData(context).Select(v => v);
		}

		public IEnumerable<Mob> ReturnMobs()
		{
			using (var context = Helper.CreateLabLiteContext())
			{
				return ReturnMobs(context).Select(v => v);
			}
		}

		public Mob ReturnMob(int id)
		{
			var items = ReturnMobs().Where(v => v.Id == id);

			if (items.Any())
			{
				return items.First();
			}

			return null;
		}

		/// <summary>
		/// Mobs with no ClientId count as shared and are returned for every client.
		/// </summary>
		public IEnumerable<Mob> ReturnMobsByClient(int clientId)
		{
			return ReturnMobs().Where(v => !v.ClientId.HasValue || v.ClientId.Value == clientId);
		}

		/// <summary>
		/// Returns null, not an empty sequence, when no submission has this labId, so callers must
		/// check for null before enumerating.
		/// </summary>
		public IEnumerable<Mob> ReturnMobsBySubmission(int labId)
		{
			var submission = ReturnSubmission(labId);

			if(submission == null)
			{
				return null;
			}

			return ReturnMobsByClient(submission.ClientId);
		}

		private IEnumerable<SampleType> ReturnSampleTypes(System.Data.Entity.DbContext context)
		{
			return sampleTypeSync.ReturnData(context).Select(v => v);
		}
	}
}
