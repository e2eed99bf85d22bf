namespace TabletDirector.Models.DatabaseModels
{
    /// <summary>
    /// A pair of printers that devices at one station print to.
    /// </summary>
    public class PrintStation
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string PrintQueue { get; set; }

        public int Printer1Id { get; set; }
        public virtual Printer Printer1 { get; set; }

        public int Printer2Id { get; set; }
        public virtual Printer Printer2 { get; set; }
    }
}
