/*
 * Drives the Program form through xUnit. Each test shows a fresh form and feeds it PNG files
 * written to a private temp folder, by raising its protected drag-and-drop handlers through
 * reflection. It then clicks buttons and compares the text box output with exact expected strings.
 * Message boxes opened during an action are recorded and closed by a timer in Boxes, so modal
 * dialogs don't stall a test.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ProgramTests : IDisposable
{
    // Picture P, 3×2: row 0 red, red, blue; row 1 (200,100,50), white, white.
    static readonly Color[,] P =
    {
        { Color.FromArgb(255, 0, 0), Color.FromArgb(255, 0, 0), Color.FromArgb(0, 0, 255) },
        { Color.FromArgb(200, 100, 50), Color.FromArgb(255, 255, 255), Color.FromArgb(255, 255, 255) }
    };
    /// <summary>
    /// Each pixel becomes two █ characters, and a run of equal colours shares one tag, so red, red
    /// gives [color=#ff0000]████; each row ends with \n and the text closes with a black tag on its
    /// own line.
    /// </summary>
    const string PText = "[color=#ff0000]████[color=#0000ff]██\n[color=#c86432]██[color=#ffffff]████\n[color=#000000]\n";

    /// <summary>
    /// A new temp folder per test instance, removed recursively with every written picture in
    /// Dispose.
    /// </summary>
    readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
    readonly Program form = new Program();

    public ProgramTests()
    {
        // Showing the form and pumping messages creates its controls, so the lookups below can
        // find them.
        form.Show();
        Application.DoEvents();
    }

    public void Dispose()
    {
        form.Dispose();
        Directory.Delete(folder, true);
    }

    /// <summary>
    /// Recursive walk, parent before children, so controls nested inside containers are found too.
    /// </summary>
    IEnumerable<Control> All(Control parent) =>
        parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

    TextBox Output => form.Controls.OfType<TextBox>().Single();
    /// <summary>
    /// Single throws unless exactly one other text box exists anywhere in the form.
    /// </summary>
    TextBox Chance => All(form).OfType<TextBox>().Single(t => t != Output);
    Label Warning => form.Controls.OfType<Label>().Single(l => l.ForeColor == Color.Red);
    /// <summary>
    /// Joining Lines with \n makes comparisons independent of the line break the text box stores.
    /// </summary>
    string OutputText => string.Join("\n", Output.Lines);

    Button ButtonOf(string text) => All(form).OfType<Button>().Single(b => b.Text == text);

    string Picture(string name, Color[,] pixels)
    {
        string path = Path.Combine(folder, name);
        // pixels is indexed [row, column], so dimension 1 is the width and dimension 0 the height.
        using (var bmp = new Bitmap(pixels.GetLength(1), pixels.GetLength(0)))
        {
            for (int y = 0; y < bmp.Height; y++)
                for (int x = 0; x < bmp.Width; x++)
                    bmp.SetPixel(x, y, pixels[y, x]);
            bmp.Save(path, ImageFormat.Png);
        }
        return path;
    }

    DragDropEffects Raise(string handler, IDataObject data)
    {
        // The effect starts as None, so the returned value is whatever the handler sets.
        var args = new DragEventArgs(data, 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
        // OnDragDrop and OnDragEnter are protected, so they are invoked through reflection on
        // Control.
        typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { args });
        Application.DoEvents();
        return args.Effect;
    }

    void Drop(string path) =>
        Raise("OnDragDrop", new DataObject(DataFormats.FileDrop, new[] { path }));

    // Runs the action and returns "caption: message" of each message box it opened, closing them.
    List<string> Boxes(Action action)
    {
        var seen = new List<string>();
        var timer = new Timer { Interval = 50 };
        // Ticks run on the UI thread while a modal box pumps messages; every open form other than
        // the main one is recorded and closed, and a missing field yields null, leaving only the
        // caption and a colon.
        timer.Tick += (s, e) =>
        {
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f != form).ToList())
            {
                // Mono's MessageBox form keeps its message in this field.
                var message = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                seen.Add(box.Text + ": " + message?.GetValue(box));
                box.Close();
            }
        };
        timer.Start();
        try { action(); }
        finally { timer.Dispose(); }
        return seen;
    }

    [Fact]
    public void DroppedPictureIsShownAndWrittenAsText()
    {
        string p = Picture("p.png", P);
        Drop(p);
        Assert.Equal(PText, OutputText);
        Assert.Equal(new Size(3, 2), form.Controls.OfType<PictureBox>().Single().Image.Size);
        Assert.Equal("", Warning.Text);

        // Default Color arrays 20 and 19 pixels wide: 20 raises the warning and 19 clears it
        // again.
        Drop(Picture("wide.png", new Color[1, 20]));
        Assert.NotEqual("", Warning.Text);
        Drop(Picture("narrow.png", new Color[1, 19]));
        Assert.Equal("", Warning.Text);

        // Reloads P so the failed load below can be checked against its text.
        Drop(p);
        string notImage = Path.Combine(folder, "note.png");
        File.WriteAllText(notImage, "not a picture");
        // A file that isn't an image opens one captionless box and leaves the previous output in
        // place.
        Assert.Equal(new[] { ": Неможливо завантажити зображення." }, Boxes(() => Drop(notImage)));
        Assert.Equal(PText, OutputText);

        // Drag enter accepts any file drop, image or not, and refuses plain text.
        Assert.Equal(DragDropEffects.Copy, Raise("OnDragEnter", new DataObject(DataFormats.FileDrop, new[] { notImage })));
        Assert.Equal(DragDropEffects.None, Raise("OnDragEnter", new DataObject(DataFormats.Text, "text")));
    }

    [Fact]
    public void FiltersStartFromTheDroppedPicture()
    {
        Drop(Picture("p.png", P));
        var expected = new Dictionary<string, string>
        {
            ["Чорно-біле"] = "[color=#4c4c4c]████[color=#1c1c1c]██\n[color=#7c7c7c]██[color=#ffffff]████",
            ["Старе фото"] = "[color=#645845]████[color=#302a21]██\n[color=#a49272]██[color=#ffffee]████",
            ["Інвертування кольорів"] = "[color=#00ffff]████[color=#ffff00]██\n[color=#379bcd]██[color=#000000]████",
        };
        foreach (var filter in expected)
        {
            // Applying another filter first shows each filter starts from the dropped picture, not
            // the current output; inverting (200,100,50) gives (55,155,205), which is #379bcd.
            ButtonOf("Чорно-біле").PerformClick();
            ButtonOf(filter.Key).PerformClick();
            Assert.Equal(filter.Value + "\n[color=#000000]\n", OutputText);
        }
        ButtonOf("Звичайний").PerformClick();
        Assert.Equal(PText, OutputText);
    }

    [Fact]
    public void StylesChangeTheCharacters()
    {
        Drop(Picture("p.png", P));
        ButtonOf("Напівпрозорість").PerformClick();
        Assert.Equal(PText.Replace('█', '▓'), OutputText);

        // With chance 0 the style keeps █ but gives each pixel its own tag instead of merging
        // runs.
        string atZero = "[color=#ff0000]██[color=#ff0000]██[color=#0000ff]██\n" +
            "[color=#c86432]██[color=#ffffff]██[color=#ffffff]██\n[color=#000000]\n";
        ButtonOf("Псування").PerformClick();
        Assert.Equal(atZero, OutputText);

        Chance.Text = "100";
        ButtonOf("Псування").PerformClick();
        // At 100 every pixel is drawn as ░░ or ▓▓; the exact output isn't fixed, so only its shape
        // is checked.
        Assert.Matches(new Regex(@"^((\[color=#[0-9a-f]{6}\](░░|▓▓)){3}\n){2}\[color=#000000\]\n$"), OutputText);

        foreach (string wrong in new[] { "abc", "101" })
        {
            Chance.Text = wrong;
            var boxes = Boxes(() => ButtonOf("Псування").PerformClick());
            // Non-numeric or out-of-range input shows one error box, resets the field to 0 and
            // redraws as at chance 0.
            Assert.StartsWith("Помилка введення: ", Assert.Single(boxes));
            Assert.Equal("0", Chance.Text);
            Assert.Equal(atZero, OutputText);
        }
    }

    [Fact]
    public void FilterBeforeDropAsksForAPicture()
    {
        // Before any drop, one box asks for a picture and the output stays empty.
        var boxes = Boxes(() => ButtonOf("Чорно-біле").PerformClick());
        Assert.StartsWith(": Будь ласка,завантажте зображення", Assert.Single(boxes));
        Assert.Equal("", Output.Text);
    }

    [Fact]
    public void CopyPutsTheTextOnTheClipboard()
    {
        // Copying with no picture loaded must not throw.
        ButtonOf("Копіювати").PerformClick();
        Drop(Picture("p.png", P));
        ButtonOf("Копіювати").PerformClick();
        // Compares with Text, not OutputText, so the clipboard must hold the text box content
        // unchanged.
        Assert.Equal(Output.Text, Clipboard.GetText());
    }
}
