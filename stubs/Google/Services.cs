// Stand-in for Google's client core (Google.Apis.Core), written for this project: services that run
// their requests locally (see Sheets.cs and Drive.cs). A request needs a UserCredential whose token holds
// one of the scopes the method accepts, as Google's servers require (401 / 403 otherwise).
// Local files live in the folder named by the environment variable EVRONO_GOOGLE_DIR
// (default: <temp>/google-sheets).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Http;
using Newtonsoft.Json;

namespace Google
{
    public class GoogleApiException : Exception
    {
        public GoogleApiException(string serviceName, string message) : base(message) { ServiceName = serviceName; }
        public string ServiceName { get; }
        public HttpStatusCode HttpStatusCode { get; set; }
    }
}

namespace Google.Apis.Services
{
    public abstract class BaseClientService
    {
        public class Initializer
        {
            public IConfigurableHttpClientInitializer HttpClientInitializer { get; set; }
            public string ApplicationName { get; set; }
        }

        protected BaseClientService(Initializer initializer)
        {
            HttpClientInitializer = initializer.HttpClientInitializer;
            ApplicationName = initializer.ApplicationName;
        }

        public IConfigurableHttpClientInitializer HttpClientInitializer { get; }
        public string ApplicationName { get; }
        public abstract string Name { get; }

        internal GoogleApiException Fail(HttpStatusCode code, string message) =>
            new GoogleApiException(Name, $"The service {Name} has thrown an exception. HttpStatusCode is {code}. {message}") { HttpStatusCode = code };

        internal void Authorize(params string[] acceptedScopes)
        {
            var token = (HttpClientInitializer as UserCredential)?.Token;
            if (token == null)
                throw Fail(HttpStatusCode.Unauthorized, "Request is missing required authentication credential. Expected OAuth 2 access token, login cookie or other valid authentication credential.");
            if (!(token.Scope ?? "").Split(' ').Intersect(acceptedScopes).Any())
                throw Fail(HttpStatusCode.Forbidden, "Request had insufficient authentication scopes.");
        }
    }
}

namespace Google.Apis.Requests
{
    public class ClientServiceRequest<TResponse>
    {
        readonly Func<TResponse> run;
        internal ClientServiceRequest(Func<TResponse> run) { this.run = run; }
        public TResponse Execute() => run();
        public Task<TResponse> ExecuteAsync() => ExecuteAsync(CancellationToken.None);
        public Task<TResponse> ExecuteAsync(CancellationToken cancellationToken) => Task.Run(run, cancellationToken);
    }

    // Placeholder: the program only imports it (`using static`).
    public sealed class BatchRequest { }
}

namespace Google.Apis.Download
{
    // Placeholder: the program only imports this namespace.
    public enum DownloadStatus { NotStarted, Downloading, Completed, Failed }
}

namespace Google.Apis
{
    // The local files: <id>.json holds a spreadsheet as Sheets API JSON, <id>.permissions.json the
    // Drive permissions (a JSON array) recorded on it.
    internal static class LocalStore
    {
        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
            { NullValueHandling = NullValueHandling.Ignore, Formatting = Formatting.Indented };

        static string PathOf(string name)
        {
            var dir = Environment.GetEnvironmentVariable("EVRONO_GOOGLE_DIR");
            if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Path.GetTempPath(), "google-sheets");
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, name);
        }

        internal static string NewId()
        {
            var bytes = Guid.NewGuid().ToByteArray().Concat(Guid.NewGuid().ToByteArray()).ToArray();
            return "1" + Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        internal static bool Exists(string id) =>
            !string.IsNullOrEmpty(id) && id.All(c => char.IsLetterOrDigit(c) || c == '-' || c == '_') && File.Exists(PathOf(id + ".json"));

        internal static T Read<T>(string name) =>
            File.Exists(PathOf(name)) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(PathOf(name)), Settings) : default(T);

        internal static void Write(string name, object value) => File.WriteAllText(PathOf(name), JsonConvert.SerializeObject(value, Settings));

        internal static T Copy<T>(T value) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value, Settings), Settings);
    }
}
