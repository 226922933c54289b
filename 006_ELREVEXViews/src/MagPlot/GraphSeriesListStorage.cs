/*
 * Converts an AnalysisSeriesList to XML with XmlSerializer, either to a string or to a settings
 * file, and can read that file back. File errors are swallowed, so a failed save or load leaves no
 * trace.
 */
using System.IO;
using System.Text;
using System.Xml.Serialization;
using ELREVEX.Infrastructure;
using ELREVEX.Model.Analysis;

namespace ELREVEX.Views.MagPlot
{
    public class GraphSeriesListStorage
    {
        /// <summary>
        /// A relative name, so it resolves against the process's current working directory.
        /// </summary>
        public string GraphSeriesFile = "GraphSeriesSettings.v.8.2.xml";

        public static string Serialize(AnalysisSeriesList graphSeriesList)
        {
            string toString;

            using (var memoryStream = new MemoryStream())
            {
                var serializer = new XmlSerializer(graphSeriesList.GetType());
                serializer.Serialize(memoryStream, graphSeriesList);
                memoryStream.Close();
                // MemoryStream.ToArray still returns the written bytes after Close, so the order
                // of these two lines is safe to keep.
                byte[] content = memoryStream.ToArray();
                toString = Encoding.UTF8.GetString(content);
            }
            return toString;
        }

        public void SaveToFile(AnalysisSeriesList graphSeriesList)
        {
            SaveToFile(graphSeriesList, GraphSeriesFile);
        }

        static void SaveToFile(AnalysisSeriesList graphSeriesList, string filename)
        {
            try
            {
                // Deleting first matters because OpenOrCreate does not truncate, and a shorter
                // document written over a longer old file would leave trailing bytes.
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }
                using (var fs = new FileStream(filename, FileMode.OpenOrCreate))
                {
                    var xmlSerializer = new XmlSerializer(graphSeriesList.GetType());
                    xmlSerializer.Serialize(fs, graphSeriesList);
                    fs.Close();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The passed-in list must be non-null because its runtime type picks the serializer; on a
        /// missing file or any exception the caller's list stays as it was.
        /// </summary>
        void LoadFromFile(ref AnalysisSeriesList graphSeriesList, string filename)
        {
            try
            {
                if (!File.Exists(filename))
                {
                    return;
                }
                using (var fs = new FileStream(filename, FileMode.OpenOrCreate))
                {
                    var xmlSerializer = new XmlSerializer(graphSeriesList.GetType());
                    graphSeriesList = (AnalysisSeriesList)xmlSerializer.Deserialize(fs);
                    fs.Close();
                }
            }
            catch
            {
            }
        }
    }
}
