using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Infrastructure;

using System;
using System.IO;
using System.Xml.Serialization;

/// <summary>
/// Generic XML persistence for a payload type; T needs a parameterless constructor so failed loads
/// can fall back to a fresh instance.
/// </summary>
public class XmlFileStorage<T> where T : new()
{        
    // Payload is the object we are serializing in and out of
    public T PayLoad { get; set; } 

    // FilePath is where the file is to be saved by default
    // can be changed manually by calling SaveToFile(filename)
    public string FilePath { get; set; } 
        
    /// <summary>
    /// Save a the T object to disc using default filename
    /// </summary>
    public void SaveToFile()
    {
        // Uses FilePath as it stands; a null or empty path fails inside the static overload and is
        // rethrown there.
        SaveToFile(FilePath, PayLoad);
    }
        
    /// <summary>
    /// Save a the T object to disc using specified filename
    /// </summary>
    /// <param name="filename">filename to use to save</param>
    public void SaveToFile(string filename)
    {
        SaveToFile(filename, PayLoad);
    }
        
    /// <summary>
    /// Save a the T object to disk using specified filename
    /// </summary>
    /// <param name="filename">filename to use to save</param>
    /// <param name="payload">payload to save to file</param>
    public static void SaveToFile(string filename, T payload)
    {
        try
        {
            // The existing file is deleted first because OpenOrCreate does not truncate, so a
            // shorter payload would otherwise leave trailing bytes from the old content.
            if (File.Exists(filename))
            {
                File.Delete(filename);
            }

            using var writer = new FileStream(filename, FileMode.OpenOrCreate);
            XmlSerializer x = new(typeof(T));
            x.Serialize(writer, payload);
        }
        catch (Exception ex)
        {
            // Every failure, including a failed delete, is wrapped so callers get the filename
            // along with the inner cause.
            throw new Exception("Could not save to" + filename, ex);
        }
    }

    /// <summary>
    /// Load the T object from the paylod file
    /// </summary>
    /// <returns></returns>
    public T Load()
    {
        return LoadFromFile(FilePath);
    }

    /// <summary>
    /// Load the T object from a string
    /// </summary>
    /// <returns></returns>
    public T LoadFromString(string xmlString)
    {
        // Any parse failure yields a default instance instead of throwing, so callers cannot tell
        // bad XML from an empty object.
        try
        {
            XmlSerializer xmlSerializer = new(typeof(T));
            StringReader reader = new(xmlString);
            return (T)xmlSerializer.Deserialize(reader);

        }
        catch
        {
            return new T();
        }
    }

    /// <summary>
    /// Load the T object from a specified XML file
    /// </summary>
    /// <returns></returns>
    public T LoadFromFile(string fileName)
    {
        T payload;
        try
        {
            // A missing file is thrown here only to reach the catch below, which turns it into a
            // default instance.
            if (!File.Exists(fileName))
            {
                throw new Exception("XmlFileStorage: Could not load. File not found: "+fileName);
            }

            // The stream is disposed when the try block exits, before the fallback runs.
            using var reader = new FileStream(fileName, FileMode.Open);
            XmlSerializer x = new(typeof(T));
            payload = (T)x.Deserialize(reader);
        }
        catch (Exception)
        {
            //Could no find payload - return new one
            payload = new T();
        }
        return payload;
    }
}
