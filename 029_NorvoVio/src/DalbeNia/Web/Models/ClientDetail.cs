/*
 * Bundles one Client with three lists of related records so they can be passed as a single object;
 * each list stays null until assigned.
 */
using System.Collections.Generic;

namespace DalbeNia.Web.Models
{
    /// <summary>
    /// Internal, so only code in the same assembly can use it.
    /// </summary>
    internal class ClientDetail
    {
        public NorvoVio.Models.Client Client { get; set; }
        public List<NorvoVio.Models.Property> ClientPropertyList { get; set; }
        public List<NorvoVio.Models.ClientCompany> ClientCompanies { get; set; }
        public List<NorvoVio.Models.ClientCompanyRep> ClientCompanyReps { get; set; }
    }

}
