/*
 * Renders UI elements into a Rhino display pipeline by checking each element's runtime type.
 * Container types recurse into their children and draw nothing of their own. Charts, progress
 * bars, dividers and meshes become false-colour meshes or lines built from the X and Y of the
 * element's Bounds, at z = 0. Labels and input controls become 2D text at the screen position of
 * their bounds corner. Colours come from the theme, either directly or through PaletteGenerator
 * with one colour per drawn item.
 */
using Rhino.Display;
using Rhino.Geometry;
using Bedrock.UIBuilder.Elements;
using Bedrock.UIBuilder.Styles;
using Bedrock.UIBuilder.Elements.Containers;
using Bedrock.UIBuilder.Elements.Visuals;
using Bedrock.UIBuilder.Elements.Inputs;
using Bedrock.UIBuilder.Utils;

namespace Bedrock.UIBuilder.Rendering;

public static class HudRenderer
{
    public static void Draw(IElement element, DisplayPipeline pipeline, Plane drawPlane, double unitPerPx, GroveTheme theme)
    {
        // Returning on a null element is what lets null children or split halves pass safely
        // through the recursive calls below. A null theme falls back to GroveTheme.Default.
        if (element == null || pipeline == null) return;
        theme = theme ?? GroveTheme.Default;

        // Container elements draw their children
        if (element is StackElement stack) { foreach (var child in stack.Children) Draw(child, pipeline, drawPlane, unitPerPx, theme); return; }
        if (element is GridElement grid) { foreach (var child in grid.Children) Draw(child, pipeline, drawPlane, unitPerPx, theme); return; }
        if (element is SplitElement split) { Draw(split.First, pipeline, drawPlane, unitPerPx, theme); Draw(split.Second, pipeline, drawPlane, unitPerPx, theme); return; }
        if (element is TabElement tab) { foreach (var child in tab.Children) Draw(child, pipeline, drawPlane, unitPerPx, theme); return; }
        if (element is ScrollElement scroll) { Draw(scroll.Child, pipeline, drawPlane, unitPerPx, theme); return; }
        if (element is GroupElement group) { Draw(group.Child, pipeline, drawPlane, unitPerPx, theme); return; }

        // Typed elements
        if (element is LabelElement label) { DrawLabel(label, pipeline, drawPlane, unitPerPx, theme); return; }
        if (element is BarChartElement bar) { DrawBarChart(bar, pipeline, drawPlane, unitPerPx, theme); return; }
        if (element is LineChartElement line) { DrawLineChart(line, pipeline, drawPlane, unitPerPx, theme); return; }
        if (element is PieChartElement pie) { DrawPieChart(pie, pipeline, drawPlane, unitPerPx, theme); return; }
        if (element is ProgressBarElement prog) { DrawProgressBar(prog, pipeline, drawPlane, unitPerPx, theme); return; }
        if (element is DividerElement div) { DrawDivider(div, pipeline, drawPlane, unitPerPx, theme); return; }
        if (element is MeshElement mesh) { DrawMesh(mesh, pipeline, theme); return; }
        if (element is MeshGroupElement meshGrp) { DrawMeshGroup(meshGrp, pipeline, theme); return; }

        // Input elements (Draw as static representation)
        if (element is SliderElement slider) { DrawInputLabel(pipeline, drawPlane, unitPerPx, theme, $"{slider.Label}: {slider.Value:F2}", slider.Bounds); return; }
        if (element is ButtonElement button) { DrawInputLabel(pipeline, drawPlane, unitPerPx, theme, $"[{button.Label}]", button.Bounds); return; }
        if (element is TextBoxElement txt) { DrawInputLabel(pipeline, drawPlane, unitPerPx, theme, txt.Value, txt.Bounds); return; }
        if (element is CheckBoxElement chk) { DrawInputLabel(pipeline, drawPlane, unitPerPx, theme, (chk.Checked ? "☑" : "☐") + " " + chk.Label, chk.Bounds); return; }
        // The format string is built from DecimalPlaces: a value of 3 gives "F3", so 2.5 is shown
        // as "2.500".
        if (element is NumericStepperElement num) { DrawInputLabel(pipeline, drawPlane, unitPerPx, theme, num.Value.ToString("F" + num.DecimalPlaces), num.Bounds); return; }
        // A SelectedIndex of -1, or one at or beyond the item count, shows an empty string instead
        // of indexing the list.
        if (element is DropDownElement dd) { DrawInputLabel(pipeline, drawPlane, unitPerPx, theme, dd.SelectedIndex >= 0 && dd.SelectedIndex < dd.Items.Count ? dd.Items[dd.SelectedIndex] : "", dd.Bounds); return; }
        if (element is ToggleElement tgl) { DrawInputLabel(pipeline, drawPlane, unitPerPx, theme, (tgl.IsOn ? "●" : "○") + " " + tgl.Label, tgl.Bounds); return; }
    }

    /// <summary>
    /// Text parts are joined with line breaks for top-to-bottom direction and with spaces
    /// otherwise. They are drawn from the bounds' first corner at the theme font size, which is
    /// truncated to an int.
    /// </summary>
    private static void DrawLabel(LabelElement el, DisplayPipeline pipeline, Plane plane, double unitPerPx, GroveTheme theme)
    {
        string sep = el.Direction == TextDirection.TTB ? "\n" : " ";
        string drawText = string.Join(sep, el.Text);

        Rectangle3d bounds = el.Bounds;
        Point3d anchor = bounds.Corner(0);

        // The bounds corner is in world units, as the charts are; the viewport takes it to the
        // screen coordinates that 2D text is drawn at.
        pipeline.Draw2dText(drawText, theme.Font.Color, pipeline.Viewport.WorldToClient(anchor), false, (int)theme.Font.Size);
    }

    /// <summary>
    /// Draws one bar per value, with every branch of the tree flattened in path order into one
    /// list. An empty tree draws nothing.
    /// </summary>
    private static void DrawBarChart(BarChartElement el, DisplayPipeline pipeline, Plane plane, double unitPerPx, GroveTheme theme)
    {
        List<double> flatVals = new();
        foreach (var path in el.Values.Paths) flatVals.AddRange(el.Values.Branch(path));
        if (flatVals.Count == 0) return;

        Rectangle3d bounds = el.Bounds;
        double w = bounds.Width, h = bounds.Height;
        double left = bounds.Corner(0).X, bottom = bounds.Corner(0).Y;

        // With no valid ValueRange, both limits start at 0 and then widen to the data, so zero is
        // always inside the range. For values 3 and 5 the range is 0 to 5, and the bars reach 0.6h
        // and h.
        double rangeMax = el.ValueRange.IsValid ? el.ValueRange.T1 : 0;
        double rangeMin = el.ValueRange.IsValid ? el.ValueRange.T0 : 0;

        if (!el.ValueRange.IsValid)
        {
            foreach (double v in flatVals) { if (v > rangeMax) rangeMax = v; if (v < rangeMin) rangeMin = v; }
            // If all values are equal, for example all zeros, the range is widened by 1 so the
            // division below never divides by zero.
            if (Math.Abs(rangeMax - rangeMin) < 1e-10) rangeMax = rangeMin + 1.0;
        }

        List<System.Drawing.Color> colors = PaletteGenerator.Generate(theme.Palette, flatVals.Count);
        // Bars split the width evenly. Each right edge is pulled in by 1.0 unit to leave a gap
        // between neighbours, so with w = 100 and four values each bar is 24 units wide.
        double barWidth = w / flatVals.Count;
        double rangeSize = rangeMax - rangeMin;

        for (int i = 0; i < flatVals.Count; i++)
        {
            double normalizedH = ((flatVals[i] - rangeMin) / rangeSize) * h;
            var mesh = new Mesh();
            mesh.Vertices.Add(left + i * barWidth, bottom, 0);
            mesh.Vertices.Add(left + (i + 1) * barWidth - 1.0, bottom, 0);
            mesh.Vertices.Add(left + (i + 1) * barWidth - 1.0, bottom + normalizedH, 0);
            mesh.Vertices.Add(left + i * barWidth, bottom + normalizedH, 0);
            mesh.Faces.AddFace(0, 1, 2, 3);

            System.Drawing.Color fill = colors[i % colors.Count];
            mesh.VertexColors.CreateMonotoneMesh(fill);
            pipeline.DrawMeshFalseColors(mesh);
        }
    }

    /// <summary>
    /// Draws each branch of Series as its own polyline of segments, coloured from a palette sized
    /// to the branch count.
    /// </summary>
    private static void DrawLineChart(LineChartElement el, DisplayPipeline pipeline, Plane plane, double unitPerPx, GroveTheme theme)
    {
        Rectangle3d bounds = el.Bounds;
        double w = bounds.Width, h = bounds.Height;
        double left = bounds.Corner(0).X, bottom = bounds.Corner(0).Y;

        int branchIdx = 0;
        List<System.Drawing.Color> colors = PaletteGenerator.Generate(theme.Palette, el.Series.BranchCount);

        foreach (var path in el.Series.Paths)
        {
            var vals = el.Series.Branch(path);
            // A branch with fewer than two points has no segment to draw. branchIdx still
            // advances, so colours stay tied to a branch's position.
            if (vals.Count < 2) { branchIdx++; continue; }

            // Without a valid ValueRange, every branch is scaled to its own minimum and maximum,
            // so branches are not drawn on a shared vertical scale.
            double rangeMax = el.ValueRange.IsValid ? el.ValueRange.T1 : double.MinValue;
            double rangeMin = el.ValueRange.IsValid ? el.ValueRange.T0 : double.MaxValue;

            if (!el.ValueRange.IsValid)
            {
                foreach (double v in vals) { if (v > rangeMax) rangeMax = v; if (v < rangeMin) rangeMin = v; }
                if (Math.Abs(rangeMax - rangeMin) < 1e-10) rangeMax = rangeMin + 1.0;
            }

            double range = rangeMax - rangeMin;
            // Points are spread over the full width with count - 1 intervals: five values in a
            // width of 100 give dx = 25.
            double dx = w / (vals.Count - 1);
            var col = colors[branchIdx % colors.Count];

            for (int i = 0; i < vals.Count - 1; i++)
            {
                var p1 = new Point3d(left + i * dx, bottom + ((vals[i] - rangeMin) / range) * h, 0);
                var p2 = new Point3d(left + (i + 1) * dx, bottom + ((vals[i + 1] - rangeMin) / range) * h, 0);
                pipeline.DrawLine(new Line(p1, p2), col, theme.Curve.Thickness);
            }
            branchIdx++;
        }
    }

    /// <summary>
    /// Each slice's angle is proportional to the absolute value of its entry. A total of zero draws
    /// nothing.
    /// </summary>
    private static void DrawPieChart(PieChartElement el, DisplayPipeline pipeline, Plane plane, double unitPerPx, GroveTheme theme)
    {
        if (el.Values.Count == 0) return;

        Rectangle3d bounds = el.Bounds;
        double cx = bounds.Corner(0).X + bounds.Width / 2.0;
        double cy = bounds.Corner(0).Y + bounds.Height / 2.0;
        // The radius fits the smaller side of the bounds, minus 5 units of padding.
        double r = Math.Min(bounds.Width, bounds.Height) / 2.0 - 5.0; // padding

        double total = 0;
        foreach (double v in el.Values) total += Math.Abs(v);
        if (total <= 0) return;

        var colors = PaletteGenerator.Generate(theme.Palette, el.Values.Count);
        double startAngle = 0;
        // Every slice is a fan of 36 triangles, however small its angle. Its vertices are the
        // centre at index 0 followed by 37 arc points, so face s joins the centre to arc points s
        // + 1 and s + 2.
        int segments = 36;

        for (int i = 0; i < el.Values.Count; i++)
        {
            // Slices start at angle 0, along +X, and go counter-clockwise. Values [1, 3] give
            // spans of π/2 and 3π/2.
            double angleSpan = (Math.Abs(el.Values[i]) / total) * 2.0 * Math.PI;

            var mesh = new Mesh();
            mesh.Vertices.Add(cx, cy, 0);
            for (int s = 0; s <= segments; s++)
            {
                double ang = startAngle + angleSpan * ((double)s / segments);
                mesh.Vertices.Add(cx + r * Math.Cos(ang), cy + r * Math.Sin(ang), 0);
            }
            for (int s = 0; s < segments; s++)
            {
                mesh.Faces.AddFace(0, s + 1, s + 2);
            }

            var fill = colors[i % colors.Count];
            mesh.VertexColors.CreateMonotoneMesh(fill);
            pipeline.DrawMeshFalseColors(mesh);
            startAngle += angleSpan;
        }
    }

    private static void DrawProgressBar(ProgressBarElement el, DisplayPipeline pipeline, Plane plane, double unitPerPx, GroveTheme theme)
    {
        Rectangle3d bounds = el.Bounds;
        double x = bounds.Corner(0).X;
        double y = bounds.Corner(0).Y;
        double w = bounds.Width;
        double h = bounds.Height;

        // Value is clamped to 0–1: 1.3 draws a full bar, and -0.2 draws a fill of zero width.
        double pct = Math.Max(0, Math.Min(1.0, el.Value));

        // The background quad in the border colour is drawn first so that the accent fill drawn
        // after it shows on top.
        var background = new Mesh();
        background.Vertices.Add(x, y, 0);
        background.Vertices.Add(x + w, y, 0);
        background.Vertices.Add(x + w, y + h, 0);
        background.Vertices.Add(x, y + h, 0);
        background.Faces.AddFace(0, 1, 2, 3);
        background.VertexColors.CreateMonotoneMesh(theme.Input.Border);
        pipeline.DrawMeshFalseColors(background);

        var fill = new Mesh();
        double fillW = w * pct;
        fill.Vertices.Add(x, y, 0);
        fill.Vertices.Add(x + fillW, y, 0);
        fill.Vertices.Add(x + fillW, y + h, 0);
        fill.Vertices.Add(x, y + h, 0);
        fill.Faces.AddFace(0, 1, 2, 3);
        fill.VertexColors.CreateMonotoneMesh(theme.Input.AccentColor);
        pipeline.DrawMeshFalseColors(fill);
    }

    private static void DrawDivider(DividerElement el, DisplayPipeline pipeline, Plane plane, double unitPerPx, GroveTheme theme)
    {
        Rectangle3d bounds = el.Bounds;
        // A horizontal divider runs between the X values of corners 0 and 1, at the vertical
        // middle of the bounds. A vertical divider runs between the Y values of corners 0 and 2,
        // at the horizontal middle. The thickness is truncated to an int, so 1.7 draws at 1.
        if (el.Orientation == DividerOrientation.Horizontal)
        {
            double cy = bounds.Corner(0).Y + bounds.Height / 2.0;
            pipeline.DrawLine(
                new Line(new Point3d(bounds.Corner(0).X, cy, 0), new Point3d(bounds.Corner(1).X, cy, 0)),
                theme.Curve.Color, (int)el.Thickness);
        }
        else
        {
            double cx = bounds.Corner(0).X + bounds.Width / 2.0;
            pipeline.DrawLine(
                new Line(new Point3d(cx, bounds.Corner(0).Y, 0), new Point3d(cx, bounds.Corner(2).Y, 0)),
                theme.Curve.Color, (int)el.Thickness);
        }
    }

    private static void DrawMesh(MeshElement el, DisplayPipeline pipeline, GroveTheme theme)
    {
        if (el.Mesh == null) return;

        // Apply explicit per-vertex colors when they match the vertex count
        if (el.VertexColors.Count == el.Mesh.Vertices.Count)
        {
            // This writes to the vertex colours of the element's own mesh object, so the colours
            // stay on that mesh after the frame. When the counts differ, the mesh's existing
            // colours are used as they are.
            el.Mesh.VertexColors.Clear();
            foreach (var c in el.VertexColors) el.Mesh.VertexColors.Add(c);
        }
        pipeline.DrawMeshFalseColors(el.Mesh);
    }

    /// <summary>
    /// Every mesh is recoloured with a single palette colour chosen by its list index. A null entry
    /// is skipped but still uses up its index, so the colours of later meshes do not shift.
    /// </summary>
    private static void DrawMeshGroup(MeshGroupElement el, DisplayPipeline pipeline, GroveTheme theme)
    {
        var baseCols = PaletteGenerator.Generate(theme.Palette, el.Meshes.Count);
        for (int i = 0; i < el.Meshes.Count; i++)
        {
            Mesh m = el.Meshes[i];
            if (m == null) continue;
            m.VertexColors.CreateMonotoneMesh(baseCols[i % baseCols.Count]);
            pipeline.DrawMeshFalseColors(m);
        }
    }

    /// <summary>
    /// Shared text path for the input controls. It draws at the client-space position of the
    /// bounds' first corner, in the theme font colour and size.
    /// </summary>
    private static void DrawInputLabel(DisplayPipeline pipeline, Plane plane, double unitPerPx, GroveTheme theme, string text, Rectangle3d bounds)
    {
        Point3d anchor = bounds.Corner(0);
        pipeline.Draw2dText(text, theme.Font.Color, pipeline.Viewport.WorldToClient(anchor), false, (int)theme.Font.Size);
    }
}
