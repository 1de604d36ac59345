using Xunit;

namespace EvroNo.Tests
{
    public class LoadingTests
    {
        [Fact]
        public void InfoNamesThePlugIn()
        {
            Assert.Equal("EvroNo", new EvroNoInfo().Name);
        }
    }
}
