/*
 * Checks a client company representative link against the shared sync data, adding an error for a
 * property when its check fails and removing it when it passes. Both checks always run. CheckRepID
 * finds representatives by data.CompanyId, so it depends on the same company id that
 * CheckCompanyID checks first.
 */
using FecpakG2DataSync.Entities.Shared;
using FecpakG2DataSync.Sync;
using System.Linq;

namespace FecpakG2DataSync.Validation.Shared
{
    public class ClientCompanyRepresentativeValidation
    {
        public static void DoValidation(ClientCompanyRepresentative data)
        {
            CheckCompanyID(data);
            CheckRepID(data);
        }

        /// <summary>
        /// Basic Validation of ClientCompany CompanyId Property
        /// </summary>
        /// <param name="data"></param>
        private static void CheckCompanyID(ClientCompanyRepresentative data)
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

        private static void CheckRepID(ClientCompanyRepresentative data)
        {
            // Passes only if the company's representative list holds an entry whose Id equals
            // RepId; an empty list fails.
            if (SharedSyncData.Instance.ReturnCompanyRepresentatives(data.CompanyId).Select(v => v).Any(v => v.Id == data.RepId) == false)
            {
                data.AddError(() => data.RepId, "Representative is not valid");
                return;
            }
            else
            {
                data.RemoveError(() => data.RepId);
            }
        }
    }
}
