// Stand-in for GALREVAN.Framework.Entities (the GALREVAN framework, not part of this module): the status enum and the
// metadata types that the module calls.
using GALREVAN.Framework.Entities.Metadata;

namespace GALREVAN.Framework.Entities.Enums
{
    public enum StatusEnum
    {
        Incomplete,
        Locked
    }
}

namespace GALREVAN.Framework.Entities.Metadata
{
    /// <summary>
    /// A metadata field of a royalty fund; the module only keeps and hands it on
    /// </summary>
    public class MetaField
    {
    }

    public class MetadataValue
    {
        public string FieldName { get; set; }
        public string FieldValues { get; set; }
    }
}

namespace GALREVAN.Framework.Entities.Metadata.Extensions
{
    public static class MetadataExtensions
    {
        public static string? GetMetaFieldValue(this IEnumerable<MetadataValue> metadata, string fieldName)
        {
            return metadata?.FirstOrDefault(x => x.FieldName == fieldName)?.FieldValues;
        }
    }
}
