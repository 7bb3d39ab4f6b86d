/*
 * Checks, from the log captured when the shared fixture started the plugin, that start-up reached
 * its end. It also checks that the plugin's assembly is an LCKP extension whose item and scan
 * names resolve to Korean.
 */
using LCKP;
using Xunit;

namespace IXRARO.Tests
{
    [Collection("Plugin")]
    public sealed class StartTests
    {
        readonly PluginFixture fixture;

        public StartTests(PluginFixture fixture) { this.fixture = fixture; }

        [Fact]
        public void AwakeRunsToTheEndAndRegistersProductsAndScansWithLckp()
        {
            Assert.Contains("[Info:IXRARO] IXRARO 1.3.17: mod localization; base services provided by LCKP.", fixture.StartLog);
            Assert.Contains(typeof(ScrapDisplayPlugin).Assembly, LocalizationApi.Extensions);
            Assert.Equal("즉석 카메라", LocalizationApi.TranslatedName(new Item { itemName = "Polaroid" }));
            Assert.Equal("제세동기", LocalizationApi.TranslatedName(new Item { itemName = "Defibrillator" }));
            // A name with no entry comes back exactly as given.
            Assert.Equal("Unknown gadget", LocalizationApi.TranslatedName(new Item { itemName = "Unknown gadget" }));
            Assert.Equal("분수대", LocalizationApi.ScanName(new ScanNodeProperties { headerText = "Fountain" }));
        }
    }
}
