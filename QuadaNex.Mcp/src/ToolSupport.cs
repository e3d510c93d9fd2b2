using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using ModelContextProtocol;

namespace QuadaNex.Mcp;

/// <summary>Sérialisation JSON des résultats et lecture robuste des paramètres typés fournis par le LLM.</summary>
internal static class ToolSupport
{
    /// <summary>
    /// Web defaults give camelCase property names and case-insensitive reading.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        // Les énumérations sont rendues avec leur nom (Active, Present, Late…) plutôt que leur code
        // numérique : lisibles par le LLM comme par l'humain qui consulte le résultat.
        Converters = { new JsonStringEnumConverter() }
    };

    /// <summary>Sérialise un résultat en JSON, dates ISO et noms d'énumérations.</summary>
    public static string Serialize<T>(T value) => JsonSerializer.Serialize(value, Json);

    /// <summary>
    /// Lit une valeur d'énumération (« Active », « Present », « Late »…), quelle que soit sa casse.
    /// Lève une <see cref="McpException"/> aussi pour un code numérique non nommé.
    /// </summary>
    public static T ParseEnum<T>(string value, string name) where T : struct, Enum
    {
        // TryParse also accepts numeric strings such as "42" and comma lists such as "Active,
        // Late". IsDefined then rejects any value that no single named member carries. A null
        // value fails here instead of throwing an ArgumentNullException.
        return value is { } input && Enum.TryParse<T>(input, ignoreCase: true, out var parsed) && Enum.IsDefined(parsed)
            ? parsed
            : throw new McpException($"{name} invalide « {value} ». Valeurs : {string.Join(", ", Enum.GetNames<T>())}.");
    }

    /// <inheritdoc cref="ParseEnum{T}(string, string)" />
    public static T? ParseOptionalEnum<T>(string? value, string name) where T : struct, Enum
        => string.IsNullOrWhiteSpace(value) ? null : ParseEnum<T>(value, name);

    /// <summary>Lit une date « yyyy-MM-dd ».</summary>
    public static DateTime ParseDate(string value, string name)
        => DateTime.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed)
            ? parsed
            : throw new McpException($"{name} invalide « {value} » (format attendu : yyyy-MM-dd).");

    /// <summary>Lit un identifiant.</summary>
    public static Guid ParseId(string value, string name)
        => Guid.TryParse(value, out var parsed)
            ? parsed
            : throw new McpException($"{name} invalide : un identifiant (GUID) est attendu.");

    /// <inheritdoc cref="ParseId" />
    public static Guid? ParseOptionalId(string? value, string name)
        => string.IsNullOrWhiteSpace(value) ? null : ParseId(value, name);
}
