/*
 * Checks that the strip information device and one outlet each return a UI definition whose {key}
 * placeholders in attribute values name only keys in that device's committed values. A folder that
 * does not exist must yield null.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace Alsazo.Tests
{
    public class UiDefinitionTests : GatewayTest
    {
        [Fact]
        public void EachPairedDeviceLoadsItsUiDefinitionBindingOnlyItsOwnKeys()
        {
            StartDiscovered();
            var folder = Path.Combine(AppContext.BaseDirectory, "UiDefinitions");

            foreach (var device in new[] { Devices["0"], Devices["outlet_1"] })
            {
                var definition = XDocument.Parse(device.HostGetUiDefinition(folder));
                // Every {word} placeholder in any attribute value is collected as a key.
                var keys = definition.Descendants().Attributes().SelectMany(a => Regex.Matches(a.Value, @"\{(\w+)\}").Select(m => m.Groups[1].Value)).ToList();

                Assert.NotEmpty(keys);
                Assert.All(keys, key => Assert.Contains(key, device.CommittedValues.Keys));
                Assert.Null(device.HostGetUiDefinition(Path.Combine(folder, "missing")));
            }
        }
    }
}
