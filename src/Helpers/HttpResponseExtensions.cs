using System.Text.Json;

namespace SaccoMobileApp.Helpers
{
    public static class HttpResponseExtensions
    {
        private static readonly JsonSerializerOptions Options = new() { PropertyNameCaseInsensitive = true };

        /// <summary>
        /// Reads the body as JSON, ignoring the case of names; an empty or unreadable body gives
        /// default instead of throwing.
        /// </summary>
        public static async Task<T?> ReadJsonAsync<T>(this HttpResponseMessage response)
        {
            try
            {
                var json = await response.Content.ReadAsStringAsync();
                return string.IsNullOrWhiteSpace(json) ? default : JsonSerializer.Deserialize<T>(json, Options);
            }
            catch (JsonException)
            {
                return default;
            }
        }
    }
}
