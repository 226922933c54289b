using System;
using System.Linq;
using System.Text;
using System.Windows.Controls;

namespace ELREVEX.Views.ValidationControls
{
    /// <summary>
    /// Keeps only digits and re-masks them as hh:mm:ss.fff while typing. On focus loss it pads with
    /// zeros, so "1234" becomes "12:34:00.000".
    /// </summary>
    public class MaskedTimeTextBox : TextBox
    {
        /// <summary>
        /// Every zero, and every separator inserted ahead of it, moves this one place to the right.
        /// </summary>
        private int cursorIndex = 0;
        private StringBuilder sb = new StringBuilder();

        //If the change was by the user, their change was made where the cursor happens to be - so cursor location relevant to 
        //the validation processing that follows.
        //If the change was program-basers (e.g. formating with null rule) the entire processing should be deemed non-cursor dependent
        private bool changeIsByUser = false;

        public MaskedTimeTextBox()
            : base()
        {
            this.TextChanged += MaskedTimeTextBox_TextChanged;
            this.LostFocus += MaskedTimeTextBox_LostFocus;

        }

        public void MaskedTimeTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            //If our changes are a result of a delete etc. hants we don't want to be processing this event
            if (e.Changes.Where(x => x.RemovedLength > 0).Count() > 0)
                return;

            // The caret is read only after the early return, so deletions leave both text and
            // caret untouched.
            cursorIndex = this.Text.Take(this.CaretIndex).Count(char.IsDigit);
            var textBox = sender as MaskedTimeTextBox;
            if (textBox is not null && textBox.Text.Length > 0)
            {
                //First process the text to dumps all non digits
                ConvertToDigitsOnlyFormat();

                //Mask the displayed values - don't want to see raw numbers as the user types
                ApplyMask();

                //Update the display validate/masked time
                this.TextChanged -= MaskedTimeTextBox_TextChanged;
                // The handler is detached around this write, otherwise setting Text would re-enter
                // this method.
                this.Text = sb.ToString();
                this.TextChanged += MaskedTimeTextBox_TextChanged;
            }

            // Restores the caret, shifted by any characters inserted ahead of it.
            this.CaretIndex = cursorIndex;
        }
        private void MaskedTimeTextBox_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.Text.Length > 0)
            {
                ConvertToDigitsOnlyFormat();
                // Padding to ten digits comes before ApplyMask so the separators always land. Ten
                // digits plus three separators is 13 characters, cut to 12.
                FillText();
                ApplyMask();

                //Update the display validate/masked time
                this.TextChanged -= MaskedTimeTextBox_TextChanged;
                this.Text = sb.ToString();
                this.TextChanged += MaskedTimeTextBox_TextChanged;
            }
        }

        /// <summary>
        /// Removes all non numeric characters (e.g.colon) to give the raw digits for validation purposes.52:12.17
        /// </summary>
        private void ConvertToDigitsOnlyFormat()
        {
            sb.Clear();
            Func<char, double> fn = (c) => { return Char.GetNumericValue(c); };
            // char.IsDigit also accepts other Unicode decimal digits, and GetNumericValue stores
            // them as 0-9.
            var newNumber = this.Text.Where(char.IsDigit).Select(fn).ToArray();
            //If no digits, nothing to do
            if (!newNumber.Any()) return;

            foreach (var digit in newNumber)
            {
                sb.Append((int)digit);
            }

            //Validate - hours shouldn't be more than 24
            if ((sb.Length >= 1 && Char.GetNumericValue(sb[0]) > 2))
            {
                // A first digit of 3-9 cannot start an hour, so "7" becomes "07". The checks run
                // in order, so later indices count earlier inserted zeros.
                sb.Insert(0, "0");
                cursorIndex++;
            }
            if (sb.Length >= 2 && Char.GetNumericValue(sb[0]) == 2 && Char.GetNumericValue(sb[1]) > 3)
            {
                // Hours above 23 are split by inserting a zero, so "25" becomes "205", shown as
                // "20:5".
                sb.Insert(1, "0");
                cursorIndex++;
            }
            //Validate - minutes shouldn't be more than 60
            if (sb.Length >= 3 && Char.GetNumericValue(sb[2]) > 5)
            {
                // A minute tens digit above 5 gets a leading zero, so "127" becomes "1207".
                sb.Insert(2, "0");
                cursorIndex++;
            }
            //Validate - seconds shouldn't be more than 60
            if (sb.Length >= 5 && Char.GetNumericValue(sb[4]) > 5)
            {
                // The same applies to seconds, so "12347" becomes "123407".
                sb.Insert(4, "0");
                cursorIndex++;
            }
        }

        /// <summary>
        /// Fill in unspecified trailing zeroes.drop
        /// </summary>
        private void FillText()
        {
            // Ten digits is hhmmss plus four fraction digits, of which truncation in ApplyMask
            // keeps three.
            while (sb.Length < 10)
            {
                sb.Append("0");
            }
        }

        private void ApplyMask()
        {
            if (sb.Length == 0) return;

            //hh
            if (sb.Length >= 3 && sb[2] != ':')
            {
                // A separator is added only once a digit follows it, so "123" shows "12:3" and
                // never "12:".
                sb.Insert(2, ":");
                if (cursorIndex > 2) cursorIndex++;
            }
            //mm
            if (sb.Length >= 6 && sb[5] != ':')
            {
                sb.Insert(5, ":");
                if (cursorIndex > 5) cursorIndex++;
            }

            //ss
            if (sb.Length >= 9 && sb[8] != '.')
            {
                // Indices 2, 5 and 8 account for the separators already inserted. The result is
                // then cut to 12 characters, e.g. "12:34:56.789".
                sb.Insert(8, ".");
                if (cursorIndex > 8) cursorIndex++;
            }

            //truncate
            if (sb.Length > 12)
                sb = sb.Remove(12, sb.Length - 12);
        }

    }
}
