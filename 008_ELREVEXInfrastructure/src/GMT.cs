/*
 * Runs the GMT command-line tool as a child process and wraps several of its programs: block
 * averaging, surface gridding, grid-to-points export, gradients and grid info. Static Run handles
 * most calls. It sets a temp working folder, extends PATH and sets GMT6_SHAREDIR for the bundled
 * tool, and relays stderr lines to the user. It also polls a cancellation source, which doubles as
 * the failure signal. The instance method RunCatchOutput collects stdout into Output, which
 * GetGridInfo hands to GmtGridInfo for parsing. The start info, TempDir and Canceller are static
 * and shared by every call.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Media;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Infrastructure.Logging;

namespace ELREVEX.Infrastructure
{
    /// <summary>
    ///     Executes GMT programs
    /// </summary>
    public class GMT
    {
        #region Static accessors

        /// <summary>
        ///     Path to the the GMT help folder
        /// </summary>
        protected static string GmtFolder = "gmt";

        /// <summary>
        /// These relative paths are joined to the current directory in Run to build the extra PATH
        /// entry and GMT6_SHAREDIR.
        /// </summary>
        protected static string GmtBinFolder = GmtFolder + "\\bin";
        protected static string GmtShareFolder = GmtFolder + "\\share";
        protected static string GmtExePath = GmtBinFolder + "\\gmt.exe";
        /// <summary>
        /// Rebuilt on every Run and RunCatchOutput call, then assigned to that call's new process.
        /// </summary>
        protected static ProcessStartInfo GmtStartInfo;
        /// <summary>
        /// Working folder for GMT; when null, each call falls back to GetTempDir. The gmt.history
        /// cleanup appends the file name directly to this value, so that check looks inside the
        /// folder only when the value ends with a separator.
        /// </summary>
        public static string TempDir { get; set; }
        /// <summary>
        /// Shared by the wrapper functions and by Run as a fallback. When a run ends with an exit
        /// code other than 0 or 1, this source is cancelled. Every later Run that uses it then
        /// throws OperationCanceledException before starting, until the source is replaced.
        /// </summary>
        public static CancellationTokenSource Canceller { get; set; }

        public static Color MaskColor = Colors.Black;
        protected static string MaskColorArg = "black";

        #endregion

        /// <summary>
        /// Standard output collected by <see cref="RunCatchOutput"/>.
        /// </summary>
        public string Output { get; set; } = "";
        
        #region static methods

        /// <summary>
        /// Calculates important basic statistics of the points (x,y,z) in a given file.
        /// </summary>
        /// <param name="sourcePath">The full path to the file. Each line must have the format x{delimiter}y{delimiter}z</param>
        /// <param name="delimiter">The delimiter, typically ',' or '\t'</param>
        /// <param name="meanZ">Mean of all Z values</param>
        /// <param name="minZ">Minimum Z value</param>
        /// <param name="maxZ">Maximum Z value</param>
        public static void CalculateMeanMinMaxXyz(string sourcePath, char delimiter, out double meanZ, out double minZ, out double maxZ)
        {
            // Min and max start at opposite extremes so the first parsed z replaces both; with no
            // usable line they keep these values.
            maxZ = Double.MinValue;
            minZ = Double.MaxValue;
            double sum = 0;
            // Kept as a double so that an input with no counted line gives meanZ = 0/0 = NaN
            // instead of throwing.
            double ct = 0;
            using (var src = new StreamReader(sourcePath))
            {
                while (!src.EndOfStream)
                {
                    // Only lines that split into exactly three fields are used; any other line is
                    // skipped.
                    var line = src.ReadLine()?.Split(delimiter);
                    if (line is { Length: 3 })
                    {
                        // x and y are parsed with the current culture only to reject lines whose
                        // first two fields are not numbers; the empty catch turns any parse
                        // failure into a skipped line.
                        try
                        {
                            double x = double.Parse(line[0]);
                            double y = double.Parse(line[1]);
                            // A "*" in the z field skips the point. Example: lines "0,0,2",
                            // "1,1,4", "2,2,*" give sum 6, ct 2, mean 3, min 2, max 4.
                            if (line[2] == "*") continue;

                            double z = double.Parse(line[2]);
                            sum += z;

                            minZ = Math.Min(minZ, z);
                            maxZ = Math.Max(maxZ, z);

                            ct++;
                            
                        }
                        catch 
                        { }
                    }
                }
                meanZ = sum / ct;
            }
        }
        
        /// <summary>
        /// The path to the folder we use for gmt temp files.
        /// </summary>
        /// <returns></returns>
        private static string GetTempDir()
        {
            // If creating the folder fails, the error is ignored and the path is still returned.
            string tempDir = AppPath.GetSurfacePlotTempFolder();
            
            if (!Directory.Exists(tempDir))
            {
                try
                {
                    Directory.CreateDirectory(tempDir);
                }
                catch { }
            }
            return tempDir;
        }

        /// <summary>
        ///     Spawns a gmt process, executes the requested GMT program.
        /// </summary>
        /// <param name="args">The command-line argument string.</param>
        /// <param name="canceller">Optional <see cref="CancellationTokenSource" /></param>
        public static void Run(string args, CancellationTokenSource canceller = null)
        {
            try
            {
                // An explicit argument wins, then the static Canceller, then a fresh source that
                // nothing else can cancel.
                if (canceller == null) canceller = Canceller ?? new CancellationTokenSource();
                GmtStartInfo = new ProcessStartInfo
                                   {
                                       FileName = GmtExePath,
                                       CreateNoWindow = true,
                                       UseShellExecute = false,
                                       WorkingDirectory = TempDir ?? GetTempDir(),
                                       RedirectStandardError = true,
                                       RedirectStandardOutput = false
                                   };
                Logger.WriteLine("gmt " + args, LogCategory.TraceSurfacePlot);
                using Process myProcess = new Process();
                // If the source is already cancelled, nothing is started; the catch filter lets
                // this OperationCanceledException through unwrapped.
                if (canceller.IsCancellationRequested)
                    throw new OperationCanceledException(args);

                myProcess.StartInfo = GmtStartInfo;
                myProcess.StartInfo.Arguments = args;
                string dir = Directory.GetCurrentDirectory();
                Environment.SetEnvironmentVariable("GMT6_SHAREDIR", dir + "\\" + GmtShareFolder);

                var path = Environment.GetEnvironmentVariable("PATH");
                string newPath = $"{path};{dir}\\{GmtBinFolder}";
                Environment.SetEnvironmentVariable("PATH", newPath);
                myProcess.ErrorDataReceived += MyProcess_ErrorDataReceived;
                myProcess.Start();
                // From here, stderr lines arrive asynchronously at MyProcess_ErrorDataReceived
                // while the loop below waits.
                myProcess.BeginErrorReadLine();

                // Waits in one-second steps, so a cancellation is noticed within about a second
                // and the still-running process is then killed.
                while (!canceller.IsCancellationRequested && !myProcess.HasExited)
                {
                    myProcess.WaitForExit(1000);
                }

                if (!myProcess.HasExited)
                    myProcess.Kill();

                myProcess.ErrorDataReceived -= MyProcess_ErrorDataReceived;
                Environment.SetEnvironmentVariable("PATH", path);

                // GMT doesn't return a consistent exit code on success.
                if (!canceller.IsCancellationRequested && myProcess.ExitCode != 1 && myProcess.ExitCode != 0)
                    canceller.Cancel();

                // Removes the history file GMT leaves in its working folder.
                if (File.Exists(TempDir + "gmt.history"))
                    File.Delete(TempDir + "gmt.history");

            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // Every other failure is rethrown with the GMT context prefixed and the original
                // as inner exception.
                throw new Exception("Exception running GMT function\n" + ex.Message, ex);
            }
        }

        private static void MyProcess_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(e.Data)) 
                return;

            // Matching is case-insensitive through ToUpper, so a line containing "warning" is
            // shown as a Warning and any other non-blank line as an Error.
            var level = e.Data.ToUpper().Contains("WARNING") ? MessageTypes.Warning : MessageTypes.Error;
            User.Tell("Error:\n " + e.Data, level, false);
        }

        /// <summary>
        /// Runs a GMT program like <see cref="Run"/>, collecting its standard output in <see cref="Output"/>.
        /// </summary>
        /// <param name="args"></param>
        /// <param name="canceller"></param>
        public void RunCatchOutput(string args, CancellationTokenSource canceller = null)
        {
            // The static Canceller is not used here. Without an argument, a failing exit code only
            // cancels a private source that callers never see.
            if (canceller == null)
                canceller = new CancellationTokenSource();
            // Unlike Run, this does not set PATH or GMT6_SHAREDIR; the child gets whatever this
            // process's environment holds.
            GmtStartInfo = new ProcessStartInfo
            {
                FileName = GmtExePath,
                CreateNoWindow = true,
                UseShellExecute = false,
                WorkingDirectory = TempDir ?? GetTempDir(),
                RedirectStandardError = true,
                RedirectStandardOutput = true
            };
            Logger.WriteLine("gmt " + args, LogCategory.TraceSurfacePlot);
            using (Process myProcess = new Process())
            {
                if (canceller.IsCancellationRequested)
                    throw new OperationCanceledException(args);

                // Cleared before each run so output from an earlier run on the same instance is
                // not kept.
                Output = "";
                myProcess.ErrorDataReceived += GmtProcess_ErrorDataReceived;
                myProcess.OutputDataReceived += GmtProcess_OutputDataReceived;
                myProcess.StartInfo = GmtStartInfo;
                myProcess.StartInfo.Arguments = args;

                myProcess.Start();
                myProcess.BeginErrorReadLine();
                myProcess.BeginOutputReadLine();
                // Waits with no timeout; cancellation is checked only before the process starts.
                myProcess.WaitForExit();

                myProcess.ErrorDataReceived -= GmtProcess_ErrorDataReceived;
                myProcess.OutputDataReceived -= GmtProcess_OutputDataReceived;
                Logger.WriteLine($"GMT process exit code: {myProcess.ExitCode}", LogCategory.TraceSurfacePlot);

                // GMT doesn't return a consistent exit code on success.
                if (myProcess.ExitCode != 1 && myProcess.ExitCode != 0)
                    canceller.Cancel();
                if (File.Exists(TempDir + "gmt.history"))
                    File.Delete(TempDir + "gmt.history");
            }
        }

        public static GmtGridInfo GetGridInfo(string gridFilePath, bool isUtm= false, int? utmZone = null)
        {
            if (!File.Exists(gridFilePath))
                return null;

            var gmt = new GMT();
            // The path is quoted so spaces survive. The -C form prints one tab-separated record,
            // which GmtGridInfo.FromString splits.
            gmt.RunCatchOutput(@"grdinfo -C """ + gridFilePath + @"""");
            return GmtGridInfo.FromString(gmt.Output, isUtm, utmZone);
        }

        /// <summary>
        /// Appends output from GMT to <see cref="Output"/>.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GmtProcess_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Lines are appended with no separator, which leaves a single-line record such as the
            // grdinfo -C output unchanged.
            if (e.Data != null)
                Output += e.Data;
        }

        /// <summary>
        /// Stderr is read so the stream is drained, but its content is dropped.
        /// </summary>
        private void GmtProcess_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Data))
                return;
        }

        #endregion

        #region GMT functions
        public static void BlockMean(string inFilePath, int? utmZone, GeoBounds region, double incX, double incY, string outFilePath)
        {
            // Invariant formatting keeps '.' as the decimal mark in any culture; incX 12.5 and
            // incY 10 give "12.5/10".
            var inc = FormattableString.Invariant($"{incX}/{incY}");
            var gmtRegion = region.ToGmtUtmString(utmZone);

            // The region is in the given UTM zone, or in the north-west corner's zone when utmZone
            // is null.
            Run($@"blockmean ""{inFilePath}"" -R""{gmtRegion}"" -I""{inc}""  > ""{outFilePath}""", Canceller);
        }

        public static void Surface(string inFile, string outfile, GeoBounds region, double incX, double incY = 0, double tension = 0.25,
                                   double bTension = 1, bool isUtm = true)
        {
            var regionstr = isUtm ? region.ToGmtUtmString() : region.ToGmtString();

            // A zero incY means square cells: incX 5 with incY 0 gives "5/5".
            incY = incY != 0 ? incY : incX;
            var inc = FormattableString.Invariant($"{incX}/{incY}");
            // With the defaults, the second part contains "-Ti0.25b1"; the -Z value comes from
            // AppSettings and is also formatted invariantly.
            Run(FormattableString.Invariant($@"surface ""{inFile}""  -R""{regionstr}"" -I""{inc}"" -Z{AppSettings.SurfacePlotOverrelaxationFactor}")
                + FormattableString.Invariant($@"   -Ti{tension}b{bTension} -G""{outfile}"""), Canceller);
        }

        public static void Grd2Xyz(string inGridPath, string outPath, bool isUtm = true, GeoBounds region = null,
                                   bool suppressNans = true)
        {
            // With no region, no -R option is passed and the whole grid is exported.
            var sn = suppressNans ? "-s" : "";
            var regionstr = "";
            if (region != null)
                regionstr = @"-R""" + (isUtm ? region.ToGmtUtmString() : region.ToGmtString()) + @"""";
            Run($@"grd2xyz {sn} {regionstr} ""{inGridPath}"" > ""{outPath}""", Canceller);
        }

        /// <summary>
        /// Assume outgrid on tempDir
        /// </summary>
        /// <param name="inGridPath"></param>
        /// <param name="intensity"></param>
        /// <param name="angle"></param>
        /// <param name="outGrid"></param>
        public static void GrdGradient(string inGridPath, double intensity, double angle, string outGrid)
        {
            // Invariant formatting keeps intensity and angle culture-neutral; the angle is passed
            // quoted after -A.
            Run(FormattableString.Invariant($@"grdgradient ""{inGridPath}"" -G""{outGrid}"" -Nt{intensity}  -A""{angle}"""), Canceller);
        }

        #endregion
    }
}
