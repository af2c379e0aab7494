/*
 * Validates a client company against the shared sync data: the company must exist, and the service
 * type must be set and belong to that company's service types. Each check adds an error for its
 * property on failure and removes it on success, so running DoValidation again clears errors that
 * have since been fixed.
 */
using FecpakG2DataSync.Entities.Shared;
using FecpakG2DataSync.Sync;
using System;
using System.Linq;

namespace FecpakG2DataSync.Validation.Shared
{
    public class ClientCompanyValidation
    {
        public static void DoValidation(ClientCompany data)
        {
            CheckCompanyID(data);
            CheckServiceTypeId(data);
        }

        /// <summary>
        /// Basic Validation of ClientCompany CompanyId Property
        /// </summary>
        /// <param name="data"></param>
        private static void CheckCompanyID(ClientCompany data)
        {
            if (SharedSyncData.Instance.ReturnCompany(data.CompanyId) == null)
            {
                data.AddError(() => data.CompanyId, "Company is not valid");
                return;
            }
            else
            {
                data.RemoveError(() => data.CompanyId);
            }
        }

        /// <summary>
        /// Basic Validation of ClientCompany ServiceTypeId Property
        /// </summary>
        /// <param name="data"></param>
        private static void CheckServiceTypeId(ClientCompany data)
        {
            // A missing ServiceTypeId adds the required error and returns before any lookup.
            if (!data.ServiceTypeId.HasValue)
            {
                data.AddError(() => data.ServiceTypeId, "Service Type is required");
                return;
            }
            // Membership is tested in the list returned for data.CompanyId, so a service type that
            // exists but belongs to another company fails.
            if (SharedSyncData.Instance.ReturnServiceTypesByCompany(data.CompanyId).Select(v => v).Any(v => v.Id == data.ServiceTypeId.Value) == false)
            {
                data.AddError(() => data.ServiceTypeId, "Service Type is not valid");
                return;
            }
            else
            {
                data.RemoveError(() => data.ServiceTypeId);
            }
        }

    }
}
