/*
 * Keeps an observable list of surveys that can mirror itself to the file SurveyCollection.cache as
 * XML. Each mutating wrapper calls the base operation and then UpdateCache, which rewrites the
 * whole file only while IsCachedEnabled is true. LoadFromCache reads that file back and turns
 * caching on, while other instances start with it off.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using ELREVEX.Infrastructure.Events.Errors;

namespace ELREVEX.Infrastructure.VO;

[Serializable]
public class SurveyCollection : ObservableCollection<SurveyVO>
{
    protected const string SurveyCollectionFile = "SurveyCollection.cache";

    /// <summary>
    /// XmlSerializer writes only the items of a collection type, so this flag is never saved and
    /// reads back as false.
    /// </summary>
    public bool IsCachedEnabled;

    /// <summary>
    /// These wrappers hide the base members rather than override them, so changes made through a
    /// base-class reference write no cache.
    /// </summary>
    public void Add(SurveyVO surveyVO)
    {
        base.Add(surveyVO);
        UpdateCache();
    }

    public void Remove(SurveyVO surveyVO)
    {
        base.Remove(surveyVO);
        UpdateCache();
    }

    public new void Clear()
    {
        base.Clear();
        UpdateCache();
    }

    public new void ClearItems()
    {
        base.ClearItems();
        UpdateCache();
    }

    public new void RemoveAt(int index)
    {
        base.RemoveAt(index);
        UpdateCache();
    }

    public new void RemoveItem(int index)
    {
        base.RemoveItem(index);
        UpdateCache();
    }

    public new void Insert(int index, SurveyVO vo)
    {
        base.Insert(index, vo);
        UpdateCache();
    }

    public new void InsertItem(int index, SurveyVO vo)
    {
        base.InsertItem(index, vo);
        UpdateCache();
    }

    public void UpdateCache()
    {
        if (IsCachedEnabled)
            WriteToCache();
    }
    protected void WriteToCache() => SaveToFile(this, SurveyCollectionFile);

    /// <summary>
    ///     Turns survey information into a string
    /// </summary>
    /// <param name="surveys">
    ///     A SurveyCollection instance
    /// </param>
    /// <returns>
    ///     A serialized object as an XML string
    /// </returns>
    public static string Serialize(SurveyCollection surveys)
    {
        string surveyString;
        // Serializes into memory and decodes the bytes as UTF-8, returning the XML without
        // touching the cache file.
        using (var ms = new MemoryStream())
        {
            var xmlSerializer = new XmlSerializer(surveys.GetType());
            xmlSerializer.Serialize(ms, surveys);

            var bytes = ms.ToArray();
            surveyString = Encoding.UTF8.GetString(bytes);
        }
        return surveyString;
    }

    /// <summary>
    ///     Persists an instance of SurveyCollection using the XmlSerializer.
    /// </summary>
    /// <param name="surveys">
    ///     An instance of SurveyCollection
    /// </param>
    /// <param name="filename">
    ///     The file name to persist to.
    /// </param>
    private static void SaveToFile(SurveyCollection surveys, string filename)
    {
        try
        {
            // The old file is deleted first and all exceptions are swallowed, so a failed write
            // can leave no cache file at all.
            if (File.Exists(filename))
                File.Delete(filename);

            // The file name is relative, so the file lands in the process's current directory.
            using var fs = new FileStream(filename, FileMode.OpenOrCreate);
            var xmlSerializer = new XmlSerializer(surveys.GetType());
            xmlSerializer.Serialize(fs, surveys);
        }
        catch (Exception) { }
    }

    /// <summary>
    ///     Loads an instance of SurveyCollection from the SurveyCollectionFile.
    /// </summary>
    /// <returns>
    ///     The deserialized object.
    /// </returns>
    public static SurveyCollection LoadFromCache()
    {
        try
        {
            // A missing or unreadable file makes LoadFromXml return null, which becomes an empty
            // collection here.
            var res = LoadFromXml(SurveyCollectionFile) ?? new SurveyCollection();
            res.IsCachedEnabled = true;
            return res;
        }
        catch (Exception)
        {
            User.Tell("Could not read survey list from file. Please refresh survey list", MessageTypes.Warning, false);
            return new SurveyCollection();
        }
    }
     
    /// <summary>
    /// Returns null when the file is missing or deserializing fails, because every exception is
    /// caught here.
    /// </summary>
    public static SurveyCollection LoadFromXml(string fileName)
    {
        SurveyCollection res = null;

        try
        {
            if (!File.Exists(fileName))
                return res;
                
            using var fs = new FileStream(fileName, FileMode.Open);

            XmlSerializer xmlSerializer = new XmlSerializer(typeof(SurveyCollection));
            res = (SurveyCollection)xmlSerializer.Deserialize(fs);

        }
        catch (Exception) {}

        return res;
    }

    /// <summary>
    /// Adds the survey at the end only if no item has the same DatabaseName. The public InsertItem
    /// here also updates the cache.
    /// </summary>
    public void InsertDistinct(SurveyVO svo)
    {
        if (this.FirstOrDefault(s =>  s.DatabaseName == svo.DatabaseName) == null)
            this.InsertItem(this.Count, svo);
    }
}
