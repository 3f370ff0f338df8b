/*
 * Modal dialog for editing the group presets, with one row per GroupPresetConfig slot labelled by
 * its Alt+number. Each row has a colour swatch button, an alpha box and a name box. Edits go into
 * the _colors working array and the text boxes, not into the config. Nothing is saved until
 * ApplySettings writes every slot's colour and name back and persists the settings. The form
 * itself never calls ApplySettings.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Bedrock.Commands
{
    internal sealed class QuickGroupSettingsForm : Form
    {
        private readonly Button[] _colorButtons = new Button[GroupPresetConfig.SlotCount];
        private readonly NumericUpDown[] _alphaInputs = new NumericUpDown[GroupPresetConfig.SlotCount];
        private readonly TextBox[] _nameInputs = new TextBox[GroupPresetConfig.SlotCount];
        /// <summary>
        /// Holds the full ARGB colour for each slot. The swatch shows it opaque, and the alpha
        /// appears only in the number box.
        /// </summary>
        private readonly Color[] _colors = new Color[GroupPresetConfig.SlotCount];

        public QuickGroupSettingsForm()
        {
            Text = "Quick Group Presets";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;

            // Running top coordinate: the header takes 32, and each slot row advances another 32.
            var y = 12;

            var headerSlot = new Label
            {
                Text = "Slot",
                Left = 12,
                Top = y,
                Width = 50,
                Font = new Font(Font, FontStyle.Bold)
            };
            var headerColor = new Label
            {
                Text = "Color",
                Left = 62,
                Top = y,
                Width = 60,
                Font = new Font(Font, FontStyle.Bold)
            };
            var headerAlpha = new Label
            {
                Text = "Opacity",
                Left = 126,
                Top = y,
                Width = 110,
                Font = new Font(Font, FontStyle.Bold)
            };
            var headerName = new Label
            {
                Text = "Name",
                Left = 240,
                Top = y,
                Width = 180,
                Font = new Font(Font, FontStyle.Bold)
            };
            Controls.AddRange(new Control[] { headerSlot, headerColor, headerAlpha, headerName });
            y += 32;

            for (int i = 0; i < GroupPresetConfig.SlotCount; i++)
            {
                // Copied per iteration so each event lambda captures its own slot. Capturing i
                // would leave every handler seeing the loop's final value.
                var slot = i;
                _colors[slot] = GroupPresetConfig.GetColor(slot);

                var lbl = new Label
                {
                    Text = $"Alt+{slot + 1}",
                    Left = 12,
                    Top = y + 4,
                    Width = 50,
                    AutoSize = false
                };
                Controls.Add(lbl);

                var btn = new Button
                {
                    Left = 62,
                    Top = y,
                    Width = 60,
                    Height = 28,
                    FlatStyle = FlatStyle.Flat,
                    BackColor = Color.FromArgb(255, _colors[slot]),
                };
                btn.FlatAppearance.BorderSize = 1;
                btn.Click += (s, e) =>
                {
                    using var cd = new ColorDialog();
                    cd.Color = btn.BackColor;
                    cd.FullOpen = true;
                    cd.AnyColor = true;
                    if (cd.ShowDialog(this) == DialogResult.OK)
                    {
                        btn.BackColor = cd.Color;
                        // The picked RGB is combined with the alpha box's current value, so the
                        // opacity is kept from the box rather than taken from the dialog.
                        _colors[slot] = Color.FromArgb(
                            (int)_alphaInputs[slot].Value,
                            cd.Color.R, cd.Color.G, cd.Color.B);
                    }
                };
                _colorButtons[slot] = btn;
                Controls.Add(btn);

                var alphaLbl = new Label
                {
                    Text = "Alpha:",
                    Left = 126,
                    Top = y + 4,
                    Width = 50,
                    AutoSize = false
                };
                Controls.Add(alphaLbl);

                var alpha = new NumericUpDown
                {
                    Left = 176,
                    Top = y + 2,
                    Width = 60,
                    Minimum = 0,
                    Maximum = 255,
                    Value = _colors[slot].A,
                };
                alpha.ValueChanged += (s, e) =>
                {
                    // Changing the alpha keeps the slot's RGB.
                    _colors[slot] = Color.FromArgb((int)alpha.Value,
                        _colors[slot].R, _colors[slot].G, _colors[slot].B);
                };
                _alphaInputs[slot] = alpha;
                Controls.Add(alpha);

                var txt = new TextBox
                {
                    Left = 240,
                    Top = y + 2,
                    Width = 180,
                    Text = GroupPresetConfig.GetName(slot),
                };
                _nameInputs[slot] = txt;
                Controls.Add(txt);

                y += 32;
            }

            y += 8;
            // 432 is the name column's right edge (240 + 180 = 420) plus a 12 margin.
            var formW = 432;
            var okBtn = new Button
            {
                Text = "OK",
                DialogResult = DialogResult.OK,
                Width = 75,
                Height = 28,
                Left = formW - 75 - 75 - 8 - 12,
                Top = y
            };
            var cancelBtn = new Button
            {
                Text = "Cancel",
                DialogResult = DialogResult.Cancel,
                Width = 75,
                Height = 28,
                Left = formW - 75 - 12,
                Top = y
            };
            Controls.AddRange(new Control[] { okBtn, cancelBtn });
            AcceptButton = okBtn;
            CancelButton = cancelBtn;

            // Client height is the buttons' bottom edge plus a 12 margin.
            ClientSize = new Size(formW, y + 28 + 12);
        }

        public void ApplySettings()
        {
            for (int i = 0; i < GroupPresetConfig.SlotCount; i++)
            {
                GroupPresetConfig.SetColor(i, _colors[i]);
                // Names are written exactly as typed, including empty text.
                GroupPresetConfig.SetName(i, _nameInputs[i].Text);
            }
            // Persists the updated settings so the presets outlive the session.
            Grasshopper.Instances.Settings.WritePersistentSettings();
        }
    }
}
