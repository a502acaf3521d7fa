/*
 * Turns a dropped image into text made of colour tags and block characters, with one tag for each
 * run of equal pixels and two characters per pixel, ready to paste as a picture. A drop stores the
 * image in originalImage. Each filter button runs ApplyTransformation on a fresh copy of it, so
 * filters never stack. DisplayImageAndConvert shows the result and calls ConvertImageToText, which
 * splits each row into runs and passes them to AppendPixelString. Translucency and Corrupted
 * change only the characters written, not the pixels, and Corrupted reads its percentage from the
 * text box at conversion time.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Text;

class Program : Form
{
    PictureBox pictureBox;
    TextBox outputBox;
    Label warningLabel;
    FlowLayoutPanel controlPanel;
    TextBox pixelChanceTextBox;
    Label infoLabel; // Метка для повідомлення

    /// <summary>
    /// The image as dropped. Filters read it but never write to it, and it is replaced and disposed
    /// only on the next successful drop.
    /// </summary>
    Bitmap originalImage;

    public Program()
    {
        Text = "Створення картинок на папері для SS14 ";
        Width = 889;
        Height = 566;
        // AllowDrop lets the form receive the DragEnter and DragDrop handlers attached at the end
        // of the constructor.
        AllowDrop = true;

        pictureBox = new PictureBox
        {
            Location = new Point(10, 10),
            Size = new Size(300, 300),
            SizeMode = PictureBoxSizeMode.Zoom,
            BorderStyle = BorderStyle.FixedSingle
        };

        outputBox = new TextBox
        {
            Multiline = true,
            ScrollBars = ScrollBars.Vertical,
            Location = new Point(10, 320),
            Width = 851,
            Height = 188,
            Font = new Font(FontFamily.GenericMonospace, 8),
            ReadOnly = true
        };

        warningLabel = new Label
        {
            Location = new Point(320, 10),
            AutoSize = true,
            ForeColor = Color.Red
        };


        // Панель керування
        controlPanel = new FlowLayoutPanel
        {
            Location = new Point(320, 40),
            Size = new Size(150, 260),
            AutoScroll = true,
            FlowDirection = FlowDirection.TopDown,
            Padding = new Padding(5)
        };

        // Кнопки
        Button btnNone = new Button { Text = "Звичайний", Width = 120 };
        btnNone.Click += (sender, e) => ApplyTransformation(TransformationType.None);
        controlPanel.Controls.Add(btnNone);

        Button btnBlackWhite = new Button { Text = "Чорно-біле", Width = 120 };
        btnBlackWhite.Click += (sender, e) => ApplyTransformation(TransformationType.BlackAndWhite);
        controlPanel.Controls.Add(btnBlackWhite);

        Button btnOldPhoto = new Button { Text = "Старе фото",  Width = 120 };
        btnOldPhoto.Click += (sender, e) => ApplyTransformation(TransformationType.Sepia);
        controlPanel.Controls.Add(btnOldPhoto);



        Button btnTranslucency = new Button { Text = "Напівпрозорість", Width = 120 };
        btnTranslucency.Click += (sender, e) => ApplyTransformation(TransformationType.Translucency);
        controlPanel.Controls.Add(btnTranslucency);



        Button btnCorrupted = new Button { Text = "Псування", Width = 120 };
        btnCorrupted.Click += (sender, e) => ApplyTransformation(TransformationType.Corrupted);
        controlPanel.Controls.Add(btnCorrupted);

        controlPanel.Controls.Add(new Label
        {
            Text = "Шанс псування (%):",
            AutoSize = true,
            Margin = new Padding(0, 5, 0, 0)
        });

        
        // Read only when the Corrupted filter converts, so editing it has no effect until that
        // button is pressed again.
        pixelChanceTextBox = new TextBox
        {
            Width = 50,
            Text = "0",
            Margin = new Padding(0, 0, 0, 5)
        };
        controlPanel.Controls.Add(pixelChanceTextBox);

        Button btnInvertColors = new Button { Text = "Інвертування кольорів", Width = 120 };
        btnInvertColors.Click += (sender, e) => ApplyTransformation(TransformationType.InvertColors);
        controlPanel.Controls.Add(btnInvertColors);


        //копіювання
        Button btnCopy = new Button { Text = "Копіювати", Width = 120 };
        btnCopy.Click += (sender, e) =>
        {
            // The whole output, including the final colour reset, is copied. Before any picture
            // there is nothing to copy, and the clipboard takes no empty text.
            if (outputBox.Text.Length > 0)
                Clipboard.SetText(outputBox.Text);
        };
        controlPanel.Controls.Add(btnCopy);

        
        // Placed to the right of the control panel: 320 + 150 + 20 puts it at x = 490.
        infoLabel = new Label
        {
            Text = "Привіт , невідомий користувачу\n" +
            "Це версія програми 1.0.0.\n" +
            "Я думаю додати щось новеньке пізніше.\n" +
            "Сподіваюся, що вам подобається!\n" +
            "Коротка інструкція\n1)перетягніть бажане фото в це вікно \n(бажано не ширше 19 пікселів)\n" +
            "2)обрати фільтр який ви бажаєте\n"+"3) натисніть на кнопку КОПІЮВАТИ \n" + 
            "4)вставте на листок в грі.\n "+
            "Старався зробити все максимально інтуїтивно. " +
            "\nЗ повагою Orest" ,
            Location = new Point(controlPanel.Location.X + controlPanel.Width + 20, 40), // Справа від панелі
            AutoSize = true,
            Width = 400, // Ширина для повідомлення
            Font = new Font("Arial", 10, FontStyle.Italic) // Шрифт повідомлення
        };

        // These two lines override the position and width set above: the box sits 10 pixels below
        // the picture, at y = 320, and spans the client area less 10 pixels on each side.
        outputBox.Location = new Point(pictureBox.Location.X, pictureBox.Location.Y + pictureBox.Height + 10);
        outputBox.Width = this.ClientSize.Width - outputBox.Location.X * 2; // Розтягування текстового блоку

        Controls.Add(pictureBox);
        Controls.Add(outputBox);
        Controls.Add(warningLabel);
        Controls.Add(controlPanel);
        Controls.Add(infoLabel); 


        DragEnter += OnDragEnter;
        DragDrop += OnDragDrop;
    }

    private void OnDragEnter(object sender, DragEventArgs e)
    {
        // Setting Effect to Copy for file drops is what lets DragDrop fire; any other data keeps
        // the default None and is refused.
        if (e.Data.GetDataPresent(DataFormats.FileDrop))
            e.Effect = DragDropEffects.Copy;
    }

    private void OnDragDrop(object sender, DragEventArgs e)
    {
        string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
        // Only the first dropped file is loaded.
        if (files.Length > 0)
        {
            Bitmap bmp;
            try
            {
                bmp = new Bitmap(files[0]);
            }
            catch
            {
                MessageBox.Show("Неможливо завантажити зображення.");
                return;
            }

            // The previous image is disposed only after the new one has loaded, so a failed drop
            // leaves the current picture in place.
            originalImage?.Dispose();
            // Copying into a new bitmap lets the one opened from the file be disposed straight
            // away.
            originalImage = new Bitmap(bmp);
            bmp.Dispose();
            DisplayImageAndConvert(originalImage, TransformationType.None);
        }
    }

    private void DisplayImageAndConvert(Bitmap bmp, TransformationType currentTransformation)
    {
        // The picture box gets its own copy, so callers may dispose bmp once this returns; the old
        // displayed copy is disposed only after it has been swapped out.
        Image previousImage = pictureBox.Image;
        pictureBox.Image = new Bitmap(bmp);
        previousImage?.Dispose();

        // The limit matches the 19-pixel advice in the instruction text; a width of 19 or less
        // clears the warning.
        if (bmp.Width > 19)
        {
            warningLabel.Text = "⚠ Зображення ширше за 19 пікселів — відображення може бути некоректним.";
        }
        else
        {
            warningLabel.Text = string.Empty;
        }

        outputBox.Text = ConvertImageToText(bmp, currentTransformation);
    }

    private void ApplyTransformation(TransformationType type)
    {
        if (originalImage == null)
        {
            MessageBox.Show("Будь ласка,завантажте зображення(просто перетягніть його на вікно)");
            return;
        }

        Bitmap transformed;

        // Translucency and Corrupted also end up with an unchanged copy, since none of the
        // branches below matches them; their effect is applied later, in AppendPixelString.
        if (type == TransformationType.None)
        {
            transformed = new Bitmap(originalImage);
        }
        else
        {
            transformed = new Bitmap(originalImage);

            if (type == TransformationType.BlackAndWhite)
            {
                for (int y = 0; y < transformed.Height; y++)
                {
                    for (int x = 0; x < transformed.Width; x++)
                    {
                        Color pixel = transformed.GetPixel(x, y);
                        // The weights sum to 1.0, so the result stays within 0–255 and needs no
                        // clamp; pure red (255, 0, 0) gives 76. Alpha is kept.
                        int gray = (int)(pixel.R * 0.3 + pixel.G * 0.59 + pixel.B * 0.11);
                        Color gray_color = Color.FromArgb(pixel.A, gray, gray, gray);
                        transformed.SetPixel(x, y, gray_color);
                    }
                }
            }
            else if (type == TransformationType.InvertColors)
            {
                for (int y = 0; y < transformed.Height; y++)
                {
                    for (int x = 0; x < transformed.Width; x++)
                    {
                        Color pixel = transformed.GetPixel(x, y);
                        // Each channel is mirrored around 255 while alpha is kept, so (10, 200,
                        // 255) becomes (245, 55, 0).
                        Color inverted = Color.FromArgb(
                            pixel.A,
                            255 - pixel.R,
                            255 - pixel.G,
                            255 - pixel.B);
                        transformed.SetPixel(x, y, inverted);
                    }
                }
            }
            else if (type == TransformationType.Sepia)
            {
                for (int y = 0; y < transformed.Height; y++)
                {
                    for (int x = 0; x < transformed.Width; x++)
                    {
                        // The tr weights sum to 1.351, the tg weights to 1.203 and the tb weights
                        // to 0.937, so bright pixels overflow: white gives 344, 306 and 238 before
                        // the clamp.
                        Color pixel = transformed.GetPixel(x, y);

                        // сепія 
                        int tr = (int)(pixel.R * 0.393 + pixel.G * 0.769 + pixel.B * 0.189);
                        int tg = (int)(pixel.R * 0.349 + pixel.G * 0.686 + pixel.B * 0.168);
                        int tb = (int)(pixel.R * 0.272 + pixel.G * 0.534 + pixel.B * 0.131);

                        // Обмежуємо значення від 0 до 255
                        tr = Math.Min(255, Math.Max(0, tr));
                        // After clamping, white ends as (255, 255, 238).
                        tg = Math.Min(255, Math.Max(0, tg));
                        tb = Math.Min(255, Math.Max(0, tb));

                        Color sepiaColor = Color.FromArgb(pixel.A, tr, tg, tb);
                        transformed.SetPixel(x, y, sepiaColor);
                    }
                }
            }
        }

        // The displayed copy is made inside DisplayImageAndConvert, so this temporary bitmap is no
        // longer needed once that call returns.
        DisplayImageAndConvert(transformed, type);
        transformed.Dispose();
    }

    private string ConvertImageToText(Bitmap bmp, TransformationType transformationType)
    {
        StringBuilder sb = new StringBuilder();

        int pixelChance = 0;
        if (transformationType == TransformationType.Corrupted)
        {
            // An unparsable or out-of-range value shows a warning and falls back to 0, so the
            // output is still produced, with no corruption, and the box is reset to show that
            // value.
            if (!int.TryParse(pixelChanceTextBox.Text, out pixelChance) || pixelChance < 0 || pixelChance > 100)
            {
                MessageBox.Show("Будь ласка, введіть  0-100% шансу псування.", "Помилка введення", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                pixelChance = 0;
                pixelChanceTextBox.Text = "0";
            }
        }

        for (int y = 0; y < bmp.Height; y++)
        {
            // run holds the colour of the current stretch of equal pixels and count holds its
            // length; both restart on every row, so a run never crosses the end of a row.
            Color? run = null;
            int count = 0;

            for (int x = 0; x < bmp.Width; x++)
            {
                Color pixel = bmp.GetPixel(x, y);

                // Colours are compared by full ARGB, so pixels that differ only in alpha start a
                // new run, even though the tag written carries only RGB.
                if (run == null || pixel.ToArgb() == run.Value.ToArgb())
                {
                    count++;
                    run = pixel;
                }
                else
                {
                    // For a row of red, red, blue, this flushes the red run with count 2 when blue
                    // arrives, and the blue run is flushed after the loop.
                    AppendPixelString(sb, run.Value, count, transformationType, pixelChance);
                    run = pixel;
                    count = 1;
                }
            }

            // count is zero here only for an image with no columns.
            if (count > 0 && run != null)
            {
                AppendPixelString(sb, run.Value, count, transformationType, pixelChance);
            }

            sb.AppendLine();
        }

        // A closing black tag after the last row resets the colour for whatever follows the pasted
        // picture.
        sb.AppendLine("[color=#000000]");
        return sb.ToString();
    }

    private void AppendPixelString(StringBuilder sb, Color color, int count, TransformationType transformationType, int corruptionChance)
    {
        // ToHtml gives #RRGGBB for pixel colours, lower-cased here; alpha is not part of it.
        string hex = ColorTranslator.ToHtml(color).ToLower();
        string baseChar = "█";
        // Each pixel takes two characters, so a run of 3 becomes one tag followed by six block
        // characters.
        int multiplier = 2;

        if (transformationType == TransformationType.Translucency)
        {
            baseChar = "▓";
        }
        else if (transformationType == TransformationType.Corrupted)
        {
            // Corrupted writes one tag per pixel instead of one per run, because each pixel may
            // get a different character.
            for (int i = 0; i < count; i++)
            {
                // roll runs from 1 to 100 inclusive, so a chance of 0 never corrupts, 100 always
                // does, and 30 corrupts about 30% of pixels; a corrupted pixel gets the light or
                // the medium shade with equal odds.
                int roll = random.Next(1, 101);
                if (roll <= corruptionChance)
                {
                    string randomChar = random.Next(2) == 0 ? "░" : "▓";
                    sb.Append($"[color={hex}]{randomChar}{randomChar}");
                }
                else
                {
                    sb.Append($"[color={hex}]{baseChar}{baseChar}");
                }
            }
            return;
        }

        // A run of 2 red pixels becomes [color=#ff0000] followed by four copies of the character.
        sb.Append($"[color={hex}]{new string(baseChar[0], count * multiplier)}");
    }

    /// <summary>
    /// Windows Forms, drag and drop and Clipboard.SetText need the main thread to be a
    /// single-threaded apartment.
    /// </summary>
    [STAThread]
    static void Main()
    {
        Application.EnableVisualStyles();
        Application.Run(new Program());
    }

    /// <summary>
    /// One shared generator serves every Corrupted conversion, so each press continues its sequence
    /// rather than re-seeding. As a field initializer it is set before the constructor body runs,
    /// whatever its position in the class.
    /// </summary>
    Random random = new Random();

    /// <summary>
    /// None, BlackAndWhite, Sepia and InvertColors select how ApplyTransformation recolours pixels,
    /// while Translucency and Corrupted are read only by ConvertImageToText and AppendPixelString.
    /// </summary>
    enum TransformationType
    {
        None,
        BlackAndWhite,
        SmallPicture,
        Translucency,
        Corrupted,
        InvertColors,
        Sepia
    }
}
