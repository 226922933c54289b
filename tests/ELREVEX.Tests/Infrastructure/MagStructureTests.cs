using System.Linq;
using System.Xml.Linq;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Mag;
using Xunit;

namespace ELREVEX.Tests.Infrastructure
{
    /// <summary>
    /// A survey's stored mag structure from before sensor lists and nodes still loads (selecting
    /// an old survey): sensors become nodes in the slots of the matching frame.
    /// </summary>
    public class MagStructureTests
    {
        [Fact]
        public void AnOldHorizontalGradiometerLoadsWithANodePerSensorPosition()
        {
            var old = XElement.Parse(@"<MagStructure>
  <HorizontalSpan>1.5</HorizontalSpan>
  <IsGradiometer>true</IsGradiometer>
  <MagType>SeaSPY</MagType>
  <Sensors>
    <SensorType>Starboard</SensorType>
    <SensorType>Port</SensorType>
    <SensorType>Altimeter</SensorType>
    <SensorType>Pressure2</SensorType>
  </Sensors>
</MagStructure>");

            var structure = MagStructure.FromXElement(old);

            Assert.Equal(2, structure.NodeList.Count);
            Assert.Equal(new[] { SlotId.Starboard, SlotId.Port }, structure.Frame.Slots.Select(s => s.Id).ToArray());
            Assert.Equal(0.75, structure.Frame.Slots.First(s => s.Id == SlotId.Starboard).Offset.X, 9);
            var starboard = structure.NodeList.First(n => n.Slot?.Id == SlotId.Starboard || n.Id == SlotId.Starboard);
            Assert.Contains(starboard.Sensors, s => s.Type == SensorType.Altimeter);
            var port = structure.NodeList.First(n => n != starboard);
            Assert.Contains(port.Sensors, s => s.Type == SensorType.Pressure);
        }
    }
}
