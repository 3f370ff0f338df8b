/*
 * Holds the registry of MCP tools and the JSON shapes exchanged with an MCP client. Tools are
 * stored by name; ListTools turns each one into a definition for a tools/list reply, and CallTool
 * looks a tool up by name and hands it the raw arguments, or returns an error result when the name
 * is unknown. The other classes are plain data holders whose JsonPropertyName attributes fix the
 * camelCase field names on the wire, with defaults such as protocol version and server info set at
 * construction.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Bedrock.McpServer;

/// <summary>
/// MaxItems and IncludeInputs are nullable, so a field missing from the arguments stays distinct
/// from an explicit zero or false.
/// </summary>
internal class GetRuntimeValuesInput
{
  public List<string> ComponentIds { get; set; }
  public string ParameterName { get; set; }
  public int? MaxItems { get; set; }
  public bool? IncludeInputs { get; set; }
}

internal class SetValuesInput
{
  public List<SetValueItem> Operations { get; set; }
}

internal class SetValueItem
{
  public string ComponentId { get; set; }
  public string ComponentNickname { get; set; }
  /// <summary>
  /// A custom converter handles this property; without one, System.Text.Json throws when the JSON
  /// token is a number rather than a string.
  /// </summary>
  [JsonConverter(typeof(JsonNumberAsStringConverter))]
  public string Value { get; set; }
  public double? Min { get; set; }
  public double? Max { get; set; }
  public int? DecimalPlaces { get; set; }
  public bool? Multiline { get; set; }
  public string TargetParameterName { get; set; }
}

/// <summary>
/// Registry of available MCP tools
/// </summary>
internal class McpToolRegistry
{
  /// <summary>
  /// Uses the default case-sensitive string comparer, so "Foo" and "foo" register as two separate
  /// tools.
  /// </summary>
  private readonly Dictionary<string, IMcpTool> _tools = new();

  public void Register(IMcpTool tool)
  {
    // The indexer replaces an existing tool with the same name instead of throwing as Add would,
    // so the last registration wins.
    _tools[tool.Name] = tool;
  }

  public McpToolListResult ListTools()
  {
    var result = new McpToolListResult();
    foreach (var tool in _tools.Values)
    {
      // Tool order follows Dictionary enumeration, which the library does not promise to match
      // registration order.
      result.Tools.Add(new McpToolDefinition
      {
        Name = tool.Name,
        Description = tool.Description,
        InputSchema = tool.InputSchema
      });
    }
    return result;
  }

  public McpToolCallResult CallTool(string name, JsonElement? arguments)
  {
    // A null name makes TryGetValue throw ArgumentNullException rather than reach the unknown-tool
    // result.
    if (!_tools.TryGetValue(name, out var tool))
    {
      // An unknown name comes back as an ordinary result with IsError set, so the caller can send
      // it like any other reply; Content uses a collection initializer that adds to the list the
      // property already creates.
      return new McpToolCallResult
      {
        IsError = true,
        Content = { new McpContent { Text = $"Unknown tool: {name}" } }
      };
    }

    // The arguments go through unchanged and may be null when the request carried none.
    return tool.Execute(arguments);
  }
}

// MCP Protocol Result Types

/// <summary>
/// MCP initialize response result
/// </summary>
internal class McpInitializeResult
{
  [JsonPropertyName("protocolVersion")]
  public string ProtocolVersion { get; set; } = "2024-11-05";

  [JsonPropertyName("capabilities")]
  public McpCapabilities Capabilities { get; set; } = new();

  [JsonPropertyName("serverInfo")]
  public McpServerInfo ServerInfo { get; set; } = new();
}

internal class McpCapabilities
{
  [JsonPropertyName("tools")]
  public McpToolsCapability Tools { get; set; } = new();

  [JsonPropertyName("prompts")]
  public McpPromptsCapability Prompts { get; set; } = new();

  [JsonPropertyName("resources")]
  public McpResourcesCapability Resources { get; set; } = new();
}

internal class McpToolsCapability
{
  /// <summary>
  /// False tells the client that no notification is sent when the tool list changes.
  /// </summary>
  [JsonPropertyName("listChanged")]
  public bool ListChanged { get; set; } = false;
}

internal class McpPromptsCapability
{
  [JsonPropertyName("listChanged")]
  public bool ListChanged { get; set; } = false;
}

internal class McpResourcesCapability
{
  [JsonPropertyName("listChanged")]
  public bool ListChanged { get; set; } = false;
}

internal class McpServerInfo
{
  [JsonPropertyName("name")]
  public string Name { get; set; } = "bedrock-grasshopper";

  [JsonPropertyName("version")]
  public string Version { get; set; } = "0.1.0";
}

/// <summary>
/// MCP tools/list response
/// </summary>
internal class McpToolListResult
{
  [JsonPropertyName("tools")]
  public List<McpToolDefinition> Tools { get; set; } = new();
}

/// <summary>
/// MCP tools/call response result
/// </summary>
internal class McpToolCallResult
{
  /// <summary>
  /// WhenWritingDefault leaves isError out when it is false, so a successful result carries only
  /// content.
  /// </summary>
  [JsonPropertyName("isError")]
  [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
  public bool IsError { get; set; } = false;

  [JsonPropertyName("content")]
  public List<McpContent> Content { get; set; } = new();
}

/// <summary>
/// MCP prompts/list response
/// </summary>
internal class McpPromptListResult
{
  [JsonPropertyName("prompts")]
  public List<McpPromptDefinition> Prompts { get; set; } = new();
}

/// <summary>
/// MCP resources/list response
/// </summary>
internal class McpResourceListResult
{
  [JsonPropertyName("resources")]
  public List<McpResourceDefinition> Resources { get; set; } = new();
}

/// <summary>
/// MCP resources/read request params
/// </summary>
internal class McpResourceReadParams
{
  [JsonPropertyName("uri")]
  public string Uri { get; set; }
}

/// <summary>
/// MCP resources/read response
/// </summary>
internal class McpResourceReadResult
{
  [JsonPropertyName("contents")]
  public List<McpResourceContent> Contents { get; set; } = new();
}

/// <summary>
/// MCP resources/templates/list response
/// </summary>
internal class McpResourceTemplateListResult
{
  [JsonPropertyName("resourceTemplates")]
  public List<McpResourceTemplateDefinition> ResourceTemplates { get; set; } = new();
}
