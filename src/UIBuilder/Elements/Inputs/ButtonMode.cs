using Rhino;
using Rhino.Geometry;
using Bedrock.UIBuilder.Styles;

namespace Bedrock.UIBuilder.Elements.Inputs
{
    public enum ButtonMode
    {
        /// <summary>
        /// Click carries no state; Toggle keeps an on or off state between clicks.
        /// </summary>
        Click,  // Stateless, momentary action
        Toggle, // Stateful, click to turn on/off
    }
}
