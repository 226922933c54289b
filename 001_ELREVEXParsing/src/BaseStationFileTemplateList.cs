/*
 * Supplies the templates for parsing base station files: a single one-line template that cuts each
 * line at fixed offsets into a reading time, a magnetic field value and two one-character flags.
 */
using ELREVEX.Parsing.Responses.Original;
using System.Collections.Generic;

namespace ELREVEX.Parsing
{
    class BaseStationFileTemplateList
    {
        /// <summary>
        /// Builds a new list and a new template on every call, so callers can change what they get
        /// back without affecting each other.
        /// </summary>
        public static List<Template> GetTemplateLists()
        {
            List<Template> templateLists = new List<Template>();

            templateLists.Add(SetBaseStationReadingTemplate());

            return templateLists;
        }

        private static Template SetBaseStationReadingTemplate()
        {
            // The end of the pattern (a space, nine characters, a space, two characters) matches
            // the field offsets below for a 30-character line: time at 0–16, value at 18–26 and
            // flags at 28 and 29.
            Template template = new Template(new BaseStationRO())
            {
                TemplateName = "Base Station Reading",
                NumberOfLines = 1,
                IdentifyingPattern = @"^.*/..:..:.{4} .{9} ..$",
                TemplateFields = new List<TemplateField>(),
            };

            //23/07/24:00:14 51798.8242 1 ZZ
            TemplateField readingTime = new TemplateField();
            readingTime.IsFixedLength = true;
            readingTime.StartIndex = 0;
            // The first 17 characters hold the date and time; the field value then starts at index
            // 18, past the separating space.
            readingTime.FieldLength = 17;
            // Each field carries its target name and its type as text, and starts with an empty
            // string as its value.
            readingTime.ResponseField = new ResponseField("ReadingTime", "DateTime", "");
            template.TemplateFields.Add(readingTime);

            TemplateField magneticField = new TemplateField();
            magneticField.IsFixedLength = true;
            magneticField.StartIndex = 18;
            magneticField.FieldLength = 9;
            magneticField.ResponseField = new ResponseField("MagneticField", "double", "");
            template.TemplateFields.Add(magneticField);

            TemplateField weakSignal = new TemplateField();
            weakSignal.IsFixedLength = true;
            weakSignal.StartIndex = 28;
            // The two single-character flags sit after the field value and its separating space at
            // indexes 28 and 29, so a field value wider than 9 characters would shift them.
            weakSignal.FieldLength = 1;
            // Both flags are declared as bool fields, and each is read from exactly one character.
            weakSignal.ResponseField = new ResponseField("WeakSignal", "bool", "");
            template.TemplateFields.Add(weakSignal);

            TemplateField gradientCondition = new TemplateField();
            gradientCondition.IsFixedLength = true;
            gradientCondition.StartIndex = 29;
            gradientCondition.FieldLength = 1;
            gradientCondition.ResponseField = new ResponseField("GradientCondition", "bool", "");
            template.TemplateFields.Add(gradientCondition);
            return template;
        }
    }
}
