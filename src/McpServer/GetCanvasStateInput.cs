/*
 * Carries the filters and detail options for a canvas state query. The nullable fields let an
 * omitted filter be told apart from false or zero, and Region gives a rectangle by its minimum and
 * maximum corners.
 */
using System.Collections.Generic;

namespace Bedrock.McpServer
{
    /// <summary>
    /// Deserialized input for get_canvas_state.
    /// </summary>
    internal class GetCanvasStateInput
    {
        public string Detail { get; set; }
        public List<string> ComponentIds { get; set; }
        public bool? Selection { get; set; }
        public string Category { get; set; }
        public string NameFilter { get; set; }
        public bool? HasErrors { get; set; }
        public GetCanvasStateRegion Region { get; set; }
        public int? MaxComponents { get; set; }
        public List<string> Fields { get; set; }
    }

    internal class GetCanvasStateRegion
    {
        public float MinX { get; set; }
        public float MinY { get; set; }
        public float MaxX { get; set; }
        public float MaxY { get; set; }
    }
}
