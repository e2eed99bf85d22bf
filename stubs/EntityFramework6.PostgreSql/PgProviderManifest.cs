// Stands in for an Entity Framework 6 provider for PostgreSQL (no such provider is served here): store types and functions.
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Metadata.Edm;
using System.IO;
using System.Linq;
using System.Xml;

namespace EntityFramework6.PostgreSql
{
    public class PgProviderManifest : DbXmlEnabledProviderManifest
    {
        const string Str = "<Unicode DefaultValue=\"true\" Constant=\"true\" /><FixedLength DefaultValue=\"false\" Constant=\"true\" />";

        const string Prec = "<Precision Minimum=\"0\" Maximum=\"6\" DefaultValue=\"6\" Constant=\"false\" />";

        /// <summary>
        /// Only these store types exist in this stub's manifest, so a model column naming another
        /// PostgreSQL type, such as date or char, has no store type to map to.
        /// </summary>
        static readonly string[] Types =
        {
            "bool Boolean", "int2 Int16", "int4 Int32", "int8 Int64", "float4 Single", "float8 Double", "uuid Guid",
            "bytea Binary <MaxLength DefaultValue=\"2147483647\" Constant=\"true\" /><FixedLength DefaultValue=\"false\" Constant=\"true\" />",
            "timestamp DateTime " + Prec, "timestamptz DateTimeOffset " + Prec, "interval Time " + Prec,
            "numeric Decimal <Precision Minimum=\"1\" Maximum=\"1000\" DefaultValue=\"18\" Constant=\"false\" /><Scale Minimum=\"0\" Maximum=\"1000\" DefaultValue=\"2\" Constant=\"false\" />",
            "varchar String <MaxLength Minimum=\"1\" Maximum=\"10485760\" DefaultValue=\"10485760\" Constant=\"false\" />" + Str,
            "text String <MaxLength DefaultValue=\"1073741823\" Constant=\"true\" />" + Str,
        };

        // name:return:parameters
        static readonly string[] Functions =
        {
            "lower:String:String", "upper:String:String", "length:Int32:String", "strpos:Int32:String,String", "replace:String:String,String,String",
            "reverse:String:String", "btrim:String:String", "ltrim:String:String", "rtrim:String:String", "substr:String:String,Int32,Int32",
            "abs:Decimal:Decimal", "abs:Double:Double", "abs:Int32:Int32", "round:Decimal:Decimal,Int32", "floor:Decimal:Decimal", "ceiling:Decimal:Decimal",
            "date_trunc:DateTime:String,DateTime",
        };

        static string Xml() =>
            "<ProviderManifest Namespace=\"PostgreSql\" xmlns=\"http://schemas.microsoft.com/ado/2006/04/edm/providermanifest\"><Types>"
            + string.Concat(Types.Select(t => t.Split(new[] { ' ' }, 3)).Select(t => "<Type Name=\"" + t[0] + "\" PrimitiveTypeKind=\"" + t[1] + "\">"
                + (t.Length > 2 ? "<FacetDescriptions>" + t[2] + "</FacetDescriptions>" : "") + "</Type>"))
            + "</Types><Functions>"
            + string.Concat(Functions.Select(f => f.Split(':')).Select(f => "<Function Name=\"" + f[0] + "\" BuiltIn=\"true\"><ReturnType Type=\"Edm." + f[1] + "\" />"
                + string.Concat(f[2].Split(',').Select((p, i) => "<Parameter Name=\"p" + i + "\" Type=\"Edm." + p + "\" Mode=\"In\" />")) + "</Function>"))
            + "</Functions></ProviderManifest>";

        public PgProviderManifest() : base(XmlReader.Create(new StringReader(Xml()))) { }

        /// <summary>
        /// This stub returns no schema information for any informationType, where a full provider
        /// returns the store schema definition and mapping that tools use to read a database's
        /// tables.
        /// </summary>
        protected override XmlReader GetDbInformation(string informationType) => null;

        public override bool SupportsEscapingLikeArgument(out char escapeCharacter)
        {
            escapeCharacter = '\\';
            return true;
        }

        public override string EscapeLikeArgument(string argument) => argument.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_");

        public override bool SupportsInExpression() => true;

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            var edm = PrimitiveType.GetEdmPrimitiveType(((PrimitiveType)storeType.EdmType).PrimitiveTypeKind);
            switch (storeType.EdmType.Name)
            {
                case "varchar":
                    var m = storeType.Facets["MaxLength"];
                    return m.IsUnbounded || m.Value == null ? TypeUsage.CreateStringTypeUsage(edm, true, false) : TypeUsage.CreateStringTypeUsage(edm, true, false, (int)m.Value);
                case "text": return TypeUsage.CreateStringTypeUsage(edm, true, false);
                case "numeric":
                    var p = storeType.Facets["Precision"].Value as byte?;
                    var s = storeType.Facets["Scale"].Value as byte?;
                    return p == null || s == null ? TypeUsage.CreateDecimalTypeUsage(edm) : TypeUsage.CreateDecimalTypeUsage(edm, p.Value, s.Value);
                default: return TypeUsage.CreateDefaultTypeUsage(edm);
            }
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            var kind = ((PrimitiveType)edmType.EdmType).PrimitiveTypeKind;
            Facet f;
            if (kind == PrimitiveTypeKind.String)
                return edmType.Facets.TryGetValue("MaxLength", false, out f) && !f.IsUnbounded && f.Value != null
                    ? TypeUsage.CreateStringTypeUsage(StoreTypeNameToStorePrimitiveType["varchar"], true, false, (int)f.Value)
                    : TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToStorePrimitiveType["text"]);
            if (kind == PrimitiveTypeKind.Decimal)
            {
                byte p = 18, s = 2;
                if (edmType.Facets.TryGetValue("Precision", false, out f) && !f.IsUnbounded && f.Value != null) p = (byte)f.Value;
                if (edmType.Facets.TryGetValue("Scale", false, out f) && !f.IsUnbounded && f.Value != null) s = (byte)f.Value;
                return TypeUsage.CreateDecimalTypeUsage(StoreTypeNameToStorePrimitiveType["numeric"], p, s);
            }
            return TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToStorePrimitiveType[PgSqlGenerator.TypeName(kind)]);
        }
    }
}
