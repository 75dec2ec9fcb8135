using System;
using System.Collections.Specialized;
using System.Text.RegularExpressions;

namespace Melbetra.Helpers
{
    /// <summary>
    /// Provides parsing for a Content-Disposition header value without
    /// depending on the System.Net.Mail (i.e., System.Net.Mail.dll)
    /// assembly which was missing from Mono for Android at the time..
    /// </summary>
    public class ContentDisposition
    {
        /// <summary>
        /// Group 1 is the disposition type; groups 2 and 3 capture each name=value pair, with
        /// optional matching double quotes.
        /// </summary>
        private static readonly Regex regex = new Regex(
            @"^([^;]+);?(?:\s*([^=]+)=((?<q>""?)[^""]*\k<q>);?)*$",
           RegexOptions.Compiled);

        private readonly string fileName;
        private readonly StringDictionary parameters;
        private readonly string type;

        /// <summary>
        /// Initializes a new instance of the <see cref="ContentDisposition" /> class.
        /// </summary>
        /// <param name="s">The string contains a Content-Disposition value to parse.</param>
        public ContentDisposition(string s)
        {
            if (string.IsNullOrEmpty(s))
                throw new ArgumentNullException("s");

            Match m = regex.Match(s);
            if (!m.Success)
                throw new FormatException("input is not a valid content-disposition string.");

            // Groups 2 and 3 are captured together per pair, so their Captures line up by index.
            Group type = m.Groups[1],
                  attributes = m.Groups[2],
                  values = m.Groups[3];
            
            int groupCount = m.Groups.Count,
                attrCount = attributes.Captures.Count;

            this.type = type.Value;
            parameters = new StringDictionary();
            for (int i = 0; i < attrCount; i++)
            {
                string attr = attributes.Captures[i].Value;
                string value = values.Captures[i].Value;
                // Group 3 includes the q backreference, so a quoted file name loses its quotes here.
                if (attr.Equals("filename", StringComparison.InvariantCultureIgnoreCase))
                    fileName = value.Trim('"');
                else
                    parameters.Add(attr, value);
            }
        }

        /// <summary>
        /// Gets the value of the file-name parameter, if any.
        /// </summary>
        /// <value>The value of the file-name parameter.</value>
        public string FileName { get { return fileName; } }

        /// <summary>
        /// Gets the additional parameters in the Content-Disposition value.
        /// </summary>
        /// <value>The collection of additional parameters.</value>
        public StringDictionary Parameters { get { return parameters; } }

        /// <summary>
        /// Gets the disposition media in the Content-Disposition value.
        /// </summary>
        /// <value>disposition media string</value>
        public string Type { get { return type; } }
    }
}
