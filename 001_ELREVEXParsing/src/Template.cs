/*
 * Matches raw device output lines against a template and turns a matching line, or a run of lines,
 * into a populated IDeviceRO. IsMatch screens a line with the optional checksum-suffix check and
 * the identifying regex. Parse then builds a fresh object of the same runtime type as the Response
 * prototype, extracts a value for each TemplateField and passes the collected ResponseFields to
 * LoadFromResponseFields. Delimited single lines are split by position on FieldDelimiters; other
 * lines go through each field's fixed-length substring or start/end regex pair. Each TemplateField
 * owns one ResponseField whose StringValue is overwritten on every parse, so returned collections
 * hold those same shared objects.
 */
namespace ELREVEX.Parsing
{
    using System;
    using System.Collections.ObjectModel;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Reflection;    
    using System.Text.RegularExpressions;
    using ELREVEX.Infrastructure.Mag;
    using ELREVEX.Infrastructure.Logging;
    using Responses;
    using System.Linq;


    #region TemplateClass

    [DebuggerDisplay("TemplateName = {TemplateName}")]
    public class Template : ITemplate
    {
        private bool _isCaseInsensitive;
        private string identifyingPattern;
        /// <summary>
        /// When true, IsMatch rejects any line that does not end in the checksum suffix, before the
        /// identifying regex is tried.
        /// </summary>
        public bool HasChecksum;

        public int ChecksumStart = 1;
        /// <summary>
        /// 1 selects the single-line path in Parse; a larger value makes Parse join that many lines
        /// with no separator and parse them with ParseFields, which ignores IsDelimited.
        /// </summary>
        public int NumberOfLines = 1;
        /// <summary>
        /// Every entry is a separator at once, so "$GPEVT,MARK*1A" splits into "$GPEVT", "MARK" and
        /// "1A"; the asterisk separates the checksum as its own value.
        /// </summary>
        public string[] FieldDelimiters = new[] { ",", "*", ";", "~" };
        public bool IsDelimited;
        /// <summary>
        /// Null until IdentifyingPattern is first assigned, so IsMatch needs the pattern set
        /// beforehand.
        /// </summary>
        protected Regex IdentifyingRegEx;
        /// <summary>
        /// Requires the line to end with an asterisk and two characters from its class, such as
        /// "*4F"; case is ignored.
        /// </summary>
        private static readonly Regex regexEndsWithChecksum = new Regex(@"\*([(\d|A-F)]{2})$", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// The argument is a prototype: Parse only uses its runtime type to create new objects and
        /// never fills it.
        /// </summary>
        public Template(IDeviceRO rsp)
        {
            Response = rsp;
            if (rsp == null)
            {
                throw new Exception("Template constructor must have a non-null rsp argument.");
            }
        }

        /// <summary>
        /// Its runtime type needs a public parameterless constructor, or every Parse call throws.
        /// </summary>
        public IDeviceRO Response { get; set; }
        public string TemplateName { get; set; }
        /// <summary>
        /// Order matters: for delimited templates the nth field takes the nth split value.
        /// </summary>
        public List<TemplateField> TemplateFields { get; set; }
        public Protocol Protocol { get; set; }

        #region IdentifyingPattern

        public string IdentifyingPattern
        {
            get { return identifyingPattern; }
            // Rebuilds the compiled regex with the current case flag on each change; an unchanged
            // value skips the rebuild. Appending with += also passes through here.
            set
            {
                if(value == identifyingPattern) return;
                identifyingPattern = value;
                if (_isCaseInsensitive)
                {
                    IdentifyingRegEx = new Regex(identifyingPattern, RegexOptions.Compiled | RegexOptions.IgnoreCase);
                }
                else
                {
                    IdentifyingRegEx = new Regex(identifyingPattern, RegexOptions.Compiled);
                }
            }
        }

        /// <summary>
        /// Sets whether the identifying pattern is matched case insensitively.
        /// </summary>
        public bool IsCaseInsensitive
        {
            get { return _isCaseInsensitive; }
            set
            {
                if (value == _isCaseInsensitive)
                    return;

                _isCaseInsensitive = value;

                // Redefine regex
                if (identifyingPattern != null)
                {
                    if (_isCaseInsensitive)
                    {
                        IdentifyingRegEx = new Regex(identifyingPattern, RegexOptions.Compiled | RegexOptions.IgnoreCase);
                    }
                    else
                    {
                        IdentifyingRegEx = new Regex(identifyingPattern, RegexOptions.Compiled);
                    }
                }
            }
        }
        #endregion


        /// <summary>
        /// Adds a fixed length field the template fields
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="dataType"></param>
        /// <param name="startIndex"></param>
        /// <param name="length"></param>
        /// <returns>the next start index after the end of this field</returns>
        public int AddFixedLengthField(string fieldName, string dataType, int startIndex, int length)
        {
            // Creates the field with its own ResponseField; the TemplateField(string, string,
            // bool) constructor does the same for non-fixed fields.
            var tf = new TemplateField();
            tf.ResponseField = new ResponseField(fieldName, dataType, "");
            tf.IsFixedLength = true;
            tf.StartIndex = startIndex;
            tf.FieldLength = length;

            if (TemplateFields == null)
            {
                TemplateFields = new List<TemplateField>();
            }
            TemplateFields.Add(tf);

            // Adds one to skip a separator character: start 1 with length 17 returns 19, leaving
            // index 18 between this field and the next.
            return startIndex + length + 1;

        }

        /// <summary>
        /// Attempt to parse all lines of the lines collection. Remove used lines. Return IDeviceRO type based on template type
        /// </summary>
        /// <param name="lines"></param>
        /// <returns>IDeviceRO or null on not parsed</returns>
        public IDeviceRO Parse(Collection<string> lines)
        {
            
            // A new object per call keeps the Response prototype unchanged; the result is null if
            // there is no public parameterless constructor or the object is not an IDeviceRO.
            IDeviceRO deviceRO = Response.GetType().GetConstructor(Type.EmptyTypes)?.Invoke(null) as IDeviceRO;

            if (deviceRO == null)
            {
                // Thrown outside the try below, so it reaches the caller instead of turning into a
                // null result.
                throw new Exception("Couldn't find constructor for rsp" + Response.ResponseName);
            }

            // With too few lines nothing is removed and null is returned, so the caller can retry
            // once more lines arrive.
            if (lines.Count >= NumberOfLines)
            {
                Collection<ResponseField> fields = null;
                try
                {
                    if (1 == NumberOfLines)
                    {
                        if (IsDelimited)
                        {
                            fields = ParseDelimitedFields(lines[0]);
                        }
                        else
                        {
                            fields = ParseFields(lines[0]);
                        }

                        deviceRO.LoadFromResponseFields(fields);
                        // Removal only follows a successful load; a failure here goes to the
                        // catch, which drops the line there instead.
                        lines.RemoveAt(0); // done with the line, so remove
                    }
                    else
                    {
                        // The lines are removed inside ParseMultiLineResponse before any field is
                        // extracted, so they are consumed even when parsing fails.
                        fields = ParseMultiLineResponse(lines);
                        deviceRO.LoadFromResponseFields(fields);
                    }
                }
                catch(Exception)
                {
                    // Dropping the first line keeps a bad line from being retried forever; a
                    // multi-line attempt has already consumed its own lines while joining them.
                    if (1 == NumberOfLines && lines.Count > 0) { lines.RemoveAt(0); } // remove bad template line
                    // Any failure, including one from LoadFromResponseFields, is reported as null
                    // and not as an exception.
                    deviceRO = null;
                }
            }
            else
            {
                deviceRO = null; // not enough info to populate the template
            }

            return deviceRO;
        }

        /// <summary>
        /// This methods is strictly for the purpose of unit testing ParseDelimitedFields
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        public Collection<ResponseField> TestParseDelimitedFields(string line)
        {
            return ParseDelimitedFields(line);
        }

        private Collection<ResponseField> ParseDelimitedFields(string line)
        {
            var fields = new Collection<ResponseField>();
            var responseFieldValues = line.Split(FieldDelimiters, StringSplitOptions.None);
            // Only required fields count toward the minimum, but optional fields still take a
            // position in the split, so they only work at the end of the list.
            int templateTotalCount = TemplateFields.Count(tf => tf.IsOptional == false);
            int responseFieldValueCount = responseFieldValues.Count();
            // For the GGA template, 16 required fields mean a line that splits into 15 values
            // throws here; Parse turns that into null and drops the line.
            if (templateTotalCount > responseFieldValueCount)
            {
                throw new Exception("Not enough fields for the template ("+TemplateName+") in:\n" + line);
            }

            int index = 0;
            // Extra split values beyond the template's fields are ignored; missing trailing values
            // leave the remaining optional fields out of the result.
            foreach( var templateField in TemplateFields)
            {
                if(index == responseFieldValues.Length)
                {
                    break;
                }
                templateField.ResponseField.StringValue = responseFieldValues[index++];
                fields.Add(templateField.ResponseField);
            }
          return fields;
        }


        private Collection<ResponseField> ParseMultiLineResponse(Collection<string> lines)
        {
            string postedResponse = "";

            // Always takes lines[0] because each pass removes it; Parse has already checked that
            // enough lines exist.
            for (int i = 0; i < NumberOfLines; i++)
            {
                postedResponse += lines[0];
                lines.RemoveAt(0);
            }

            return ParseFields(postedResponse);
        }

        private Collection<ResponseField> ParseFields(string line)
        {
            var fields = new Collection<ResponseField>();
            foreach (var field in TemplateFields)
            {
                field.ResponseField.StringValue = field.ExtractToken(line);
                // An empty optional value is left out of the result, while an empty required value
                // is kept as an empty string.
                if (field.IsOptional && field.ResponseField.StringValue == string.Empty)
                {
                    continue;
                }

                fields.Add(field.ResponseField);
            }

            return fields;
        }

        public bool IsMatch(string input)
        {
            if(HasChecksum && !regexEndsWithChecksum.IsMatch(input))
            {
                return false;
            }

            return IdentifyingRegEx.IsMatch(input);
        }

    }

    #endregion TemplateClass

    #region TemplateFieldClass
    /// <summary>
    /// Describes how one value is located in a line, either by a fixed offset and length or by a
    /// start regex and an end regex, and carries the ResponseField that receives the value.
    /// </summary>
    public class TemplateField
    {
        private bool _isCaseInsensitive = false;
        private string _endString = null;
        private string _startString = null;

        public TemplateField()
        {
        }

        public TemplateField(string name, string dataType, bool isOptional = false)
        {
            IsOptional = isOptional;

            ResponseField = new ResponseField(name, dataType, "");
        }

        /// <summary>
        /// Both stay null until StartString and EndString are assigned; a non-fixed field needs
        /// both before ExtractToken is called.
        /// </summary>
        protected Regex StartRegex;
        protected Regex EndRegex;
        /// <summary>
        /// FieldLength and StartIndex are read only when IsFixedLength is true.
        /// </summary>
        public int FieldLength;
        public bool IsFixedLength;
        /// <summary>
        /// Optional fields are left out of the delimited minimum count, skipped when empty in
        /// ParseFields, and not logged when unmatched.
        /// </summary>
        public bool IsOptional;
        public ResponseField ResponseField;
        public int StartIndex;

        public string ExtractToken(string input)
        {
            try
            {
                // A fixed field needs at least StartIndex + FieldLength characters, so a field at
                // 1 of length 17 needs 18; a shorter line throws, and the error is wrapped and
                // rethrown to Parse.
                return IsFixedLength ? input.Substring(StartIndex, FieldLength) : RegexExtractToken(input);
            }
            catch (Exception exception)
            {
                throw new Exception("ExtractToken exception: ", exception);
            }
        }


        public bool IsCaseInsensitive
        {
            get { return _isCaseInsensitive; }
            set 
            {
                _isCaseInsensitive = value;
                // Only regexes whose strings are already set are rebuilt; a string set later
                // picks up the flag when its regex is created.
                if (_endString != null) EndRegex = CreateRegex(_endString);
                if (_startString != null) StartRegex = CreateRegex(_startString);
            }
        }

        public string EndString
        {
            get { return _endString; }
            set
            {
                _endString = value;
                EndRegex = CreateRegex(_endString);
            }
        }

        public string StartString
        {
            get { return _startString; }
            set
            { 
                _startString = value;
                StartRegex = CreateRegex(_startString);
            }
        }

        protected Regex CreateRegex(string rxPattern)
        {
            var regexOptions = RegexOptions.Compiled;
            // When the flag is false the OR adds Compiled again, so the options stay unchanged.
            regexOptions |= IsCaseInsensitive == true ? RegexOptions.IgnoreCase : regexOptions;
            return new Regex(rxPattern, regexOptions);
        }

        private string RegexExtractToken(string input)
        {
            // Both patterns are first searched over the whole input independently; an end match
            // before the start match is searched for again after it, and without one there the
            // field is unmatched.
            var start = StartRegex.Match(input);
            var end = EndRegex.Match(input);

            // A zero end index is left alone here because it already counts as having no end
            // below.
            if (start.Success && end.Success && end.Index > 0 && end.Index < start.Index + start.Length)
            {
                // Searching from just past the start match means the end regex is matched only in
                // the text after the start.
                end = EndRegex.Match(input, start.Index + start.Length);
            }

            if (!(start.Success && end.Success))
            {
                if (!IsOptional)
                {
                    // we should have matched so log the failure
                    Logger.WriteLine("Failed to Match field " + ResponseField.FieldName + " in " + input, LogCategory.Error);
                }
            }
            else
            {
                var startPos = start.Index + start.Length;

                // An end match at position 0 is treated as no end, so the token runs to the end of
                // the input.
                if (end.Index > 0)
                {
                    // For a start of "\*" and an end of "$" on "...,0000*47", the end match sits
                    // at the input length, so the token is "47".
                    return input.Substring(startPos, end.Index - startPos);
                }

                return input.Substring(startPos);
            }

            // Unmatched fields yield an empty string instead of throwing, so the parse goes on
            // with the other fields.
            return string.Empty;
        }
    }

    #endregion
}
