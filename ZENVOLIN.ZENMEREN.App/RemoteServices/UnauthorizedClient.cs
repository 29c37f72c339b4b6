/*
 * Asks the API for the latest version without any authorization header. A non-success status
 * throws; otherwise the JSON body becomes a VersionModel.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using ZENVOLIN.ZENMEREN.Domain.Models;

namespace ZENVOLIN.ZENMEREN.App.RemoteServices;

internal class UnauthorizedClient
{
    private readonly HttpClient _client;

    public UnauthorizedClient(string apiUrl)
    {
        _client = new HttpClient { BaseAddress = new Uri(apiUrl) };
    }

    public async Task<VersionModel> CheckNewVersion()
    {
        var result = await _client.GetAsync("CheckVersion");
        result.EnsureSuccessStatusCode();
        return await result.Content.ReadAsAsync<VersionModel>();
    }
}
