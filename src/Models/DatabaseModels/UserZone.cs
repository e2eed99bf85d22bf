namespace TabletDirector.Models.DatabaseModels
{
    /// <summary>
    /// A zone a user works in, in the user's order of zones.
    /// </summary>
    public class UserZone
    {
        public int Id { get; set; }

        public int UserId { get; set; }
        public virtual User User { get; set; }

        public int ZoneId { get; set; }
        public virtual Zone Zone { get; set; }

        public int Sequence { get; set; }
    }
}
