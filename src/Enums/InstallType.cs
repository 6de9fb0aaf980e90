using System.Text.Json.Serialization;

namespace IxlaTo.Enums;

/// <summary>
/// How a package or one of its files is applied. JSON may name it ("patch") or give its number.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<InstallType>))]
public enum InstallType
{
    patch,
    patch_insert,
    replace,
    insert,
    merge,
    unknown
}
