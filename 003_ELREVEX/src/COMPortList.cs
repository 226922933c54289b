/*
 * Lists the machine's serial port names in numeric order, either at once or through a background
 * refresh of a shared static list. GetCOMPortListAsync returns Ports immediately and starts a
 * BackgroundWorker that runs GetCOMPortList. When that worker finishes, Ports is replaced by the
 * new list, so callers see fresh names only on a later call.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.ComponentModel;

namespace ELREVEX.SerialCom
{
    public static class COMPortList
    {
        public static List<string> Ports;
        static BackgroundWorker _bgw;

        public static List<string> GetCOMPortList()
        {
            List<string> list = new List<string>();
            var portNames = System.IO.Ports.SerialPort.GetPortNames();
            foreach (var portName in portNames)
            {
                // Trim removes NUL characters at either end of a name, which would otherwise make
                // equal names compare as different.
                list.Add(portName.Trim('\0'));
            }
            list.Sort(CompareComPortNames);
            return list;
        }

        /// <summary>
        /// Names sort by the number after their three-letter prefix, so "COM10" sorts after
        /// "COM9"; a name without such a number sorts after those, by its text.
        /// </summary>
        static int CompareComPortNames(string x, string y)
        {
            int result = ComPortNumber(x).CompareTo(ComPortNumber(y));
            return result != 0 ? result : string.CompareOrdinal(x, y);
        }

        static int ComPortNumber(string name)
        {
            // For example, "COM3" gives 3, while "COM" and "COMX" give int.MaxValue, so they sort
            // last and then in ordinal order among themselves.
            return name.Length > 3 && int.TryParse(name.Substring(3), out int number) ? number : int.MaxValue;
        }


        public static List<string> GetCOMPortListAsync()
        {
            if (Ports == null)
            {
                Ports = new List<string>();
            }

            if (_bgw == null)
            {
                _bgw = new BackgroundWorker();
                _bgw.DoWork += bg_DoWork;
                _bgw.RunWorkerCompleted += bg_RunWorkerCompleted;
            }

            // A call made during a running scan starts no second scan and returns the list from
            // the previous one.
            if (!_bgw.IsBusy)
            {
                _bgw.RunWorkerAsync();
            }

            // On the first call this is an empty list, because the background scan has not
            // finished yet.
            return Ports;
        }

        static void bg_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                // A failed scan leaves Ports as it was.
                return;
            }
            // The list is replaced rather than filled in, so a list returned earlier keeps its old
            // contents.
            Ports = (List<string>)e.Result;
        }

        static void bg_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = GetCOMPortList();
        }
    }
}
