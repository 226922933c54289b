/*
 * Checks that each imported file format is recognised from its first line and that a data line
 * then yields the right MagReadingVO. One ParsingModule container per test class instance resolves
 * the parsers. ParseFile does what the importers do: the first parser in the list whose CanParse
 * accepts the first line wins, and that same parser then parses the data line. The order of the
 * lists therefore decides which format claims a line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Parsing;
using ELREVEX.Parsing.BaseStation;
using ELREVEX.Parsing.MagParsers;
using Prism.Modularity;
using Prism.Unity;
using Unity;
using Xunit;

namespace ELREVEX.Tests.Parsing
{
    /// <summary>
    /// Imported files (mag files, base station files): the first line picks the parser from
    /// the list the importers build, as the importers do, and the next line is parsed by it.
    /// </summary>
    public class FileParsingTests
    {
        private readonly IUnityContainer _container;

        public FileParsingTests()
        {
            var extension = new UnityContainerExtension();
            new ModuleManager(new ModuleCatalog().AddModule(typeof(ParsingModule)), extension).Run();
            // Instance is the underlying Unity container, which gives access to the generic
            // Resolve calls below.
            _container = extension.Instance;
            // The program's Mag sets this when a structure is chosen; readings build their sensor
            // lists from it.
            MagReadingVO.Structure ??= MagStructure.GetDefault();
        }

        // The order of MagReadingImporter.SetMagParsers.
        private List<IMagReadingParserBase> MagParsers() =>
        [
            _container.Resolve<IverAuvParser>(),
            _container.Resolve<GaviaAuvParser>(),
            new GemParser(';'),
            new GemParser(','),
        ];

        // The order of BaseStationFileImporter.SetMagParsers, but for GemBaseStationParser first:
        // its header check can show a Windows Forms message box, which does not load here.
        private List<IMagReadingParserBase> BaseStationParsers() =>
        [
            _container.Resolve<Sentinel2Parser>(),
            _container.Resolve<IntermagnetObservatoryParserXyz>(),
            _container.Resolve<IntermagnetObservatoryParser>(),
            _container.Resolve<BaseStationCsvParser>(),
            _container.Resolve<SentinelParser>(),
        ];

        /// <summary>
        /// Fails through IsType if no parser accepts the line, because FirstOrDefault then gives
        /// null. MagReading holds what the last successful Parse produced.
        /// </summary>
        private static MagReadingVO ParseFile(List<IMagReadingParserBase> parsers, string firstLine, string dataLine, Type expectedParser)
        {
            var parser = parsers.FirstOrDefault(p => p.CanParse(firstLine));
            Assert.IsType(expectedParser, parser);
            Assert.Equal(MagReadingParserBase.OK, parser.Parse(dataLine));
            return parser.MagReading;
        }

        /// <summary>
        /// In the Gavia row the time comes from the Timestamp column and not from the embedded
        /// response's 12:34:56.7, while the field, 48123.456, comes from that response.
        /// </summary>
        [Theory]
        [InlineData(typeof(GemParser), "time;nT;L;lat;lon;mm/dd/yyyy", "12:30:45.5;48123.45;1;45.1;-75.2;03/15/2024", 48123.45)]
        [InlineData(typeof(IverAuvParser), "Latitude;Longitude;Time;Date;DFS Depth(m);Mag Field (nT)", "45.1;-75.2;12:30:45.5;2024-03-15;12.5;48123.45", 48123.45)]
        [InlineData(typeof(GaviaAuvParser), "Latitude,Longitude,Timestamp,Depth,Altitude,MagResponse",
            "45.1,-75.2,1710505845.5,12.5,8.2,*24.075/12:34:56.7 F:048123.456 S:123 D:012.3m A:023.4m L0 0987ms Q:99 G", 48123.456)]
        public void MagFile_EachFormat_GivesMagReading(Type expectedParser, string header, string dataLine, double field)
        {
            var reading = ParseFile(MagParsers(), header, dataLine, expectedParser);

            Assert.Equal(new DateTime(2024, 3, 15, 12, 30, 45, 500), reading.ReadingTime);
            Assert.Equal(field, reading.MagneticField, 3);
        }

        /// <summary>
        /// In the XYZF row the field is worked out from the components, not read from the 88888.00
        /// column: the square root of 12000² + 9000² + 36000² is 39000. In the CSV and Sentinel
        /// rows there is no header, so the first line given is itself a data line.
        /// </summary>
        [Theory]
        [InlineData(typeof(Sentinel2Parser), "Reading_Date,Reading_Time,Magnetic_Field,Signal_Strength,Measurement_Duration,Flags(GPWM)",
            "2024-03-15,12:30:45.5,52345.67,95,1000,G", 52345.67)]
        [InlineData(typeof(IntermagnetObservatoryParserXyz), " Reported               XYZF                                         |",
            "2024-03-15 12:30:45.500 075     12000.00   9000.00  36000.00  88888.00", 39000.0)]
        [InlineData(typeof(IntermagnetObservatoryParser), " Reported               HDZF                                         |",
            "2024-03-15 12:30:45.500 075     20000.50  -1234.50  45000.00  52345.67", 52345.67)]
        [InlineData(typeof(BaseStationCsvParser), "2024-03-15,12:30:45.5,52345.67", "2024-03-15,12:30:45.5,52345.67", 52345.67)]
        [InlineData(typeof(SentinelParser), "24.075/12:30:45.5 52345.670 GW", "24.075/12:30:45.5 52345.670 GW", 52345.67)]
        public void BaseStationFile_EachKind_GivesReading(Type expectedParser, string firstLine, string dataLine, double field)
        {
            var reading = ParseFile(BaseStationParsers(), firstLine, dataLine, expectedParser);

            Assert.Equal(new DateTime(2024, 3, 15, 12, 30, 45, 500), reading.ReadingTime);
            Assert.Equal(field, reading.MagneticField, 3);
        }

        [Fact]
        public void GemBaseStationDataLine_TakesDateFromHeader()
        {
            // This parser is resolved on its own because it is left out of BaseStationParsers.
            // LastDate is set directly instead of going through its CanParse.
            var parser = _container.Resolve<GemBaseStationParser>();
            // What CanParse reads from a header ending in "15 III 24".
            parser.LastDate = new DateTime(2024, 3, 15);

            // The data line carries only the time: 123045.5 becomes 12:30:45.5, and the date comes
            // from LastDate.
            Assert.Equal(MagReadingParserBase.OK, parser.Parse("123045.5  52345.67 99"));
            Assert.Equal(new DateTime(2024, 3, 15, 12, 30, 45, 500), parser.MagReading.ReadingTime);
            Assert.Equal(52345.67, parser.MagReading.MagneticField, 3);
        }

        /// <summary>
        /// Parse returns OK, Excluded, or the zero-based index of the column that failed. A
        /// three-column line is Excluded; 15/03/2024 fails at column 5 because 15 is no month under
        /// mm/dd/yyyy; "noon" fails the time at column 0.
        /// </summary>
        [Theory]
        [InlineData("12:30:45.5;48123.45;1", MagReadingParserBase.Excluded)]
        [InlineData("12:30:45.5;48123.45;1;45.1;-75.2;15/03/2024", 5)]
        [InlineData("noon;48123.45;1;45.1;-75.2;03/15/2024", 0)]
        public void MagFile_TruncatedOrBadLine_GivesExcludedOrFailedColumn(string dataLine, int expected)
        {
            var parser = new GemParser(';');
            // CanParse runs first, as in ParseFile, so the parser has seen the header before
            // parsing.
            Assert.True(parser.CanParse("time;nT;L;lat;lon;mm/dd/yyyy"));

            Assert.Equal(expected, parser.Parse(dataLine));
        }
    }
}
