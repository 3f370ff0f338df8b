namespace Bedrock.McpServer
{
    /// <summary>
    /// Fields that do not apply to the target component can be left null.
    /// </summary>
    internal class SetValueInput
    {
        public string ComponentId { get; set; }
        public string Value { get; set; }
        /// <summary>
        /// Nullable so unset limits can be told apart from zero.
        /// </summary>
        public double? Min { get; set; }           // For Number Slider
        public double? Max { get; set; }           // For Number Slider
        public int? DecimalPlaces { get; set; }    // For Number Slider
        public bool? Multiline { get; set; }       // For Panel
        public string TargetParameterName { get; set; }  // For two-pass: target param name
    }

    internal class GetComponentValueInput
    {
        public string ComponentId { get; set; }
    }
}
