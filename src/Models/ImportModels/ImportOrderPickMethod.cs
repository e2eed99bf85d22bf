/*
 * Gives import pick methods, with the same order and values as OrderPickMethod.
 */
using System.Web;

namespace TabletDirector.Models.ImportModels
{
    public enum ImportOrderPickMethod
    {
        Either,
        SinglePickOnly,
        BatchPickOnly
    }
}
