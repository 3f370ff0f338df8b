/*
 * Holds the arguments for creating a script component: its language and code, an optional nickname
 * and position, and the input and output parameters it should expose, each given as a
 * ScriptParameterDef.
 */
using System.Collections.Generic;

namespace Bedrock.McpServer
{
    internal class CreateScriptInput
    {
        public string ComponentId { get; set; }
        public string Language { get; set; }
        public string Code { get; set; }
        public string Nickname { get; set; }
        /// <summary>
        /// X and Y are nullable, so an omitted coordinate can be told apart from zero.
        /// </summary>
        public float? X { get; set; }
        public float? Y { get; set; }
        public List<ScriptParameterDef> Inputs { get; set; }
        public List<ScriptParameterDef> Outputs { get; set; }
    }

    internal class ScriptParameterDef
    {
        public string Name { get; set; }
        public string TypeHint { get; set; }
        public string Access { get; set; }
    }
}
