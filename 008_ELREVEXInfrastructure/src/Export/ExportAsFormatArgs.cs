/*
 * Plain holder pairing an ExportFormat with the target file path string.
 */
using System;

namespace ELREVEX.Infrastructure.Export
{
    public class ExportAsFormatArgs
    {
        public ExportFormat Format { get; set; }
        public String FilePath { get; set; }

    }
}
