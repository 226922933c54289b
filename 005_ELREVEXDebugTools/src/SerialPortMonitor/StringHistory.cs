using System.Collections.Generic;

namespace ELREVEX.DebugTools.SerialPortMonitor
{
    /// <summary>
    /// The terminal's history of entered lines. The cursor stands past the newest line after each
    /// Put, where the current line is empty; going back walks to older lines.
    /// </summary>
    public class StringHistory
    {
        private readonly List<string> _lines = new();
        private int _index;

        /// <summary>
        /// Adds a line (an empty line or a repeat of the newest is not kept twice) and puts the
        /// cursor past the newest.
        /// </summary>
        public void Put(string line)
        {
            if (!string.IsNullOrEmpty(line) && (_lines.Count == 0 || _lines[^1] != line))
                _lines.Add(line);
            _index = _lines.Count;
        }

        /// <summary>
        /// Moves the cursor by steps towards older lines (negative steps go towards newer ones),
        /// stopping at the oldest line and just past the newest.
        /// </summary>
        public void GoBack(int steps)
        {
            _index = System.Math.Clamp(_index - steps, 0, _lines.Count);
        }

        public string GetCurrent()
        {
            return _index < _lines.Count ? _lines[_index] : "";
        }

        public string GetPrevious()
        {
            GoBack(1);
            return GetCurrent();
        }

        public string GetNext()
        {
            GoBack(-1);
            return GetCurrent();
        }
    }
}
