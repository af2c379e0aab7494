using System;
using System.Globalization;
using System.Windows.Forms;
using System.Linq;
using System.Text;

namespace GuiTools.ToolBox {
	/// <summary>
	/// Text box that only takes keys it recognises and rebuilds its whole text after each accepted
	/// key, using the separators of the culture current when it was created.
	/// </summary>
	public class NumericTextBox : TextBox {
		// member properties:
		private bool allowDecimal = false;
		private bool allowSeparator = false;
		private int decimalCount = 0;
		private int separatorCount = 0;
		NumberFormatInfo numberFormatInfo;
		string decimalSeparator;
		string groupSeparator;
		string negativeSign;
		int[] groupSize;
		private bool skipEvent = false;
		bool dontWinge = true;

		// constructor
		public NumericTextBox() {
			// Separators are read once here, so a culture change after construction is not picked
			// up.
			this.numberFormatInfo = CultureInfo.CurrentCulture.NumberFormat;
			this.decimalSeparator = this.numberFormatInfo.NumberDecimalSeparator;
			this.groupSeparator = this.numberFormatInfo.NumberGroupSeparator;
			this.groupSize = this.numberFormatInfo.NumberGroupSizes;
			this.negativeSign = this.numberFormatInfo.NegativeSign;
			this.Text = "";
		}

		/// <summary>
		/// OnKeyPress
		/// </summary>

		// methods:
		protected override void OnKeyPress(KeyPressEventArgs e) {
			// raise the base event:
			base.OnKeyPress(e);

			// convert input char to general input string:
			string strKeyChar = e.KeyChar.ToString();

			//---------- 0 ~ 9: insert text------------
			if (char.IsDigit(e.KeyChar)) {
				// add digit into text in textbox:
				this.UpdateText(e.KeyChar);
				e.Handled = true;
			}

			//-------------  group separator -------------------------
			if (char.IsSeparator(e.KeyChar)) {
				// add digit into text in textbox:
				this.UpdateText(e.KeyChar);
				// Separator characters are inserted and handled here, before the decimal and group
				// checks below run.
				e.Handled = true;
				return;
			}

			//---------- decimal separeter: insert text ------------
			if (strKeyChar.Equals(this.decimalSeparator)) {
				// The key is always swallowed, so a decimal separator never reaches the box when
				// decimals are off.
				if (this.allowDecimal) {
					// add digit into text in textbox:
					this.UpdateText(e.KeyChar);
				}
				// return:
				e.Handled = true; return;
			}

			//--------------- "*": suppressed, flags the key up event --------------------------
			else if (strKeyChar.Equals("*")) {
				if (this.allowDecimal && decimalCount == 0) {
					// The asterisk is never inserted; it only sets a flag that the next key up
					// clears.
					skipEvent = true;
				}
				// return:
				e.Handled = true; return;
			}

			//-------- group separeter: insert text -----------
			else if (strKeyChar.Equals(this.groupSeparator)) {
				if (this.allowSeparator) {
					// add digit into text in textbox:
					this.UpdateText(e.KeyChar);
				}
				// return:
				e.Handled = true; return;
			}


			//------- negative sign: insert text, allow multiple times-------------
			else if (strKeyChar.Equals(this.negativeSign)) {
				// add digit into text in textbox:
				this.UpdateText(e.KeyChar);
				// return:
				e.Handled = true; return;
			}

			//------------ back space: remove text ------------------
			else if (e.KeyChar == '\b') {
				// Backspace is left unhandled so the base text box deletes the character itself.
				return;
			}
			else if (e.KeyChar == '\r') {
				// add digit into text in textbox:
				this.UpdateText(e.KeyChar);
				// Enter goes through UpdateText and is not marked handled, so the base box also
				// processes it.
				return;
			}
			else {
				// Any other key, letters included, is dropped.
				e.Handled = true;
			}
		}

		protected override void OnKeyDown(KeyEventArgs e) {
			base.OnKeyDown(e);
		}

		protected override void OnKeyUp(KeyEventArgs e) {
			base.OnKeyUp(e);
			if (skipEvent) {
				skipEvent = false;
			}
		}

		// properties:

		// decimal: permit to enter decimal separater
		public bool AllowDecimal {
			get { return this.allowDecimal; }
			set { this.allowDecimal = value; }
		}

		// decimal: permit to enter group separater
		public bool AllowSeparator {
			get { return this.allowSeparator; }
			set { this.allowSeparator = value; }
		}

		/// <summary>
		/// Returns zero instead of raising or showing a message when the text does not parse.
		/// </summary>
		public decimal TempDecimalValue {
			get {
				decimal tempValue;
				try {
					tempValue =
					  decimal.Parse(this.Text,
						System.Globalization.NumberStyles.AllowLeadingSign
						| System.Globalization.NumberStyles.AllowDecimalPoint
						| System.Globalization.NumberStyles.AllowThousands);
					return tempValue;
				} catch (System.FormatException) {
					// Overflow is not caught here, so a value beyond the decimal range still
					// throws.
					return new decimal(0);
				}
			}
		}

		// int
		public int IntValue {
			get {
				int tempValue;
				try {
					tempValue =
					  int.Parse(this.Text,
						System.Globalization.NumberStyles.AllowLeadingSign
						| System.Globalization.NumberStyles.AllowThousands);
					return tempValue;
				} catch (System.FormatException ex) {
					// A parse failure shows a message and yields zero, so callers cannot tell a
					// bad entry from a real zero.
					System.Windows.Forms.MessageBox.Show("invalid format: " + ex.Message);
					return 0;
				} catch (System.OverflowException ee) {
					System.Windows.Forms.MessageBox.Show("Exceeded min/max value!" + ee.Message);
					return 0;
				}
			}
		}

		// decimal
		public decimal DecimalValue {
			get {
				decimal tempValue;
				try {
					tempValue =
					  decimal.Parse(this.Text,
						System.Globalization.NumberStyles.AllowLeadingSign
						| System.Globalization.NumberStyles.AllowDecimalPoint
						| System.Globalization.NumberStyles.AllowThousands);
					return tempValue;
				} catch (System.FormatException ex) {
					System.Windows.Forms.MessageBox.Show("invalid format: " + ex.Message);
					return 0;
				}
			}
		}

		// local method: splits and save a newKey into textbox in specified format:
		private void UpdateText(char newKey) {
			// Counters are reset on every rebuild and counted again from the new text.
			this.decimalCount = 0;
			this.separatorCount = 0;
			// insert new key into current text according to the cursor position:
			string tmpStr;
			int currentCursorPos = this.SelectionStart;
			tmpStr = this.Text.Remove(currentCursorPos, this.SelectionLength).Insert(currentCursorPos, newKey.ToString());
			string fullStr = "";
			int digitCountInt = 0;
			// split tmpstr with decimal separator, get a string array
			char ch_decimalSep = decimalSeparator.ToCharArray()[0];
			string[] numberWithDecimalSplitsStx = tmpStr.Split(ch_decimalSep);

			// get the first string in the array: gets all digits before decimal point:
			char[] splitedCharArray = numberWithDecimalSplitsStx[0].ToCharArray();
			// The integer part is walked from its last digit back so grouping starts at the units.
			char[] reCharString = splitedCharArray.Reverse().ToArray();

			// construct: groups digits into sections of specified size and save to textbox
			StringBuilder strTmo2 = new StringBuilder();  // converts array to string
			bool digitFound = false;
			for (int i = 0; i < reCharString.Length; i++) {
				// Existing group separators are dropped and placed again from scratch.
				if (reCharString[i].ToString().Equals(this.groupSeparator)) { continue; }
				if (reCharString[i].ToString().Equals(this.decimalSeparator)) {
					if (this.allowDecimal & decimalCount <= 0) {

					} else {
						continue;
					}
				}
				// A minus sign is kept only when it is the first character; minus signs anywhere
				// else are dropped.
				if (reCharString[i].ToString().Equals(this.negativeSign)) {
					if (i >= reCharString.Length - 1) {
						strTmo2.Insert(0, reCharString[i].ToString());
						i = i + 1;
					}
					continue;
				}
				// when allow separater, every groupSize digits add a group separater:
				if (this.allowSeparator & digitCountInt > 0 & char.IsDigit(reCharString[i])) {
					// Only the first group size is used; with a size of 3, seven digits become
					// 1,234,567.
					if (digitCountInt % this.groupSize[0] == 0) {
						strTmo2.Insert(0, this.groupSeparator);
						this.separatorCount = this.separatorCount + 1;
					}
				}

				// build the string:
				if (char.IsDigit(reCharString[i])) {
					digitCountInt = digitCountInt + 1;
					digitFound = true;
				}

				if (digitFound) {
					strTmo2.Insert(0, reCharString[i].ToString());
				}
				// Reset per character so only digits are copied; anything else in the integer part
				// is lost.
				digitFound = false;
			}
			fullStr = strTmo2.ToString();
			// keep only the digits after the decimal separator:
			if (this.allowDecimal == true & numberWithDecimalSplitsStx.Length > 1) {
				// Only the text between the first and second separator survives, so anything after
				// a second separator is dropped.
				char[] tmp2 = numberWithDecimalSplitsStx[1].ToCharArray();
				StringBuilder str = new StringBuilder();
				foreach (char tempChar in tmp2) {
					if (char.IsDigit(tempChar)) {
						str.Append(tempChar);
					}
				}
				fullStr = fullStr + decimalSeparator + str;
			}
			// write into textbox:
			this.Text = fullStr;
			// The caret keeps its distance from the end of the text, since added or removed
			// separators change the length.
			this.SelectionStart = Math.Max(0, this.Text.Length - (tmpStr.Length - currentCursorPos - 1));
		}
	}
}
