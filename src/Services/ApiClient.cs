/*
 * Sends JSON and GET requests through an injected HttpClient, adding a tenant header and an
 * optional bearer token read from secure storage. GetAsync and PostAsync both route through
 * ApplyHeadersToRequest, which reads the stored company id and, when requiresAuth is true, the
 * stored token, and adds each one only when it is non-empty. PostPublicAsync and
 * GetPublicWithCompanyAsync skip that helper: the first adds no headers, and the second sets the
 * company header from its caller. Every method returns the raw response without checking its
 * status, so callers handle parsing and errors.
 */
using System.Text;
using System.Text.Json;

namespace SaccoMobileApp.Services
{
    public class ApiClient
    {
        private readonly HttpClient _http;
        private readonly SecureStorageService _secureStorage;

        public ApiClient(HttpClient http, SecureStorageService secureStorage)
        {
            _http = http;
            _secureStorage = secureStorage;
        }

        // ---------------- Request Builders ----------------

        public async Task<HttpResponseMessage> GetAsync(string path, bool requiresAuth = true)
        {
            // The request is disposed when the method returns, after SendAsync has finished; the
            // returned response is a separate object that the caller must dispose.
            using var request = new HttpRequestMessage(HttpMethod.Get, path);
            // Headers are added after the request is built and before it is sent, because both
            // storage reads are asynchronous.
            await ApplyHeadersToRequest(request, requiresAuth);
            try
            {
                return await _http.SendAsync(request);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<HttpResponseMessage> PostAsync<T>(string path, T body, bool requiresAuth = true)
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, path);

            // Default serializer options keep the C# property casing in the JSON names.
            var json = JsonSerializer.Serialize(body);
            request.Content = new StringContent(json, Encoding.UTF8, "application/json");

            await ApplyHeadersToRequest(request, requiresAuth);
            try
            {
                return await _http.SendAsync(request);
            }
            catch (Exception)
            {
                throw;
            }

        }

        // ---------------- Public Methods (No Auth, No Tenant Header) ----------------

        public async Task<HttpResponseMessage> PostPublicAsync<T>(string path, T body)
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, path);

            var json = JsonSerializer.Serialize(body);
            request.Content = new StringContent(json, Encoding.UTF8, "application/json");

            // Don't add X-Company-ID or Authorization headers
            return await _http.SendAsync(request);
        }

        public async Task<HttpResponseMessage> GetPublicWithCompanyAsync(string path, string companyId)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, path);
            // Unlike ApplyHeadersToRequest, this value is added as given, with no empty check.
            request.Headers.Add("X-Company-ID", companyId);

            // Don't add Authorization header
            return await _http.SendAsync(request);
        }

        // ---------------- Shared Header Handling ----------------

        private async Task ApplyHeadersToRequest(HttpRequestMessage request, bool includeAuth)
        {
            // Add tenant header if available
            var companyId = await _secureStorage.GetCompanyIdAsync();
            // A null or empty stored id means the header is left off entirely, not sent blank.
            if (!string.IsNullOrEmpty(companyId))
            {
                request.Headers.Add("X-Company-ID", companyId);
            }

            // Add auth header only if requested
            if (includeAuth)
            {
                var token = await _secureStorage.GetTokenAsync();
                // With no stored token the request goes out without Authorization and nothing
                // fails here, so the server's response decides the outcome.
                if (!string.IsNullOrEmpty(token))
                {
                    request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                }
            }
        }
    }
}
