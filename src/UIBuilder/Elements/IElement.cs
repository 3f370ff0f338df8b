/*
 * Contract for UI elements: identity, rectangle bounds in Rhino geometry, interactivity flag and
 * local style.
 */
using System;
using Rhino.Geometry;

namespace Bedrock.UIBuilder.Elements
{
    public interface IElement
    {
        Guid Id { get; }
        Rectangle3d Bounds { get; set; }
        bool IsInteractive { get; }

        /// <summary>Element-level style override.</summary>
        ElementStyle LocalStyle { get; set; }
    }
}
