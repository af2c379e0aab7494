/*
 * Checks local lookup data against the web server, deletes clients along with their company links
 * and representatives, moves captured Meldatro data out of a separate database file, and answers
 * searches and lookups over clients, companies, countries, labels and client manager staff. Reads
 * go through the per-entity sync fields shared across this partial class, such as clientSync,
 * companySync and labelSync. Most data methods come in pairs. One overload opens its own LabLite
 * context and saves it, and the other works on a context the caller passes in. The delete helpers
 * also save as they go, so removals of client-company links and representatives are committed one
 * row at a time.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using FecpakG2DataSync.Entities;
using FecpakG2DataSync.Entities.Shared;
using FecpakG2DataSync.Helpers;
using FecpakG2DataSync.Sync.Interface;
using Newtonsoft.Json;

namespace FecpakG2DataSync.Sync {
    public partial class SharedSyncData {

        /// <summary>
        /// This method will send the checksums of all lookup data to the webserver and return
        /// which data sets have changed.
        /// </summary>
        private LabLiteDataChangesResult CheckChanges() {
            // Builds a checksum for every lookup set from its sync object, posts them as one JSON
            // body to the OfflineDataSync CheckChecksums endpoint, and returns the server's answer
            // on which sets differ. Nothing here catches errors, so a failed request or an
            // unreadable reply propagates to the caller.
            RaiseMessage("Starting check for changes to lookup data");
            // Each property name becomes a JSON key in the request, so renaming one changes what
            // the server receives.
            LabLiteDataChanges labLiteDataChanges = new LabLiteDataChanges {
                AnimalTypeChecksum = this.animalTypeSync.GenerateChecksum(),
                AnimalTypeDrenchLinkChecksum = this.animalTypeDrenchLinkSync.GenerateChecksum(),
                AnimalTypeProductChecksum = this.animalTypeProductSync.GenerateChecksum(),
                AnimalTypeSampleTypeChecksum = this.animalTypeSampleTypeSync.GenerateChecksum(),
                BreedChecksum = this.breedSync.GenerateChecksum(),
                ClientChecksum = this.clientSync.GenerateChecksum(),
                ClientCompanyLinkChecksum = this.clientCompanySync.GenerateChecksum(),
                ClientCompanyRepChecksum = this.clientCompanyRepSync.GenerateChecksum(),
                CompanyChecksum = this.companySync.GenerateChecksum(),
                CompanyProductChecksum = this.companyProductSync.GenerateChecksum(),
                CompanyServiceTypeChecksum = this.companyServiceTypeSync.GenerateChecksum(),
                DrenchChecksum = this.drenchSync.GenerateChecksum(),
                IndividualChecksum = this.individualSync.GenerateChecksum(),
                LabelChecksum = this.labelSync.GenerateChecksum(),
                MobChecksum = this.mobSync.GenerateChecksum(),
                PaddockChecksum = this.paddockSync.GenerateChecksum(),
                ProductChecksum = this.productSync.GenerateChecksum(),
                PropertyChecksum = this.propertySync.GenerateChecksum(),
                RepresentitiveChecksum = this.representativeSync.GenerateChecksum(),
                SampleTypeChecksum = this.sampleTypeSync.GenerateChecksum(),
                ServiceTypeAnimalTypeChecksum = this.serviceTypeAnimalTypeSync.GenerateChecksum(),
                ServiceTypeChecksum = this.serviceTypeSync.GenerateChecksum(),
                StockClassChecksum = this.stockClassSync.GenerateChecksum(),
                StockConditionChecksum = this.stockConditionSync.GenerateChecksum(),
                GenderChecksum = this.genderSync.GenerateChecksum(),
                CountryChecksum = this.countrySync.GenerateChecksum(),
                ClientManagerStaffChecksum = this.clientManagerStaffSync.GenerateChecksum()
            };

            string json = JsonConvert.SerializeObject(labLiteDataChanges);

            string response = WebFactory.ReturnWebClient().UploadString(WebFactory.BuildUri("/api/OfflineDataSync/CheckChecksums"), json);
            // The reply body is expected to be JSON shaped like LabLiteDataChangesResult.
            LabLiteDataChangesResult labLiteDataChangesResult = JsonConvert.DeserializeObject<LabLiteDataChangesResult>(response);

            RaiseMessage("Completed checking for changes to lookup data");

            return labLiteDataChangesResult;
        }

        /// <summary>
        /// Opens a private context, runs the cascading delete, and then saves so that the client
        /// row removal is committed.
        /// </summary>
        public void DeleteClient(int clientId) {
            using(FecpakG2LabLiteDataSyncContext context = Helper.CreateLabLiteContext()) {
                DeleteClient(context, clientId);
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Removes the client's company links first, then its representatives, and the client last.
        /// Each link and representative delete calls SaveChanges on this context by itself. The
        /// client removal is only committed when the caller saves.
        /// </summary>
        public void DeleteClient(FecpakG2LabLiteDataSyncContext context, int clientId) {
            ClientSync clientSync = ReturnClient(context, clientId);
            // ToList takes a snapshot so the loop walks a fixed list while each delete saves on
            // the same context.
            List<ClientCompany> clientCompanies = ReturnClientCompanies(context, clientId).Select(v => v).ToList();

            foreach (ClientCompany clientCompany in clientCompanies) {
                DeleteClientCompany(context, clientCompany);
            }

            List<ClientCompanyRepresentative> clientCompanyReps = ReturnClientCompanyRepresentatives(context, clientId).Select(v => v).ToList();

            foreach (ClientCompanyRepresentative clientCompanyRep in clientCompanyReps) {
                DeleteClientCompanyRep(context, clientCompanyRep);
            }

            context.Clients.Remove(clientSync);
        }

        /// <summary>
        /// The inner delete already saves when a row is found. This SaveChanges commits anything
        /// else pending on the new context.
        /// </summary>
        public void DeleteClientCompanyRep(ClientCompanyRepresentative item) {
            using(FecpakG2LabLiteDataSyncContext context = Helper.CreateLabLiteContext()) {
                DeleteClientCompanyRep(context, item);
                context.SaveChanges();
            }
        }

        public void DeleteClientCompanyRep(FecpakG2LabLiteDataSyncContext context, ClientCompanyRepresentative item) {
            // A null item is ignored, so callers can pass the result of a lookup that found
            // nothing.
            if (item == null) {
                return;
            }

            DeleteClientCompanyRep(context, item.Id);
        }

        /// <summary>
        /// Deletes by Id and saves at once. SaveChanges also commits any other changes tracked by
        /// the passed context. If no row has that Id nothing happens, so deleting the same id twice
        /// is a no-op.
        /// </summary>
        public void DeleteClientCompanyRep(FecpakG2LabLiteDataSyncContext context, int id) {
            IQueryable<ClientCompanyRepresentative> query = context.ClientCompanyRepresentatives.Where(v => v.Id == id);

            // Any and First run as two separate queries against the store.
            if (query.Any()) {
                ClientCompanyRepresentative c = query.First();

                context.ClientCompanyRepresentatives.Remove(c);
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Same wrapper pattern as the representative delete: a private context, the delete, and
        /// then a save.
        /// </summary>
        public void DeleteClientCompany(ClientCompany item) {
            using(FecpakG2LabLiteDataSyncContext context = Helper.CreateLabLiteContext()) {
                DeleteClientCompany(context, item);
                context.SaveChanges();
            }
        }

        public void DeleteClientCompany(FecpakG2LabLiteDataSyncContext context, ClientCompany item) {
            if (item == null) {
                return;
            }

            DeleteClientCompany(context, item.Id);
        }

        /// <summary>
        /// Mirrors the representative delete: a missing Id does nothing, and a found row is removed
        /// and saved immediately.
        /// </summary>
        public void DeleteClientCompany(FecpakG2LabLiteDataSyncContext context, int id) {
            IQueryable<ClientCompany> query = context.ClientCompanies.Where(v => v.Id == id);

            if (query.Any()) {
                ClientCompany c = query.First();

                context.ClientCompanies.Remove(c);
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Downloads the base parameters before the override parameters and reports progress after
        /// each one. currentStep is passed by ref and ends up two higher. For example, with
        /// currentStep 4 and totalSteps 10, this reports 5 of 10, then 6 of 10, and the caller sees
        /// 6.
        /// </summary>
        public void DownloadMicroIParameters(ref int currentStep, ref int totalSteps) {
            this.baseMicroIParameterSync.DownloadData();
            RaiseMessage(totalSteps, ++currentStep);

            this.microIOverrideParameterSync.DownloadData();
            RaiseMessage(totalSteps, ++currentStep);
        }

        /// <summary>
        /// Only runs when Helper.DbFile exists. For each MeldatroData row in that context, it
        /// builds a new object graph that copies only the value fields, without Ids, and passes it
        /// to AddCapturedData. It then clears the source tables.
        /// </summary>
        private void CopyCapturedDataToCorrectDB() {
            if (!File.Exists(Helper.DbFile))
                return;

            using(FecpakG2DataSyncContext context = Helper.CreateContext()) {
                foreach (MeldatroData d in context.MeldatroData) {
                    MeldatroData newData = new MeldatroData {
                        SampleId = d.SampleId,
                        WellPosition = d.WellPosition
                    };

                    // Status is dereferenced without a null check, so every source row must have
                    // one.
                    MeldatroStatus status = d.Status;

                    MeldatroStatus newStatus = new MeldatroStatus {
                        CameraType = status.CameraType,
                        LogPath = status.LogPath,
                        MeldatroSerial = status.MeldatroSerial,
                        MicroFirmware = status.MicroFirmware,
                        PcbVersion = status.PcbVersion,
                        SoftwareVerison = status.SoftwareVerison,
                        Temperature = status.Temperature
                    };

                    newData.Status = newStatus;

                    MeldatroImage fsImage = d.FocusStackedImage;

                    // The focus-stacked image is optional, and the copy gets one only when the
                    // source has one.
                    if (fsImage != null) {
                        MeldatroImage newImage = new MeldatroImage {
                            CameraStepperPosition = fsImage.CameraStepperPosition,
                            CassetteStepperPosition = fsImage.CassetteStepperPosition,
                            IlluminationIntensity = fsImage.IlluminationIntensity,
                            ImageBytes = fsImage.ImageBytes,
                            CaptureTime = fsImage.CaptureTime,
                            ClientId = fsImage.ClientId,
                            StaffId = fsImage.StaffId,
                        };

                        newData.FocusStackedImage = newImage;
                    }

                    // Each image is copied field by field and attached through AddImage rather
                    // than by sharing the source entity.
                    foreach (MeldatroImage i in d.Images) {
                        MeldatroImage newImage = new MeldatroImage {
                            CameraStepperPosition = i.CameraStepperPosition,
                            CassetteStepperPosition = i.CassetteStepperPosition,
                            IlluminationIntensity = i.IlluminationIntensity,
                            ImageBytes = i.ImageBytes,
                            CaptureTime = i.CaptureTime,
                            ClientId = i.ClientId,
                            StaffId = i.StaffId,
                        };

                        newData.AddImage(newImage);
                    }

                    AddCapturedData(newData);
                }

                // Clearing happens after the loop, so the source rows stay in place until every
                // copy has been handed over. The three removals are committed together by the
                // single SaveChanges below.
                context.MeldatroStatuses.RemoveRange(context.MeldatroStatuses);
                context.MeldatroImages.RemoveRange(context.MeldatroImages);
                context.MeldatroData.RemoveRange(context.MeldatroData);

                context.SaveChanges();
            }
        }

        /// <summary>
        /// Pages over clientSync's new data. A blank search matches every client. Otherwise the
        /// search text is lowercased once, and a client matches when Address, Email, Fax, Phone,
        /// PropertyName, Username or FullName() contains it, ignoring case.
        /// </summary>
        public PagedData<ClientSync> ReturnNewClientsPaged(string searchText, int pageNumber, int pageSize) {
            if (!string.IsNullOrWhiteSpace(searchText)) {
                searchText = searchText.ToLower();
            }
            PagedData<ClientSync> paged = new PagedData<ClientSync>();
            // A statement lambda binds to Enumerable.Where, so the filter is deferred. Count runs
            // it once, and Records runs it again whenever it is enumerated.
            IEnumerable<ClientSync> searchList = clientSync.ReturnNewData().Where(v => {
                if (!string.IsNullOrWhiteSpace(searchText)) {
                    if (!string.IsNullOrWhiteSpace(v.Address) && v.Address.ToLower().Contains(searchText)) {
                        return true;
                    }

                    if (!string.IsNullOrWhiteSpace(v.Email) && v.Email.ToLower().Contains(searchText)) {
                        return true;
                    }

                    if (!string.IsNullOrWhiteSpace(v.Fax) && v.Fax.ToLower().Contains(searchText)) {
                        return true;
                    }

                    if (!string.IsNullOrWhiteSpace(v.Phone) && v.Phone.ToLower().Contains(searchText)) {
                        return true;
                    }

                    if (!string.IsNullOrWhiteSpace(v.PropertyName) && v.PropertyName.ToLower().Contains(searchText)) {
                        return true;
                    }

                    if (!string.IsNullOrWhiteSpace(v.Username) && v.Username.ToLower().Contains(searchText)) {
                        return true;
                    }

                    // FullName() is called without the blank check the other fields get, and it is
                    // the last field tried.
                    if (v.FullName().ToLower().Contains(searchText)) {
                        return true;
                    }

                    return false;
                }
                return true;
            });

            paged.TotalRecords = searchList.Count();

            // pageNumber is 1-based. For example, page 3 with pageSize 20 skips 40 and takes the
            // next 20. Page 0 gives a negative skip, which Skip treats as zero.
            int skipRecords = (pageNumber - 1) * pageSize;

            paged.Records = searchList.Skip(skipRecords).Take(pageSize);

            return paged;
        }

        /// <summary>
        /// Same search and paging as ReturnNewClientsPaged, but over every client from
        /// clientSync.ReturnData rather than the new data only.
        /// </summary>
        public PagedData<ClientSync> ReturnClientsPaged(string searchText, int pageNumber, int pageSize) {
            if (!string.IsNullOrWhiteSpace(searchText)) {
                searchText = searchText.ToLower();
            }
            PagedData<ClientSync> paged = new PagedData<ClientSync>();
            IEnumerable<ClientSync> searchList = clientSync.ReturnData().Where(v => {
                if (!string.IsNullOrWhiteSpace(searchText)) {
                    if (!string.IsNullOrWhiteSpace(v.Address) && v.Address.ToLower().Contains(searchText)) {
                        return true;
                    }

                    if (!string.IsNullOrWhiteSpace(v.Email) && v.Email.ToLower().Contains(searchText)) {
                        return true;
                    }

                    if (!string.IsNullOrWhiteSpace(v.Fax) && v.Fax.ToLower().Contains(searchText)) {
                        return true;
                    }

                    if (!string.IsNullOrWhiteSpace(v.Phone) && v.Phone.ToLower().Contains(searchText)) {
                        return true;
                    }

                    if (!string.IsNullOrWhiteSpace(v.PropertyName) && v.PropertyName.ToLower().Contains(searchText)) {
                        return true;
                    }

                    if (!string.IsNullOrWhiteSpace(v.Username) && v.Username.ToLower().Contains(searchText)) {
                        return true;
                    }

                    if (v.FullName().ToLower().Contains(searchText)) {
                        return true;
                    }

                    return false;
                }
                return true;
            });

            paged.TotalRecords = searchList.Count();

            int skipRecords = (pageNumber - 1) * pageSize;

            paged.Records = searchList.Skip(skipRecords).Take(pageSize);

            return paged;
        }

        private IEnumerable<LabelLookup> ReturnLabels() {
            return this.labelSync.ReturnData().Select(v => v);
        }

        public IEnumerable<LabelLookup> ReturnLabelsForAnimalType(int animalTypeId) {
            return ReturnLabels().Where(v => v.AnimalTypeID == animalTypeId);
        }

        /// <summary>
        /// Returns null when no submission matches labId. That is distinct from an empty sequence,
        /// which means the submission's animal type has no labels.
        /// </summary>
        public IEnumerable<LabelLookup> ReturnLabelsForSubmission(int labId) {
            TestSubmissionFull submission = ReturnSubmission(labId);

            if (submission == null) {
                return null;
            }

            return ReturnLabelsForAnimalType(submission.AnimalTypeId);
        }

        public ClientSync ReturnClient(int clientId) {
            using(FecpakG2LabLiteDataSyncContext context = Helper.CreateLabLiteContext()) {
                return ReturnClient(context, clientId);
            }
        }

        /// <summary>
        /// Returns the first client with this Id from the given context, or null. Any and First
        /// each enumerate the filtered sequence.
        /// </summary>
        public ClientSync ReturnClient(DbContext context, int clientId) {
            IEnumerable<ClientSync> clients = this.clientSync.ReturnData(context).Where(v => v.Id == clientId);

            if (clients.Any()) {
                return clients.First();
            }

            return null;
        }

        public IEnumerable<ClientSync> ReturnAllClients() {
            return this.clientSync.ReturnData().Select(v => v);
        }

        /// <summary>
        /// Clients with a negative Id are treated as created locally.
        /// </summary>
        public IEnumerable<ClientSync> ReturnLocalClients() {
            return this.clientSync.ReturnData().Where(v => v.Id < 0);
        }

        public IEnumerable<Company> ReturnCompanies(DbContext context) {
            return this.companySync.ReturnData(context).Select(v => v);
        }

        public IEnumerable<Company> ReturnCompanies() {
            using(FecpakG2LabLiteDataSyncContext context = Helper.CreateLabLiteContext()) {
                return ReturnCompanies(context).Select(v => v);
            }
        }

        public IEnumerable<ClientManagerStaff> ReturnClientManagerStaff(DbContext context) {
            return this.clientManagerStaffSync.ReturnData(context).Select(v => v);
        }

        public IEnumerable<ClientManagerStaff> ReturnClientManagerStaff() {
            using(FecpakG2LabLiteDataSyncContext context = Helper.CreateLabLiteContext()) {
                return ReturnClientManagerStaff(context).Select(v => v);
            }
        }

        public IEnumerable<Country> ReturnCountries(DbContext context) {
            return this.countrySync.ReturnData(context).Select(v => v);
        }

        public IEnumerable<Country> ReturnCountries() {
            using(FecpakG2LabLiteDataSyncContext context = Helper.CreateLabLiteContext()) {
                return ReturnCountries(context).Select(v => v);
            }
        }

        /// <summary>
        /// Gives the first country with this Id, or null when none matches.
        /// </summary>
        public Country ReturnCountry(int countryId) {
            IEnumerable<Country> countries = ReturnCountries().Where(v => v.Id == countryId);

            if (countries.Any()) {
                return countries.First();
            }

            return null;
        }

        /// <summary>
        /// Joins companies to client-company links on CompanyId and keeps the links for this
        /// client. Distinct drops repeats, so two links to company 7 yield one entry. ToList fills
        /// the list before the context is disposed.
        /// </summary>
        public List<Company> ReturnCompaniesForClient(int clientId) {
            using(FecpakG2LabLiteDataSyncContext context = Helper.CreateLabLiteContext()) {
                return ReturnCompanies(context).Join(
                    this.clientCompanySync.ReturnData(context),
                    v => v.CompanyId,
                    cc => cc.CompanyId,
                    (v, cc) => new {
                        v,
                        cc
                    }
                ).Where(c => c.cc.ClientId == clientId).Select(c => c.v).Distinct().ToList();
            }
        }

        /// <summary>
        /// ToList materializes the representatives inside the using block, before the context is
        /// disposed.
        /// </summary>
        public List<ClientCompanyRepresentative> ReturnAllClientCompanyRepresentatives() {
            using (FecpakG2LabLiteDataSyncContext context = Helper.CreateLabLiteContext())
            {
                return clientCompanyRepSync.ReturnData(context).Select(v => v).ToList();
            }
        }

    }
}
