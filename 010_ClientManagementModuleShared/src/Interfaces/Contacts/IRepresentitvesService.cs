/*
 * Declares the async contract for company representatives: list them all or by company id, page
 * one company's list, save one and delete one by id. Unlike the other services, SaveChanges here
 * returns a bare Task, so the caller gets no record back from a save.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ClientManagementModule.Shared.Models.Contacts;
using LorvaTec.Shared.Data;

namespace ClientManagementModule.Interfaces.Contacts
{
    /// <summary>
    /// Company representatives: listed, paged, saved and deleted.
    /// </summary>
    public interface IRepresentitvesService
    {
        Task DeleteRepresentitive(int repId);

        Task<IEnumerable<Representitive>> GetRepresentitives();

        Task<IEnumerable<Representitive>> ReturnRepresentitivesByCompany(int companyId);

        Task<PagedData<Representitive>> ReturnPagedRepresentitives(int companyId, int pageNumber, int pageSize);

        Task SaveChanges(Representitive rep);
    }
}
