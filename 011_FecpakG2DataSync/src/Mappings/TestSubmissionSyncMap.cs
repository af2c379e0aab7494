/*
 * Maps TestSubmissionSync for NHibernate. SubmissionSampleId is the assigned key, and all the
 * other fields, including every related id, are plain columns named after their properties, such
 * as Last_Treated.
 */
using FecpakG2DataSync.Entities;
using FluentNHibernate.Conventions;
using FluentNHibernate.Mapping;

namespace FecpakG2DataSync.Mappings
{
    public class TestSubmissionSyncMap : ClassMap<TestSubmissionSync>
    {
        public TestSubmissionSyncMap()
        {
            // The application must set SubmissionSampleId before saving, because NHibernate does
            // not generate it.
            Id(x => x.SubmissionSampleId ).GeneratedBy.Assigned();
            Map(x => x.AnimalTypeID);
            Map(x => x.BreedID);
            Map(x => x.Last_Treated);
            Map(x => x.DateSampleCollected);
            Map(x => x.Paddock);
            Map(x => x.IsIndividual);
            Map(x => x.TestComments);
            Map(x => x.IndividualID);
            Map(x => x .MobID);
            Map(x => x.DrenchID);
            Map(x => x.StockClassID);
            Map(x => x.CompanyID);
            Map(x => x.ServiceTypeID);
            // SampleID is an ordinary column, separate from the SubmissionSampleId key, so it is
            // not unique by this mapping.
            Map(x => x.SampleID);
            Map(x => x.ClientID);
            Map(x => x.PropertyID);
            Map(x => x.ProductID);
            Map(x => x.YearOfBirth);
            Map(x => x.StockConditionID);
            // PaddockID is mapped alongside the Paddock column, and the two are stored
            // independently.
            Map(x => x.PaddockID);
            Map(x => x.StockPerformanceConcern);
            
        }
    }
}
