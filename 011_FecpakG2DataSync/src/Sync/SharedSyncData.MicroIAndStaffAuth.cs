/*
 * Reads and writes local sync data for individuals, paddocks, Micro-I settings, capture records,
 * staff logins and samples. It does this through per-entity sync objects and contexts made by
 * helper factories. New local records get negative ids below the lowest existing one, so the first
 * one gets -11. Micro-I parameters come from a base row, picked by animal type with a generic
 * fallback, and then non-null values from a per-serial override row are laid over it. Staff
 * passwords are stored as hashes against upper-cased usernames, and a login is checked by hashing
 * the supplied password and comparing bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FecpakG2DataSync.Entities.Shared;
using FecpakG2DataSync.Sync.Interface;
using ValvaRex.Helpers;
using ObvoTia.Helpers;
using FecpakG2DataSync.Entities;

namespace FecpakG2DataSync.Sync
{
    public partial class SharedSyncData
    {
        /// <summary>
        /// Copies only GenderId from the given record onto the stored row with the same Id, and
        /// sets IsDirty only when the value really changed. A null record, or one with no stored
        /// match, is returned without any save. The caller always gets back its own object, not the
        /// tracked entity.
        /// </summary>
        public Individual SaveIndividual(Individual record)
        {
            if (record != null)
            {
                using (var context = Helpers.Helper.CreateLabLiteContext())
                {
                    var results = ReturnIndividuals(context).Where(v => v.Id == record.Id);
                    if (results.Any())
                    {
                        var result = results.First();

                        // The static object.Equals treats two nulls as equal and null against a
                        // value as different, so clearing or setting a nullable gender both count
                        // as changes.
                        if (!Equals(record.GenderId, result.GenderId))
                        {
                            result.GenderId = record.GenderId;
                            result.IsDirty = true;
                        }

                        context.SaveChanges();
                        return record;
                    }
                }
            }
            return record;
        }

        /// <summary>
        /// An individual with the same name in the same mob, compared ignoring case, is returned
        /// instead of adding a duplicate. A new one needs the submission for labId to supply
        /// ClientId, and null comes back when that submission is missing.
        /// </summary>
        public Individual SaveNewIndividual(string newIndividualName, int mobId, int labId)
        {
            var existIndividuals = ReturnIndividualsByMob(mobId).Where(v => string.Equals(v.Name, newIndividualName, StringComparison.OrdinalIgnoreCase));
            if (existIndividuals.Any())
            {
                return existIndividuals.First();
            }

            var submissionData = ReturnSubmission(labId);
            if (submissionData == null)
                return null;

            var newIndividual = new Individual { Name = newIndividualName, ClientId = submissionData.ClientId, MobId = mobId };

            // Worked ids: with no negative ids newId stays -10 and the record gets -11. If the
            // lowest local id is -15, the record gets -16. A lowest id of -3 is raised to -10 by
            // the clamp below, so the record again gets -11.
            var localIndividuals = ReturnIndividuals().Where(v => v.Id < 0);
            var newId = -10;

            if (localIndividuals.Any())
                newId = localIndividuals.Min(v => v.Id);

            if (newId > -10)
                newId = -10;

            newIndividual.Id = newId - 1;

            // The new individual goes through individualSync.AddRecord. No context is opened or
            // saved in this method.
            individualSync.AddRecord(newIndividual);
            return newIndividual;
        }

        /// <summary>
        /// Works like SaveNewIndividual, but the name is matched among the submission's paddocks.
        /// ClientId and PropertyID are both taken from the submission.
        /// </summary>
        public PaddockLookup SaveNewPaddock(string newPaddockName, int labId)
        {
            var existPaddocks = ReturnPaddocksBySubmission(labId).Where(v => string.Equals(v.PaddockName, newPaddockName, StringComparison.OrdinalIgnoreCase));
            if (existPaddocks.Any())
            {
                return existPaddocks.First();
            }

            var submissionData = ReturnSubmission(labId);
            if (submissionData == null)
                return null;

            var newPaddock = new PaddockLookup { PaddockName = newPaddockName, ClientId = submissionData.ClientId, PropertyID = submissionData.PropertyId };

            var localPaddocks = ReturnPaddocks().Where(v => v.PaddockID < 0);
            var newId = -10;

            if (localPaddocks.Any())
            {
                // Only paddocks with a PaddockID value are used for the minimum, so reading .Value
                // cannot meet a null.
                var localPaddocksWithId = localPaddocks.Where(v => v.PaddockID.HasValue);
                if (localPaddocksWithId.Any())
                    newId = localPaddocksWithId.Min(v => v.PaddockID.Value);
            }

            if (newId > -10)
                newId = -10;

            newPaddock.PaddockID = newId - 1;

            paddockSync.AddRecord(newPaddock);
            return newPaddock;
        }


        /// <summary>
        /// The base row is chosen first. A row for this animal type and camera kind wins; otherwise
        /// a row with no animal type is used, and with neither the method returns null. An override
        /// row must also match the serial number exactly, with the same animal-type-then-generic
        /// preference. Its non-null fields replace those on the base entity. The entity is changed
        /// in memory only, because this context is never saved.
        /// </summary>
        public BaseMicroIParameter ReturnMicroIParameters(int animalTypeId, bool isUEyeCamera, string microISerialNumber)
        {
            using (var context = Helpers.Helper.CreateSharedContext())
            {
                var animalTypeParameters = baseMicroIParameterSync.ReturnData(context).Where(v => v.AnimalTypeId != null && v.AnimalTypeId == animalTypeId && v.UEyeParameters == isUEyeCamera);
                var genericParameters = baseMicroIParameterSync.ReturnData(context).Where(v => v.AnimalTypeId == null && v.UEyeParameters == isUEyeCamera);
                // Example: for animal type 3 with no row for type 3 but a generic row for the same
                // camera kind, the generic row becomes the base.
                if ((animalTypeParameters.Any() ? animalTypeParameters : genericParameters).Any())
                {
                    var result = (animalTypeParameters.Any() ? animalTypeParameters : genericParameters).First();

                    var animalTypeOverrides = microIOverrideParameterSync.ReturnData(context).Where(v => v.AnimalTypeId != null && v.AnimalTypeId == animalTypeId && v.UEyeParameters == isUEyeCamera && v.MicroISerialNumber == microISerialNumber);
                    var genericOverrides = microIOverrideParameterSync.ReturnData(context).Where(v => v.AnimalTypeId == null && v.UEyeParameters == isUEyeCamera && v.MicroISerialNumber == microISerialNumber);
                    if ((animalTypeOverrides.Any() ? animalTypeOverrides : genericOverrides).Any())
                    {
                        var overrideParameter = (animalTypeOverrides.Any() ? animalTypeOverrides : genericOverrides).First();
                        if (overrideParameter.ClientMicroICameraExposureAuto != null)
                            result.ClientMicroICameraExposureAuto = overrideParameter.ClientMicroICameraExposureAuto;
                        if (overrideParameter.ClientMicroICameraExposureValue != null)
                            result.ClientMicroICameraExposureValue = overrideParameter.ClientMicroICameraExposureValue;
                        if (overrideParameter.ClientMicroIIlluminationValue != null)
                            result.ClientMicroIIlluminationValue = overrideParameter.ClientMicroIIlluminationValue;
                        if (overrideParameter.ClientMicroIIlluminationValue != null)
                            result.ClientMicroIIlluminationValue = overrideParameter.ClientMicroIIlluminationValue;
                        // Focus heights use IsNullOrWhiteSpace, so an empty or blank override
                        // string leaves the base value alone.
                        if (!string.IsNullOrWhiteSpace(overrideParameter.ClientMicroIManualFocusHeights))
                            result.ClientMicroIManualFocusHeights = overrideParameter.ClientMicroIManualFocusHeights;
                        if (overrideParameter.ClientMicroIUEyeWellSearchExposure != null)
                            result.ClientMicroIUEyeWellSearchExposure = overrideParameter.ClientMicroIUEyeWellSearchExposure;
                        if (overrideParameter.ClientMicroIWaitAfterMoveSec != null)
                            result.ClientMicroIWaitAfterMoveSec = overrideParameter.ClientMicroIWaitAfterMoveSec;
                        if (overrideParameter.ClientMicroIWaitBeforeInitialSec != null)
                            result.ClientMicroIWaitBeforeInitialSec = overrideParameter.ClientMicroIWaitBeforeInitialSec;

                        if (overrideParameter.StaffMicroICameraExposureAuto != null)
                            result.StaffMicroICameraExposureAuto = overrideParameter.StaffMicroICameraExposureAuto;
                        if (overrideParameter.StaffMicroICameraExposureValue != null)
                            result.StaffMicroICameraExposureValue = overrideParameter.StaffMicroICameraExposureValue;
                        if (overrideParameter.StaffMicroIIlluminationValue != null)
                            result.StaffMicroIIlluminationValue = overrideParameter.StaffMicroIIlluminationValue;
                        if (overrideParameter.StaffMicroIIlluminationValue != null)
                            result.StaffMicroIIlluminationValue = overrideParameter.StaffMicroIIlluminationValue;
                        if (!string.IsNullOrWhiteSpace(overrideParameter.StaffMicroIManualFocusHeights))
                            result.StaffMicroIManualFocusHeights = overrideParameter.StaffMicroIManualFocusHeights;
                        if (overrideParameter.StaffMicroIUEyeWellSearchExposure != null)
                            result.StaffMicroIUEyeWellSearchExposure = overrideParameter.StaffMicroIUEyeWellSearchExposure;
                        if (overrideParameter.StaffMicroIWaitAfterMoveSec != null)
                            result.StaffMicroIWaitAfterMoveSec = overrideParameter.StaffMicroIWaitAfterMoveSec;
                        if (overrideParameter.StaffMicroIWaitBeforeInitialSec != null)
                            result.StaffMicroIWaitBeforeInitialSec = overrideParameter.StaffMicroIWaitBeforeInitialSec;

                        // One override flag sets both the live and the test offset-from-home
                        // values.
                        if (overrideParameter.OffsetIsFromHome != null)
                        {
                            result.LiveOffsetIsFromHome = overrideParameter.OffsetIsFromHome;
                            result.TestOffsetIsFromHome = overrideParameter.OffsetIsFromHome;
                        }

                        if (overrideParameter.SaveImages != null)
                            result.SaveImages = overrideParameter.SaveImages;
                    }

                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Follows sample to submission through LabId to get the animal type. It returns null when
        /// either the sample or the submission cannot be found.
        /// </summary>
        public BaseMicroIParameter ReturnMicroIParametersBySample(int sampleId, bool isUEyeCamera, string microISerialNumber)
        {
            var results = ReturnSample(sampleId);
            if (results == null)
                return null;

            var result = ReturnSubmission(results.LabId);
            if (result == null)
                return null;

            return ReturnMicroIParameters(result.AnimalTypeId, isUEyeCamera, microISerialNumber);
        }


        /// <summary>
        /// The overload with a context reads through the caller's context. The one without opens a
        /// LabLite context and disposes it once the list is returned.
        /// </summary>
        public IList<MeldatroData> ReturnCapturedData(System.Data.Entity.DbContext context)
        {
            return meldatroDataSync.ReturnData(context);
        }
        public IList<MeldatroData> ReturnCapturedData()
        {
            using (var context = Helpers.Helper.CreateLabLiteContext())
            {
                return ReturnCapturedData(context);
            }
        }

        /// <summary>
        /// Unlike the individual and paddock methods, the minimum here is taken over every captured
        /// record, not just the negative ones. Example: ids {5, -12} give -13. Ids {5, 8} give 5,
        /// which is clamped to -10, giving -11.
        /// </summary>
        public void AddCapturedData(MeldatroData data)
        {
            // Select(v => v) returns each element unchanged; Any and Min then run over the full
            // list.
            var results = ReturnCapturedData().Select(v => v);
            var newId = -10;

            if (results.Any())
                newId = results.Min(v => v.Id);

            if (newId > -10)
                newId = -10;

            data.Id = newId - 1;

            meldatroDataSync.AddRecord(data);
        }

        public IList<MicroIRecord> ReturnMicroIRecords()
        {
            return microiRecordSync.ReturnData();
        }
        /// <summary>
        /// Uses the same id rule as AddCapturedData, taking the minimum over all Micro-I records.
        /// </summary>
        public void AddMicroIUsageRecord(MicroIRecord data)
        {
            var results = ReturnMicroIRecords().Select(v => v);
            var newId = -10;

            if (results.Any())
                newId = results.Min(v => v.Id);

            if (newId > -10)
                newId = -10;

            data.Id = newId - 1;

            microiRecordSync.AddRecord(data);
        }

        public IList<MeldatroLog> ReturnCaptureLog(System.Data.Entity.DbContext context)
        {
            return meldatroLogSync.ReturnData(context);
        }
        public IList<MeldatroLog> ReturnCaptureLog()
        {
            using (var context = Helpers.Helper.CreateLabLiteContext())
            {
                return ReturnCaptureLog(context);
            }
        }

        /// <summary>
        /// Returns the first capture log entry for the sample, or null if there is none.
        /// </summary>
        public MeldatroLog ReturnCaptureLogBySampleId(int sampleId)
        {
            var results = ReturnCaptureLog().Where(v => v.SampleId == sampleId);
            if (results.Any())
            {
                return results.First();
            }
            return null;
        }

        /// <summary>
        /// Uses the same id rule as AddCapturedData, taking the minimum over the whole capture log.
        /// </summary>
        public void AddCaptureLog(MeldatroLog data)
        {
            var results = ReturnCaptureLog().Select(v => v);
            var newId = -10;

            if (results.Any())
                newId = results.Min(v => v.Id);

            if (newId > -10)
                newId = -10;

            data.Id = newId - 1;

            meldatroLogSync.AddRecord(data);
        }

        /// <summary>
        /// The error log is passed straight to its sync object; no id is assigned here.
        /// </summary>
        public void AddErrorLog(ErrorLogSync errorLog)
        {
            errorLogSync.AddRecord(errorLog);
        }



        /// <summary>
        /// If hashing fails, null is returned and nothing is stored. The caller's info object is
        /// changed in place: its username is upper-cased and its hash set. A null Username would
        /// throw at ToUpper.
        /// </summary>
        public StaffAuth StoreStaffAuth(string password, StaffAuth info)
        {
            var hashResult = PasswordHelper.HashPassword(password);
            if (hashResult == null)
                return null;

            info.Username = info.Username.ToUpper();
            info.PassAuth = hashResult;
            return StoreStaffAuth(info);
        }

        /// <summary>
        /// Inserts or updates by StaffId inside an auth context. A new staff member goes through
        /// staffAuthSync.AddRecord. An existing row gets every value copied from info by Clone and
        /// is then saved. The given info is returned either way.
        /// </summary>
        private StaffAuth StoreStaffAuth(StaffAuth info)
        {
            using (var context = Helpers.AuthHelper.CreateContext())
            {
                var result = ReturnStaffAuth(info.StaffId, context);
                if (result == null)
                    staffAuthSync.AddRecord(info);
                else
                {
                    ChangeTrackingHelper.Clone(info, result);
                    context.SaveChanges();
                }
            }
            return info;
        }

        /// <summary>
        /// Upper-casing the input matches the form StoreStaffAuth writes, so the comparison is in
        /// effect case-insensitive.
        /// </summary>
        private StaffAuth ReturnStaffAuth(string username)
        {
            username = username.ToUpper();
            var results = staffAuthSync.ReturnData().Where(v => v.Username == username);
            if (results.Any())
            {
                return results.First();
            }
            return null;
        }
        private StaffAuth ReturnStaffAuth(int staffId)
        {
            var results = staffAuthSync.ReturnData().Where(v => v.StaffId == staffId);
            if (results.Any())
            {
                return results.First();
            }
            return null;
        }
        private StaffAuth ReturnStaffAuth(int staffId, System.Data.Entity.DbContext context)
        {
            var results = staffAuthSync.ReturnData(context).Where(v => v.StaffId == staffId);
            if (results.Any())
            {
                return results.First();
            }
            return null;
        }

        /// <summary>
        /// A blank username gives null straight away. The supplied password is hashed and compared
        /// byte by byte with the stored PassAuth, so a login works only if HashPassword gives the
        /// same bytes for the same password. A missing user, a failed hash or a mismatch all give
        /// null.
        /// </summary>
        public StaffAuth ReturnStaffAuth(string username, string password)
        {
            if (string.IsNullOrWhiteSpace(username))
                return null;

            var hashResult = PasswordHelper.HashPassword(password);
            username = username.ToUpper();
            var result = ReturnStaffAuth(username);
            if (result != null && hashResult != null && result.PassAuth.SequenceEqual(hashResult))
            {
                // The TGID is "S" followed by the encrypted StaffId. It is written back through
                // StoreStaffAuth only when it differs from the stored value, so repeated logins
                // with an unchanged result cause no write.
                var encResult = DalbeNia.Web.Keys.EncryptionThread.RunEncrypt(result.StaffId.ToString());
                var tgid = string.Format("S{0}", encResult);
                if (!string.Equals(result.TGID, tgid, StringComparison.Ordinal))
                {
                    result.TGID = tgid;
                    StoreStaffAuth(result);
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// Sets the flag and a UTC timestamp when the sample exists. SaveChanges is called even
        /// when the sample is not found.
        /// </summary>
        public void SetSampleAllPhotosAdded(int sampleId)
        {
            using (var context = Helpers.Helper.CreateLabLiteContext())
            {
                var sample = ReturnSample(context, sampleId);
                if (sample != null)
                {
                    sample.AllPhotosAdded = true;
                    sample.AllPhotosAddedTime = DateTime.UtcNow;
                }
                context.SaveChanges();
            }
        }

        public void ClearSampleAllPhotosAdded(int sampleId)
        {
            using (var context = Helpers.Helper.CreateLabLiteContext())
            {
                ClearSampleAllPhotosAdded(context, sampleId);
                context.SaveChanges();
            }
        }
        /// <summary>
        /// This overload saves nothing. The caller must call SaveChanges on the same context, as
        /// the overload above does.
        /// </summary>
        public void ClearSampleAllPhotosAdded(FecpakG2LabLiteDataSyncContext context, int sampleId)
        {
            var sample = ReturnSample(context, sampleId);
            if (sample != null)
            {
                sample.AllPhotosAdded = false;
                sample.AllPhotosAddedTime = null;
            }
        }


        /// <summary>
        /// Only the original mob id has to be non-null here. A null newMobId clears the mob on
        /// every individual that had the original one. Changes stay pending in the caller's
        /// context.
        /// </summary>
        public void UpdateIndividualMobId(int? originalMobId, int? newMobId, System.Data.Entity.DbContext context)
        {
            if (originalMobId != null)
            {
                var results = ReturnIndividualsByMob(context, originalMobId.Value);
                foreach (var result in results)
                {
                    result.MobId = newMobId;
                }
            }
        }

        /// <summary>
        /// Unlike the individual version, both ids must be non-null, so a sample's mob is never
        /// cleared to null here.
        /// </summary>
        public void UpdateSampleMobId(int? originalMobId, int? newMobId, System.Data.Entity.DbContext context)
        {
            if (originalMobId == null || newMobId == null)
                return;

            // ToList loads the matching samples before any MobId is changed.
            var results = ReturnSamples(context).Where(v => v.MobId == originalMobId).ToList();
            foreach (var result in results)
            {
                result.MobId = newMobId;
            }
        }

        /// <summary>
        /// Both ids must be non-null. Every sample pointing at the original individual is moved to
        /// the new one within the caller's context, without saving.
        /// </summary>
        public void UpdateSampleIndividualId(int? originalIndividualId, int? newIndividualId, System.Data.Entity.DbContext context)
        {
            if (originalIndividualId == null || newIndividualId == null)
                return;

            var results = ReturnSamples(context).Where(v => v.IndividualId == originalIndividualId).ToList();
            foreach (var result in results)
            {
                result.IndividualId = newIndividualId;
            }
        }

        /// <summary>
        /// Both ids must be non-null. The client with the original id is loaded, and First throws
        /// InvalidOperationException if none exists. Its Id is changed, and each related entity
        /// type is given the new client id on the same context. One SaveChanges at the end writes
        /// all these changes together.
        /// </summary>
        public void ChangeClientIdReferences(int? originalClientId, int? newClientId)
        {
            if (originalClientId == null || newClientId == null)
                return;

            using (var context = Helpers.Helper.CreateLabLiteContext())
            {
                var result = context.Clients.Where(v => v.Id == originalClientId).First();
                result.Id = newClientId.Value;

                Instance.UpdateSubmissionClientId(originalClientId, newClientId, context);
                Instance.UpdateBreedClientId(originalClientId, newClientId, context);
                Instance.UpdateMobClientId(originalClientId, newClientId, context);
                Instance.UpdateDrenchClientId(originalClientId, newClientId, context);
                Instance.UpdateIndividualClientId(originalClientId, newClientId, context);
                Instance.UpdatePaddockClientId(originalClientId, newClientId, context);
                Instance.UpdateClientCompanyClientId(originalClientId, newClientId, context);
                Instance.UpdateClientCompanyRepClientId(originalClientId, newClientId, context);

                context.SaveChanges();
            }
        }
    }
}
