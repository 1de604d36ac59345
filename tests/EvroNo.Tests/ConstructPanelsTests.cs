using System.Linq;
using Rhino.Geometry;
using Xunit;
using Xunit.Abstractions;

namespace EvroNo.Tests
{
    public class ConstructPanelsTests
    {
        readonly ITestOutputHelper output;
        public ConstructPanelsTests(ITestOutputHelper output) { this.output = output; }

        [Fact]
        public void TwoPointLineGivesOneColumnOfThreePanels()
        {
            var k = new Kernel();
            var id = k.AddRedLine(new LineCurve(new Point3d(0, 0, 0), new Point3d(2000, 0, 0)));
            k.Build(id);
            foreach (var p in k.Panels)
                output.WriteLine($"{p.ID} {p.Length} {p.Height} {p.Material?.Name} {p.VerticalInterval} {p.Hooks?.Count}");
            output.WriteLine(k.SupportTable);
            Assert.Equal(3, k.Panels.Count);
        }
    }
}
