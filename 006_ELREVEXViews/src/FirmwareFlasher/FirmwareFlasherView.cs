/*
 * Flashes firmware from a hex text file to a device over a serial port, driven by one-character
 * replies from the target. Start validates the file and its address line, opens the port, writes
 * an init character and, 500 ms later, the word start. Each '+' reply makes HandlePacketRequest
 * parse up to 16384 bytes into CurrentPacket, and SendPacket writes them followed by a two-byte
 * checksum. A '*' reply repeats the packet, while '!', 'X', 'P' or the end of the file finish the
 * run through Stop. Characters are read on the port's event thread, but their handling is queued
 * to the UI dispatcher, where packet state, counters and dependency properties are changed.
 */
namespace ELREVEX.Views.FirmwareFlasher {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.IO.Ports;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Threading;
    using Microsoft.Win32;

    /// <summary>
    /// Interaction logic for FirmwareFlasherView.xaml
    /// </summary>
    public partial class FirmwareFlasherView : IFirmwareFlasherView
    {
        /// <summary>
        /// DataContext points at the view itself so its XAML binds to these properties. The port is
        /// set to 8 data bits, no parity, one stop bit and no handshake; its name and baud rate are
        /// set only in Start.
        /// </summary>
        public FirmwareFlasherView() {
            BaudRates = new[] { 4800, 9600, 19200, 38400, 57600, 115200 };

            PacketCount = 0;

            InitializeComponent();
            DataContext = this;

            serialPort = new SerialPort {
                Parity = Parity.None,
                DataBits = 8,
                StopBits = StopBits.One,
                Handshake = Handshake.None,
                Encoding = Encoding.UTF8
            };
            serialPort.DataReceived += SerialPort_DataReceived;
            serialPort.ErrorReceived += serialPort_ErrorReceived;

            startTimer = new DispatcherTimer {
                Interval = TimeSpan.FromMilliseconds(500),
            };
            startTimer.Tick += startTimer_Tick;
            sendTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(50)
            };

            sendTimer.Tick += sendTimer_Tick;
            Loaded += MainWindow_Loaded;
            Closing += FirmwareFlasherView_Closing;

            // NullWriter's methods are empty, so every trace write, flush and close in this class
            // has no effect.
            traceBinWriter = new NullWriter(null);
        }

        /// <summary>
        /// Compared in Start with the file's second line minus its last character; a mismatch
        /// aborts before the port is opened.
        /// </summary>
        public const string StartAddress = @"$A3ec000";

        private const string StartString = "start";

        /// <summary>
        /// Maximum bytes per packet. ReadPacket consumes two hex digits per byte, so a full packet
        /// uses 32768 non-whitespace characters of the file.
        /// </summary>
        public const int PacketSize = 16*1024;

        /// <summary>
        /// True while SendPacket repeats a packet after a '*' reply. It keeps PacketCount and
        /// FileProgress from advancing and is cleared by the next '+'.
        /// </summary>
        protected bool IsResending;
        private DispatcherTimer startTimer;
        private DispatcherTimer sendTimer;
        private NullWriter traceBinWriter;
        private int totalBytesRead;
        private int totalBytesWritten;
        /// <summary>
        /// One-character init strings; Start writes one of them, chosen by the transmitter radio
        /// button, right after the port opens.
        /// </summary>
        public readonly String SeaQuestInitString = new String((char)16, 1);
        public readonly String TransceiverInitString = new String((char)6, 1);

        public IFirmwareFlasherPresentationModel Model { get; set; }
        public int[] BaudRates { get; set; }
        /// <summary>
        /// Bytes parsed by the last ReadPacket. SendPacket writes from here, so a resend repeats
        /// them without rereading the file.
        /// </summary>
        public List<byte> CurrentPacket { get; set; }
        public List<byte> LastPacket { get; set; }
        /// <summary>
        /// Sum of CurrentPacket's byte values, reset in ReadPacket; a full packet can reach
        /// 16384*255.
        /// </summary>
        public int Checksum { get; set; }
        /// <summary>
        /// Packets first sent in this run. It drives FileProgress and is reset to zero by Stop.
        /// </summary>
        public int PacketCount { get; set; }

        SerialPort serialPort;
        protected StreamReader FileReader;
        
        private void FirmwareFlasherView_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            if (serialPort.IsOpen) {
                serialPort.Close();
            }

            traceBinWriter.Close();
        }

        /// <summary>
        /// Stops the timer first, so each start of sendTimer yields exactly one write of
        /// SendString.
        /// </summary>
        private void sendTimer_Tick(object sender, EventArgs e)
        {
            sendTimer.Stop();
            serialPort.Write(SendString);
            Log("TX: " + SendString);
        }

        public string SendString { get; set; }

        private void serialPort_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            Log("ERROR:" + e);
        }


        /// <summary>
        /// One-shot: Start arms this 500 ms timer after the init string, and stopping it here
        /// writes start exactly once.
        /// </summary>
        private void startTimer_Tick(object sender, EventArgs e)
        {
            startTimer.Stop();
            serialPort.Write(StartString);
            Log("TX: start");
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e) {
            RefreshPorts();
        }

        /// <summary>
        /// Raised off the UI thread. Each waiting character is read here and its handling is queued
        /// to the dispatcher in arrival order; input is declared inside the loop, so each queued
        /// action keeps its own character.
        /// </summary>
        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e) {
            if (serialPort.IsOpen) {
                while (serialPort.BytesToRead > 0) {
                    var input = (char) serialPort.ReadChar();
                    Dispatcher.BeginInvoke(new Action(() => {
                        Log("Rx: " + new string(input, 1));

                        // Characters not listed here are only logged.
                        switch (input) {
                            case '+':
                                HandlePacketRequest();
                                break;
                            case '*':
                                HandleResendRequest();
                                break;
                            case '!':
                                Stop("Finished successfully");
                                break;
                            case '.':
                                Log("Target Busy");
                                break;
                            case ',':
                                Log("Target Ready");
                                break;
                            case 'X':
                                Stop("Password Mismatch");
                                break;
                            case 'P':
                                Stop("Programming Error");
                                break;
                            case '|':
                                // Answers '|' with a fixed two-character reply without touching
                                // packet state.
                                serialPort.Write("42");
                                break;
                        }
                    }));
                }
            }
        }

        public string Logtext
        {
            get { return (string) GetValue(LogtextProperty); }
            set { SetValue(LogtextProperty, value); }
        }

        public static readonly DependencyProperty LogtextProperty =
            DependencyProperty.Register("Logtext", typeof (string), typeof (FirmwareFlasherView), new FrameworkPropertyMetadata(string.Empty,
                OnLogtextChanged));

        /// <summary>
        /// Casts the owner and forwards old and new values to the virtual instance hook, which is
        /// empty here and can be overridden by a derived view; the other property callbacks follow
        /// the same pattern.
        /// </summary>
        private static void OnLogtextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (FirmwareFlasherView)d;
            var oldLogtext = (string)e.OldValue;
            var newLogtext = ctrl.Logtext;
            ctrl.OnLogtextChanged(oldLogtext, newLogtext);
        }

        protected virtual void OnLogtextChanged (String oldLogtext, String newLogtext)
        {
        }

        /// <summary>
        /// Appends one line to the bound log text and scrolls to the end. It touches UI elements,
        /// so callers must be on the dispatcher thread.
        /// </summary>
        private void Log(string logMessage) {
            Logtext += (logMessage + "\n");
            logScrollViewer.ScrollToEnd();
        }

        /// <summary>
        /// Ignored when no run is active. Otherwise it writes the whole of CurrentPacket again from
        /// its first byte.
        /// </summary>
        private void HandleResendRequest() {

            if (IsFlashing)
            {
                Log("Resending packet.");
                IsResending = true;
                SendPacket();
            }
        }

        /// <summary>
        /// Skips spaces, CR and LF; any other character, including tabs, is returned as data. The
        /// return value is false only when no such character was found before the end.
        /// </summary>
        private bool getNonWhiteChar(out char c)
        {
            // Starting with a space forces at least one read. If the stream is already at its end,
            // the loop is skipped and false is returned.
            c = ' ';
            while (((c == ' ') || (c == '\n') || (c == '\r')) && !FileReader.EndOfStream)
            {
                c = (char)(FileReader.Read());
                // Counts every character consumed, whitespace included, for the total logged by
                // Stop.
                totalBytesRead++;
            }

            return (c != ' ') && (c != '\n') && (c != '\r');
        }

        /// <summary>
        /// Writes one byte and counts it; checksum bytes go through SendChecksum instead and are
        /// not counted.
        /// </summary>
        private void Send(byte input)
        {
            serialPort.Write(new byte[] { input }, 0, 1);
            traceBinWriter.Write(input);
            totalBytesWritten++;
        }

        /// <summary>
        /// Rebuilds LastPacket from the bytes actually written. Sending stops early as soon as any
        /// reply byte is waiting; a packet cut short goes out without its checksum, and the reply
        /// decides what follows (a '*' resends it whole).
        /// </summary>
        private void SendPacket()
        {
            if (CurrentPacket.Count == 0)
                return;

            // Progress restarts on each transmission and rises per byte: byte 4096 of 16384 sets
            // 25.
            PacketProgress = 0;
            LastPacket = new List<byte>(CurrentPacket.Count);

            int count = 0;
            foreach (byte b in CurrentPacket) {
                if (serialPort.BytesToRead > 0)
                    break;
                Send(b);
                count++;
                LastPacket.Add(b);
                PacketProgress = (double) count/CurrentPacket.Count * 100;
            }
            

            if (count == CurrentPacket.Count)
                SendChecksum();

            // Only first transmissions advance the count, so a packet cut short counts here: the
            // resend its reply asks for does not. Example: 3 packets of a 65536-byte file
            // give 3*16384*100/65536 = 75%. The file size counts hex characters, so the value
            // stays far below 100.
            if (!IsResending)
            {
                PacketCount++;
                FileProgress = PacketCount * PacketSize * 100d / FileSize;
            }
        }

        /// <summary>
        /// Splits Checksum into two bytes, high first: a sum of 1000 gives 3, then 232. Each cast
        /// keeps only the low 8 bits of its part.
        /// </summary>
        private void SendChecksum() {
            var sendBytes = new byte[2];
            sendBytes[0] = (byte)(Checksum / 256);
            sendBytes[1] = (byte)(Checksum % 256);
            serialPort.Write(sendBytes, 0, 1);
            serialPort.Write(sendBytes, 1, 1);
            traceBinWriter.Write(sendBytes[0]);
            traceBinWriter.Write(sendBytes[1]);
        }



        /// <summary>
        /// Parses hex pairs, skipping whitespace, into up to PacketSize bytes and sums them into
        /// Checksum. It returns false only when the reader is already at its end, so a true result
        /// can still leave the packet empty if only whitespace remained.
        /// </summary>
        private bool ReadPacket()
        {
            if (FileReader.EndOfStream)
                return false;

            CurrentPacket = new List<byte>();
            Checksum = 0;

            // Each iteration consumes one pair, and stopping at the end of the stream makes the
            // last packet shorter.
            for (int index = 0; index < PacketSize; ++index)
            {
                char[] chars = new char[2];
                // A pair is dropped when its second digit is missing before the end of the stream.
                if (getNonWhiteChar(out chars[0]) && getNonWhiteChar(out chars[1]))
                {
                    var bin = hexCharsToByte(chars);
                    CurrentPacket.Add(bin);
                    Checksum += bin;
                }

                if (FileReader.EndOfStream)
                    break;
            }

            return true;
        }

        /// <summary>
        /// Reached on '+'. Clearing IsResending first makes the coming send count as new; an
        /// exhausted file or an empty packet ends the run instead.
        /// </summary>
        private void HandlePacketRequest() {

            if (IsFlashing) {
                IsResending = false;
                Log("Reading packet");
                if (ReadPacket() && CurrentPacket.Count > 0)
                {
                    // PacketCount is logged before SendPacket increments it, so the first packet
                    // is logged as 0.
                    Log("Sending packet " + PacketCount.ToString() + "   checksum:" + Checksum.ToString());
                    SendPacket();
                }
                else
                {
                    Stop("-End of file-\nDone.");
                }
            }
        }

        /// <summary>
        /// Logs the totals, resets the run state, and closes the port and the file reader.
        /// FileProgress and PacketProgress keep their last values.
        /// </summary>
        private void Stop(string message)
        {
            Log(message);
            Log("Total bytes read: " + totalBytesRead.ToString());
            Log("Total bytes written: " + totalBytesWritten.ToString());
            Log("Packets sent: " + PacketCount.ToString());
            
            IsFlashing = false;
            IsResending = false;
            PacketCount = 0;

            if (serialPort.IsOpen) {
                serialPort.Close();
            }

            FileReader.Close();
            traceBinWriter.Flush();
            traceBinWriter.Close();
        }

        /// <summary>
        /// Replaces AvailablePorts with a new collection of the names the system reports now,
        /// rather than editing the old collection.
        /// </summary>
        private void RefreshPorts() { 
            var portsList = new List<string>();

            string[] AvailablePortNames = SerialPort.GetPortNames();
            foreach(string s in AvailablePortNames)
            {
                portsList.Add(s);
            }

            AvailablePorts = new ObservableCollection<String>(portsList);
        }


        private void BrowseButton_OnClick(object sender, RoutedEventArgs e)
        {
            var ofd = new OpenFileDialog();
            // GetValueOrDefault maps a null dialog result to false, so a cancelled dialog leaves
            // FileName unchanged.
            if (ofd.ShowDialog().GetValueOrDefault()) {
                FileName = ofd.FileName;
            }
        }

        public string FileName {
            get { return (string)GetValue(FileNameProperty); }
            set { SetValue(FileNameProperty, value); }
        }

        public static readonly DependencyProperty FileNameProperty =
            DependencyProperty.Register("FileName", typeof(string), typeof(FirmwareFlasherView), 
            new FrameworkPropertyMetadata(@"C:\Users\jdoe\Desktop\SSI173.hex", OnFileNameChanged));

        private static void OnFileNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (FirmwareFlasherView)d;
            var oldFileName = (string)e.OldValue;
            var newFileName = ctrl.FileName;
            ctrl.OnFileNameChanged(oldFileName, newFileName);
        }

        protected virtual void OnFileNameChanged(string oldFileName, string newFileName)
        {
        }

        public ObservableCollection<string> AvailablePorts {
            get { return (ObservableCollection<string>)GetValue(AvailablePortsProperty); }
            set { SetValue(AvailablePortsProperty, value); } 
        }

        /// <summary>
        /// A default value object given in metadata is shared by every instance of the view until
        /// RefreshPorts replaces it.
        /// </summary>
        public static readonly DependencyProperty AvailablePortsProperty =
            DependencyProperty.Register("AvailablePorts", typeof(ObservableCollection<string>), typeof(FirmwareFlasherView),
                new FrameworkPropertyMetadata(new ObservableCollection<string>(), OnAvailablePortsChanged));

        private static void OnAvailablePortsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (FirmwareFlasherView)d;
            var oldAvailablePorts = (ObservableCollection<string>)e.OldValue;
            var newAvailablePorts = ctrl.AvailablePorts;
            ctrl.OnAvailablePortsChanged(oldAvailablePorts, newAvailablePorts);
        }

        protected virtual void OnAvailablePortsChanged(ObservableCollection<string> oldAvailablePorts, ObservableCollection<string> newAvailablePorts)
        {
        }

        /// <summary>
        /// True from the moment the port opens in Start until Stop. Packet and resend requests are
        /// ignored while it is false, and the Flash button refuses a second run while it is true.
        /// </summary>
        public bool IsFlashing
        {
            get { return (bool)GetValue(IsFlashingProperty); }
            set { SetValue(IsFlashingProperty, value); }
        }

        public static readonly DependencyProperty IsFlashingProperty =
            DependencyProperty.Register("IsFlashing", typeof(bool), typeof(FirmwareFlasherView),
                new FrameworkPropertyMetadata(false, OnIsFlashingChanged));

        private static void OnIsFlashingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (FirmwareFlasherView)d;
            var oldIsFlashing = (bool)e.OldValue;
            var newIsFlashing = ctrl.IsFlashing;
            ctrl.OnIsFlashingChanged(oldIsFlashing, newIsFlashing);
        }

        protected virtual void OnIsFlashingChanged(bool oldIsFlashing, bool newIsFlashing)
        {
        }

        public double PacketProgress
        {
            get { return (double)GetValue(PacketProgressProperty); }
            set { SetValue(PacketProgressProperty, value); }
        }

        public static readonly DependencyProperty PacketProgressProperty =
            DependencyProperty.Register("PacketProgress", typeof(double), typeof(FirmwareFlasherView),
                new FrameworkPropertyMetadata((double)0, OnPacketProgressChanged));

        private static void OnPacketProgressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (FirmwareFlasherView)d;
            var oldPacketProgress = (double)e.OldValue;
            var newPacketProgress = ctrl.PacketProgress;
            ctrl.OnPacketProgressChanged(oldPacketProgress, newPacketProgress);
        }

        /// <summary>
        /// Runs on every per-byte PacketProgress change; Sleep(0) only yields the rest of the
        /// thread's time slice.
        /// </summary>
        protected virtual void OnPacketProgressChanged(double oldPacketProgress, double newPacketProgress)
        {
            Thread.Sleep(0);
        }

        public double FileProgress
        {
            get { return (double)GetValue(FileProgressProperty); }
            set { SetValue(FileProgressProperty, value); }
        }

        public static readonly DependencyProperty FileProgressProperty =
            DependencyProperty.Register("FileProgress", typeof(double), typeof(FirmwareFlasherView),
                new FrameworkPropertyMetadata((double)0, OnFileProgressChanged));

        private static void OnFileProgressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (FirmwareFlasherView)d;
            var oldFileProgress = (double)e.OldValue;
            var newFileProgress = ctrl.FileProgress;
            ctrl.OnFileProgressChanged(oldFileProgress, newFileProgress);
        }

        /// <summary>
        /// Blocks the UI thread for 10 ms on each FileProgress change, which happens once per newly
        /// sent packet.
        /// </summary>
        protected virtual void OnFileProgressChanged(double oldFileProgress, double newFileProgress)
        {
            Thread.Sleep(10);
        }

        /// <summary>
        /// Validates the file, consumes its first two lines, opens the port and begins the
        /// handshake. Each failure up to the port opening shows a message box and returns with
        /// IsFlashing still false. Later '+' replies read packets starting from the file's third
        /// line.
        /// </summary>
        private void Start (string fileName) {
            // Reset counters
            totalBytesRead = 0;
            totalBytesWritten = 0;

            // Open and check hex file...
            if (!File.Exists(FileName)) {
                MessageBox.Show("File not found.");
                return;
            }

            // Try to open to avoid errors later
            try {
                var src = File.OpenRead(fileName);
                // FileSize is the raw length of the hex text and serves as the denominator of
                // FileProgress.
                FileSize = src.Length;
                src.Close();
            } catch {
                MessageBox.Show("Can't open file for read.");
                return;
            }

            // Try to read (as UTF8) to avoid errors later

            try {
                // FileReader stays open for the whole run and is closed by Stop or when the port
                // cannot be opened.
                FileReader = new StreamReader(fileName, Encoding.UTF8);
            } catch (Exception e) {
                MessageBox.Show("Could not read file " + fileName + "\n" + e.Message);
                return;
            }
            

            // check 1st chars, 1st is empty, 2nd is $A...
            FileReader.ReadLine();
            // The file needs at least two lines, and the second must not be empty; otherwise line
            // is null or Remove throws.
            string line = FileReader.ReadLine();
            line = line.Remove(line.Length - 1, 1);
            if (line != StartAddress) {
                MessageBox.Show(String.Format("Bad address in file. Expected \"{0}\". Got \"{1}\"", StartAddress, line));
                return;
            }

            Log("Start addresses match.");

            // The port is closed before PortName changes, because SerialPort refuses a new name
            // while open.
            if (serialPort.IsOpen) {
                serialPort.Close();
            }
            // Both combo boxes need a selection. The baud item is parsed back from its text, for
            // example 115200.
            serialPort.BaudRate = int.Parse(baudRateComboBox.SelectedItem.ToString());
            serialPort.PortName = portsComboBox.SelectedItem.ToString();

            try {
                serialPort.Open();
            } catch (Exception ex) {
                MessageBox.Show("Cannot open serial port. \n" + ex.Message, "Serial Port Error");
                FileReader.Close();
                return;
            }

            if (serialPort.IsOpen) {
                IsFlashing = true;
                var initString = txRadioButton.IsChecked.GetValueOrDefault() ? TransceiverInitString : SeaQuestInitString;
                serialPort.Write(initString);
                Log("Tx: <initString> ");
            }
            else {

                MessageBox.Show("Cannot open serial port", "Serial Port Error");
                FileReader.Close();
            }

            // The init string has just gone out; start follows 500 ms later from startTimer_Tick.
            startTimer.Start();
        }

        private void FlashButton_OnClick(object sender, RoutedEventArgs e) {
            if (IsFlashing)
            {
                MessageBox.Show("Flashing in progress");
                return;
            }

            Start(FileName);
        }

        /// <summary>
        /// Combines two hex digits, high first: '3','F' gives 3*16+15 = 63.
        /// </summary>
        private static byte hexCharsToByte(char[] hexChars)
        {
            return (byte)(hexCharToInt(hexChars[0])*16+hexCharToInt(hexChars[1]));
        }

        /// <summary>
        /// Letters map by their distance from 'A' or 'a' plus 10, and digits by their distance from
        /// '0', so 'c' is 12 and 'G' is 16. Characters that are neither letters nor numbers give 0.
        /// </summary>
        private static int hexCharToInt(char hex)
        {
            int ret = 0;
            if (char.IsUpper(hex))
                ret = hex - 'A' + 10;
            else if (char.IsLower(hex))
                ret = hex - 'a' + 10;
            else if (char.IsNumber(hex))
                ret = hex - '0';                

            return ret;
        }

        private void RefreshPortsButton_OnClick(object sender, RoutedEventArgs e) {
            RefreshPorts();
        }

        public long FileSize
        {
            get;
            set;
        }

        private void CloseButton_OnClick(object sender, RoutedEventArgs e) {
            Close();
        }
    }
}
