using ELREVEX.Parsing.Responses.Original;
using System.Collections.Generic;

namespace ELREVEX.Parsing
{
    /// <summary>
    /// Supplies the line templates used to recognise base station readings, one template per
    /// accepted line layout.
    /// </summary>
    class BaseStationFileTemplateList
    {
        public static List<Template> GetTemplateLists()
        {
            List<Template> templateLists = new List<Template>();

            Template temp = SetBaseStationReadingTemplate();
            templateLists.Add(temp);

            return templateLists;
        }

        /// <summary>
        /// Fields are fixed-length slices of the line, so the start indexes and lengths below must
        /// stay in step with the identifying pattern.
        /// </summary>
        private static Template SetBaseStationReadingTemplate()
        {
            Template template = new Template(new BaseStationRO())
            {
                TemplateName = "Base Station Reading",
                NumberOfLines = 1,
                IdentifyingPattern = @"^.*/..:..:.{4} .{9} ..$",
                TemplateFields = new List<TemplateField>(),
            };

            //23/07/24:00:14 51798.8242 1 ZZ
            TemplateField templateField = new TemplateField();
            templateField.IsFixedLength = true;
            templateField.StartIndex = 0;
            // The first 17 characters hold the date and time; the field value then starts at index
            // 18, past the separating space.
            templateField.FieldLength = 17;
            templateField.ResponseField = new ResponseField("ReadingTime", "DateTime", "");
            template.TemplateFields.Add(templateField);

            TemplateField templateField2 = new TemplateField();
            templateField2.IsFixedLength = true;
            templateField2.StartIndex = 18;
            templateField2.FieldLength = 9;
            templateField2.ResponseField = new ResponseField("MagneticField", "double", "");
            template.TemplateFields.Add(templateField2);

            TemplateField templateField3 = new TemplateField();
            templateField3.IsFixedLength = true;
            templateField3.StartIndex = 28;
            // The two single-character flags sit after the field value and its separating space at
            // indexes 28 and 29, so a field value wider than 9 characters would shift them.
            templateField3.FieldLength = 1;
            templateField3.ResponseField = new ResponseField("WeakSignal", "bool", "");
            template.TemplateFields.Add(templateField3);

            TemplateField templateField4 = new TemplateField();
            templateField4.IsFixedLength = true;
            templateField4.StartIndex = 29;
            templateField4.FieldLength = 1;
            templateField4.ResponseField = new ResponseField("GradientCondition", "bool", "");
            template.TemplateFields.Add(templateField4);
            return template;
        }
    }
}
