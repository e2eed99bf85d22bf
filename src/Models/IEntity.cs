/*
 * Abstract base giving derived entities a shared integer Id.
 */
using System.Web;

namespace TabletDirector.Models
{
    public abstract class IEntity
    {
        public int Id { get; set; }
    }
}
