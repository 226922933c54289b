/*
 * Replays magnetometer lines from MagCaptureFile.txt, which is resolved against the working
 * directory. Each call returns the next line that starts with "*" and reopens the file once it is
 * exhausted, so the capture loops. The base constructor runs first, but these readings ignore its
 * data source.
 */
using System;
using System.IO;
using System.Windows;
using Prism.Events;
using Unity;

namespace ELREVEX.SerialCom;

/// <summary>
/// Reads magnetometer data from a text file in the current directory.
/// </summary>
public class MockMagCapturePort : MockMagFilePort
{
    private string _captureFilePath;
    private StreamReader _captureFileReader;

    public MockMagCapturePort(IUnityContainer container, IEventAggregator eventAggregator) : base(container, eventAggregator)
    {
        _captureFilePath = "MagCaptureFile.txt";
        // Opening happens in the constructor. If it fails, the reader stays null and GetReading
        // retries on each call.
        Open();
    }

    ~MockMagCapturePort()
    {
        _captureFileReader?.Close();
        _captureFileReader?.Dispose();
    }

    /// <summary>
    /// Any earlier reader is disposed before the file is reopened, so that handle is released. On
    /// any exception the user sees two message boxes and the method returns false.
    /// </summary>
    public bool Open()
    {
        try
        {
            if (_captureFileReader != null)
            {
                _captureFileReader.Dispose();
            }

            _captureFileReader = new StreamReader(_captureFilePath);
        }
        catch (Exception ex)
        {
            MessageBox.Show("Couldn't open the Mag capture file");
            MessageBox.Show(ex.Message);
            return false;
        }

        return true;
    }

    protected override string GetReading()
    {
        if (_captureFileReader == null)
        {
            if (!Open())
            {
                // With no readable file, each reading is a single blank followed by EOL.
                return " " + EOL;
            }
        }

        if (_captureFileReader.EndOfStream)
        {
            _captureFileReader.Close();
            Open();
        }

        string reading = _captureFileReader.ReadLine();

        // Lines without the "*" prefix are skipped. The search stops at end of stream even when no
        // prefixed line was found.
        while (reading != null && !reading.StartsWith("*") && !_captureFileReader.EndOfStream)
        {
            reading = _captureFileReader.ReadLine();
        }

        // If the search reached end of stream, a blank is returned even when the last line
        // matched. The next call then reopens the file from the start.
        if (_captureFileReader.EndOfStream || reading == null)
        {
            reading = " ";
        }

        return reading + EOL;
    }
}
