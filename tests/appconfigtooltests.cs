using obrovik;
using Xunit;

namespace obrovik.Tests
{
    public class appconfigtooltests
    {
        // What login stores in the .config file is what the next start reads.
        [Fact]
        public void updatedsettingisreadback_andunknownkeyisempty()
        {
            appconfigtool.UpdateSettingString("username", "alice");
            Assert.Equal("alice", appconfigtool.GetSettingString("username"));
            appconfigtool.UpdateSettingString("username", "bob");
            Assert.Equal("bob", appconfigtool.GetSettingString("username"));
            Assert.Equal("", appconfigtool.GetSettingString("neverstored"));
        }
    }
}
