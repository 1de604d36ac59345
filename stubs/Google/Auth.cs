// Stand-in for Google's sign-in library (Google.Apis.Auth), written for this project: no browser and
// no Google server. AuthorizeAsync takes the token cached in the data store for the user, or else
// issues a local token for the client secrets and scopes and stores it there
// (file "Google.Apis.Auth.OAuth2.Responses.TokenResponse-<user>" in the FileDataStore folder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Http;
using Google.Apis.Util.Store;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Google.Apis.Http
{
    /// <summary>
    /// Empty here; the library's interface declares Initialize(ConfigurableHttpClient).
    /// </summary>
    public interface IConfigurableHttpClientInitializer { }
}

namespace Google.Apis.Auth.OAuth2.Responses
{
    [JsonObject(NamingStrategyType = typeof(SnakeCaseNamingStrategy))]
    public class TokenResponse
    {
        public string AccessToken { get; set; }
        public string TokenType { get; set; }
        [JsonProperty("expires_in")] public long? ExpiresInSeconds { get; set; }
        public string RefreshToken { get; set; }
        public string Scope { get; set; }
        public DateTime IssuedUtc { get; set; }
    }
}

namespace Google.Apis.Auth.OAuth2
{
    [JsonObject(NamingStrategyType = typeof(SnakeCaseNamingStrategy))]
    public class ClientSecrets
    {
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(SnakeCaseNamingStrategy))]
    public sealed class GoogleClientSecrets
    {
        public ClientSecrets Installed { get; set; }
        public ClientSecrets Web { get; set; }
        [JsonIgnore]
        public ClientSecrets Secrets => Installed ?? Web
            ?? throw new InvalidOperationException("At least one client secrets (Installed or Web) should be set");

        public static GoogleClientSecrets FromStream(Stream stream) =>
            JsonConvert.DeserializeObject<GoogleClientSecrets>(new StreamReader(stream).ReadToEnd())
            ?? throw new JsonSerializationException("The stream holds no client secrets.");
    }

    /// <summary>
    /// Unlike the library's UserCredential, this one takes no authorization flow and never
    /// refreshes an expired access token; it only carries the user id and the token.
    /// </summary>
    public class UserCredential : IConfigurableHttpClientInitializer
    {
        public UserCredential(string userId, TokenResponse token) { UserId = userId; Token = token; }
        public string UserId { get; }
        public TokenResponse Token { get; set; }
    }

    public static class GoogleWebAuthorizationBroker
    {
        /// <summary>
        /// The cancellation token is never used here, while the library's broker cancels the
        /// sign-in when it is signalled.
        /// </summary>
        public static async Task<UserCredential> AuthorizeAsync(ClientSecrets clientSecrets, IEnumerable<string> scopes,
            string user, CancellationToken taskCancellationToken, IDataStore dataStore = null)
        {
            if (clientSecrets == null) throw new ArgumentNullException(nameof(clientSecrets));
            dataStore = dataStore ?? new FileDataStore("Google.Apis.Auth");
            // As with the real broker, a cached token is used as it is, whatever scopes it was issued for.
            var token = await dataStore.GetAsync<TokenResponse>(user);
            // Expiry is not checked: a cached token past ExpiresInSeconds is returned as it is,
            // where the library would first refresh it with its refresh token.
            if (token == null)
            {
                if (string.IsNullOrEmpty(clientSecrets.ClientId) || string.IsNullOrEmpty(clientSecrets.ClientSecret))
                    throw new InvalidOperationException("Error:\"invalid_client\", Description:\"The OAuth client was not found.\"");
                token = new TokenResponse
                {
                    AccessToken = "ya29.local-" + Guid.NewGuid().ToString("N"),
                    TokenType = "Bearer",
                    ExpiresInSeconds = 3599,
                    RefreshToken = "1//local-" + Guid.NewGuid().ToString("N"),
                    Scope = string.Join(" ", scopes),
                    IssuedUtc = DateTime.UtcNow
                };
                await dataStore.StoreAsync(user, token);
            }
            return new UserCredential(user, token);
        }
    }
}

namespace Google.Apis.Util.Store
{
    public interface IDataStore
    {
        Task StoreAsync<T>(string key, T value);
        Task DeleteAsync<T>(string key);
        Task<T> GetAsync<T>(string key);
        Task ClearAsync();
    }

    // Each key is one JSON file "<type full name>-<key>" in FolderPath.
    public class FileDataStore : IDataStore
    {
        public FileDataStore(string folder, bool fullPath = false)
        {
            FolderPath = fullPath ? folder : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), folder);
            Directory.CreateDirectory(FolderPath);
        }

        public string FolderPath { get; }

        string FileOf<T>(string key) => Path.Combine(FolderPath, typeof(T).FullName + "-" + key);

        public Task StoreAsync<T>(string key, T value)
        {
            File.WriteAllText(FileOf<T>(key), JsonConvert.SerializeObject(value));
            return Task.CompletedTask;
        }

        public Task DeleteAsync<T>(string key)
        {
            File.Delete(FileOf<T>(key));
            return Task.CompletedTask;
        }

        public Task<T> GetAsync<T>(string key)
        {
            var file = FileOf<T>(key);
            return Task.FromResult(File.Exists(file) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(file)) : default(T));
        }

        public Task ClearAsync()
        {
            foreach (var f in Directory.GetFiles(FolderPath)) File.Delete(f);
            return Task.CompletedTask;
        }
    }
}
