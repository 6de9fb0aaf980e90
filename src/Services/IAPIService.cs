/*
 * Calls to the portal API for FAQs, teams, projects and a project's uploaded versions.
 */
using IxlaTo.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IxlaTo.Services;

public interface IAPIService
{
    Task<ManagerFaq> GetFaqs();
    Task<TenantData> TenantData(int tenant_id);
    Task<List<TenantData>> Tenants();
    Task<List<ProjectData>> ProjectDatas(int gameId);
    Task<List<Project>> Projects();
}
