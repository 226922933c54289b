/*
 * Exports stored guide lines, grouped by their guide grid, to XML, GPX, CSV, KML or GeoJSON, and
 * imports them back from the XML form. Export reads all grids and lines from the storages resolved
 * from the Unity container, pairs each grid with its lines in GuideGridXO objects, and passes that
 * list to one writer per format. Most text formats name each line "grid/line" and write one
 * two-point path per line. Import reverses only the XML format, creating grids before their lines
 * so each line can take its grid's new id, then publishes a completion event.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using CsvHelper;
using GeoJSON.Text.Feature;
using GeoJSON.Text.Geometry;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Export;
using ELREVEX.Infrastructure.VO;
using ELREVEX.DataAccess;
using Prism.Events;
using RolandK.Formats.Gpx;
using SharpKml.Base;
using SharpKml.Dom;
using SharpKml.Engine;
using Unity;

namespace ELREVEX.Model.Export
{
    public class GuideGridExporter : IGuideLineExporter
    {
        /// <summary>
        /// Storages are resolved from this container on each Export and Import call rather than
        /// held as fields.
        /// </summary>
        private IUnityContainer _container;
        public IEventAggregator EventAggregator { get; }

        public GuideGridExporter(IEventAggregator eventAggregator,IUnityContainer container)
        {
            EventAggregator = eventAggregator;
            _container = container;
        }

        public void Export(string filepath, ExportFormat format)
        {
            var grids = _container.Resolve<GuideGridStorage>().ReadGuideGrids();
            var lines = _container.Resolve<GuideLineStorage>().ReadGuideLines();
            // GuideGridVO.NullGrid is added so that lines whose GridId matches it are grouped and
            // exported too, not dropped for lacking a stored grid.
            grids.Add(GuideGridVO.NullGrid);

            var gridxos = new List<GuideGridXO>();

            foreach (var grid in grids)
            {
                var gridlines = lines.Where(l => l.GridId == grid.Id).ToList();

                // Grids with no lines are left out, so an empty grid is never written in any
                // format.
                if (gridlines.Count > 0)
                {
                    gridxos.Add(new GuideGridXO
                    {
                        Grid = grid,
                        Lines = gridlines
                    });
                }
            }

            // An unlisted format falls to the default case and writes no file.
            switch (format)
            {
                case ExportFormat.Xml:
                    ExportAsXml(filepath, gridxos);
                    break;
                case ExportFormat.Gpx:
                    ExportAsGpx(filepath, gridxos);
                    break;
                case ExportFormat.Csv:
                    ExportAsCsv(filepath, gridxos);
                    break;
                case ExportFormat.Kml:
                    ExportAsKml(filepath, gridxos);
                    break;
                case ExportFormat.GeoJson:
                    ExportAsGeoJson(filepath, gridxos);
                    break;

                default:
                    break;
            }
        }
        
        private void ExportAsGeoJson(string filepath, List<GuideGridXO> gridsAndLines)
        {
            var featurecollection = new FeatureCollection();
            foreach (var item in gridsAndLines)
            {
                // Lines are written in LineName order within each grid; grids keep the order in
                // which they were read.
                foreach (var l in item.Lines.OrderBy(l => l.LineName))
                {
                    // Trim('/') removes the separator when a name part is empty: a grid named ""
                    // and line "L1" give "/L1", which becomes "L1".
                    var lineName = $"{item.Grid.Name}/{l.LineName}".Trim('/');
                    // Position takes latitude first; the GeoJSON serializer writes coordinates as
                    // longitude, latitude.
                    var startPosition = new Position(l.StartLatitude, l.StartLongitude);
                    var endPosition = new Position(l.EndLatitude, l.EndLongitude);
                    var linestring = new GeoJSON.Text.Geometry.LineString(new List<Position>{startPosition, endPosition});
                    var p = new Dictionary<string, object>();
                    p.Add("routeName", lineName);
                    p.Add("IsTie", l.IsTie);
                    // The line name serves both as the feature id and as the "routeName" property.
                    var feature = new GeoJSON.Text.Feature.Feature(linestring,p, lineName);
                    featurecollection.Features.Add(feature);
                }
            }

            var serializedoptions = new JsonSerializerOptions{ };
            var geojson = JsonSerializer.Serialize(featurecollection, serializedoptions);
            var fileMode = FileMode.Create;
            // GetFileStream takes the path by ref, so the path actually opened may differ from the
            // one passed in; a null stream means nothing is written.
            var fs = Utils.GetFileStream(ref filepath, fileMode);
            var sw = fs == null ? null : new StreamWriter(fs);
            if (sw == null) return;
            sw.Write(geojson);
            sw.Close();
        }

        private void ExportAsKml(string filepath, List<GuideGridXO> gridsAndLines)
        {
            var root = new Folder { Name = "BOB Guide Lines" };

            foreach (var item in gridsAndLines)
            {
                foreach (var l in item.Lines.OrderBy(l => l.LineName))
                {
                    var lineName = $"{item.Grid.Name}/{l.LineName}".Trim('/');
                    // SharpKml's Vector also takes latitude first, so the arguments match its
                    // parameter order despite the variable names.
                    var startlonglat = new Vector(l.StartLatitude, l.StartLongitude);
                    var endlonglat = new Vector(l.EndLatitude, l.EndLongitude);

                    var path = new SharpKml.Dom.LineString
                    {
                        Coordinates = new CoordinateCollection { startlonglat, endlonglat }
                    };
                    var placeMark = new Placemark { Geometry = path, Name = lineName };

                    root.AddFeature(placeMark);
                }
            }

            var kml = new Kml();
            kml.Feature = root;

            var kmlFile = KmlFile.Create(kml, false);

            // File.Create truncates an existing file, so a re-export replaces it.
            using (var stream = File.Create(filepath))
            {
                kmlFile.Save(stream);
            }
        }

        /// <summary>
        /// 가이드라인 Grid (GuideGridXO)를 Xml 파일로 저장
        /// </summary>
        /// <param name="filepath"></param>
        /// <param name="gridsAndLines"></param>
        public void ExportAsXml(string filepath, List<GuideGridXO> gridsAndLines)
        {
            // The GuideGridXO list is written as-is, which is the only form that Import reads
            // back.
            XmlFileStorage<List<GuideGridXO>>.SaveToFile(filepath, gridsAndLines);
        }
        
        public void ExportAsGpx(string filepath, List<GuideGridXO> gridXos)
        {
            // 한 개의 가이드라인은 GPX의 route로 저장되며, 가이드라인 grid는 route 이름으로 저장된다.
            var gpxfile = new GpxFile { Creator = "LanvoTra BOB" };

            foreach (var item in gridXos)
            {
                foreach (var line in item.Lines.OrderBy(l => l.LineName))
                {
                    var linepts = new List<GpxWaypoint>
                    {
                        new()
                        {
                            // Coordinates are rounded to 8 decimal places; each route has exactly
                            // two points, named after the line with " start" and " end".
                            Latitude = Math.Round(line.StartLatitude, 8), Longitude = Math.Round(line.StartLongitude, 8), Name = line.LineName + " start"
                        },
                        new()
                        {
                            Latitude = Math.Round(line.EndLatitude, 8), Longitude = Math.Round(line.EndLongitude, 8), Name = line.LineName + " end"
                        },
                    };
                    // The grid name lives only in the route name; splitting it back out would
                    // require parsing the part before the last "/".
                    var routename = $"{item.Grid.Name}/{line.LineName}".Trim('/');
                    var route = new GpxRoute { Name = routename };
                    route.RoutePoints.AddRange(linepts);
                    gpxfile.Routes.Add(route);
                }
            }

            GpxFile.Save(gpxfile, filepath);
        }

        public void ExportAsCsv(string filepath, List<GuideGridXO> gridsAndLines)
        {
            // InvariantCulture keeps "." as the decimal separator whatever the machine's locale.
            using (var writer = new StreamWriter(filepath))
            using (var csv = new CsvWriter(writer, CultureInfo.InvariantCulture))
            {
                var csvrows = new List<dynamic>();

                foreach (var item in gridsAndLines)
                {
                    // Unlike the other formats, CSV rows keep storage order and record the numeric
                    // GridId rather than the grid name.
                    foreach (var line in item.Lines)
                    {
                        // CsvHelper takes the header from the ExpandoObject's members, so the
                        // column order follows the assignment order below.
                        dynamic gridline = new ExpandoObject();
                        gridline.GridId = item.Grid.Id;
                        gridline.LineName = line.LineName;
                        gridline.StartLatitude = line.StartLatitude;
                        gridline.StartLongitude = line.StartLongitude;
                        gridline.EndLatitude = line.EndLatitude;
                        gridline.EndLongitude = line.EndLongitude;
                        gridline.IsTie = line.IsTie;
                        csvrows.Add(gridline);
                    }
                }

                csv.WriteRecords(csvrows);
            }
        }

        /// <summary>
        /// Pairs one grid with its lines; it is the unit for XML serialization and for the Import
        /// round trip.
        /// </summary>
        public class GuideGridXO
        {
            public GuideGridVO Grid { get; set; }
            public List<GuideLineVO> Lines { get; set; }
        }

        public void Import(string filepath)
        {
            int linecount = 0;
            int gridcount = 0;

            var xmlstorage = new XmlFileStorage<List<GuideGridXO>>();
            var gridxos = xmlstorage.LoadFromFile(filepath);

            var linestorage = _container.Resolve<GuideLineStorage>();
            var gridstorage = _container.Resolve<GuideGridStorage>();

            foreach (var gridxo in gridxos)
            {
                // -1 is the "no grid" id: lines under a grid whose Id is -1 are stored with GridId
                // -1 and no grid is created.
                var gid = -1;

                if (gridxo.Grid.Id != -1)
                {
                    // The id from the file is discarded and the storage-assigned id is used, so
                    // imported grids never collide with existing ones and their lines follow them.
                    gid = gridstorage.CreateGuideGrid(gridxo.Grid);
                    gridcount++;
                }

                foreach (var lineVO in gridxo.Lines)
                {
                    // The line's GridId from the file is overwritten, which is why the grid must
                    // be created before its lines.
                    lineVO.GridId = gid;
                    linestorage.CreateGuideLine(lineVO);
                    linecount++;
                }
            }

            var ea = new FileImportProgressEventArgs
            {
                FileType = $"Guide Grid",
                Percent = 100,
                Cancelled = false,
                Description = $"{gridcount} grids and {linecount} lines imported."
            };
            // A single 100% event is published only after all rows are created; no intermediate
            // progress is reported, and the counts include only grids actually created.
            EventAggregator.GetEvent<FileImportProgressEvent>().Publish(ea);
        }
    }
}
