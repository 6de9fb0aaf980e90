/*
 * Wraps the remote translation service's endpoints, each as one typed JSON GET through the shared
 * HTTP helper. The FAQ, single-tenant and uploads calls return the response as deserialized, and
 * the tenants call unwraps its data list. The projects call walks every page and merges the
 * results into one list.
 */
using IxlaTo.Models;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace IxlaTo.Services
{
    public class APIService : IAPIService
    {
        private readonly HttpService _httpService;
        private readonly string baseUrl = App.Settings.api_url ?? "https://translations-portal.example/api";

        public APIService(HttpService httpService)
        {
            _httpService = httpService;
        }

        public async Task<ManagerFaq> GetFaqs()
        {
            return await _httpService.Get<ManagerFaq>($"{baseUrl}/get-faqs");
        }

        public async Task<TenantData> TenantData(int tenant_id)
        {
            return await _httpService.Get<TenantData>($"{baseUrl}/get-plugins-medias?tenant_id={tenant_id}");
        }

        public async Task<List<TenantData>> Tenants()
        {
            // The tenants endpoint wraps its list in a data property, so only that list is
            // returned; a failed request gives an empty list.
            var response = await _httpService.Get<Tenants>($"{baseUrl}/tenants");
            return response?.data ?? [];
        }

        public async Task<List<ProjectData>> ProjectDatas(int gameId)
        {
            return await _httpService.Get<List<ProjectData>>($"{baseUrl}/uploads?game_id={gameId}");
        }

        public async Task<List<Project>> Projects()
        {
            List<Project> all_projects = new();
            try
            {
                var response = await _httpService.Get<Projects>($"{baseUrl}/projects?page=1");

                all_projects.AddRange(response.data);

                // The loop adds the one back, so pages 2 through last_page are fetched; with
                // last_page 3 that is pages 2 and 3, and with 1 the loop is skipped.
                var last_page = response.last_page - 1;

                for (var i = 2; i <= last_page + 1; i++)
                {
                    var pageResponse = await _httpService.Get<Projects>($"{baseUrl}/projects?page={i}");
                    // A page that comes back null is skipped, so the other pages are still
                    // collected.
                    if(pageResponse != null)
                        all_projects.AddRange(pageResponse.data);
                }

                return all_projects;
            }
            catch (Exception)
            {
                // Any exception, including one partway through paging, returns the pages already
                // gathered, or an empty list when the first page failed.
                return all_projects;
            }
        }
    }
}
