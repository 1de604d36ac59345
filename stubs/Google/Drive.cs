// Stand-in for the Google Drive v3 client (Google.Apis.Drive.v3), written for this project: no server.
// Permissions.Create records the share of a spreadsheet kept by the Sheets stand-in in
// <EVRONO_GOOGLE_DIR>/<fileId>.permissions.json (a JSON array of permissions, one per id).
using System;
using System.Collections.Generic;
using System.Net;
using Google.Apis.Drive.v3.Data;
using Google.Apis.Requests;
using Google.Apis.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Google.Apis.Drive.v3.Data
{
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class Permission
    {
        public string Id { get; set; }
        public string Kind { get; set; }
        public string Role { get; set; }
        public string Type { get; set; }
    }
}

namespace Google.Apis.Drive.v3
{
    public class DriveService : BaseClientService
    {
        public DriveService(Initializer initializer) : base(initializer) { Permissions = new PermissionsResource(this); }
        public override string Name => "drive";
        public PermissionsResource Permissions { get; }

        public static class Scope
        {
            public const string Drive = "https://www.googleapis.com/auth/drive";
        }
    }

    public class PermissionsResource
    {
        static readonly string[] Roles = { "owner", "organizer", "fileOrganizer", "writer", "commenter", "reader" };
        static readonly string[] Types = { "user", "group", "domain", "anyone" };
        readonly DriveService service;
        internal PermissionsResource(DriveService service) { this.service = service; }

        public ClientServiceRequest<Permission> Create(Permission body, string fileId) => new ClientServiceRequest<Permission>(() =>
        {
            service.Authorize(DriveService.Scope.Drive, "https://www.googleapis.com/auth/drive.file");
            if (!LocalStore.Exists(fileId)) throw service.Fail(HttpStatusCode.NotFound, $"File not found: {fileId}.");
            if (Array.IndexOf(Roles, body.Role) < 0) throw service.Fail(HttpStatusCode.BadRequest, "The permission role field is invalid: " + body.Role);
            // Only role and type are checked; Drive also requires an email address for user and
            // group permissions and a domain for domain ones.
            if (Array.IndexOf(Types, body.Type) < 0) throw service.Fail(HttpStatusCode.BadRequest, "The permission type field is invalid: " + body.Type);
            var permission = LocalStore.Copy(body);
            permission.Kind = "drive#permission";
            permission.Id = permission.Type == "anyone" ? "anyoneWithLink" : new Random().Next(1, int.MaxValue).ToString();
            var name = fileId + ".permissions.json";
            var all = LocalStore.Read<List<Permission>>(name) ?? new List<Permission>();
            all.RemoveAll(p => p.Id == permission.Id);
            all.Add(permission);
            LocalStore.Write(name, all);
            return permission;
        });
    }
}
