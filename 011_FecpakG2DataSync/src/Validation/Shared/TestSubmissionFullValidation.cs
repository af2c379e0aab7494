using FecpakG2DataSync.Entities.Shared;
using FecpakG2DataSync.Sync;
using System;
using LorvaTec.Shared;
using LorvaTec.Shared.Messages.Shared;

namespace FecpakG2DataSync.Validation.Shared
{
    public class TestSubmissionFullValidation
    {
        /// <summary>
        /// Checks run independently, and each sets or clears only its own property's error. Breed,
        /// property, comments and invoicing details are optional.
        /// </summary>
        public static void DoValidation(TestSubmissionFull data)
        {
            CheckClientID(data);
            CheckClientCompanyID(data);
            CheckAnimalTypeID(data);
            CheckProductID(data);
            CheckBreedID(data);
            CheckPropertyID(data);
            CheckTestComments(data);
            CheckInvoicingDetails(data);
        }

        /// <summary>
        /// Basic Validation of Submission ClientId Property
        /// </summary>
        /// <param name="data"></param>
        private static void CheckClientID(TestSubmissionFull data)
        {
            // An unknown client id fails the same way as a missing one, even though the message
            // says required.
            if (SharedSyncData.Instance.ReturnClient(data.ClientId) == null)
            {
                data.AddError(() => data.ClientId, "Client is required");
                return;
            }
            else
            {
                data.RemoveError(() => data.ClientId);
            }
        }

        /// <summary>
        /// Basic Validation of Submission CompanyId Property
        /// </summary>
        /// <param name="data"></param>
        private static void CheckClientCompanyID(TestSubmissionFull data)
        {
            // The company must exist locally, and an unknown id gets the "required" message.
            if (SharedSyncData.Instance.ReturnCompany(data.CompanyId) == null)
            {
                data.AddError(() => data.CompanyId, "Company is required");
                return;
            }
            else
            {
                data.RemoveError(() => data.CompanyId);
            }
        }

        /// <summary>
        /// Basic Validation of Submission AnimalTypeId Property
        /// </summary>
        /// <param name="data"></param>
        private static void CheckAnimalTypeID(TestSubmissionFull data)
        {
            if (SharedSyncData.Instance.ReturnAnimalType(data.AnimalTypeId) == null)
            {
                data.AddError(() => data.AnimalTypeId, "Animal Type is required");
                return;
            }
            else
            {
                data.RemoveError(() => data.AnimalTypeId);
            }
        }

        /// <summary>
        /// Basic Validation of Submission ProductId Property
        /// </summary>
        /// <param name="data"></param>
        private static void CheckProductID(TestSubmissionFull data)
        {
            if (SharedSyncData.Instance.ReturnProduct(data.ProductId) == null)
            {
                data.AddError(() => data.ProductId, "data Product is not a valid product");
            }
            else
            {
                data.RemoveError(() => data.ProductId);
            }
        }

        /// <summary>
        /// Basic Validation of Submission BreedId Property
        /// </summary>
        /// <param name="data"></param>
        private static void CheckBreedID(TestSubmissionFull data)
        {
            //Breed is not required, so clear errors
            if (!data.BreedId.HasValue)
            {
                data.RemoveError(() => data.BreedId);
                return;
            }
            //check if breed is in local db
            else if (SharedSyncData.Instance.ReturnBreed(data.BreedId.Value) == null)
            {
                data.AddError(() => data.BreedId, "The selected Breed is not valid");
                return;
            }
            else
            {
                data.RemoveError(() => data.BreedId);
            }
        }

        /// <summary>
        /// Basic Validation of Submission PropertyId Property
        /// </summary>
        /// <param name="data"></param>
        private static void CheckPropertyID(TestSubmissionFull data)
        {
            //Property is not required, if its not entered clear the error
            if (!data.PropertyId.HasValue)
            {
                data.RemoveError(() => data.PropertyId);
                return;
            }
            //if the value is set, check if it's in local db
            else if (SharedSyncData.Instance.ReturnProperty(data.PropertyId.Value) == null)
            {
                // Property id 0 is treated as no property and passes even though it is not found.
                if (data.PropertyId.Value != 0)
                {
                    data.AddError(() => data.PropertyId, "The selected Property is not valid");
                    return;
                }
                else
                {
                    data.RemoveError(() => data.PropertyId);
                }
            }
            else
                data.RemoveError(() => data.PropertyId);
        }

        /// <summary>
        /// Ensure that the TestComments have a max length of 600
        /// </summary>
        /// <param name="data"></param>
        private static void CheckTestComments(TestSubmissionFull data)
        {
            // Blank comments pass. Non-blank comments of 600 characters pass and 601 fail.
            if (string.IsNullOrWhiteSpace(data.TestComments))
            {
                data.RemoveError(() => data.TestComments);
            }
            else if (data.TestComments.Length > 600)
            {
                data.AddError(() => data.TestComments, "Submission Comments has a maximum length of 600 characters.");
                return;
            }
            else
                data.RemoveError(() => data.TestComments);
        }

        /// <summary>
        /// Ensure that the Testing Invoicing Details have a max length of 255
        /// </summary>
        /// <param name="data"></param>
        private static void CheckInvoicingDetails(TestSubmissionFull data)
        {
            // Blank details pass. Otherwise 255 characters pass and 256 fail.
            if (string.IsNullOrWhiteSpace(data.InvoicingDetails))
            {
                data.RemoveError(() => data.InvoicingDetails);
            }
            else if (data.InvoicingDetails.Length > 255)
            {
                data.AddError(() => data.InvoicingDetails, "Submission Invoicing Details have a maximum length of 255 characters.");
                return;
            }
            else
                data.RemoveError(() => data.InvoicingDetails);
        }
    }
}
