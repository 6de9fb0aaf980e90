using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace IxlaTo.Services;

/// <summary>
/// JSON GETs for the API service. A failed request or an unreadable answer gives null.
/// </summary>
public class HttpService
{
    private readonly HttpClient _client = new();

    public async Task<T> Get<T>(string url)
    {
        try
        {
            return await _client.GetFromJsonAsync<T>(url);
        }
        catch (Exception)
        {
            return default;
        }
    }
}
