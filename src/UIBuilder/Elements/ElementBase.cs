/*
 * Base for UI elements: each instance gets a new Guid, plus world-space bounds, an optional local
 * style and an interactivity flag.
 */
using Rhino.Geometry;

namespace Bedrock.UIBuilder.Elements;

public abstract class ElementBase : IElement
{
    public Guid Id { get; } = Guid.NewGuid();

    public Rectangle3d Bounds { get; set; }

    public abstract bool IsInteractive { get; }
    public ElementStyle LocalStyle { get; set; }
}
