using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace QuadaNex.Application.Rpc;

/// <summary>
/// The wire dialect. Web naming (camelCase) keeps the client free of attributes on a
/// contract that is meant to stay plain C#.
/// </summary>
public static class RpcJson
{
    /// <summary>
    /// The Web defaults use camelCase names and case-insensitive property matching when reading.
    /// Setting the reflection resolver explicitly keeps serialization working where
    /// reflection-based resolution is not on by default.
    /// </summary>
    public static JsonSerializerOptions Options { get; } = new(JsonSerializerDefaults.Web)
    {
        TypeInfoResolver = new DefaultJsonTypeInfoResolver()
    };
}
