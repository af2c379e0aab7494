/*
 * Validates a client record before it is sent to the web, running six independent checks that each
 * add an error for a property on failure or remove it on success. Address, phone, farm location
 * and first name must be non-blank, and CountryId must be positive. Email and username are checked
 * together: at least one is needed, and email must be well formed. Email is also needed when the
 * client can access the portal. Neither value may match, ignoring case, the email or username of
 * another active client in the shared sync data.
 */
using FecpakG2DataSync.Entities.Shared;
using System;
using System.Linq;
using FecpakG2DataSync.Sync;
using LorvaTec.Shared.Validation;

namespace FecpakG2DataSync.Validation.Shared
{
    public class ClientSyncValidation
    {
        //Validate Client sent to the web
        public static void DoValidation(Entities.Shared.ClientSync data)
        {
            CheckClientAddress(data);
            CheckClientPhone(data);
            CheckFarmLocation(data);
            CheckCountry(data);
            CheckFirstName(data);
            CheckClientEmailAndUserName(data);
        }

        /// <summary>
        /// Basic Validation of Client First Name Property
        /// </summary>
        /// <param name="data"></param>
        private static void CheckFirstName(Entities.Shared.ClientSync data)
        {
            if (string.IsNullOrWhiteSpace(data.FirstName))
            {
                data.AddError(() => data.FirstName, "First Name is required");
                return;
            }
            else
            {
                data.RemoveError(() => data.FirstName);
            }
        }

        /// <summary>
        /// Basic Validation of Client Address Property
        /// </summary>
        /// <param name="data"></param>
        private static void CheckClientAddress(Entities.Shared.ClientSync data)
        {
            if (string.IsNullOrWhiteSpace(data.Address))
            {
                data.AddError(() => data.Address, "Client Address is required");
                return;
            }
            else
            {
                data.RemoveError(() => data.Address);
            }
        }

        /// <summary>
        /// Basic Validation of Client Phone Property
        /// </summary>
        /// <param name="data"></param>
        private static void CheckClientPhone(Entities.Shared.ClientSync data)
        {
            if (string.IsNullOrWhiteSpace(data.Phone))
            {
                data.AddError(() => data.Phone, "Client Phone is required");
                return;

            }
            else
            {
                data.RemoveError(() => data.Phone);
            }
        }

        /// <summary>
        /// Validation of Client Email And UserName Properties
        /// </summary>
        /// <param name="data"></param>
        private static void CheckClientEmailAndUserName(Entities.Shared.ClientSync data)
        {
            // email or user name is required.
            if (string.IsNullOrWhiteSpace(data.Email) && string.IsNullOrWhiteSpace(data.Username))
            {
                // Both properties carry the same error because either one would satisfy the rule.
                data.AddError(() => data.Email, "Client Email or User Name is required");
                data.AddError(() => data.Username, "Client Email or User Name is required");
                return;
            }
            else
            {
                //clear the errors for email and username
                data.RemoveError(() => data.Email);
                // Errors on both fields are cleared first, so the steps below only add the errors
                // that still apply.
                data.RemoveError(() => data.Username);
                // Excludes the client itself by Id and any inactive client; Where is deferred, so
                // each duplicate test below enumerates the returned collection again.
                var currentClients = SharedSyncData.Instance.ReturnAllClients().Where(v => v.Id != data.Id && v.Active);

                //validate email
                if (!string.IsNullOrWhiteSpace(data.Email))
                {
                    //check if format matches.
                    if (!TGRegularExpressions.IsValidEmail(data.Email))
                    {
                        // A badly formatted email skips the duplicate test entirely.
                        data.AddError(() => data.Email, "The email entered is not in a valid format");
                    }
                    else
                        //check for duplicates
                        if (currentClients.Where(v => ((!string.IsNullOrWhiteSpace(v.Email) && String.Equals(v.Email, data.Email, StringComparison.OrdinalIgnoreCase)) || (!string.IsNullOrWhiteSpace(v.Username) && String.Equals(v.Username, data.Email, StringComparison.OrdinalIgnoreCase)))).Any())
                        {
                            data.AddError(() => data.Email, "Email Already Exists");
                        }
                        else
                        {
                            data.RemoveError(() => data.Email);
                        }

                }
                else
                {
                    // With no email, a client that can access the portal fails even when a
                    // username is set.
                    if (data.CanAccessPortal)
                    {
                        data.AddError(() => data.Email, "Email required when client can access portal.");
                    }
                    else
                    {
                        data.RemoveError(() => data.Email);
                    }
                }

                //validate user name
                if (!string.IsNullOrWhiteSpace(data.Username))
                {
                    // Usernames are compared against both columns too, so a username equal to
                    // another client's email is rejected.
                    if (currentClients.Where(v => ((!string.IsNullOrWhiteSpace(v.Email) && String.Equals(v.Email, data.Username, StringComparison.OrdinalIgnoreCase)) || (!string.IsNullOrWhiteSpace(v.Username) && String.Equals(v.Username, data.Username, StringComparison.OrdinalIgnoreCase)))).Any())
                    {
                        data.AddError(() => data.Username, "User Name Already Exists");
                        return;
                    }
                    else
                    {
                        data.RemoveError(() => data.Username);
                    }
                }
            }
        }

        /// <summary>
        /// Basic Validation of Client FarmLocation Property
        /// </summary>
        /// <param name="data"></param>
        private static void CheckFarmLocation(Entities.Shared.ClientSync data)
        {
            if (string.IsNullOrWhiteSpace(data.FarmLocation))
            {
                data.AddError(() => data.FarmLocation, "Client Farm Location is required");
                return;
            }
            else
            {
                data.RemoveError(() => data.FarmLocation);
            }
        }

        /// <summary>
        /// Basic Validation of Client CountryId Property
        /// </summary>
        /// <param name="data"></param>
        private static void CheckCountry(Entities.Shared.ClientSync data)
        {
            // Null, zero and negative ids are all treated as no country chosen.
            if (data.CountryId == null || data.CountryId <= 0)
            {
                data.AddError(() => data.CountryId, "The country where the client resides is required");
                return;
            }
            else
            {
                data.RemoveError(() => data.CountryId);
            }
        }

    }
}
