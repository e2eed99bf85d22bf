/*
 * An item alias and its description, as listed in ChaosOrder.ItemAliases.
 */
namespace TabletDirector.Models.ServiceModels
{
    public class ChaosItemAlias
    {
        public string Alias { get; set; }
        public string AliasDescription { get; set; }
    }
}
