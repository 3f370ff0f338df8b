/*
 * Draws a round badge below the lower-right corner of each canvas object whose parameters report
 * GH_ParamData.local data. Visibility reads and writes the InternalizedDataConfig setting. On each
 * render the widget loads the embedded icon once, skips groups and offscreen objects, and asks
 * HasInternalizedData about each remaining object. For each match it draws a white circle and then
 * the icon clipped to that circle.
 */
using System;
using System.Drawing;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Widgets;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;

namespace Bedrock.InternalizedData;

public sealed class InternalizedDataWidget : GH_Widget
{
  public override bool Visible { get => InternalizedDataConfig.Enabled; set => InternalizedDataConfig.Enabled = value; }
  public override string Name => "Internalized Data";
  public override string Description => "Show an indicator on components and parameters that contain internalized data.";

  public override Bitmap Icon_24x24
  {
    get
    {
      // Creates a new bitmap from the embedded resource on every call, or returns null if the
      // resource is missing.
      var res = typeof(InternalizedDataWidget).Assembly.GetManifestResourceStream("Bedrock.Assets.Internalized_24.png");
      if (res is null) return null;
      return new Bitmap(res);
    }
  }

  private Bitmap _icon;
  private const float CirclePadding = 3f;
  private const float VerticalOffset = 6f;

  /// <summary>
  /// Never claims mouse input, so clicks pass through to the canvas.
  /// </summary>
  public override bool Contains(Point pt_control, PointF pt_canvas) => false;

  public override void Render(GH_Canvas canvas)
  {
    var doc = canvas.Document;
    var vp = canvas.Viewport;
    if (doc is null) return;
    // Badges are hidden at or below half the default zoom, and whenever the canvas zoom-fade
    // threshold is zero.
    if (vp.Zoom <= GH_Viewport.ZoomDefault * 0.5f) return;
    if (GH_Canvas.ZoomFadeLow == 0) return;

    if (_icon is null)
    {
      var res = typeof(InternalizedDataWidget).Assembly.GetManifestResourceStream("Bedrock.Assets.Internalized_24.png");
      if (res is null) return;
      _icon = new Bitmap(res);
    }

    foreach (var obj in doc.Objects)
    {
      if (obj is GH_Group) continue;

      var devBounds = obj.Attributes.Bounds;
      // Objects outside the viewport plus a 30-unit margin are skipped before the data check.
      if (!vp.IsVisible(ref devBounds, 30f)) continue;

      if (!HasInternalizedData(obj)) continue;

      var iconW = _icon.Width;
      var iconH = _icon.Height;
      // For a 24x24 icon the diameter is 30 and the radius 15, with the centre at Right+3 and
      // Bottom+21. The circle therefore starts 6 units below the object and overlaps its right
      // edge by 12.
      var diameter = Math.Max(iconW, iconH) + VerticalOffset;
      var circleRadius = diameter * 0.5f;
      var centreX = devBounds.Right - (iconW * 0.5f) + circleRadius;
      var centreY = devBounds.Bottom + VerticalOffset + circleRadius;

      var graphics = canvas.Graphics;
      var prevMode = graphics.SmoothingMode;
      // Saving the smoothing mode and clip lets each badge restore them, so later canvas drawing
      // is unaffected.
      var prevClip = graphics.Clip;
      graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

      using (var bg = new SolidBrush(Color.White))
        graphics.FillEllipse(bg, centreX - circleRadius, centreY - circleRadius, diameter, diameter);

      using (var clipPath = new System.Drawing.Drawing2D.GraphicsPath())
      {
        clipPath.AddEllipse(centreX - circleRadius, centreY - circleRadius, diameter, diameter);
        graphics.SetClip(clipPath, System.Drawing.Drawing2D.CombineMode.Intersect);
      }
      graphics.DrawImage(_icon, centreX - iconW * 0.5f, centreY - iconH * 0.5f, iconW, iconH);
      graphics.Clip = prevClip;
      prevClip.Dispose();
      graphics.SmoothingMode = prevMode;
    }
  }

  private static bool HasInternalizedData(IGH_DocumentObject obj)
  {
    // A component counts when any input holds local data; its outputs are not checked.
    if (obj is IGH_Component comp)
    {
      foreach (var param in comp.Params.Input)
        if (param.DataType == GH_ParamData.@local) return true;
      return false;
    }
    if (obj is IGH_Param standaloneParam)
    {
      // These special parameters never get the badge, whatever their data type.
      if (standaloneParam is Grasshopper.Kernel.Special.GH_NumberSlider) return false;
      if (standaloneParam is Grasshopper.Kernel.Special.GH_BooleanToggle) return false;
      if (standaloneParam is Grasshopper.Kernel.Special.GH_Panel) return false;
      if (standaloneParam is Grasshopper.Kernel.Special.GH_ValueList) return false;
      if (standaloneParam is Grasshopper.Kernel.Special.GH_Relay) return false;
      return standaloneParam.DataType == GH_ParamData.@local;
    }
    return false;
  }
}
