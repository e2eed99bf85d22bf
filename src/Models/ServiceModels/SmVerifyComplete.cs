/*
 * Reports a verify result for one order line: the line, the user and a numeric status.
 */
namespace TabletDirector.Models.ServiceModels
{
    public class SmVerifyComplete
    {
        public int OrderDetailId { get; set; }
        public int UserId { get; set; }
        public int Status { get; set; }
    }
}
