/*
 * Sets how an order may be picked: Either 0, SinglePickOnly 1, BatchPickOnly 2.
 */
using System.Web;

namespace TabletDirector.Models.DatabaseModels
{
    public enum OrderPickMethod
    {
        Either,
        SinglePickOnly,
        BatchPickOnly
    }
}
