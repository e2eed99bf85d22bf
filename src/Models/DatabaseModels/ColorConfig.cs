using TabletDirector.Models.Enums;

namespace TabletDirector.Models.DatabaseModels
{
    /// <summary>
    /// Background and text colour shown for one presentation colour.
    /// </summary>
    public class ColorConfig
    {
        public int Id { get; set; }

        public PresentationColor Color { get; set; }

        public string ColorCode { get; set; }

        public string TextColorCode { get; set; }
    }
}
