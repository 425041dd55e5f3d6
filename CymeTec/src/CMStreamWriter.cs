/*
 * A StreamWriter whose FormatProvider is always the invariant culture. Numbers and dates formatted
 * by its Write and WriteLine overloads therefore use the same separators whatever culture the
 * thread runs under.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace CymeTec
{
    public class CMStreamWriter: StreamWriter
    {
        private readonly IFormatProvider formatProvider;

        public CMStreamWriter(Stream stream): base(stream)
        {
            this.formatProvider = CultureInfo.InvariantCulture;
        }
        public CMStreamWriter(Stream stream, Encoding encoding): base(stream, encoding)
        {
            this.formatProvider = CultureInfo.InvariantCulture;
        }

        public override IFormatProvider FormatProvider
        {
            get
            {
                return this.formatProvider;
            }
        }
    }
}
