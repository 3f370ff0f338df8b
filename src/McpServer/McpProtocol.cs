/*
 * Declares the JSON-RPC 2.0 and MCP message shapes, read from requests and written in replies with
 * System.Text.Json. Each property's JsonPropertyName attribute gives its name on the wire.
 * Requests, tool-call and prompt parameters come in as these types; definitions, content blocks
 * and responses go out as them. The converter at the end lets a string property accept other JSON
 * value kinds.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Bedrock.McpServer;

/// <summary>
/// JSON-RPC 2.0 request. A request without an id is a notification.
/// </summary>
internal class JsonRpcRequest
{
  [JsonPropertyName("jsonrpc")]
  public string JsonRpc { get; set; }

  /// <summary>
  /// Kept as a raw JsonElement so a numeric or string id is held as sent and can be copied into a
  /// response unchanged; null means no id was given.
  /// </summary>
  [JsonPropertyName("id")]
  public JsonElement? Id { get; set; }

  [JsonPropertyName("method")]
  public string Method { get; set; }

  [JsonPropertyName("params")]
  public JsonElement? Params { get; set; }
}

/// <summary>
/// JSON-RPC 2.0 response: either a result or an error.
/// </summary>
internal class JsonRpcResponse
{
  [JsonPropertyName("jsonrpc")]
  public string JsonRpc { get; set; } = "2.0";

  [JsonPropertyName("id")]
  public JsonElement? Id { get; set; }

  /// <summary>
  /// A reply fills either Result or Error, not both; Result is typed object so any shape can be
  /// serialized.
  /// </summary>
  [JsonPropertyName("result")]
  public object Result { get; set; }

  [JsonPropertyName("error")]
  public JsonRpcError Error { get; set; }
}

internal class JsonRpcError
{
  [JsonPropertyName("code")]
  public int Code { get; set; }

  [JsonPropertyName("message")]
  public string Message { get; set; }

  /// <summary>
  /// Optional extra detail beside the numeric code and message.
  /// </summary>
  [JsonPropertyName("data")]
  public object Data { get; set; }
}

/// <summary>
/// MCP tools/call request params
/// </summary>
internal class McpToolCallParams
{
  [JsonPropertyName("name")]
  public string Name { get; set; }

  /// <summary>
  /// Left as raw JSON so each tool can read its own argument shape.
  /// </summary>
  [JsonPropertyName("arguments")]
  public JsonElement? Arguments { get; set; }
}

/// <summary>
/// MCP prompts/get request params
/// </summary>
internal class McpPromptGetParams
{
  [JsonPropertyName("name")]
  public string Name { get; set; }

  /// <summary>
  /// Prompt arguments arrive as a flat name-to-text map.
  /// </summary>
  [JsonPropertyName("arguments")]
  public Dictionary<string, string> Arguments { get; set; }
}

/// <summary>
/// JSON schema of a tool's input object.
/// </summary>
internal class McpInputSchema
{
  [JsonPropertyName("type")]
  public string Type { get; set; } = "object";

  [JsonPropertyName("properties")]
  public Dictionary<string, McpPropertySchema> Properties { get; set; } = new();

  /// <summary>
  /// Starts null, unlike Properties, which starts as an empty dictionary.
  /// </summary>
  [JsonPropertyName("required")]
  public List<string> Required { get; set; }
}

internal class McpPropertySchema
{
  [JsonPropertyName("type")]
  public string Type { get; set; }

  [JsonPropertyName("description")]
  public string Description { get; set; }

  /// <summary>
  /// Schema of each element when the property is an array; Enum lists the allowed string values.
  /// </summary>
  [JsonPropertyName("items")]
  public McpPropertySchema Items { get; set; }

  [JsonPropertyName("enum")]
  public List<string> Enum { get; set; }
}

/// <summary>
/// One content block of a tool result or prompt message.
/// </summary>
internal class McpContent
{
  /// <summary>
  /// Defaults to "text", the only kind this type can carry since it has just a Text field.
  /// </summary>
  [JsonPropertyName("type")]
  public string Type { get; set; } = "text";

  [JsonPropertyName("text")]
  public string Text { get; set; }
}

internal class McpToolDefinition
{
  [JsonPropertyName("name")]
  public string Name { get; set; }

  [JsonPropertyName("description")]
  public string Description { get; set; }

  [JsonPropertyName("inputSchema")]
  public McpInputSchema InputSchema { get; set; }
}

internal class McpPromptDefinition
{
  [JsonPropertyName("name")]
  public string Name { get; set; }

  [JsonPropertyName("description")]
  public string Description { get; set; }

  [JsonPropertyName("arguments")]
  public List<McpPromptArgument> Arguments { get; set; }
}

internal class McpPromptArgument
{
  [JsonPropertyName("name")]
  public string Name { get; set; }

  [JsonPropertyName("description")]
  public string Description { get; set; }

  [JsonPropertyName("required")]
  public bool Required { get; set; }
}

internal class McpPromptGetResult
{
  [JsonPropertyName("description")]
  public string Description { get; set; }

  [JsonPropertyName("messages")]
  public List<McpPromptMessage> Messages { get; set; } = new();
}

internal class McpPromptMessage
{
  [JsonPropertyName("role")]
  public string Role { get; set; }

  [JsonPropertyName("content")]
  public McpContent Content { get; set; }
}

internal class McpResourceDefinition
{
  [JsonPropertyName("uri")]
  public string Uri { get; set; }

  [JsonPropertyName("name")]
  public string Name { get; set; }

  [JsonPropertyName("description")]
  public string Description { get; set; }

  [JsonPropertyName("mimeType")]
  public string MimeType { get; set; }
}

internal class McpResourceContent
{
  [JsonPropertyName("uri")]
  public string Uri { get; set; }

  [JsonPropertyName("mimeType")]
  public string MimeType { get; set; }

  [JsonPropertyName("text")]
  public string Text { get; set; }
}

internal class McpResourceTemplateDefinition
{
  /// <summary>
  /// Like McpResourceDefinition, but with a URI template instead of a fixed URI.
  /// </summary>
  [JsonPropertyName("uriTemplate")]
  public string UriTemplate { get; set; }

  [JsonPropertyName("name")]
  public string Name { get; set; }

  [JsonPropertyName("description")]
  public string Description { get; set; }

  [JsonPropertyName("mimeType")]
  public string MimeType { get; set; }
}

/// <summary>
/// Reads a string, number, boolean, or JSON object/array into a string (numbers and JSON keep
/// their raw text), so a value can be given in whichever form the client prefers.
/// </summary>
internal class JsonNumberAsStringConverter : JsonConverter<string>
{
  /// <summary>
  /// Strings come back as given, true and false as those words, and null as null; numbers, objects
  /// and arrays go to the default branch.
  /// </summary>
  public override string Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
  {
    switch (reader.TokenType)
    {
      case JsonTokenType.String: return reader.GetString();
      case JsonTokenType.True: return "true";
      case JsonTokenType.False: return "false";
      case JsonTokenType.Null: return null;
      default:
        // ParseValue consumes the whole value, leaving the reader past it as a converter must, and
        // the raw text keeps the source form, so 3.50 stays "3.50" and {"a":1} stays that text.
        using (var doc = JsonDocument.ParseValue(ref reader))
          return doc.RootElement.GetRawText();
    }
  }

  public override void Write(Utf8JsonWriter writer, string value, JsonSerializerOptions options)
  {
    // Always writes a JSON string, so a value read from the number 5 is written back as "5".
    writer.WriteStringValue(value);
  }
}
