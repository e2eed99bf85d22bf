/*
 * Reports one order line's pre-pick as done, naming the location it was placed in.
 */
namespace TabletDirector.Models.ServiceModels
{
    public class SmPrePickComplete
    {
        public int OrderDetailId { get; set; }
        public string PrePickLocation { get; set; }
    }
}
