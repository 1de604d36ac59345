using System;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Xunit;

namespace EvroNo.Tests
{
    public class LoadingTests
    {
        // As Grasshopper loads the assembly: it reads its GH_AssemblyInfo, then runs its
        // GH_AssemblyPriority, which registers the icon and symbol of the components' tab.
        [Fact]
        public void PlugInLoadsAndRegistersItsCategory()
        {
            var types = typeof(EvroNoInfo).Assembly.GetTypes().Where(t => !t.IsAbstract).ToList();

            var info = (GH_AssemblyInfo)Activator.CreateInstance(types.Single(typeof(GH_AssemblyInfo).IsAssignableFrom));
            Assert.Equal("EvroNo", info.Name);
            Assert.Equal(new Guid("4ab93041-4cd7-4dcc-a130-5261b1fff7fd"), info.Id);

            var priority = (GH_AssemblyPriority)Activator.CreateInstance(types.Single(typeof(GH_AssemblyPriority).IsAssignableFrom));
            Assert.Equal(GH_LoadingInstruction.Proceed, priority.PriorityLoad());
            Assert.NotNull(Instances.ComponentServer.CategoryIcons["EvroNo"]);
            Assert.Equal('W', Instances.ComponentServer.CategorySymbolNames["EvroNo"]);
        }
    }
}
