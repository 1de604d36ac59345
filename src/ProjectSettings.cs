/*
 * Builds the settings object used during panel construction. The constructor copies the space
 * type, stage, floor and petal from a ProjectInfo and fills in fixed dimensions. It registers a
 * single Default vertical profile and a single Default hook type, which are the entries
 * Panel.GetGrid reads. It then loads panel materials from a YAML file and support element types
 * from a JSON file, both in a Resources folder inside the Rhino 8 package directory named after
 * this assembly and its version. A missing or unreadable file makes the constructor throw.
 */
using Google.Apis.Sheets.v4;
using Google.Apis.Sheets.v4.Data;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using EvroNo.GH;
using EvroNo.Hooks;
using EvroNo.Kernel.Panels;
using EvroNo.Profiles;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace EvroNo
{
    public class ProjectSettings
    {
        public ProjectSettings(ProjectInfo projInfo)
        {
            this.SpaceType = projInfo.SpaceType;
            this.Stage = projInfo.Stage;
            this.FloorNumber = projInfo.FloorNumber;
            this.Petal = projInfo.Petal;
            // Panel.Validation compares only the panel length with MaxPanelWidth.
            this.MaxPanelWidth = 2600;
            this.MaxPanelHeight = 2500;
            this.Thickness = 16.6;
            this.Seam = 10;
            this.Plinth = 45;
            this.Cornice = 30;
            this.Height = 2800;
            this.VSizes = new List<double> { 891, 1220, 594 };
            this.RoundCornerRadius = 50;
            this.RoundCornerTail = 19;

            // The default profile gets margin 25.5, start piece 88, body 32, gap 32 and end 24, in
            // the order of its constructor's parameters; GetGrid derives candidate hook levels
            // from these values.
            this.Profiles = new Dictionary<VerticalProfileType, VerticalProfilesGlobalSettings>
            {
                { VerticalProfileType.Default, new VerticalProfilesGlobalSettings("VerticalUProfile", "Вертикальный профиль vertical-U-profile 32x23x32x1 5mm galvanized steel", 25.5, 88, 32, 32, 24)}
            };

            // Panel.GetGrid indexes this dictionary with HookType.Default, so that key must stay
            // present.
            this.HookTypes = new Dictionary<HookType, HookTypeSettings>
            {
                { HookType.Default , new HookTypeSettings("Default", "Основная и пока единственная икля",
                    new List<HoleSettings>
                    {
                    new HoleSettings(new Rhino.Geometry.Point2d(0, 0), 4.5, 12),
                    new HoleSettings(new Rhino.Geometry.Point2d(0, 64), 4.5, 12),
                    new HoleSettings(new Rhino.Geometry.Point2d(8.5, 0), 3, 2),
                    },
                    32, true) }
            };
            var assemblyName = typeof(ProjectSettings).Assembly.GetName();
            string name = assemblyName.Name;
            var version = assemblyName.Version;
            // The path runs from the roaming application data folder through McNeel, Rhinoceros,
            // packages and 8.0, then the assembly name, its full version string and Resources;
            // both file reads below depend on this exact layout.
            string resFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "McNeel", "Rhinoceros", "packages", "8.0", name, version.ToString(), "Resources");
            string matsYaml = System.IO.File.ReadAllText(System.IO.Path.Combine(resFolder, "PanelMatsTypes.yaml"));
            // The underscored convention maps snake_case YAML keys such as hook_yaxis_steps onto
            // members like HookYaxisSteps.
            var deserializer = new DeserializerBuilder().WithNamingConvention(UnderscoredNamingConvention.Instance).Build();
            var mats = deserializer.Deserialize<List<EvroNo.Kernel.Panels.Material>>(matsYaml);
            this.PanelMaterials = mats;
            var supElsTypes = JsonConvert.DeserializeObject<List<SupportElType>>(System.IO.File.ReadAllText(System.IO.Path.Combine(resFolder, "SupportElements.json")));

            // Support element types are keyed by Name, so two entries with the same name make
            // ToDictionary throw.
            this.SupportElTypes = supElsTypes.ToDictionary(el => el.Name);
        }
        public string SpaceType { get; set; }
        public int Stage { get; set; }
        public int FloorNumber { get; set; }
        public int Petal { get; set; }
        public double MaxPanelWidth { get; set; }
        public double MaxPanelHeight { get; set; }
        public double Thickness { get; set; }
        public double Seam { get; set; }
        public double Plinth { get; set; }
        public double Cornice { get; set; }
        public double Height { get; set; }
        public List<double> VSizes { get; set; }
        public double RoundCornerRadius { get; set; }
        public double RoundCornerTail { get; set; }
        public List<Material> PanelMaterials { get; set; }
        public Dictionary<VerticalProfileType, VerticalProfilesGlobalSettings> Profiles { get; set; }
        public Dictionary<HookType, HookTypeSettings> HookTypes { get; set; }
        public Dictionary<string, SupportElType> SupportElTypes { get; set; }
    }

}
