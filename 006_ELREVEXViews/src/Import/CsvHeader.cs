/*
 * Holds a CSV header's name together with an integer record index.
 */
namespace ELREVEX.Views.Import;

public class CsvHeader
   {
   public string Name { get; set; }
   public int RecordIndex { get; set; }
   }
