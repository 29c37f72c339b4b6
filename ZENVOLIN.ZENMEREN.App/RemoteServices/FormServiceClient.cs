/*
 * Talks to the token service and the form API. A password login or a stored refresh token yields
 * an access token, which is set as the bearer header on the API client. The user name and newest
 * refresh token are saved through App.Settings for the next run. One of the two Authorize methods
 * should succeed before ProcessData or GetReportList, which otherwise send no token. The token
 * endpoint is found by discovery once and then reused.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using IdentityModel.Client;
using Newtonsoft.Json;
using ZENVOLIN.ZENMEREN.Domain.Models;
using ZENVOLIN.ZENMEREN.Domain.Services;
using Serilog;

namespace ZENVOLIN.ZENMEREN.App.RemoteServices;

internal class FormServiceClient : IReportMetadataProvider
{
    /// <summary>
    /// Relative paths such as FormProcess resolve against these base addresses, so a base without a
    /// trailing slash loses its last path segment.
    /// </summary>
    private readonly HttpClient _authClient = new() { BaseAddress = new Uri(App.RemoteSettings.AuthorityUrl) };
    private readonly HttpClient _apiClient = new() { BaseAddress = new Uri(App.RemoteSettings.FormApiUrl) };

    // обнаружение авторизационных сервисов
    private async Task<string> GetTokenEndpointUri()
    {
        // A failed discovery throws before anything is cached, so the next call tries discovery
        // again.
        if (_endpointUri == null)
        {
            var discoveryDoc = await _authClient.GetDiscoveryDocumentAsync();

            if (discoveryDoc.IsError)
            {
                Log.Error("Ошибка обнаружения сервисов авторизации: {0}", discoveryDoc.Error);
                throw new Exception("Ошибка подключения к сервису авторизации.");
            }

            _endpointUri = discoveryDoc.TokenEndpoint;
        }

        return _endpointUri;
    }


    private string _endpointUri;

    /// <summary>
    /// On failure it throws and leaves the saved settings and the bearer token unchanged. On
    /// success the refresh token, not the password itself, is saved under the Password name.
    /// </summary>
    public async Task Authorize(string user, string password)
    {
        var request = new PasswordTokenRequest
        {
            Address = await GetTokenEndpointUri(),
            ClientId = "desktop.client",
            ClientSecret = "<client-secret>",
            GrantType = "password",
            Resource = new List<string> { "DesktopApi", "offline_access", "profile" },
            UserName = user,
            Password = password
        };

        var response = await _authClient.RequestPasswordTokenAsync(request);
        if (response.IsError)
        {
            throw new Exception($"Ошибка авторизации пользователя {user}: {response.Error}");
        }

        App.Settings.SetValue("User", user);
        App.Settings.SetValue("Password", response.RefreshToken);
        _apiClient.SetBearerToken(response.AccessToken);
    }

    /// <summary>
    /// Returns false without a network call when no user or refresh token is saved, and true after
    /// a successful refresh. It throws when the token service rejects the saved token.
    /// </summary>
    public async Task<bool> Authorize()
    {
        // получение сохраненной авторизации
        var user = App.Settings.GetValue("User");
        if (string.IsNullOrWhiteSpace(user)) return false;

        if (string.IsNullOrWhiteSpace(App.Settings.GetValue("Password"))) return false;


        var token = App.Settings.GetValue("Password");
        var response = await _authClient.RequestRefreshTokenAsync(new RefreshTokenRequest
        {
            Address = await GetTokenEndpointUri(),
            GrantType = "refresh_token",
            ClientId = "desktop.client",
            ClientSecret = "<client-secret>",
            RefreshToken = token,
            Resource = new[] { "DesktopApi", "offline_access", "openid" }
        });

        if (response.IsError)
        {
            throw new Exception($"Ошибка авторизации пользователя {user}: {response.Error}");
        }

        // перезаписываем обновленный токен
        App.Settings.SetValue("Password", response.RefreshToken);
        _apiClient.SetBearerToken(response.AccessToken);
        return true;
    }

    /// <summary>
    /// Sends the request as JSON in the data part and the bytes as image.png in the image part,
    /// then reads a ResultForm from the JSON reply.
    /// </summary>
    public async Task<ResultForm> ProcessData(FormProcessRequest formProcessRequest, byte[] data)
    {
        var multipartContent = new MultipartFormDataContent();

        string jsonString = JsonConvert.SerializeObject(formProcessRequest);

        var stringContent = new StringContent(jsonString, Encoding.UTF8, "application/json");
        multipartContent.Add(stringContent, "data");

        var byteArrayContent = new ByteArrayContent(data);

        // Можно также установить имя файла и тип содержимого
        multipartContent.Add(byteArrayContent, "image", "image.png");

        HttpResponseMessage response = await _apiClient.PostAsync("FormProcess", multipartContent);

        if (!response.IsSuccessStatusCode)
        {
            // If the first post returns 401, Authorize refreshes the bearer token and the same
            // content is posted once more; a second 401 throws. If no login is saved, Authorize
            // returns false and the retry goes out with the old token.
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                // Авторизационный токен просрочен - перезапрашиваем
                await Authorize();
                response = await _apiClient.PostAsync("FormProcess",
                    multipartContent);
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                    throw new Exception("Ошибка авторизации");
            }

            // A 400 raises the server's body text as the error; other failures throw their status.
            if (response.StatusCode == HttpStatusCode.BadRequest)
                throw new Exception(await response.Content.ReadAsStringAsync());
            response.EnsureSuccessStatusCode();
        }

        return await response.Content.ReadAsAsync<ResultForm>();
    }

    public async Task<IEnumerable<ReportMetadata>> GetReportList()
    {
        // Unlike ProcessData, a 401 here is not retried; any non-success status throws
        // HttpRequestException.
        return await (await _apiClient.GetAsync("FormProcess")).EnsureSuccessStatusCode().Content.ReadAsAsync<ReportMetadata[]>();
    }
}
