/*
 * Turns a tree of UI element descriptions into Eto.Forms controls. Render dispatches on each
 * element's runtime type, recurses through containers, and records each produced control under its
 * element Id. Input controls write user edits back into their element through Report and then
 * raise ValueChanged, so the element tree keeps what the user set. Charts are Drawables that
 * recompute their scaling from element data on every Paint. SetValue and GetValue drive or read
 * controls by Id afterwards, checking the _inputs getter/setter pairs first and then type-matching
 * the control in the control map; both maps fill only while Render runs.
 */
using System;
using System.Collections.Generic;
using Bedrock.UIBuilder.Elements;
using Bedrock.UIBuilder.Elements.Containers;
using Bedrock.UIBuilder.Elements.Inputs;
using Bedrock.UIBuilder.Elements.Visuals;
using Bedrock.UIBuilder.Styles;
using Bedrock.UIBuilder.Utils;
using System_Drawing = System.Drawing;
using Rhino.Geometry;

namespace Bedrock.UIBuilder.Rendering;

// Inside the namespace, so that Eto's names win over the WinForms ones in the global usings.
using Eto.Drawing;
using Eto.Forms;

/// <summary>
/// Renders elements into Eto.Forms controls.
/// </summary>
public class EtoRenderer
{
    /// <summary>
    /// Never null after construction, so every renderer dereferences it without checks.
    /// </summary>
    private readonly GroveTheme _theme;
    /// <summary>
    /// Filled only by Render, keyed by element Id. A second render of the same Id overwrites the
    /// earlier control.
    /// </summary>
    private readonly Dictionary<Guid, Control> _controlMap = new();

    /// <summary>Mapping of element Id to rendered Eto control.</summary>
    public IReadOnlyDictionary<Guid, Control> ControlMap => _controlMap;

    /// <summary>Value access for inputs shown inside a wrapper layout (label + slider and the like).</summary>
    private readonly Dictionary<Guid, (Func<object> Get, Action<object> Set)> _inputs = new();

    /// <summary>Event raised when an input control value changes. Tuple: (elementId, newValue).</summary>
    public event Action<Guid, object> ValueChanged;

    /// <summary>
    /// Initializes a new instance of the <see cref="EtoRenderer"/> class.
    /// </summary>
    /// <param name="theme">The visual theme to use.</param>
    public EtoRenderer(GroveTheme theme)
    {
        // A null theme falls back to the default theme.
        _theme = theme ?? GroveTheme.Default;
    }

    /// <summary>
    /// Render an element tree into an Eto control.
    /// </summary>
    public Control Render(IElement element)
    {
        // A null element yields an empty Panel that is not recorded in the control map, since
        // there is no Id to key it by.
        if (element is null) return new Panel();

        // Unmatched element types still get a placeholder Label, which is recorded like any other
        // control.
        Control result = element switch
        {
            // Containers
            StackElement stack => RenderStack(stack),
            GridElement grid => RenderGrid(grid),
            SplitElement split => RenderSplit(split),
            TabElement tabs => RenderTabs(tabs),
            ScrollElement scroll => RenderScroll(scroll),
            GroupElement group => RenderGroup(group),

            // Inputs
            SliderElement slider => RenderSlider(slider),
            ButtonElement button => RenderButton(button),
            TextBoxElement textBox => RenderTextBox(textBox),
            CheckBoxElement checkBox => RenderCheckBox(checkBox),
            DropDownElement dropDown => RenderDropDown(dropDown),
            RadioGroupElement radioGroup => RenderRadioGroup(radioGroup),
            NumericStepperElement stepper => RenderNumericStepper(stepper),
            ColorPickerElement colorPicker => RenderColorPicker(colorPicker),
            FilePickerElement filePicker => RenderFilePicker(filePicker),
            ToggleElement toggle => RenderToggle(toggle),
            Range2DElement range2d => RenderRange2D(range2d),

            // Visuals
            LabelElement label => RenderLabel(label),
            BarChartElement barChart => RenderBarChart(barChart),
            LineChartElement lineChart => RenderLineChart(lineChart),
            PieChartElement pieChart => RenderPieChart(pieChart),
            BubbleChartElement bubbleChart => RenderBubbleChart(bubbleChart),
            ImageElement image => RenderImage(image),
            DividerElement divider => RenderDivider(divider),
            ProgressBarElement progress => RenderProgressBar(progress),
            MeshElement or MeshGroupElement =>
                new Label { Text = "[Mesh — viewport only]" },

            _ => new Label { Text = "[Unknown element]" }
        };

        // Container renderers call Render on their children first, so children are registered
        // before their parent. For inputs wrapped in a layout, this entry is the wrapper, not the
        // input itself.
        _controlMap[element.Id] = result;
        return result;
    }

    // ========== Container renderers ==========

    private Control RenderStack(StackElement el)
    {
        // Spacing comes from the element, but padding comes from the theme, so every stack gets
        // the same inner margin.
        var layout = new StackLayout
        {
            Orientation = el.Orientation == StackOrientation.Horizontal
                ? Orientation.Horizontal
                : Orientation.Vertical,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            Spacing = (int)el.Spacing,
            Padding = new Padding((int)_theme.Layout.Padding)
        };
        foreach (var child in el.Children)
        {
            // Every child is added with expand set, so no child keeps only its natural size along
            // the stack's axis.
            layout.Items.Add(new StackLayoutItem(Render(child), expand: true));
        }
        return layout;
    }

    private Control RenderGrid(GridElement el)
    {
        var table = new TableLayout
        {
            Spacing = new Size((int)el.Spacing, (int)el.Spacing)
        };

        // Children fill the grid row by row. With 2 rows, 2 columns and 3 children, cells (0,0),
        // (0,1) and (1,0) get children and (1,1) gets an empty Panel. Children beyond Rows ×
        // Columns are never rendered, so they never enter the control map.
        int childIdx = 0;
        for (int row = 0; row < el.Rows; row++)
        {
            var tableRow = new TableRow();
            for (int col = 0; col < el.Columns; col++)
            {
                if (childIdx < el.Children.Count)
                {
                    tableRow.Cells.Add(new TableCell(Render(el.Children[childIdx++]), true));
                }
                else
                {
                    tableRow.Cells.Add(new TableCell(new Panel(), true));
                }
            }
            table.Rows.Add(tableRow);
        }

        return table;
    }

    /// <summary>
    /// A missing First or Second side becomes an empty Panel, so the splitter always has two panes.
    /// </summary>
    private Control RenderSplit(SplitElement el)
    {
        return new Splitter
        {
            Orientation = el.Orientation == SplitOrientation.Horizontal
                ? Orientation.Horizontal
                : Orientation.Vertical,
            Panel1 = el.First is not null ? Render(el.First) : new Panel(),
            Panel2 = el.Second is not null ? Render(el.Second) : new Panel(),
            // With no fixed panel, the relative position is the ratio of the splitter's own size.
            FixedPanel = SplitterFixedPanel.None,
            RelativePosition = el.Ratio
        };
    }

    private Control RenderTabs(TabElement el)
    {
        var tabControl = new TabControl();

        // Names and children are paired by index, and only up to the shorter list. Extra names or
        // children produce no tab.
        int count = Math.Min(el.Names.Count, el.Children.Count);
        for (int i = 0; i < count; i++)
        {
            var tabPage = new TabPage
            {
                Text = el.Names[i],
                Content = Render(el.Children[i])
            };
            tabControl.Pages.Add(tabPage);
        }

        return tabControl;
    }

    private Control RenderScroll(ScrollElement el)
    {
        var scrollable = new Scrollable();
        // A null child becomes an empty Panel, so the Scrollable always has content.
        scrollable.Content = el.Child is not null ? Render(el.Child) : new Panel();
        return scrollable;
    }

    private Control RenderGroup(GroupElement el)
    {
        var groupBox = new GroupBox { Text = el.Title };
        // A null child becomes an empty Panel, as in RenderScroll.
        groupBox.Content = el.Child is not null ? Render(el.Child) : new Panel();
        return groupBox;
    }

    // ========== Input renderers ==========

    private Control RenderSlider(SliderElement el)
    {
        // Use integer slider with mapped range
        int range = el.Step > 0 ? (int)((el.Max - el.Min) / el.Step) : 100;
        // With Min 0, Max 10 and Step 0.3, range = (int)33.3 = 33 positions. The floor of 1 keeps
        // MaxValue above MinValue when Max - Min is smaller than Step or negative.
        range = Math.Max(1, range);

        // Without a positive step the 100 positions share the span, so each is (Max - Min) / 100.
        double min = el.Min, step = el.Step > 0 ? el.Step : (el.Max - el.Min) / range;
        // Rounds to the nearest position. With Min 0, Max 1 and Step 0.1, a value of 0.47 maps to
        // round(4.7) = 5, which reads back as 0.5. When step is zero (Max equals Min and no
        // positive Step), every value maps to the middle position, range / 2.
        int Position(double value) => step > 0 ? (int)Math.Round((value - min) / step) : range / 2;
        var slider = new Slider
        {
            MinValue = 0,
            MaxValue = range,
            Value = Position(el.Value)
        };
        // The control map holds the wrapping StackLayout, not the Slider, so this pair is what
        // lets SetValue and GetValue reach the slider. The setter converts any IConvertible value
        // with the invariant culture.
        _inputs[el.Id] = (() => min + slider.Value * step,
            v => slider.Value = Position(Convert.ToDouble(v, System.Globalization.CultureInfo.InvariantCulture)));

        if (el.Orientation == Elements.Inputs.SliderOrientation.Vertical)
            slider.Orientation = Orientation.Vertical;

        // The label starts from the element's value as given, not the snapped slider position, so
        // the two can differ until the first change.
        var label = new Label { Text = $"{el.Label}: {el.Value:F2}" };

        // The lambda captures min and step, fixed when the slider was rendered. Each
        // event therefore reports min + position * step. With Min 2, Step 0.5 and the slider at 6,
        // that gives 2 + 6 * 0.5 = 5.0.
        slider.ValueChanged += (s, e) =>
        {
            double actual = min + slider.Value * step;
            label.Text = $"{el.Label}: {actual:F2}";
            Report(el, actual);
        };

        return new StackLayout
        {
            Orientation = Orientation.Vertical,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            Spacing = 2,
            Items = { label, slider }
        };
    }

    private Control RenderButton(ButtonElement el)
    {
        var button = new Button { Text = el.Label };
        var id = el.Id;

        // Toggle mode keeps its own on/off state, seeded from el.Value and flipped on each click.
        // Report then writes it back to the element.
        if (el.Mode == ButtonMode.Toggle)
        {
            bool state = el.Value;
            button.Click += (s, e) =>
            {
                state = !state;
                Report(el, state);
            };
        }
        else
        {
            // Momentary mode raises ValueChanged with true directly. It skips Report, so the
            // element's Value is not changed.
            button.Click += (s, e) =>
            {
                ValueChanged?.Invoke(id, true);
            };
        }

        return button;
    }

    private Control RenderTextBox(TextBoxElement el)
    {
        if (el.IsMultiLine)
        {
            var area = new TextArea { Text = el.Value };
            // Live reports on every keystroke. Any other commit mode reports only when
            // Enter is pressed.
            if (el.CommitMode == CommitMode.Live)
                area.TextChanged += (s, e) => Report(el, area.Text);
            else
                area.KeyDown += (s, e) =>
                {
                    // Enter reports the current text; the key is not suppressed, so in a TextArea
                    // it may also insert a line break.
                    if (e.Key == Keys.Enter)
                        Report(el, area.Text);
                };
            return area;
        }
        else
        {
            var tb = new TextBox { Text = el.Value, PlaceholderText = el.Placeholder };
            if (el.CommitMode == CommitMode.Live)
                tb.TextChanged += (s, e) => Report(el, tb.Text);
            else
                tb.KeyDown += (s, e) =>
                {
                    // Only Enter commits. Leaving the box without pressing Enter reports nothing.
                    if (e.Key == Keys.Enter)
                        Report(el, tb.Text);
                };
            return tb;
        }
    }

    private Control RenderCheckBox(CheckBoxElement el)
    {
        var cb = new CheckBox { Text = el.Label, Checked = el.Checked };
        // Eto's Checked is a nullable bool. The indeterminate state (null) is reported as false.
        cb.CheckedChanged += (s, e) => Report(el, cb.Checked ?? false);
        return cb;
    }

    private Control RenderDropDown(DropDownElement el)
    {
        var dd = new DropDown();
        foreach (var item in el.Items)
            dd.Items.Add(item);
        // An out-of-range SelectedIndex, including a negative one, leaves the DropDown at its
        // default selection. This check runs before the handler is attached, so the initial value
        // is not reported.
        if (el.SelectedIndex >= 0 && el.SelectedIndex < el.Items.Count)
            dd.SelectedIndex = el.SelectedIndex;

        // The index reported can be -1 when nothing is selected. Report stores it in the element
        // unchanged.
        dd.SelectedIndexChanged += (s, e) => Report(el, dd.SelectedIndex);
        return dd;
    }

    private Control RenderRadioGroup(RadioGroupElement el)
    {
        // The control map holds this layout, so radio selection is reached through the _inputs
        // pair registered below.
        var layout = new StackLayout { Orientation = Orientation.Vertical, Spacing = 4 };
        RadioButton first = null;
        var buttons = new List<RadioButton>();
        // Registered before the loop; the lambdas capture the list and see the buttons once they
        // are added. The getter returns -1 when no button is checked. The setter checks the button
        // at the given index, which unchecks the others in the group.
        _inputs[el.Id] = (() => buttons.FindIndex(b => b.Checked), v => buttons[Convert.ToInt32(v)].Checked = true);

        for (int i = 0; i < el.Items.Count; i++)
        {
            // Every button after the first is built with the first as its controller, which puts
            // them all in one mutually exclusive group.
            var rb = first is null
                ? new RadioButton { Text = el.Items[i] }
                : new RadioButton(first) { Text = el.Items[i] };
            first ??= rb;

            // Set before the handler is attached, so the initial selection is not reported. A
            // SelectedIndex outside the list leaves every button unchecked.
            if (i == el.SelectedIndex) rb.Checked = true;

            int idx = i;
            rb.CheckedChanged += (s, e) =>
            {
                // CheckedChanged fires both on the button being unchecked and on the one being
                // checked. Only the newly checked button reports its index.
                if (rb.Checked) Report(el, idx);
            };

            layout.Items.Add(rb);
            buttons.Add(rb);
        }

        return layout;
    }

    private Control RenderNumericStepper(NumericStepperElement el)
    {
        var ns = new NumericStepper
        {
            MinValue = el.Min,
            MaxValue = el.Max,
            Increment = el.Increment,
            Value = el.Value,
            DecimalPlaces = el.DecimalPlaces
        };

        // ns.Value is a double, which matches the cast Report applies for NumericStepperElement.
        ns.ValueChanged += (s, e) => Report(el, ns.Value);
        return ns;
    }

    private Control RenderColorPicker(ColorPickerElement el)
    {
        // Eto's FromArgb takes red, green, blue, then alpha.
        var cp = new ColorPicker
        {
            Value = Eto.Drawing.Color.FromArgb(el.Color.R, el.Color.G, el.Color.B, el.Color.A)
        };

        cp.ValueChanged += (s, e) =>
        {
            var c = cp.Value;
            // System.Drawing's FromArgb takes alpha first. The byte components Ab, Rb, Gb and Bb
            // are therefore passed in a different order than in the line above.
            Report(el, System_Drawing.Color.FromArgb(c.Ab, c.Rb, c.Gb, c.Bb));
        };
        return cp;
    }

    private Control RenderFilePicker(FilePickerElement el)
    {
        var fp = new FilePicker { FilePath = el.Value };
        // Fires on every path change, including one set through SetValue.
        fp.FilePathChanged += (s, e) => Report(el, fp.FilePath);
        return fp;
    }

    private Control RenderToggle(ToggleElement el)
    {
        var cb = new CheckBox { Text = el.Label, Checked = el.IsOn };
        cb.CheckedChanged += (s, e) => Report(el, cb.Checked ?? false);
        return cb;
    }

    private Control RenderRange2D(Range2DElement el)
    {
        // Two sliders for X and Y
        var xSlider = new Slider { MinValue = 0, MaxValue = 100 };
        // Each slider holds a percentage of its axis range, truncated to an integer. With XRange
        // 0..10 and X 2.5, the slider is set to 25, which reads back as 0 + 25 / 100 × 10 = 2.5.
        xSlider.Value = (int)((el.Value.X - el.XRange.T0) / (el.XRange.T1 - el.XRange.T0) * 100);

        var ySlider = new Slider { MinValue = 0, MaxValue = 100 };
        ySlider.Value = (int)((el.Value.Y - el.YRange.T0) / (el.YRange.T1 - el.YRange.T0) * 100);

        // The control map holds the wrapping layout, so Range2D values go through this pair. The
        // getter maps both percentages back into their ranges.
        _inputs[el.Id] = (() => new Point2d(el.XRange.T0 + xSlider.Value / 100.0 * (el.XRange.T1 - el.XRange.T0),
                el.YRange.T0 + ySlider.Value / 100.0 * (el.YRange.T1 - el.YRange.T0)),
            v =>
            {
                // A Point3d is accepted and its Z is dropped. Any other type is cast to Point2d
                // and throws if it is not one.
                var p = v is Point3d p3 ? new Point2d(p3.X, p3.Y) : (Point2d)v;
                xSlider.Value = (int)((p.X - el.XRange.T0) / (el.XRange.T1 - el.XRange.T0) * 100);
                ySlider.Value = (int)((p.Y - el.YRange.T0) / (el.YRange.T1 - el.YRange.T0) * 100);
            });
        // Either slider reports the full point, recomputed from both sliders, so X and Y always
        // arrive together.
        xSlider.ValueChanged += (s, e) =>
        {
            double x = el.XRange.T0 + xSlider.Value / 100.0 * (el.XRange.T1 - el.XRange.T0);
            double y = el.YRange.T0 + ySlider.Value / 100.0 * (el.YRange.T1 - el.YRange.T0);
            Report(el, new Point2d(x, y));
        };
        ySlider.ValueChanged += (s, e) =>
        {
            double x = el.XRange.T0 + xSlider.Value / 100.0 * (el.XRange.T1 - el.XRange.T0);
            double y = el.YRange.T0 + ySlider.Value / 100.0 * (el.YRange.T1 - el.YRange.T0);
            Report(el, new Point2d(x, y));
        };

        return new StackLayout
        {
            Orientation = Orientation.Vertical,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            Spacing = 4,
            Items = { new Label { Text = "X" }, xSlider, new Label { Text = "Y" }, ySlider }
        };
    }

    // ========== Visual renderers ==========

    private Control RenderLabel(LabelElement el)
    {
        // el.Text is joined with line breaks for top-to-bottom text and with spaces otherwise.
        string text = string.Join(
            el.Direction == TextDirection.TTB ? "\n" : " ",
            el.Text);

        var label = new Label();
        label.Text = text;
        // Bold and italic flags are OR-ed into one style. The 0 operands stand for no style bit.
        label.Font = new Font(
            _theme.Font.Face,
            (float)_theme.Font.Size,
            (_theme.Font.Bold ? FontStyle.Bold : 0) |
            (_theme.Font.Italic ? FontStyle.Italic : 0));
        label.TextColor = ToEtoColor(_theme.Font.Color);

        return label;
    }

    private Control RenderBarChart(BarChartElement el)
    {
        var drawable = new Drawable { Size = new Size(300, 200) };
        drawable.Paint += (s, pe) =>
        {
            var g = pe.Graphics;
            // Bounds is read on every Paint, so the bars rescale when the Drawable is resized.
            // Only its Width and Height are used.
            var rect = drawable.Bounds;

            // Collect all values
            var allValues = new List<double>();
            // Every branch of the data tree is flattened, in path order, into one series of bars.
            foreach (var path in el.Values.Paths)
                allValues.AddRange(el.Values.Branch(path));

            if (allValues.Count == 0) return;

            // Without a valid ValueRange, min and max start at 0, so the scale always includes
            // zero. For values 3 and 5, min is 0 and max is 5, giving bar heights of 3/5 and 5/5
            // of the height.
            double maxVal = el.ValueRange.IsValid ? el.ValueRange.T1 : 0;
            double minVal = el.ValueRange.IsValid ? el.ValueRange.T0 : 0;

            if (!el.ValueRange.IsValid)
            {
                foreach (var v in allValues)
                {
                    if (v > maxVal) maxVal = v;
                    if (v < minVal) minVal = v;
                }
                // When all values are equal, the span is widened to 1 so the division below has a
                // nonzero range.
                if (Math.Abs(maxVal - minVal) < 1e-10) maxVal = minVal + 1;
            }

            var colors = PaletteGenerator.Generate(_theme.Palette, allValues.Count);
            double barWidth = (double)rect.Width / allValues.Count;
            double range = maxVal - minVal;

            for (int i = 0; i < allValues.Count; i++)
            {
                // Each bar is drawn upward from the bottom edge, because y grows downward. Each
                // bar is 2 px narrower than its slot, leaving a gap between neighbours.
                int barHeight = (int)((allValues[i] - minVal) / range * rect.Height);
                var c = colors[i % colors.Count];
                using var brush = new SolidBrush(ToEtoColor(c));
                g.FillRectangle(brush,
                    (float)(i * barWidth), rect.Height - barHeight,
                    (float)barWidth - 2, barHeight);
            }
        };
        return drawable;
    }

    private Control RenderLineChart(LineChartElement el)
    {
        var drawable = new Drawable { Size = new Size(300, 200) };
        drawable.Paint += (s, pe) =>
        {
            var g = pe.Graphics;
            var rect = drawable.Bounds;

            // Counts branches rather than drawn lines, so a skipped branch still uses up its
            // color.
            int seriesIdx = 0;
            foreach (var path in el.Series.Paths)
            {
                var values = el.Series.Branch(path);
                // A series needs at least two points to draw a segment.
                if (values.Count < 2) { seriesIdx++; continue; }

                // Without a valid ValueRange, each series is scaled to its own min and max, so
                // lines are not on a shared scale.
                double maxV = el.ValueRange.IsValid ? el.ValueRange.T1 : double.MinValue;
                double minV = el.ValueRange.IsValid ? el.ValueRange.T0 : double.MaxValue;
                if (!el.ValueRange.IsValid)
                {
                    foreach (var v in values) { if (v > maxV) maxV = v; if (v < minV) minV = v; }
                    if (Math.Abs(maxV - minV) < 1e-10) maxV = minV + 1;
                }

                double range = maxV - minV;
                // The points spread evenly across the width. Three values on a 300 px Drawable
                // fall at x = 0, 150 and 300.
                double xStep = (double)rect.Width / (values.Count - 1);
                var colors = PaletteGenerator.Generate(_theme.Palette, el.Series.BranchCount);
                var c = colors[seriesIdx % colors.Count];
                using var pen = new Pen(ToEtoColor(c), _theme.Curve.Thickness);

                for (int i = 0; i < values.Count - 1; i++)
                {
                    float x1 = (float)(i * xStep);
                    float y1 = rect.Height - (float)((values[i] - minV) / range * rect.Height);
                    float x2 = (float)((i + 1) * xStep);
                    float y2 = rect.Height - (float)((values[i + 1] - minV) / range * rect.Height);
                    g.DrawLine(pen, x1, y1, x2, y2);
                }

                seriesIdx++;
            }
        };
        return drawable;
    }

    private Control RenderPieChart(PieChartElement el)
    {
        var drawable = new Drawable { Size = new Size(200, 200) };
        drawable.Paint += (s, pe) =>
        {
            var g = pe.Graphics;
            // The pie is centered and sized to the shorter side, with a 10 px margin.
            int size = Math.Min(drawable.Width, drawable.Height);
            float cx = drawable.Width / 2f, cy = drawable.Height / 2f;
            float radius = size / 2f - 10;

            if (el.Values.Count == 0) return;

            double total = 0;
            // Slices use absolute values. For values 1 and -3 the total is 4 and the sweeps are
            // 90° and 270°.
            foreach (double v in el.Values) total += Math.Abs(v);
            if (total <= 0) return;

            var colors = PaletteGenerator.Generate(_theme.Palette, el.Values.Count);
            // Angles are in degrees from the positive x axis. Because y grows downward, slices
            // advance clockwise on screen.
            float startAngle = 0;

            for (int i = 0; i < el.Values.Count; i++)
            {
                float sweep = (float)(Math.Abs(el.Values[i]) / total * 360);
                using var path = new GraphicsPath();

                // InnerRadius is a fraction of the outer radius. The outer arc runs forward and
                // the inner arc runs back, so the closed path forms a ring segment.
                if (el.InnerRadius > 0)
                {
                    float inner = radius * (float)el.InnerRadius;
                    path.AddArc(cx - radius, cy - radius, radius * 2, radius * 2, startAngle, sweep);
                    path.AddArc(cx - inner, cy - inner, inner * 2, inner * 2, startAngle + sweep, -sweep);
                }
                else
                {
                    // Without a hole, the path goes out from the center, along the arc, and back
                    // to the center.
                    path.AddLine(cx, cy,
                        cx + (float)(radius * Math.Cos(startAngle * Math.PI / 180)),
                        cy + (float)(radius * Math.Sin(startAngle * Math.PI / 180)));
                    path.AddArc(cx - radius, cy - radius, radius * 2, radius * 2, startAngle, sweep);
                    path.AddLine(
                        cx + (float)(radius * Math.Cos((startAngle + sweep) * Math.PI / 180)),
                        cy + (float)(radius * Math.Sin((startAngle + sweep) * Math.PI / 180)),
                        cx, cy);
                }

                path.CloseFigure();
                using var brush = new SolidBrush(ToEtoColor(colors[i % colors.Count]));
                g.FillPath(brush, path);
                startAngle += sweep;
            }
        };
        return drawable;
    }

    private Control RenderBubbleChart(BubbleChartElement el)
    {
        var drawable = new Drawable { Size = new Size(300, 200) };
        drawable.Paint += (s, pe) =>
        {
            var g = pe.Graphics;
            // Only indices present in all three lists are plotted.
            int count = Math.Min(el.X.Count, Math.Min(el.Y.Count, el.Size.Count));
            if (count == 0) return;

            double minX = double.MaxValue, maxX = double.MinValue;
            double minY = double.MaxValue, maxY = double.MinValue;
            double maxSize = 0;

            for (int i = 0; i < count; i++)
            {
                if (el.X[i] < minX) minX = el.X[i];
                if (el.X[i] > maxX) maxX = el.X[i];
                if (el.Y[i] < minY) minY = el.Y[i];
                if (el.Y[i] > maxY) maxY = el.Y[i];
                if (el.Size[i] > maxSize) maxSize = el.Size[i];
            }

            if (Math.Abs(maxX - minX) < 1e-10) maxX = minX + 1;
            if (Math.Abs(maxY - minY) < 1e-10) maxY = minY + 1;
            if (maxSize <= 0) maxSize = 1;

            var colors = PaletteGenerator.Generate(_theme.Palette, count);
            for (int i = 0; i < count; i++)
            {
                // X and Y are normalized to the full width and height, so the extreme bubbles are
                // centered on the edges.
                float cx = (float)((el.X[i] - minX) / (maxX - minX) * drawable.Width);
                float cy = drawable.Height - (float)((el.Y[i] - minY) / (maxY - minY) * drawable.Height);
                // The radius scales linearly to at most 20 px, reached by the largest Size.
                float r = (float)(el.Size[i] / maxSize * 20);
                using var brush = new SolidBrush(ToEtoColor(colors[i % colors.Count]));
                g.FillEllipse(brush,
                    cx - r, cy - r, r * 2, r * 2);
            }
        };
        return drawable;
    }

    private Control RenderImage(ImageElement el)
    {
        try
        {
            Eto.Drawing.Image img = null;
            // An in-memory bitmap takes priority over FilePath. It is saved to a PNG stream and
            // read back as an Eto bitmap.
            if (el.Bitmap is not null)
            {
                using var ms = new System.IO.MemoryStream();
                el.Bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                ms.Position = 0;
                img = new Eto.Drawing.Bitmap(ms);
            }
            else if (!string.IsNullOrEmpty(el.FilePath) && System.IO.File.Exists(el.FilePath))
            {
                img = new Eto.Drawing.Bitmap(el.FilePath);
            }

            if (img is not null)
                return new ImageView { Image = img };
        }
        catch { }

        // Reached when there is no usable source, or when loading throws, since the catch swallows
        // the exception.
        return new Label { Text = "[Image not found]" };
    }

    private Control RenderDivider(DividerElement el)
    {
        var drawable = new Drawable();
        // The long axis is given size 0 so the layout decides the length. The short axis gets the
        // line thickness plus 4 px.
        if (el.Orientation == DividerOrientation.Horizontal)
            drawable.Size = new Size(0, (int)el.Thickness + 4);
        else
            drawable.Size = new Size((int)el.Thickness + 4, 0);

        drawable.Paint += (s, pe) =>
        {
            var g = pe.Graphics;
            var c = ToEtoColor(_theme.Curve.Color);
            using var pen = new Pen(c, (float)el.Thickness);
            if (el.Orientation == DividerOrientation.Horizontal)
                g.DrawLine(pen, 0, drawable.Height / 2, drawable.Width, drawable.Height / 2);
            else
                g.DrawLine(pen, drawable.Width / 2, 0, drawable.Width / 2, drawable.Height);
        };
        return drawable;
    }

    private Control RenderProgressBar(ProgressBarElement el)
    {
        // The element value is a fraction clamped to 0..1 and shown as a percentage. 0.375 becomes
        // (int)37.5 = 37.
        var bar = new ProgressBar
        {
            MinValue = 0,
            MaxValue = 100,
            Value = (int)(Math.Max(0, Math.Min(1, el.Value)) * 100)
        };

        if (!string.IsNullOrEmpty(el.Label))
        {
            // Only the labeled form needs this pair, because the control map then holds the
            // layout. The unlabeled ProgressBar is reached through the ProgressBar case in the
            // private SetValue.
            _inputs[el.Id] = (() => bar.Value / 100.0, v => SetValue(bar, v));
            var layout = new StackLayout { Orientation = Orientation.Vertical, Spacing = 2 };
            layout.Items.Add(new Label { Text = el.Label });
            layout.Items.Add(bar);
            return layout;
        }

        return bar;
    }

    // ========== Helpers ==========

    /// <summary>
    /// Writes a control's new value into its element (elements are mutated live, so a re-render
    /// shows what the user set), then raises ValueChanged.
    /// </summary>
    private void Report(IElement el, object value)
    {
        // Each cast must match the runtime type the calling renderer passes. Element types not
        // listed here just raise the event.
        switch (el)
        {
            case SliderElement e: e.Value = (double)value; break;
            case ButtonElement e: e.Value = (bool)value; break;
            case TextBoxElement e: e.Value = (string)value; break;
            case CheckBoxElement e: e.Checked = (bool)value; break;
            case DropDownElement e: e.SelectedIndex = (int)value; break;
            case RadioGroupElement e: e.SelectedIndex = (int)value; break;
            case NumericStepperElement e: e.Value = (double)value; break;
            case ColorPickerElement e: e.Color = (System_Drawing.Color)value; break;
            case FilePickerElement e: e.Value = (string)value; break;
            case ToggleElement e: e.IsOn = (bool)value; break;
            case Range2DElement e: e.Value = (Point2d)value; break;
        }
        // Raised after the element is updated, so handlers read the new value from the element
        // too.
        ValueChanged?.Invoke(el.Id, value);
    }

    private static Eto.Drawing.Color ToEtoColor(System_Drawing.Color c)
    {
        // Eto's FromArgb takes alpha last, unlike System.Drawing's.
        return Eto.Drawing.Color.FromArgb(c.R, c.G, c.B, c.A);
    }

    /// <summary>Set input control value externally (e.g., linked to element outputs).</summary>
    public void SetValue(Guid elementId, object value)
    {
        // _inputs is checked first because for wrapped inputs the control map holds a layout,
        // which the type switch below would not match.
        if (_inputs.TryGetValue(elementId, out var input)) { input.Set(value); return; }
        if (!_controlMap.TryGetValue(elementId, out var control)) return;
        SetValue(control, value);
    }

    private static void SetValue(Control control, object value)
    {
        // A case applies only when the value has exactly the expected runtime type. A DropDown
        // given a double, or a NumericStepper given an int, is left unchanged.
        switch (control)
        {
            case TextBox tb when value is string s: tb.Text = s; break;
            case TextArea ta when value is string s: ta.Text = s; break;
            case CheckBox cb when value is bool b: cb.Checked = b; break;
            case DropDown dd when value is int idx: dd.SelectedIndex = idx; break;
            case NumericStepper ns when value is double dn: ns.Value = dn; break;
            case ColorPicker cp when value is System_Drawing.Color c: cp.Value = ToEtoColor(c); break;
            case ProgressBar pb when value is double p: pb.Value = (int)(Math.Max(0, Math.Min(1, p)) * 100); break;
            case FilePicker fp when value is string f: fp.FilePath = f; break;
        }
    }

    /// <summary>Get current value from input control.</summary>
    public object GetValue(Guid elementId)
    {
        // Returns null for unknown Ids and for controls that hold no input value. Sliders report
        // their value in the element's units.
        if (_inputs.TryGetValue(elementId, out var input)) return input.Get();
        if (!_controlMap.TryGetValue(elementId, out var control)) return null;

        // A CheckBox also covers toggles. ColorPicker values are rebuilt in System.Drawing's
        // alpha-first order.
        return control switch
        {
            TextBox tb => tb.Text,
            TextArea ta => ta.Text,
            CheckBox cb => cb.Checked ?? false,
            DropDown dd => dd.SelectedIndex,
            NumericStepper ns => ns.Value,
            ColorPicker cp => System_Drawing.Color.FromArgb(cp.Value.Ab, cp.Value.Rb, cp.Value.Gb, cp.Value.Bb),
            FilePicker fp => fp.FilePath,
            _ => null
        };
    }
}
