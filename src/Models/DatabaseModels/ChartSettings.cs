namespace TabletDirector.Models.DatabaseModels
{
    /// <summary>
    /// One dashboard chart: what it shows, how, and where it sits in the sequence.
    /// </summary>
    public class ChartSettings
    {
        public int Id { get; set; }

        public string Title { get; set; }

        public Source Source { get; set; }

        public int ChartSequence { get; set; }

        public ChartType ChartType { get; set; }

        public int BlockColumns { get; set; }

        public int BlockRows { get; set; }

        public int RefreshTime { get; set; }

        public int PageTime { get; set; }
    }
}
