/*
 * Validates a full sample record with nine checks, each adding or clearing an error for one
 * property and looking ids up in the shared sync data. Mob and collection date are required, and
 * individual is required only when IsIndividual is set. Drench and paddock are optional, but a
 * value of -1 marks an entry not yet saved and is rejected with a prompt to click Add. Comments
 * are limited to 600 characters and contract number to 50. A year of birth, when given, must be at
 * least 1000.
 */
using FecpakG2DataSync.Entities.Shared;
using System;
using FecpakG2DataSync.Sync;

namespace FecpakG2DataSync.Validation.Shared
{
    public class SampleFullValidation
    {
        public static void DoValidation(SampleFull data)
        {
            // Order does not matter here, because each check reads and writes only its own
            // property.
            CheckDrenchID(data);
            CheckSampleTypeID(data);
            CheckMobID(data);
            CheckIndividualID(data);
            CheckSampleComments(data);
            CheckYearOfBirth(data);
            CheckDateSampleCollected(data);
            CheckContractNumber(data);
            CheckPaddockId(data);
        }

        private static void CheckDateSampleCollected(SampleFull data)
        {
            if (!data.DateSampleCollected.HasValue)
            {
                data.AddError(() => data.DateSampleCollected, "Date Sample Collected is required");
                return;
            }
            else
                data.RemoveError(() => data.DateSampleCollected);
        }

        private static void CheckSampleTypeID(SampleFull data)
        {
            // There is no separate required check: any id the shared data does not return fails as
            // not valid.
            if (SharedSyncData.Instance.ReturnSampleType(data.SampleTypeId) == null)
            {
                data.AddError(() => data.SampleTypeId, "Sample Type is not valid");
                return;
            }
            else
                data.RemoveError(() => data.SampleTypeId);
        }

        private static void CheckYearOfBirth(SampleFull data)
        {
            if (data.YearOfBirth.HasValue)
            {
                // Only the lower bound is enforced: 999 fails, while 1000 and any larger value,
                // such as 20000, pass.
                if (data.YearOfBirth.Value < 1000) //Must be a 4 digit year
                {
                    data.AddError(() => data.YearOfBirth, "Year of Birth should be 4 digit year");
                    return;
                }
                else
                    data.RemoveError(() => data.YearOfBirth);
            }
            else
                data.RemoveError(() => data.YearOfBirth);
        }

        private static void CheckIndividualID(SampleFull data)
        {
            // An empty IndividualId passes when the sample is not for an individual; a value that
            // is set is looked up whatever IsIndividual says.
            if (!data.IndividualId.HasValue)
            {
                if (data.IsIndividual)
                {
                    data.AddError(() => data.IndividualId, "Individual is required");
                    return;
                }
                else
                    data.RemoveError(() => data.IndividualId);
            }
            else if (SharedSyncData.Instance.ReturnIndividual(data.IndividualId.Value) == null)
            {
                data.AddError(() => data.IndividualId, "Individual is not valid");
                return;
            }
            else
                data.RemoveError(() => data.IndividualId);
        }

        private static void CheckDrenchID(SampleFull data)
        {
            if (data.DrenchId.HasValue)
            {
                //Check if its a newly added Temp id
                if (data.DrenchId.Value == -1)
                {
                    // -1 is tested before the lookup, so an unsaved drench gets the prompt to
                    // click Add rather than the not-valid message.
                    data.AddError(() => data.DrenchId, "Please click 'Add' so save the new Drench");
                    return;
                }
                else if (SharedSyncData.Instance.ReturnDrench(data.DrenchId.Value) == null)
                {
                    data.AddError(() => data.DrenchId, "Drench is not valid");
                    return;
                }
                else
                    data.RemoveError(() => data.DrenchId);
            }
            else
                data.RemoveError(() => data.DrenchId);
        }

        private static void CheckMobID(SampleFull data)
        {
            if (!data.MobId.HasValue)
            {
                data.AddError(() => data.MobId, "A Composite/Mob Name is required");
                return;
            }
            else if (SharedSyncData.Instance.ReturnMob(data.MobId.Value) == null)
            {
                data.AddError(() => data.MobId, "Composite/Mob Name is not valid");
                return;
            }
            else
                data.RemoveError(() => data.MobId);
        }

        private static void CheckSampleComments(SampleFull data)
        {
            // Blank or whitespace comments are optional and clear any error; otherwise the length
            // counts the raw string, surrounding spaces included, so 601 characters fails.
            if (string.IsNullOrWhiteSpace(data.SampleComments))
            {
                data.RemoveError(() => data.SampleComments);
                return;
            }
            else if (data.SampleComments.Length > 600)
            {
                data.AddError(() => data.SampleComments, "Sample Comments has a maximum length of 600 characters.");
                return;
            }
            else
                data.RemoveError(() => data.SampleComments);
        }

        private static void CheckContractNumber(SampleFull data)
        {
            // The rule is the same as for comments, with a limit of 50: 50 characters pass and 51
            // fail.
            if (string.IsNullOrWhiteSpace(data.ContractNumber))
            {
                data.RemoveError(() => data.ContractNumber);
                return;
            }
            else if (data.ContractNumber.Length > 50)
            {
                data.AddError(() => data.ContractNumber, "Sample Contract Number has a maximum length of 50 characters.");
                return;
            }
            else
                data.RemoveError(() => data.ContractNumber);
        }

        private static void CheckPaddockId(SampleFull data)
        {
            if (data.PaddockId.HasValue)
            {
                //Check if its a newly added Temp id
                if (data.PaddockId.Value == -1)
                {
                    // As with drench, -1 stands for a paddock that was entered but not yet saved,
                    // and it is rejected before the lookup.
                    data.AddError(() => data.PaddockId, "Please click 'Add' so save the new Paddock");
                    return;
                }
                else if (SharedSyncData.Instance.ReturnPaddock(data.PaddockId.Value) == null)
                {
                    data.AddError(() => data.PaddockId, "Paddock is not valid");
                    return;
                }
                else
                    data.RemoveError(() => data.PaddockId);
            }
            else
                data.RemoveError(() => data.PaddockId);
        }
    }
}
