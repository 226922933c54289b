using ELREVEX.Infrastructure.Events;
using Prism.Events;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace ELREVEX.Infrastructure.Logging
{
    /// <summary>
    /// Static facade over per-device and per-category daily log writers. All state is static, so
    /// every instance shares one set of dictionaries and one event aggregator.
    /// </summary>
    public class Logger
    {
        private static IEventAggregator _eventAggregator;

        /// <summary>
        /// Constructing an instance overwrites the shared aggregator used to publish log file
        /// change events.
        /// </summary>
        public Logger(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        /// <summary>
        /// Add a log for a device that is added to a dictionary for storing until the app exits.
        /// </summary>
        /// <param name="deviceDescriptor"></param>
        public static string AddDailyDeviceLogger(IDeviceDescriptor deviceDescriptor, IEventAggregator eventAggregator, bool isRaw = false)
        {
            // The first non-null aggregator wins here; a later call with a different aggregator
            // does not replace it.
            if (_eventAggregator == null)
            {
                _eventAggregator = eventAggregator;
            }

            // Raw writers get a "Raw" prefix on both the file name and the logger id, so a device
            // can have a raw and a normal log side by side without key clashes.
            var loggerIdPrefix = (isRaw) ? "Raw" : "";
            string baseName = loggerIdPrefix + deviceDescriptor.GetLogFileName();
            string filePath = BuildLogFilePath(baseName, DateTime.UtcNow);
            var loggerId = GetLoggerId(deviceDescriptor, loggerIdPrefix);
            // The writer is wrapped lazily, so no file is opened until the first message; the
            // timestamp taken now is what midnight rollover compares against.
            var fileWriter = (isRaw) ? new TimeStampedLazy<ILogFileWriter>(() => new RawDailyDeviceLogFileWriter(filePath, deviceDescriptor))
                : new TimeStampedLazy<ILogFileWriter>(() => new DailyDeviceLogFileWriter(filePath, deviceDescriptor));

            // A second registration for the same id replaces the old writer and cancels it if it
            // was ever used, so calling this again on a new day moves the device to that day's
            // file.
            if(!_deviceLoggerDictionary.TryAdd(loggerId, fileWriter))
            {
                // Trying to add an existing loggerId down here...
                // so, check if its an older date, close older log file writer and create new logfilewriter
                ChangeDailyLogFilePath(loggerId, fileWriter);
            }

            // Return the loggerId to the caller
            return loggerId;
        }

        private static string GetLoggerId(IDeviceDescriptor deviceDescriptor, string loggerIdPrefix = "")
        {
            return loggerIdPrefix + deviceDescriptor.ProxyId.ToString();
        }

        /// <summary>
        /// Only the UTC date goes into the name, e.g. base "Mag1" at 2024-03-05 23:59 UTC gives
        /// "Mag1_2024-03-05.log" in the log folder.
        /// </summary>
        public static string BuildLogFilePath(string baseName, DateTime timestamp)
        {
            // Use file name based on Date. BaseName is the device name or similar subject for the log file.
            var fileName = $"{baseName}_{timestamp.Date:yyyy-MM-dd}.log";
            return Path.Combine(AppPath.GetLogFolder(), fileName);
        }

        public static string GetLogFilePath(IDeviceDescriptor devDescriptor)
        {
            if (devDescriptor == null)
            {
                return String.Empty;
            }

            // Looked up by the bare proxy id, so this only finds the non-raw writer of the device.
            if (_deviceLoggerDictionary.TryGetValue(devDescriptor.ProxyId.ToString(), out var logFileWriter))
            {
                // Reading Value here creates the writer, and so the file, if nothing has been
                // logged yet.
                return logFileWriter.Value?.FilePath ?? string.Empty;
            }

            return String.Empty;
        }

        public static void ChangeDailyLogFilePath(IDeviceDescriptor devDesc, string newFilePath)
        {
            var loggerId = GetLoggerId(devDesc);
            var newLogFileWriter = new TimeStampedLazy<ILogFileWriter>(() => new DailyDeviceLogFileWriter(newFilePath, devDesc));

            //this function will remove the existing one.
            ChangeDailyLogFilePath(loggerId, newLogFileWriter);
        }

        /// <summary>
        /// Remove then add is not atomic; another thread can add a writer for the same id in
        /// between, and then the TryAdd is ignored and newFileWriter is dropped.
        /// </summary>
        private static void ChangeDailyLogFilePath(string loggerId, TimeStampedLazy<ILogFileWriter> newFileWriter)
        {
            if(_deviceLoggerDictionary.TryRemove(loggerId, out var lazyLogFileWriter))
            {
                if(lazyLogFileWriter != null && lazyLogFileWriter.IsValueCreated)
                {
                    // Only a created writer is cancelled, so swapping out a never-used logger
                    // opens no file.
                    lazyLogFileWriter.Value.Cancel();
                }
            }

            // Now, try to add the new log file writer...
            _deviceLoggerDictionary.TryAdd(loggerId, newFileWriter);
        }

        /// <summary>
        /// Logs data without appending a line feed onto msg.
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="loggerId">LoggerId used to lookup logger. See GetLoggerId</param>
        public static void Write(string msg, string loggerId)
        {
            // Messages for an unknown logger id are silently dropped.
            if (GetLogger(loggerId, out var fileWriter))
            {
                fileWriter.Value?.Enqueue(msg);
            }
        }

        /// <summary>
        /// Logs data without appending a line feed onto msg.
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="logCategory"></param>
        public static void Write(string msg, LogCategory logCategory)
        {
            // Only Alert and Command are registered, so messages for any other category are
            // silently dropped.
            if(GetLogger(logCategory, out var logFileWriter))
            {
                logFileWriter.Value?.Enqueue(msg);
            }
        }

        /// <summary>
        /// Logs data with a line feed appended onto msg.
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="loggerId">LoggerId used to lookup logger. See <see cref="GetLoggerId(IDeviceDescriptor, string)"/></param>
        public static void WriteLine(string msg, string loggerId)
        {
            if (GetLogger(loggerId, out var lazyLogFileWriter))
            {
                // If msg does not have carriage returns, append a new line here
                if (!(msg.EndsWith("\r") || msg.EndsWith("\n")))
                {
                    msg = msg + Environment.NewLine;
                }

                lazyLogFileWriter.Value?.Enqueue(msg);
            }
        }

        /// <summary>
        /// Logs data with a line feed appended onto msg.
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="logCategory">log category global to application</param>
        public static void WriteLine(string msg, LogCategory logCategory)
        {
            if(GetLogger(logCategory, out var logFileWriter))
            {
                // If msg does not have carriage returns, append a new line here
                if (!(msg.EndsWith("\r") || msg.EndsWith("\n")))
                {
                    msg = msg + Environment.NewLine;
                }

                logFileWriter.Value?.Enqueue(msg);
            }
        }

        /// <summary>
        /// Return an existing Logger for the gicen LogCategory.
        /// </summary>
        /// <param name="logCategory"></param>
        /// <param name="value"></param>
        /// <returns>True if logger exists for logCategory, false otherwise.</returns>
        private static bool GetLogger(LogCategory logCategory, [MaybeNullWhen(false)] out TimeStampedLazy<ILogFileWriter> value)
        {
            if(_categoryLoggerDictionary.TryGetValue(logCategory, out TimeStampedLazy<ILogFileWriter> ilogFileWriter))
            {
                // check for rolling over to the next date
                DateTime dt = DateTime.UtcNow;
                dt = dt.Date;
                // Compares calendar dates, not elapsed time, so a writer made at 23:59 rolls over
                // one minute later.
                int dateCompareResult = dt.CompareTo(ilogFileWriter.Initialized.Date);
                // When RolloverLogFile makes no new writer, the current one stays in place.
                if (dateCompareResult != 0 && RolloverLogFile(ref ilogFileWriter))
                {
                    // We have a date mismatch
                    // we have to create new file wtiter, remove the old one
                    if(_categoryLoggerDictionary.TryRemove(logCategory, out var oldLogFileWriter))
                    {
                        // The old writer was already cancelled by RolloverLogFile when its value
                        // existed, so this cancel runs a second time on it.
                        if(oldLogFileWriter != null && oldLogFileWriter.IsValueCreated) 
                        {
                            oldLogFileWriter.Value.Cancel();
                        }
                    }

                    // Now, try to add the new log file writer...
                    _categoryLoggerDictionary.TryAdd(logCategory, ilogFileWriter);
                }
                value = ilogFileWriter;
                return true;
            }
            else
            {
                value = null;
                return false;
            }
        }

        /// <summary>
        /// Same rollover rule as the category overload, applied to device writers keyed by logger
        /// id.
        /// </summary>
        private static bool GetLogger(string loggerId, [MaybeNullWhen(false)] out TimeStampedLazy<ILogFileWriter> value)
        {
            if(_deviceLoggerDictionary.TryGetValue(loggerId, out TimeStampedLazy<ILogFileWriter> logFileWriter))
            {
                // check for rolling over to the next date
                DateTime dt = DateTime.UtcNow;
                dt = dt.Date;
                int dateCompareResult = dt.CompareTo(logFileWriter.Initialized.Date);
                // When RolloverLogFile makes no new writer, the current one stays in place.
                if (dateCompareResult != 0 && RolloverLogFile(ref logFileWriter))
                {
                    // We have a date mismatch
                    // we have to create new file wtiter, remove the old one
                    if(_deviceLoggerDictionary.TryRemove(loggerId, out var oldLogFileWriter))
                    {
                        if(oldLogFileWriter != null && oldLogFileWriter.IsValueCreated) 
                        {
                            oldLogFileWriter.Value.Cancel();
                        }
                    }

                    // Now, try to add the new log file writer...
                    _deviceLoggerDictionary.TryAdd(loggerId, logFileWriter);
                }
                value = logFileWriter;
                return true;
            }
            else
            {
                value = null;
                return false;
            }
        }

        /// <summary>
        /// Writes out a message to the current log file to denote that we're rolling over to a new log
        /// then closes/commits pending logs to the old/current log file and starts up a new file logger.
        /// </summary>
        /// <param name="lazyLogFileWriter"></param>
        /// <returns>True when a new writer replaced lazyLogFileWriter, false when it was left as it is.</returns>
        private static bool RolloverLogFile(ref TimeStampedLazy<ILogFileWriter> lazyLogFileWriter)
        {
            if (lazyLogFileWriter.IsValueCreated == false)
            {
                return false;
            }

            //get file name prefix using base filename and date...
            var defaultFilePrefix = lazyLogFileWriter.Value.DefaultFilePrefix();
            var compField = BuildLogFilePath(defaultFilePrefix, lazyLogFileWriter.Initialized);

            if(lazyLogFileWriter.Value.FilePath != compField)
            {
                return false;
            }

            var newDate = DateTime.UtcNow;
            var newFileName = BuildLogFilePath(defaultFilePrefix, newDate);

            // First cancel and then try to remove the log file writer as another thread may get to start up a new logfile writer
            lazyLogFileWriter.Value.Cancel();

            // We have to create the new nethod appropriate logger object for our new file...
            switch(lazyLogFileWriter.Value)
            {
                case ICategoryLogFileWriter categoryLoggerSwap:
                    lazyLogFileWriter = new TimeStampedLazy<ILogFileWriter>(() => new DailyCategoryLogFileWriter(newFileName, categoryLoggerSwap.LogCategory));
                break;
                case RawDailyDeviceLogFileWriter rawLoggerSwap:
                    var rawDeviceProxyId = rawLoggerSwap.ProxyId;
                    var rawDevType = rawLoggerSwap.DeviceType;
                    lazyLogFileWriter = new TimeStampedLazy<ILogFileWriter>(() => new RawDailyDeviceLogFileWriter(newFileName, rawDeviceProxyId, rawDevType));
                break; 
                case DailyDeviceLogFileWriter devLoggerSwap:
                    var deviceProxyId = devLoggerSwap.ProxyId;
                    var devType = devLoggerSwap.DeviceType;
                    lazyLogFileWriter = new TimeStampedLazy<ILogFileWriter>(() => new DailyDeviceLogFileWriter(newFileName, deviceProxyId, devType));
                    // Only normal device logs announce the new path; raw and category rollovers
                    // publish nothing.
                    var changeArgs = new SerialPortDataEventArgs()
                    {
                        ProxyId = deviceProxyId,
                        DeviceType = devType,
                        EventTime = DateTime.UtcNow,
                        StringData = newFileName
                    };
                    //alert devices awareof change in the device data log
                    if (_eventAggregator != null)
                    {
                        _eventAggregator.GetEvent<SerialPortLogFileChangedEvent>().Publish(changeArgs);
                    }
                break; 
                default: return false;
            }
            return true;
        }

        /// <summary>
        /// Captured once at type load, so the category files are named after the day the app
        /// started until their first rollover.
        /// </summary>
        private static DateTime _logDate = DateTime.UtcNow;
        private static DateTime _lastLogDate = DateTime.MinValue;
        private static TimeStampedLazy<ILogFileWriter> _alertFileWriter = new TimeStampedLazy<ILogFileWriter>(() =>
                    new DailyCategoryLogFileWriter(BuildLogFilePath(LogCategory.Alert.ToString(), _logDate), LogCategory.Alert));
        private static TimeStampedLazy<ILogFileWriter> _debugFileWriter = new TimeStampedLazy<ILogFileWriter>(() =>
                    new DailyCategoryLogFileWriter(BuildLogFilePath(LogCategory.Debug.ToString(), _logDate), LogCategory.Debug) { LogCategory = LogCategory.Debug });
        /// <summary>
        /// The file is named after DbError while the writer is tagged DbCommand.
        /// </summary>
        private static TimeStampedLazy<ILogFileWriter> _dbCommandsFileWriter = new TimeStampedLazy<ILogFileWriter>(() =>
                    new SessionLogFileWriter(BuildLogFilePath(LogCategory.DbError.ToString(), _logDate), LogCategory.DbCommand));
        private static TimeStampedLazy<ILogFileWriter> _commandsFileWriter = new TimeStampedLazy<ILogFileWriter>(() =>
                    new SessionLogFileWriter(BuildLogFilePath(LogCategory.Command.ToString(), _logDate), LogCategory.Command));

        /// <summary>
        /// Public and mutable so other code can register more categories; only Alert and Command
        /// are present from the start.
        /// </summary>
        public static ConcurrentDictionary<LogCategory, TimeStampedLazy<ILogFileWriter>> _categoryLoggerDictionary = new ConcurrentDictionary<LogCategory, TimeStampedLazy<ILogFileWriter>>(
            new Dictionary<LogCategory, TimeStampedLazy<ILogFileWriter>>()
                            { { LogCategory.Alert, _alertFileWriter }, { LogCategory.Command, _commandsFileWriter } });

        public static  ConcurrentDictionary<string, TimeStampedLazy<ILogFileWriter>> _deviceLoggerDictionary = new ConcurrentDictionary<string, TimeStampedLazy<ILogFileWriter>>();
    }
}
