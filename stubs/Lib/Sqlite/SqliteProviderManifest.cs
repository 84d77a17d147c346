// Part of the EF6 store provider over Mono.Data.Sqlite that stands in for System.Data.SQLite.EF6
// (whose native SQLite.Interop has no Arm build; this machine is aarch64). See SqliteProviderServices.
using System;
using System.Data.Entity.Core;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Metadata.Edm;
using System.IO;
using System.Xml;

namespace SharePint.Stubs.Sqlite
{
    /// <summary>
    /// The store types of the mapping (SPContext.ssdl): int, integer, bit, real, decimal, nvarchar,
    /// datetime and blob, and how LIKE patterns are escaped.
    /// </summary>
    internal sealed class SqliteProviderManifest : DbXmlEnabledProviderManifest
    {
        /// <summary>
        /// Maps entity properties to eight SQLite column types and back by primitive kind alone.
        /// Both GetEdmType and GetStoreType end in Usage, so each type comes out with the fixed
        /// facets Usage gives it. EF is also told to escape LIKE arguments with ~ and to use IN
        /// lists. The manifest of System.Data.SQLite.EF6 lists many more store types.
        /// </summary>
        public static readonly SqliteProviderManifest Instance = new SqliteProviderManifest();

        private const string Xml = @"<ProviderManifest Namespace='SQLite' xmlns='http://schemas.microsoft.com/ado/2006/04/edm/providermanifest'>
  <Types>
    <Type Name='int' PrimitiveTypeKind='Int32' />
    <Type Name='integer' PrimitiveTypeKind='Int64' />
    <Type Name='bit' PrimitiveTypeKind='Boolean' />
    <Type Name='real' PrimitiveTypeKind='Double' />
    <Type Name='decimal' PrimitiveTypeKind='Decimal'>
      <FacetDescriptions>
        <Precision Minimum='1' Maximum='38' DefaultValue='18' Constant='false' />
        <Scale Minimum='0' Maximum='38' DefaultValue='2' Constant='false' />
      </FacetDescriptions>
    </Type>
    <Type Name='nvarchar' PrimitiveTypeKind='String'>
      <FacetDescriptions>
        <MaxLength Minimum='1' Maximum='1073741823' DefaultValue='1073741823' Constant='false' />
        <Unicode DefaultValue='true' Constant='true' />
        <FixedLength DefaultValue='false' Constant='true' />
      </FacetDescriptions>
    </Type>
    <Type Name='datetime' PrimitiveTypeKind='DateTime'>
      <FacetDescriptions>
        <Precision DefaultValue='3' Constant='true' />
      </FacetDescriptions>
    </Type>
    <Type Name='blob' PrimitiveTypeKind='Binary'>
      <FacetDescriptions>
        <MaxLength Minimum='1' Maximum='2147483647' DefaultValue='2147483647' Constant='false' />
        <FixedLength DefaultValue='false' Constant='true' />
      </FacetDescriptions>
    </Type>
  </Types>
</ProviderManifest>";

        private SqliteProviderManifest() : base(XmlReader.Create(new StringReader(Xml))) { }

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            // Only the primitive kind of the store type is read here: a column's own facets, such
            // as nvarchar MaxLength or decimal Precision and Scale, are dropped.
            // System.Data.SQLite.EF6's manifest passes those facets on.
            return Usage(PrimitiveType.GetEdmPrimitiveType(((PrimitiveType)storeType.EdmType).PrimitiveTypeKind));
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            string name;
            switch (((PrimitiveType)edmType.EdmType).PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.Int32: name = "int"; break;
                case PrimitiveTypeKind.Int64: name = "integer"; break;
                case PrimitiveTypeKind.Boolean: name = "bit"; break;
                case PrimitiveTypeKind.Double: name = "real"; break;
                case PrimitiveTypeKind.Decimal: name = "decimal"; break;
                case PrimitiveTypeKind.String: name = "nvarchar"; break;
                case PrimitiveTypeKind.DateTime: name = "datetime"; break;
                case PrimitiveTypeKind.Binary: name = "blob"; break;
                default: throw new NotSupportedException("SQLite provider: no store type for " + edmType.EdmType.Name);
            }
            return Usage(StoreTypeNameToStorePrimitiveType[name]);
        }

        private static TypeUsage Usage(PrimitiveType type)
        {
            switch (type.PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.String: return TypeUsage.CreateStringTypeUsage(type, true, false);
                case PrimitiveTypeKind.Decimal: return TypeUsage.CreateDecimalTypeUsage(type);
                case PrimitiveTypeKind.DateTime: return TypeUsage.CreateDateTimeTypeUsage(type, 3);
                case PrimitiveTypeKind.Binary: return TypeUsage.CreateBinaryTypeUsage(type, false);
                default: return TypeUsage.CreateDefaultTypeUsage(type);
            }
        }

        protected override XmlReader GetDbInformation(string informationType)
        {
            // Every information type throws here, including the store schema definition and
            // mapping that System.Data.SQLite.EF6's manifest returns.
            throw new ProviderIncompatibleException("SQLite provider: no " + informationType);
        }

        /// <summary>String Contains/StartsWith/EndsWith become LIKE with ~ escaping the pattern's own ~, % and _.</summary>
        public override bool SupportsEscapingLikeArgument(out char escapeCharacter)
        {
            escapeCharacter = '~';
            return true;
        }

        public override string EscapeLikeArgument(string argument)
        {
            return argument.Replace("~", "~~").Replace("%", "~%").Replace("_", "~_");
        }

        /// <summary>A list's Contains becomes IN (...).</summary>
        public override bool SupportsInExpression()
        {
            return true;
        }
    }
}
