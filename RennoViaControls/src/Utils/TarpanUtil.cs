/*
 * Holds two helpers: a converter from bytes to hex text, and a TextWriter that appends everything
 * written to it to a Windows Forms text box.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace RennoVia.Controls.Utils
{
	public class TarpanUtil
	{
        private static char[] hexDigits = {
                                              '0', '1', '2', '3', '4', '5', '6', '7',
                                              '8', '9', 'A', 'B', 'C', 'D', 'E', 'F'};


        /// <summary>
        /// Two upper-case digits per byte, high nibble first, with no separators, so {0x0A, 0xFF}
        /// gives "0AFF"; null gives an empty string.
        /// </summary>
        public static string ToHexString(byte[] bytes)
        {
            if (bytes == null)
            {
                return "";
            }

            char[] chars = new char[bytes.Length * 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                int b = bytes[i];
                chars[i * 2] = TarpanUtil.hexDigits[b >> 4];
                chars[i * 2 + 1] = TarpanUtil.hexDigits[b & 0xF];
            }

            return new string(chars);
        }
	}
    /// <summary>
    /// Every write goes through Control.Invoke, so it can be called from a thread other than the
    /// box's, and AppendText then runs on the box's thread. Invoke needs the box's window handle to
    /// exist.
    /// </summary>
    public class TextBoxWriter : System.IO.TextWriter
    {
        public delegate void AppendTextDelegate(string value);
        private TextBoxBase _textBox;

        public TextBoxWriter(TextBoxBase textBox)
        {
            _textBox = textBox;
        }

        public override Encoding Encoding
        {
            get { return Encoding.Unicode; }
        }

        public override string ToString()
        {
            return _textBox.Text;
        }

        public override void Write(char value)
        {
            _textBox.Invoke(new TextBoxWriter.AppendTextDelegate(this.AppendText),
                new object[] { new String(value, 1) });
        }

        public override void Write(string value)
        {
            _textBox.Invoke(new TextBoxWriter.AppendTextDelegate(this.AppendText),
                new object[] { value });
        }

        /// <summary>
        /// Arguments are checked before the range is copied. Exceptions from Invoke are swallowed
        /// here, unlike in the other two Write overloads.
        /// </summary>
        public override void Write(char[] buffer, int index, int count)
        {
            if (buffer == null)
                throw new ArgumentNullException();
            if (index < 0 || count < 0)
                throw new ArgumentOutOfRangeException();
            if (index > buffer.Length || index + count > buffer.Length)
                throw new ArgumentException();

            char[] data = new char[count];
            Array.Copy(buffer, index, data, 0, count);

            try
            {
                _textBox.Invoke(new TextBoxWriter.AppendTextDelegate(this.AppendText),
                    new object[] { new String(data) });
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs on the box's thread: appends, repaints at once and scrolls to the caret.
        /// </summary>
        public void AppendText(string value)
        {
            _textBox.AppendText(value);
            _textBox.Refresh();
            _textBox.ScrollToCaret();
        }
    }

}
