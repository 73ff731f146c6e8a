/*
 * Builds parameter maps from register descriptions, one from an XML file and one from inline text
 * cut off mid-element, and checks reading, setting and the rejection of malformed input.
 */
using Xunit;

namespace Basler.Pylon.Tests
{
    public class NodeMapFactoryTests
    {
        /// <summary>
        /// Exposure allows 10 to 1000 in steps of 10, so 250 (10 + 24 × 10) is valid; Mode maps
        /// Fast to 0 and Precise to 1.
        /// </summary>
        private const string Description =
            "<RegisterDescription><Integer Name=\"Exposure\"><Value>100</Value><Min>10</Min><Max>1000</Max><Inc>10</Inc></Integer>" +
            "<Enumeration Name=\"Mode\"><EnumEntry Name=\"Fast\"><Value>0</Value></EnumEntry>" +
            "<EnumEntry Name=\"Precise\"><Value>1</Value></EnumEntry></Enumeration></RegisterDescription>";

        [Fact]
        public void DescriptionFileGivesParametersToReadAndSet()
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, Description);
            using var factory = new NodeMapFactory(ContentType.Xml, file);
            using var parameters = factory.CreateNodeMap();
            // Deleting the file before the map is used shows the map no longer needs it once
            // created.
            File.Delete(file);
            var exposure = parameters[new IntegerName("Exposure")];
            Assert.Equal(100, exposure.GetValue());
            exposure.SetValue(250);
            Assert.Equal(250, exposure.GetValue());
            var mode = parameters[new EnumName("Mode")];
            mode.SetValue("Precise");
            Assert.Equal("Precise", mode.GetValue());
        }

        [Fact]
        public void MalformedDescriptionFails()
        {
            using var factory = new NodeMapFactory("<RegisterDescription><Integer Name=\"Exposure\"><Value>1</Value>");
            // The error comes from CreateNodeMap, not from the constructor that received the text.
            Assert.Throws<ArgumentException>(() => factory.CreateNodeMap());
        }
    }
}
