/*
 * Checksum carriers used to decide which tables need syncing. LabLiteDataChanges holds one
 * checksum string per LabLite table. CheckChecksum compares it field by field with another
 * instance and returns a LabLiteDataChangesResult, in which each table's flag is true when its two
 * checksums differ. DataChanges and DataChangesResult pair checksums and flags for the main tables
 * under the same naming, but no method in this file compares them.
 */
using System;
using FecpakG2DataSync.Entities;
using FecpakG2DataSync.Entities.Shared;
using FecpakG2DataSync.Helpers;
using FluentNHibernate.Mapping;

namespace FecpakG2DataSync.Sync {
    /// <summary>
    /// One checksum per LabLite table. A property added here has no effect until CheckChecksum
    /// compares it and LabLiteDataChangesResult gains a matching flag.
    /// </summary>
    public class LabLiteDataChanges {
        public string AnimalTypeDrenchLinkChecksum { get; set; }
        public string AnimalTypeProductChecksum { get; set; }
        public string AnimalTypeChecksum { get; set; }
        public string AnimalTypeSampleTypeChecksum { get; set; }
        public string BreedChecksum { get; set; }
        public string ClientCompanyLinkChecksum { get; set; }
        public string ClientCompanyRepChecksum { get; set; }
        public string ClientChecksum { get; set; }
        public string CompanyChecksum { get; set; }
        public string CompanyProductChecksum { get; set; }
        public string CompanyServiceTypeChecksum { get; set; }
        public string DrenchChecksum { get; set; }
        public string IndividualChecksum { get; set; }
        public string LabelChecksum { get; set; }
        public string MobChecksum { get; set; }
        public string PaddockChecksum { get; set; }
        public string ProductChecksum { get; set; }
        public string PropertyChecksum { get; set; }
        public string RepresentitiveChecksum { get; set; }
        public string SampleTypeChecksum { get; set; }
        public string ServiceTypeAnimalTypeChecksum { get; set; }
        public string ServiceTypeChecksum { get; set; }
        public string StockClassChecksum { get; set; }
        public string StockConditionChecksum { get; set; }
        public string GenderChecksum { get; set; }
        public string CountryChecksum { get; set; }
        /// <summary>
        /// This property comes after Gender and Country; the result class lists those three in a
        /// different order, which does not matter because pairing is by property name.
        /// </summary>
        public string ClientManagerStaffChecksum { get; set; }

        /// <summary>
        /// Returns null, not an all-false result, when other is null, so callers must check for
        /// null before reading any flag.
        /// </summary>
        public LabLiteDataChangesResult CheckChecksum(LabLiteDataChanges other)
        {
            if (other == null) {
                return null;
            }

            // Each of the 27 checksums sets the flag with the same stem name. Static String.Equals
            // is ordinal and case-sensitive and treats two nulls as equal: "ab12" against "AB12"
            // sets the flag true, null against null leaves it false, and null against "ab12" sets
            // it true. The comparison is symmetric, so swapping this and other gives the same
            // result.
            return new LabLiteDataChangesResult {
                AnimalTypeDrenchLinkRequired = !String.Equals(AnimalTypeDrenchLinkChecksum, other.AnimalTypeDrenchLinkChecksum),
                AnimalTypeProductRequired = !String.Equals(AnimalTypeProductChecksum, other.AnimalTypeProductChecksum),
                AnimalTypeRequired = !String.Equals(AnimalTypeChecksum, other.AnimalTypeChecksum),
                AnimalTypeSampleTypeRequired = !String.Equals(AnimalTypeSampleTypeChecksum, other.AnimalTypeSampleTypeChecksum),
                BreedRequired = !String.Equals(BreedChecksum, other.BreedChecksum),
                ClientCompanyLinkRequired = !String.Equals(ClientCompanyLinkChecksum, other.ClientCompanyLinkChecksum),
                ClientCompanyRepRequired = !String.Equals(ClientCompanyRepChecksum, other.ClientCompanyRepChecksum),
                ClientRequired = !String.Equals(ClientChecksum, other.ClientChecksum),
                CompanyProductRequired = !String.Equals(CompanyProductChecksum, other.CompanyProductChecksum),
                CompanyRequired = !String.Equals(CompanyChecksum, other.CompanyChecksum),
                CompanyServiceTypeRequired = !String.Equals(CompanyServiceTypeChecksum, other.CompanyServiceTypeChecksum),
                DrenchRequired = !String.Equals(DrenchChecksum, other.DrenchChecksum),
                IndividualRequired = !String.Equals(IndividualChecksum, other.IndividualChecksum),
                LabelRequired = !String.Equals(LabelChecksum, other.LabelChecksum),
                MobRequired = !String.Equals(MobChecksum, other.MobChecksum),
                PaddockRequired = !String.Equals(PaddockChecksum, other.PaddockChecksum),
                ProductRequired = !String.Equals(ProductChecksum, other.ProductChecksum),
                PropertyRequired = !String.Equals(PropertyChecksum, other.PropertyChecksum),
                RepresentitiveRequired = !String.Equals(RepresentitiveChecksum, other.RepresentitiveChecksum),
                SampleTypeRequired = !String.Equals(SampleTypeChecksum, other.SampleTypeChecksum),
                ServiceTypeAnimalTypeRequired = !String.Equals(ServiceTypeAnimalTypeChecksum, other.ServiceTypeAnimalTypeChecksum),
                ServiceTypeRequired = !String.Equals(ServiceTypeChecksum, other.ServiceTypeChecksum),
                StockClassRequired = !String.Equals(StockClassChecksum, other.StockClassChecksum),
                StockConditionRequired = !String.Equals(StockConditionChecksum, other.StockConditionChecksum),
                GenderRequired = !String.Equals(GenderChecksum, other.GenderChecksum),
                CountryRequired = !String.Equals(CountryChecksum, other.CountryChecksum),
                ClientManagerStaffRequired = !String.Equals(ClientManagerStaffChecksum, other.ClientManagerStaffChecksum)
            };
        }
    }

    /// <summary>
    /// Sync-needed flags, one per LabLite table, filled in by CheckChecksum; a flag that is never
    /// assigned stays false, which reads as no sync needed.
    /// </summary>
    public class LabLiteDataChangesResult
    {
        /// <summary>
        /// The flag order here differs from the initializer in CheckChecksum; pairing is by name,
        /// so order carries no meaning.
        /// </summary>
        public bool AnimalTypeDrenchLinkRequired { get; set; }
        public bool AnimalTypeProductRequired { get; set; }
        public bool AnimalTypeRequired { get; set; }
        public bool AnimalTypeSampleTypeRequired { get; set; }
        public bool BreedRequired { get; set; }
        public bool ClientCompanyLinkRequired { get; set; }
        public bool ClientCompanyRepRequired { get; set; }
        public bool ClientRequired { get; set; }
        public bool CompanyRequired { get; set; }
        public bool CompanyProductRequired { get; set; }
        public bool CompanyServiceTypeRequired { get; set; }
        public bool DrenchRequired { get; set; }
        public bool IndividualRequired { get; set; }
        public bool LabelRequired { get; set; }
        public bool MobRequired { get; set; }
        public bool PaddockRequired { get; set; }
        public bool ProductRequired { get; set; }
        public bool PropertyRequired { get; set; }
        public bool RepresentitiveRequired { get; set; }
        public bool SampleTypeRequired { get; set; }
        public bool ServiceTypeAnimalTypeRequired { get; set; }
        public bool ServiceTypeRequired { get; set; }
        public bool StockClassRequired { get; set; }
        public bool StockConditionRequired { get; set; }
        public bool CountryRequired { get; set; }
        public bool GenderRequired { get; set; }
        public bool ClientManagerStaffRequired { get; set; }
    }

    /// <summary>
    /// Checksums for the main sync database's lookup tables and client ICD parameters, one string
    /// per table, matching the eleven flags of DataChangesResult by name.
    /// </summary>
    public class DataChanges {
        public string AnimalTypeChecksum { get; set; }
        public string BreedChecksum { get; set; }
        /// <summary>
        /// ClientIcdParameters is the only table here without a counterpart in LabLiteDataChanges.
        /// </summary>
        public string ClientIcdParametersChecksum { get; set; }
        public string DrenchChecksum { get; set; }
        public string IndividualChecksum { get; set; }
        public string LabelChecksum { get; set; }
        public string MobChecksum { get; set; }
        public string PaddockChecksum { get; set; }
        public string PropertyChecksum { get; set; }
        public string StockClassChecksum { get; set; }
        public string StockConditionChecksum { get; set; }
    }

    /// <summary>
    /// Flags for the same eleven tables as DataChanges, each false until something assigns it.
    /// </summary>
    public class DataChangesResult
    {
        public bool AnimalTypeRequired { get; set; }
        public bool BreedRequired { get; set; }
        public bool ClientIcdParametersRequired { get; set; }
        public bool DrenchRequired { get; set; }
        public bool IndividualRequired { get; set; }
        public bool LabelRequired { get; set; }
        public bool MobRequired { get; set; }
        public bool PaddockRequired { get; set; }
        public bool PropertyRequired { get; set; }
        public bool StockClassRequired { get; set; }
        public bool StockConditionRequired { get; set; }
    }
}
