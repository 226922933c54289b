/*
 * Builds the templates that recognise GPS sentences and map them onto GPS response objects.
 * GetTemplateList creates a new set of templates on each call, in a fixed order: GGA, the three
 * RMC variants from the most values to the fewest, ZDA and EVT. Most templates are delimited and
 * checksummed, so a line is first screened by its identifying pattern and checksum suffix, then
 * split by position into the listed fields. The RMC and ZDA patterns fix the exact number of
 * comma-separated values, which keeps each of those sentences to one field layout. Two further
 * builders describe lines with fixed offsets and start/end regexes instead of splitting.
 */
namespace ELREVEX.Parsing.Templates
{
    using System;
    using System.Collections.Generic;
    using ELREVEX.Infrastructure.Mag;
    using ELREVEX.Parsing;
    using ELREVEX.Parsing.Responses.Gps;
    using ELREVEX.Parsing.Responses.Original;

    public class GPSTemplateList
    {
        /// <summary>
        /// Each call builds new Template and TemplateField objects, so callers never share the
        /// ResponseField state that a parse overwrites.
        /// </summary>
        public static List<Template> GetTemplateList()
        {
            var templates = new List<Template>();
            templates.Add(SetGGADelimitedTemplate());
            templates.Add(SetRMCTemplateNMEA_vX());
            templates.Add(SetRMCTemplateNMEA2_3());
            templates.Add(SetRMCTemplateNMEA2_0());
            templates.Add(SetZDATemplate());
            templates.Add(SetEVTTemplate());
            return templates;
        }

        /// <summary>
        /// Builds a template for lines beginning with "@": a 17-character time right after the "@",
        /// followed by values placed between two-letter markers, each found with a start and an end
        /// regex.
        /// </summary>
        private static Template TxcvrPositionTemplate()
        {
            var template = new Template(new TxcvrPositionRO())
                                        {
                                            TemplateName = "TxcvrPosition",
                                            NumberOfLines = 1,
                                            IdentifyingPattern = "^\\@.*",
                                        };

            // Index 0 holds the "@", so the time field covers indices 1 to 17.
            int startIndex = 1; // starts after the @ character
            startIndex = template.AddFixedLengthField(fieldName: "Time", dataType: "DateTime", startIndex: startIndex, length: 17);

            // Appending rebuilds the identifying regex, which then also requires the la, lo, sp,
            // tr and sa markers in that order.
            template.IdentifyingPattern += " la.* lo.* sp.* tr.* sa.*";
            TemplateField lat;
            template.TemplateFields.Add(lat = new TemplateField("Latitude", "double"));
            // For "... la45.1 lo-93.2 sp0.0 dp1.2 tr90.0 sa8" this field yields "45.1": the text
            // after " la" up to " lo".
            lat.StartString = " la";
            lat.EndString = " lo";

            TemplateField lon;
            template.TemplateFields.Add(lon = new TemplateField("Longitude", "double"));
            lon.StartString = " lo";
            lon.EndString = " sp";

            TemplateField spd;
            template.TemplateFields.Add(spd = new TemplateField("Speed", "double"));
            spd.StartString = " sp";
            spd.EndString = " dp";

            TemplateField hdp;
            template.TemplateFields.Add(hdp = new TemplateField("HDOP", "double")); 
            hdp.StartString = " dp";
            hdp.EndString = " tr";

            TemplateField trk;
            template.TemplateFields.Add(trk = new TemplateField("Track", "double"));
            trk.StartString = " tr";
            trk.EndString = " sa";

            TemplateField sac;
            template.TemplateFields.Add(sac = new TemplateField("SatelliteCount", "double"));
            sac.StartString = " sa";
            // "$" matches only at the end of the input, so the satellite count runs from " sa" to
            // the end of the line, "8" in the example above.
            sac.EndString = "$";

            return template;
        }

        private static Template SetEVTTemplate()
        {
            // The identifying pattern accepts any text after the EVT prefix. The checksum suffix
            // is still required, and the split must give at least the three listed values.
            return new Template(new GPSEVTRO())
            {
                TemplateName = "GPS Event",
                NumberOfLines = 1,
                IsDelimited = true,
                HasChecksum = true,
                IdentifyingPattern = @"^[\$]..EVT.*$",
                TemplateFields = new List<TemplateField>
                {
                    new TemplateField("SentenceName", "String"),
                    new TemplateField("MarkerText", "String"),
                    new TemplateField("Checksum", "String"),
                }
            };
        }

        private static Template SetZDATemplate()
        {
            return new Template(new GPSZdaRO())
                       {
                           TemplateName = "GPS ZDA",
                           NumberOfLines = 1,
                           IsDelimited = true,
                           HasChecksum = true,
                           IdentifyingPattern = @"^[\$]..ZDA(\,[^,*]*){6}\*.{1,2}$",
                           TemplateFields = new List<TemplateField> { new TemplateField("SentenceName", "string"),
                                                                      new TemplateField("Time", "Double"),
                                                                      new TemplateField("Day", "Int"),
                                                                      new TemplateField("Month", "Int"),
                                                                      new TemplateField("Year", "Int"),
                                                                      new TemplateField("LocalTimeOffsetHours", "Int"),
                                                                      new TemplateField("LocalTimeOffsetMinutes", "Int"),
                                                                      new TemplateField("Checksum", "String") }
                       };
        }

        private static Template SetRMCTemplateNMEA2_0()
        {
            return new Template(new GPSRMCRO())
                       {
                           TemplateName = "GPS RMC 2.0",
                           NumberOfLines = 1,
                           IsDelimited = true,
                           HasChecksum = true,
                           IdentifyingPattern = @"^[\$]..RMC(\,[^,*]*){11}\*.{1,2}$",
                           TemplateFields = new List<TemplateField> 
                                                 { 
                                                     new TemplateField("SentenceName", "string"), 
                                                     new TemplateField("Time", "String"),
                                                     new TemplateField("Status", "String"),
                                                     new TemplateField("Latitude", "Double"),
                                                     new TemplateField("LatitudeDirection", "String"),
                                                     new TemplateField("Longitude", "Double"),
                                                     new TemplateField("LongitudeDirection", "String"),
                                                     new TemplateField("Speed", "Double"),
                                                     new TemplateField("Track", "Double"),
                                                     new TemplateField("Date", "String"),
                                                     new TemplateField("MagneticVariation", "Double"),
                                                     new TemplateField("MagneticVariationDirection", "String"),
                                                     new TemplateField("Checksum", "String")
                                                 }
                       };
        }


        private static Template SetRMCTemplateNMEA2_3()
        {
            return new Template(new GPSRMCRO())
            {
                TemplateName = "GPS RMC 2.3",
                NumberOfLines = 1,
                IsDelimited = true,
                HasChecksum = true,
                IdentifyingPattern = @"^[\$]..RMC(\,[^,*]*){12}\*.{1,2}$",
                TemplateFields = new List<TemplateField> 
                                                 { 
                                                     new TemplateField("SentenceName", "string"), 
                                                     new TemplateField("Time", "String"),
                                                     new TemplateField("Status", "String"),
                                                     new TemplateField("Latitude", "Double"),
                                                     new TemplateField("LatitudeDirection", "String"),
                                                     new TemplateField("Longitude", "Double"),
                                                     new TemplateField("LongitudeDirection", "String"),
                                                     new TemplateField("Speed", "Double"),
                                                     new TemplateField("Track", "Double"),
                                                     new TemplateField("Date", "String"),
                                                     new TemplateField("MagneticVariation", "Double"),
                                                     new TemplateField("MagneticVariationDirection", "String"),
                                                     new TemplateField("Mode", "String"),
                                                     new TemplateField("Checksum", "String")
                                                 }
            };
        }


        private static Template SetRMCTemplateNMEA_vX()
        {
            return new Template(new GPSRMCRO())
            {
                TemplateName = "GPS RMC Unknown Version",
                NumberOfLines = 1,
                IsDelimited = true,
                HasChecksum = true,
                IdentifyingPattern = @"^[\$]..RMC(\,[^,*]*){13}\*.{1,2}$",
                TemplateFields = new List<TemplateField> 
                                                 { 
                                                     new TemplateField("SentenceName", "string"), 
                                                     new TemplateField("Time", "String"),
                                                     new TemplateField("Status", "String"),
                                                     new TemplateField("Latitude", "Double"),
                                                     new TemplateField("LatitudeDirection", "String"),
                                                     new TemplateField("Longitude", "Double"),
                                                     new TemplateField("LongitudeDirection", "String"),
                                                     new TemplateField("Speed", "Double"),
                                                     new TemplateField("Track", "Double"),
                                                     new TemplateField("Date", "String"),
                                                     new TemplateField("MagneticVariation", "Double"),
                                                     new TemplateField("MagneticVariationDirection", "String"),
                                                     new TemplateField("Mode", "String"),
                                                     new TemplateField("Unknown", "String"),
                                                     new TemplateField("Checksum", "String")
                                                 }
            };
        }


        /// <summary>
        /// Only the start of the line is checked by the pattern, so the field count is enforced
        /// later: the split must yield at least 16 values, or ParseDelimitedFields throws and Parse
        /// returns null.
        /// </summary>
        private static Template SetGGADelimitedTemplate()
        {
            Template template;
            template = new Template(new GPSGGARO())
            {
                TemplateName = "GPS GGA",
                IsDelimited = true,
                HasChecksum = true
            };
            template.TemplateName = "GPS GGA";
            template.NumberOfLines = 1;
            // Assigned after construction while IsCaseInsensitive is still false, so the regex is
            // case-sensitive.
            template.IdentifyingPattern = @"^[\$]..GGA"; // beginning of line
            template.TemplateFields = new List<TemplateField>
                                                 {
                                                     new TemplateField("SentenceName", "string"),
                                                     new TemplateField("Time", "string"),
                                                     new TemplateField("Latitude", "double"),
                                                     new TemplateField("LatDirection", "string"),
                                                     new TemplateField("Longitude", "double"),
                                                     new TemplateField("LonDirection", "string"),
                                                     new TemplateField("FixQuality", "int"),
                                                     new TemplateField("SatelliteCount", "int"),
                                                     new TemplateField("HorizontalDilution", "double"),
                                                     new TemplateField("Altitude", "double"),
                                                     new TemplateField("AltitudeUnit", "string"),
                                                     new TemplateField("GeoidHeight", "double"),
                                                     new TemplateField("GeoidHeightUnit", "string"),
                                                     new TemplateField("LastDGPSUpdate", "int"),
                                                     new TemplateField("DGPSStationID", "string"),
                                                     new TemplateField("Checksum", "string"),
                                                 };
            return template;
        }


        /// <summary>
        /// Builds a GGA template that locates each value by counting commas from both ends of the
        /// line instead of splitting it; with IsDelimited left false, Parse sends it through
        /// ParseFields.
        /// </summary>
        private static Template SetGGATemplate()
        {
            Template template;
            template = new Template(new GPSGGARO());
            template.TemplateName = "GPS GGA 2";
            template.TemplateName = "GPS GGA";
            template.IdentifyingPattern = @"^[\$]..GGA"; // beginning of line
            template.TemplateFields = new List<TemplateField>();

            TemplateField field;
            field = new TemplateField();
            // The start regex consumes the first n comma-terminated values, and the end regex
            // matches the last 14 - n comma groups. On "$GPGGA,123519,4807.038,..." the start
            // covers "$GPGGA," and the end match begins at the comma after "123519", so the token
            // is "123519".
            field.StartString = @"^([^,]*,){1}";
            // Each start and end pair adds up to 14 commas, so these fields line up only on lines
            // with exactly that many.
            field.EndString = @"(,[^,]*){13}$";
            field.ResponseField = new ResponseField("Time", "string", "");
            template.TemplateFields.Add(field);

            field = new TemplateField();
            field.StartString = "^([^,]*,){2}";
            field.EndString = "(,[^,]*){12}$";
            field.ResponseField = new ResponseField("Latitude", "double", "");
            template.TemplateFields.Add(field);

            field = new TemplateField();
            field.StartString = "^([^,]*,){3}";
            field.EndString = "(,[^,]*){11}$";
            field.ResponseField = new ResponseField("LatDirection", "string", "");
            template.TemplateFields.Add(field);

            field = new TemplateField();
            field.StartString = "^([^,]*,){4}";
            field.EndString = "(,[^,]*){10}$";
            field.ResponseField = new ResponseField("Longitude", "double", "");
            template.TemplateFields.Add(field);

            field = new TemplateField();
            field.StartString = "^([^,]*,){5}";
            field.EndString = "(,[^,]*){9}$";
            field.ResponseField = new ResponseField("LonDirection", "string", "");
            template.TemplateFields.Add(field);

            field = new TemplateField();
            field.StartString = "^([^,]*,){6}";
            field.EndString = "(,[^,]*){8}$";
            field.ResponseField = new ResponseField("FixQuality", "int", "");
            template.TemplateFields.Add(field);

            field = new TemplateField();
            field.StartString = "^([^,]*,){7}";
            field.EndString = "(,[^,]*){7}$";
            field.ResponseField = new ResponseField("SatelliteCount", "int", "");
            template.TemplateFields.Add(field);

            field = new TemplateField();
            field.StartString = "^([^,]*,){8}";
            field.EndString = "(,[^,]*){6}$";
            field.ResponseField = new ResponseField("HorizontalDilution", "double", "");
            template.TemplateFields.Add(field);

            field = new TemplateField();
            field.StartString = "^([^,]*,){9}";
            field.EndString = "(,[^,]*){5}$";
            field.ResponseField = new ResponseField("Altitude", "double", "");
            template.TemplateFields.Add(field);

            field = new TemplateField();
            field.StartString = "^([^,]*,){10}";
            field.EndString = "(,[^,]*){4}$";
            field.ResponseField = new ResponseField("AltitudeUnit", "string", "");
            template.TemplateFields.Add(field);

            field = new TemplateField();
            field.StartString = "^([^,]*,){11}";
            field.EndString = "(,[^,]*){3}$";
            field.ResponseField = new ResponseField("GeoidHeight", "double", "");
            template.TemplateFields.Add(field);

            field = new TemplateField();
            field.StartString = "^([^,]*,){12}";
            field.EndString = "(,[^,]*){2}$";
            field.ResponseField = new ResponseField("GeoidHeightUnit", "string", "");
            template.TemplateFields.Add(field);

            field = new TemplateField();
            field.StartString = "^([^,]*,){13}";
            field.EndString = "(,[^,]*){1}$";
            field.ResponseField = new ResponseField("LastDGPSUpdate", "int", "");
            template.TemplateFields.Add(field);

            field = new TemplateField();
            field.StartString = "^([^,]*,){14}";
            // The end regex begins at the first asterisk, so the station ID is the text between
            // the 14th comma and the checksum marker.
            field.EndString = "(\\*).*$";
            field.ResponseField = new ResponseField("DGPSStationID", "string", "");
            template.TemplateFields.Add(field);

            field = new TemplateField();
            // The token runs from just after the asterisk to the end of the line, which is the
            // checksum digits.
            field.StartString = @"\*";
            field.EndString = @"$";
            field.ResponseField = new ResponseField("Checksum", "string", "");
            template.TemplateFields.Add(field);

            return template;
        }
    }
}
