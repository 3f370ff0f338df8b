namespace Bedrock.McpServer
{
    /// <summary>
    /// Deserialized input for undo or redo.
    /// </summary>
    internal class UndoRedoInput
    {
        /// <summary>"undo" or "redo".</summary>
        public string Action { get; set; }
    }
}
