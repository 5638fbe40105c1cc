/*
 * Keeps the build options between sessions and lets the user edit them. MkmkOptions.Get reads the
 * saved NAME=VALUE lines into a new instance. MkMkOptionDlg shows that instance and copies its
 * controls back into it only when closed with OK. Save writes the instance out again, and whether
 * to save is left to the caller. GetFullOptions turns the dialog's current controls into a
 * command-line string, and InputDialog is a separate modal prompt for one trimmed line of text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace QuavaNex.VisualStudio.CATWSDialog
{
    /// <summary>
    /// The build options the user chose last, kept in the user's application data folder.
    /// </summary>
    public class MkmkOptions
    {
        /// <summary>
        /// Get and Save both use this path, so the line format written by one must be the one read
        /// by the other.
        /// </summary>
        private static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "QuavaNex", "MkmkOptions.txt");

        /// <summary>-g: build with debug information.</summary>
        public bool Debug { get; set; }

        /// <summary>-u: update the prerequisite frameworks first.</summary>
        public bool Update { get; set; }

        /// <summary>Options typed by the user, passed as they are.</summary>
        public string Others { get; set; } = "";

        public static MkmkOptions Get()
        {
            var options = new MkmkOptions();
            // With no saved file, every option keeps its default: Debug and Update false and
            // Others empty.
            if (!File.Exists(FilePath))
                return options;
            // Each line splits at its first '=' only, so Others may itself contain '=' ("Others=-D
            // X=1" gives key Others and value "-D X=1"); lines without any '=' are dropped.
            var values = File.ReadAllLines(FilePath).Select(l => l.Split(new[] { '=' }, 2)).Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1]);
            // Save writes bool.ToString(), which is "True" or "False", so only the exact text
            // "True" reads back as set; a missing key or any other value means false.
            options.Debug = values.TryGetValue("Debug", out var debug) && debug == "True";
            options.Update = values.TryGetValue("Update", out var update) && update == "True";
            options.Others = values.TryGetValue("Others", out var others) ? others : "";
            return options;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            // Always writes all three keys and replaces the whole file, so a later Get finds each
            // of them.
            File.WriteAllLines(FilePath, new[] { "Debug=" + Debug, "Update=" + Update, "Others=" + Others });
        }
    }

    /// <summary>
    /// Edits the build options. OK writes the choice back into the options it was given.
    /// </summary>
    public class MkMkOptionDlg : Form
    {
        private readonly MkmkOptions _options;
        private readonly CheckBox _debug = new CheckBox { Text = "Debug (-g)", Location = new Point(10, 10), AutoSize = true };
        private readonly CheckBox _update = new CheckBox { Text = "Update prerequisites (-u)", Location = new Point(10, 35), AutoSize = true };
        private readonly TextBox _others = new TextBox { Location = new Point(10, 85), Width = 300 };

        public MkMkOptionDlg(MkmkOptions options)
        {
            // The dialog edits this instance in place rather than returning a new one.
            _options = options ?? throw new ArgumentNullException("options");
            Text = "Build options";
            ClientSize = new Size(320, 155);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            _debug.Checked = options.Debug;
            _update.Checked = options.Update;
            _others.Text = options.Others;
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(150, 120) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(235, 120) };
            // Enter and Esc close the dialog through these buttons, whose DialogResult values
            // become the form's result.
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.AddRange(new Control[] { _debug, _update, new Label { Text = "Other options", Location = new Point(10, 62), AutoSize = true }, _others, ok, cancel });
            // Closing by Cancel, Esc or the title bar leaves the options untouched; only OK copies
            // the controls back, with Others trimmed.
            FormClosed += (s, e) =>
            {
                if (DialogResult != DialogResult.OK)
                    return;
                _options.Debug = _debug.Checked;
                _options.Update = _update.Checked;
                _options.Others = _others.Text.Trim();
            };
        }

        /// <summary>
        /// The option string of the options as the dialog shows them, for example "-g -u -j 4".
        /// </summary>
        public string GetFullOptions()
        {
            // Reads the controls, not _options, so it reflects the dialog's current state whether
            // or not OK was pressed. Example: Debug checked, Update clear and Others " -j 4 " give
            // "-g -j 4"; nothing chosen gives "".
            var parts = new List<string>();
            if (_debug.Checked)
                parts.Add("-g");
            if (_update.Checked)
                parts.Add("-u");
            if (_others.Text.Trim().Length > 0)
                parts.Add(_others.Text.Trim());
            return string.Join(" ", parts);
        }
    }
}

namespace QuavaNex.VisualStudio.CATWSDialog
{
    /// <summary>
    /// Asks the user for one line of text.
    /// </summary>
    public static class InputDialog
    {
        /// <summary>Returns null when the user cancels.</summary>
        public static string Ask(string title, string prompt, string value)
        {
            // The using block disposes the form once ShowDialog returns; the text box is read
            // before that, inside the block.
            using (var form = new Form { Text = title, ClientSize = new Size(320, 90), FormBorderStyle = FormBorderStyle.FixedDialog })
            {
                var box = new TextBox { Text = value ?? "", Location = new Point(10, 30), Width = 300 };
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(150, 58) };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(235, 58) };
                form.Controls.AddRange(new Control[] { new Label { Text = prompt, Location = new Point(10, 8), AutoSize = true }, box, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                // OK gives the trimmed text, which can be empty; any other way of closing gives
                // null, so callers can tell a cancel from an empty answer.
                return form.ShowDialog() == DialogResult.OK ? box.Text.Trim() : null;
            }
        }
    }
}
