/*
 * Sends login credentials to the API over its own HttpClient, which has a 30-second timeout and
 * never carries a bearer token. 401 and 403 replies become InvalidOperationException with
 * localized messages, while other failures surface as HttpRequestException.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Lorsania.Client.Localization;
using Lorsania.Shared;

namespace Lorsania.Client.Services;

public class AuthService {
    private readonly HttpClient _http;

    public AuthService() {
        _http = new HttpClient {
            BaseAddress = new Uri(ApiConfig.BaseUrl),
            Timeout = TimeSpan.FromSeconds(30)
        };
        _http.DefaultRequestHeaders.Add("X-Lorsania-Source", "client");
    }

    public async Task<LoginResponse> LoginAsync(string email, string password) {
        var response = await _http.PostAsJsonAsync("/api/v1/auth/login", new LoginRequest(email, password));

        // These statuses are checked before EnsureSuccessStatusCode so each gets its own message
        // instead of a generic HTTP error.
        if (response.StatusCode == HttpStatusCode.Unauthorized)
            throw new InvalidOperationException(Loc.T("Login_BadCredentials"));

        if (response.StatusCode == HttpStatusCode.Forbidden)
            throw new InvalidOperationException(Loc.T("Login_TwoFactor"));

        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<LoginResponse>()
            ?? throw new InvalidOperationException(Loc.T("Login_InvalidResponse"));
    }
}
