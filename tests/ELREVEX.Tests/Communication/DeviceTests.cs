/*
 * Simulated serial ports raise DataReceived, and Listen turns each event into a timestamped entry
 * of a BlockingCollection. Responses drains that queue lazily, parsing each entry and yielding
 * recognised responses until five seconds pass, and each test stops it early with First or Take.
 * Effects on the models are read back from Fake recordings through CallsTo. The commands the tests
 * execute or register on are static, so the two tests that use them undo their setup in finally
 * blocks.
 */
using System.Collections.Concurrent;
using ELREVEX.Communication;
using ELREVEX.Communication.Commanders;
using ELREVEX.Communication.Responders;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Device;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Events.DeviceConnection;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using ELREVEX.Parsing;
using ELREVEX.Parsing.Responses;
using ELREVEX.Parsing.Responses.Original;
using ELREVEX.Parsing.Templates;
using ELREVEX.SerialCom;
using Prism.Commands;
using Prism.Events;
using Xunit;

namespace ELREVEX.Tests.Communication;

/// <summary>
/// The device side of the program over the project's own simulators: what a port
/// reports is parsed with the templates the proxy is given for its Api, as DeviceReader does, and
/// handed to the responder or validator that would receive it. The proxy and reader themselves
/// run on the WPF dispatcher, so the tests stand in for them.
/// </summary>
public class DeviceTests
{
    /// <summary>
    /// Only the first LongReadingRO matters. If none is parsed within the five seconds of
    /// Responses, First throws and the test fails instead of waiting on. The reading must then fall
    /// between 0 and 100000 and pass the validator of a mag whose structure says SeaSPY.
    /// </summary>
    [Fact]
    public void MockMagReadingsArriveAsSeaSpyReadings()
    {
        var (port, parser, received) = OpenMockMag();
        port.Send("1"); // sample at 4 Hz

        var reading = Responses(received, parser).OfType<LongReadingRO>().First();
        port.ClosePort();

        Assert.InRange(reading.MagneticField, 0, 100000);
        Assert.True(new MagResponseValidator(Mag(MagType.SeaSPY).Object).Validate(reading));
    }

    [Fact]
    public void MagCommandGetTimeIsSentByTheCommanderAndAnswered()
    {
        var (port, parser, received) = OpenMockMag();
        // Send on the fake proxy is recorded in Calls and also forwarded to the simulator, so the
        // simulator's answer comes back through DataReceived into received.
        var proxy = Fake<IDeviceProxy>.Create().On(nameof(IDeviceProxy.Send), a => port.Send((string)a[0]));
        // Protocol reads back TxcvrOriginal because Fake answers a getter from the values given
        // through With. The GPS and sync master fakes have no such values, so they give null or a
        // default for everything.
        var txcvr = Fake<ITransceiver>.Create().With(nameof(ITransceiver.Protocol), Protocols.TxcvrOriginal);
        var commander = new MagCommander(Mag(MagType.SeaSPY).Object, Fake<IGPS>.Create().Object,
            Fake<ISyncMaster>.Create().Object, txcvr.Object) { Proxy = proxy.Object };
        commander.InitCommands();
        // MagCommands.GetTime is static and outlives this test, so InitCommands is paired with
        // ReleaseResources in finally. The port is closed there too, even when an assertion fails.
        try
        {
            MagCommands.GetTime.Execute(null);

            // Assert.Single fails unless Execute led to exactly one Send. Its first argument, the
            // text written, must be CancelCode followed by "n ", trailing space included.
            var sent = (string)Assert.Single(proxy.CallsTo(nameof(IDeviceProxy.Send)))[0];
            Assert.Equal(MagCommands.CancelCode + "n ", sent);
            Assert.NotNull(Responses(received, parser).OfType<ITimeRO>().First());
        }
        finally
        {
            commander.ReleaseResources();
            port.ClosePort();
        }
    }

    /// <summary>
    /// GpsResponder gets the fake IGPS, so its effects show up as recorded AddReading and
    /// UpdateStatus calls.
    /// </summary>
    [Fact]
    public void MockGpsSentencesBecomePositions()
    {
        var port = new MockGPSPort();
        var parser = new Parser { Templates = GPSTemplateList.GetTemplateList() };
        var gps = Fake<IGPS>.Create();
        var responder = new GpsResponder(gps.Object, null);
        var received = Listen(port);
        port.OpenPort();

        // Take(3) ends the wait on the queue once three recognised responses are in. The bool from
        // each HandleResponse call is kept so that every one can be checked to be true.
        var handled = Responses(received, parser).Take(3).Select(responder.HandleResponse).ToList();
        port.ClosePort();

        Assert.All(handled, Assert.True);
        // CallsTo gives argument arrays in call order, so this is the first reading added. It must
        // be a GGA reading with a latitude other than zero.
        var position = (GPSReadingVO)gps.CallsTo(nameof(IGPS.AddReading)).First()[0];
        Assert.IsType<GPSGGAReadingVO>(position);
        Assert.NotEqual(0, position.Latitude);
        Assert.Contains(gps.Calls, c => c.Name == nameof(IGPS.UpdateStatus));
    }

    /// <summary>
    /// Each sentence is parsed directly, with no port. The parser must still give at least one
    /// response, while the responder must refuse every one and add no reading to the fake GPS.
    /// </summary>
    [Theory]
    [InlineData("$GPGGA,120000.00,4530.0000,N,06300.0000,W,1,08,0.9,2.1,M,46.9,M,0,0*00\r\n")] // checksum wrong
    [InlineData("@#!~ line noise\r\n")]
    public void GarbledGpsSentencesGiveNoPosition(string sentence)
    {
        var parser = new Parser { Templates = GPSTemplateList.GetTemplateList() };
        var gps = Fake<IGPS>.Create();
        var responder = new GpsResponder(gps.Object, null);

        var responses = parser.Parse(DateTime.UtcNow, sentence);

        Assert.NotEmpty(responses);
        Assert.All(responses, r => Assert.False(responder.HandleResponse(r)));
        Assert.Empty(gps.CallsTo(nameof(IGPS.AddReading)));
    }

    /// <summary>
    /// The DelegateCommand adds each parameter it is executed with to requests, so the list counts
    /// how often GetAllStatusInfo reached this handler. After the mag's connection event and one
    /// time reply, exactly one request must have gone out. The transceiver protocol must still be
    /// unknown and the mag's must be known.
    /// </summary>
    [Fact]
    public void UnansweredProtocolRequestIsNotRepeatedWithinFiveSeconds()
    {
        var eventAggregator = new EventAggregator();
        var requests = new List<object>();
        var request = new DelegateCommand<object>(requests.Add);
        // GetAllStatusInfo is static and shared with other tests, so unregistering in finally
        // keeps later executions from reaching this list.
        TxcvrCommands.GetAllStatusInfo.RegisterCommand(request);
        try
        {
            var detector = new ProtocolDetector(eventAggregator, Fake<ITransceiver>.Create().Object, Mag(MagType.SeaSPY).Object);
            eventAggregator.GetEvent<DeviceConnectionChangedEvent>().Publish(new DeviceConnectionChangedEventArgs
            {
                DeviceDescriptor = new DeviceDescriptor(DeviceType.Mag),
                OldConnectionStatus = DeviceConnectionStatus.Disconnected,
                NewConnectionStatus = DeviceConnectionStatus.Connected
            });
            // The transceiver does not answer; the next message from the device is a time reply.
            detector.DetectProtocol(new TransceiverTimeRO());

            Assert.Single(requests);
            Assert.True(detector.IsTxcvrProtocolUnknown);
            Assert.False(detector.IsMagProtocolUnknown);
        }
        finally
        {
            TxcvrCommands.GetAllStatusInfo.UnregisterCommand(request);
        }
    }

    /// <summary>
    /// Each Fake getter reads back these values. The mag reports the default structure with MagType
    /// set to the given type, and a connection that is Connected with IsConnected true; any other
    /// member gives null or a default.
    /// </summary>
    private static Fake<IMag> Mag(MagType type)
    {
        var structure = MagStructure.GetDefault();
        structure.MagType = type;
        var connection = Fake<IDeviceConnection>.Create()
            .With(nameof(IDeviceConnection.ConnectionStatus), DeviceConnectionStatus.Connected)
            .With(nameof(IDeviceConnection.IsConnected), true);
        return Fake<IMag>.Create()
            .With(nameof(IMag.Structure), structure)
            .With(nameof(IMag.Connection), connection.Object);
    }

    /// <summary>
    /// The mag simulator, opened, with the parser the original-protocol proxy is given.
    /// </summary>
    private static (MockMagPort, IParser, BlockingCollection<(DateTime, string)>) OpenMockMag()
    {
        var port = new MockMagPort();
        var received = Listen(port);
        port.OpenPort();
        // The parser gets a new list holding the Original Api's templates, so changing its list
        // leaves Api.Original.Templates as it was, though the template objects are shared.
        return (port, new Parser { Templates = new List<Template>(Api.Original.Templates) }, received);
    }

    /// <summary>
    /// BlockingCollection lets the handler add from whatever thread raises DataReceived while
    /// Responses waits on it with a timeout. The casts assume DataEventArgs and throw
    /// InvalidCastException for any other type.
    /// </summary>
    private static BlockingCollection<(DateTime, string)> Listen(ISerialPort port)
    {
        var received = new BlockingCollection<(DateTime, string)>();
        port.DataReceived += (_, e) => received.Add((((DataEventArgs)e).TimeReceived, ((DataEventArgs)e).Data));
        return received;
    }

    /// <summary>
    /// Parses what the port reports, as DeviceReader.ProcessInput does, for up to five seconds.
    /// </summary>
    private static IEnumerable<IDeviceRO> Responses(BlockingCollection<(DateTime Time, string Data)> received, IParser parser)
    {
        // An iterator body runs only when enumeration starts, so the five seconds count from the
        // first item asked for, not from the call. For example, if nothing ever arrives, about 25
        // waits of 200 ms pass and the sequence simply ends.
        var deadline = DateTime.UtcNow.AddSeconds(5);
        while (DateTime.UtcNow < deadline)
        {
            if (!received.TryTake(out var data, TimeSpan.FromMilliseconds(200))) continue;
            // Responses named UnrecognizedResponseRO are dropped, so noise between messages counts
            // neither toward Take(3) nor as the First match. One queued chunk can yield several
            // responses.
            foreach (var response in parser.Parse(data.Time, data.Data).Where(r => r.ResponseName != "UnrecognizedResponseRO"))
                yield return response;
        }
    }
}
