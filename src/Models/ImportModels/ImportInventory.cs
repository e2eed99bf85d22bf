/*
 * Describes one inventory row for import and writes it to CSV by reflection. ToHeaderCSV writes
 * each public property name and ToCSV writes each property value; both walk GetProperties of the
 * runtime type, so the header and the data line up column for column. The smaller types carry an
 * item-location pair, and quantity and list results built on ImportResponse.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Text;
using TabletDirector.Models.ModelAttributes;

namespace TabletDirector.Models.ImportModels
{
    public class ImportInventory
    {
        [Required, SampleData("ItemABC")]
        public string ItemNumber { get; set; }
        [Required, SampleData("LOC001")]
        public string Location { get; set; }
        [Required, SampleData(5)]
        public int Quantity { get; set; }
        [SampleDate("3/15/2015")]
        public DateTime? ProductionDate { get; set; }
        [Required, SampleData("Note")]
        public string Notes { get; set; }

        public string ToHeaderCSV()
        {
            Type type = this.GetType();

            StringBuilder csvString = new StringBuilder();
            foreach (PropertyInfo pi in type.GetProperties())
            {
                csvString.Append(pi.Name + ",");
            }
            // Drops the comma after the last name. The type has five properties, so the builder is
            // never empty when this runs.
            csvString.Remove(csvString.Length - 1, 1);
            csvString.AppendLine();
            return csvString.ToString();
        }

        public string ToCSV()
        {
            Type type = this.GetType();

            StringBuilder csvString = new StringBuilder();
            foreach (PropertyInfo pi in type.GetProperties())
            {
                // Only strings are quoted; embedded quotes are doubled.
                if (pi.PropertyType == (typeof(string)))
                {
                    // Convert.ToString turns null into an empty string, so a missing Notes value
                    // becomes "". A value such as 2" pipe becomes "2"" pipe".
                    csvString.Append("\"" + Convert.ToString(pi.GetValue(this)).Replace("\"", "\"\"") + "\",");
                }
                else
                {
                    // Concatenation prints null as nothing, so an unset ProductionDate leaves a
                    // blank field. Dates and numbers use their default, culture-dependent
                    // ToString.
                    csvString.Append(pi.GetValue(this) + ",");
                }
            }
            csvString.Remove(csvString.Length - 1, 1);
            csvString.AppendLine();
            return csvString.ToString();
        }
    }

    public class ImportInventoryItemLocation
    {
        public string ItemNumber { get; set; }
        public string Location { get; set; }
        public string Notes { get; set; }
    }

    public class ImportInventoryQuantityResult : ImportResponse
    {
        public int ResultQuantity { get; set; }
    }

    public class ImportInventoryListResult : ImportResponse
    {
        public System.Collections.Generic.List<ImportInventory> Inventories { get;set;}
    }
}
