/*
 * Stamps a watermark image onto photographs and writes the result as JPEG. loadConfig must run
 * before drawWatermark, because it fills the directories, watermark path, opacity, placement
 * keyword, margins and JPEG quality from config.ini, which drawWatermark and getPosition then
 * read. drawWatermark opens the photo from WorkingDirectory, retrying while the file cannot be
 * opened, and draws the watermark with pure green keyed out and alpha scaled by the configured
 * opacity. It asks getPosition for the top-left corner, then saves according to the imgSameOutput
 * mode.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;

namespace WatermarkDeamon
{
    public class Drawer
    {
        public string WorkingDirectory;
        public string OutputFolder;

        /// <summary>
        /// Multiplier for the watermark's alpha channel, placed in the colour matrix; 1 keeps the
        /// watermark's own opacity, 0.5 halves it.
        /// </summary>
        private float transparent;
        public string imgWatermarkFile { get; set; }

        private int imgSameOutput = 2; // 0 - same directory, 1 - wm_ copy in same directory, 2 - other dir as param from config
        /// <summary>
        /// Placement keyword compared in getPosition; any value it does not list puts the watermark
        /// at (0,0).
        /// </summary>
        private string pos;
        private int margin_left;
        private int margin_right;
        private int margin_bottom;
        private int margin_top;
        /// <summary>
        /// JPEG encoder quality passed as a long to the Quality encoder parameter in output mode 2.
        /// </summary>
        private long jpgKvalita;

        public void loadConfig() {
            string dir = Directory.GetCurrentDirectory();
            Console.WriteLine(dir);
            // config.ini is looked up in the process's current directory, not next to the
            // executable.
            var ini = new IniFile(Path.Combine(dir, "config.ini"));
            this.WorkingDirectory = ini.IniReadValue("Adresare", "vstupni");
            this.OutputFolder = ini.IniReadValue("Adresare", "vystupni");

            this.imgWatermarkFile = ini.IniReadValue("Vodotisk", "vodotisk");
            // InvariantCulture makes "0.5" parse the same on any system locale; if parsing fails
            // TryParse writes 0, which makes the watermark fully transparent.
            float.TryParse(ini.IniReadValue("Vodotisk", "transparent"), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out this.transparent);
            this.pos = ini.IniReadValue("Pozice", "pos");
            // Each failed margin parse leaves that margin at 0; jpgKvalita likewise becomes 0 if
            // its value cannot be parsed.
            int.TryParse(ini.IniReadValue("Pozice", "margin_left"), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out this.margin_left);
            int.TryParse(ini.IniReadValue("Pozice", "margin_right"), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out this.margin_right);
            int.TryParse(ini.IniReadValue("Pozice", "margin_bottom"), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out this.margin_bottom);
            int.TryParse(ini.IniReadValue("Pozice", "margin_top"), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out this.margin_top);
            long.TryParse(ini.IniReadValue("JPG", "kvalita"), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out this.jpgKvalita);
            
            Console.WriteLine(ini.IniReadValue("Adresare", "vstupni"));
        }

        public void drawWatermark(string img)
        {
            string path = Path.Combine(this.WorkingDirectory, img);
            Bitmap imgPhotograph = null;
            if (File.Exists(path)) {
                int count = 0;
                FileStream stream = null;
                // IOException, for example while the file is still held by another process, is
                // retried every 20 ms; after 5000 retries, roughly 100 seconds, it gives up with
                // an exception wrapping the last error.
                while (true)
                {
                    try
                    {
                        stream = new FileStream(path, FileMode.Open, FileAccess.ReadWrite);
                        // The stream stays open after loading, because a GDI+ image read from a
                        // stream needs that stream for the image's lifetime; it is closed only
                        // after saving.
                        imgPhotograph = (Bitmap)System.Drawing.Image.FromStream(stream, true, false);
                    }
                    catch (System.IO.IOException e)
                    {
                        if (++count > 5000)
                            throw new Exception("The file received from the Map Server is not a valid jpeg image", e);
                        Thread.Sleep(20);
                        continue;
                    }
                    catch (ArgumentException)
                    {
                        stream.Close();
                        throw;
                    }
                    break;
                }

                int phWidth = imgPhotograph.Width;
                int phHeight = imgPhotograph.Height;
                Graphics grPhotograph = Graphics.FromImage(imgPhotograph);

                Image imgWatermark = new Bitmap(this.imgWatermarkFile);
                int wmWidth = imgWatermark.Width;
                int wmHeight = imgWatermark.Height;

                ImageAttributes imageAttributes = new ImageAttributes();
                ColorMap colorMap = new ColorMap();
                // Opaque pure green in the watermark is remapped to fully transparent, so green
                // areas of the watermark file act as a cut-out.
                colorMap.OldColor = Color.FromArgb(255, 0, 255, 0);
                colorMap.NewColor = Color.FromArgb(0, 0, 0, 0);
                ColorMap[] remapTable = { colorMap };
                imageAttributes.SetRemapTable(remapTable, ColorAdjustType.Bitmap);

                // Identity matrix except the alpha diagonal, so RGB passes through unchanged and
                // each pixel's alpha is multiplied by transparent.
                float[][] colorMatrixElements = { 
                   new float[] {1.0f,  0.0f,  0.0f,  0.0f, 0.0f},
                   new float[] {0.0f,  1.0f,  0.0f,  0.0f, 0.0f},
                   new float[] {0.0f,  0.0f,  1.0f,  0.0f, 0.0f},
                   new float[] {0.0f,  0.0f,  0.0f,  this.transparent, 0.0f},
                   new float[] {0.0f,  0.0f,  0.0f,  0.0f, 1.0f}
                };

                ColorMatrix colorMatrix = new ColorMatrix(colorMatrixElements);
                imageAttributes.SetColorMatrix(colorMatrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

                int[] position = getPosition(phWidth, phHeight, wmWidth, wmHeight);
                int x = position[0];
                int y = position[1];
                // Drawn at the watermark's own pixel size, with no scaling; parts that fall
                // outside the photo are clipped.
                grPhotograph.DrawImage(imgWatermark, new Rectangle(x, y, wmWidth, wmHeight), 0, 0, wmWidth, wmHeight, GraphicsUnit.Pixel, imageAttributes);
                grPhotograph.Dispose();
                imageAttributes.Dispose();

                //save file
                string fnWm = "";
                // Nothing in this class reassigns imgSameOutput, so it stays at its initial value
                // 2 and the photo is written to OutputFolder under its original name.
                if (this.imgSameOutput == 0)
                {
                    // The watermarked copy is written under a temporary "__" name, the bitmap is
                    // released, and then the original is deleted and the copy renamed over it.
                    fnWm = img + "__";
                    imgPhotograph.Save(Path.Combine(this.WorkingDirectory, fnWm), ImageFormat.Jpeg);
                    imgPhotograph.Dispose();
                    File.Delete(Path.Combine(this.WorkingDirectory, img)); //delete original file
                    File.Move(Path.Combine(this.WorkingDirectory, fnWm), Path.Combine(this.WorkingDirectory, img)); //rename file
                }
                else if (this.imgSameOutput == 1)
                {
                    fnWm = "wm_" + img;
                    imgPhotograph.Save(Path.Combine(this.WorkingDirectory, fnWm), ImageFormat.Jpeg);
                }
                else if (this.imgSameOutput == 2)
                {
                    ImageCodecInfo myImageCodecInfo;
                    System.Drawing.Imaging.Encoder myEncoder;
                    EncoderParameter myEncoderParameter;
                    EncoderParameters myEncoderParameters;

                    myImageCodecInfo = null;
                    // Looks for the codec whose FormatID is JPEG; its info is what Save uses with
                    // the quality parameter.
                    ImageCodecInfo[] decoders = ImageCodecInfo.GetImageDecoders();

                    foreach (ImageCodecInfo codec in decoders)
                        if (codec.FormatID == ImageFormat.Jpeg.Guid)
                            myImageCodecInfo = codec; //clsid

                    myEncoder = System.Drawing.Imaging.Encoder.Quality;
                    myEncoderParameters = new EncoderParameters(1);
                    myEncoderParameter = new EncoderParameter(myEncoder, this.jpgKvalita);
                    myEncoderParameters.Param[0] = myEncoderParameter;

                    imgPhotograph.Save(Path.Combine(this.OutputFolder, img), myImageCodecInfo, myEncoderParameters);
                }
                stream.Close();
                imgPhotograph.Dispose();
                imgWatermark.Dispose();
            }
            else
                MessageBox.Show("not exists");
        }

        /// <summary>
        /// Returns the watermark's top-left corner as {x, y}: anchor from the keyword, then
        /// margin_left minus margin_right added to x and margin_top minus margin_bottom added to y.
        /// Example bottomRight, photo 800x600, watermark 200x100, margin_right 10, margin_bottom
        /// 10: x = 800-200-10 = 590, y = 600-100-10 = 490.
        /// </summary>
        public int[] getPosition(int phWidth, int phHeight, int wmWidth, int wmHeight)
        {
            int[] pos = new int[2];
            pos[0] = 0;
            pos[1] = 0;
            if (this.pos == "topLeft")
            {
                pos[0] = margin_left - margin_right;
                pos[1] = margin_top - margin_bottom;
                return pos;
            }
            if (this.pos == "topRight")
            {
                pos[0] = phWidth - wmWidth + margin_left - margin_right;
                pos[1] = margin_top - margin_bottom;
                return pos;
            }
            if (this.pos == "bottomLeft")
            {
                pos[0] = margin_left - margin_right;
                pos[1] = phHeight - wmHeight + margin_top - margin_bottom;
                return pos;
            }
            if (this.pos == "bottomRight")
            {
                pos[0] = phWidth - wmWidth + margin_left - margin_right;
                pos[1] = phHeight - wmHeight + margin_top - margin_bottom;
                return pos;
            }
            if (this.pos == "topCenter")
            {
                // Centering uses integer division, so odd sizes round down: photo width 801 and
                // watermark 201 give 400-100 = 300.
                pos[0] = phWidth / 2 - wmWidth / 2 + margin_left - margin_right;
                pos[1] = margin_top - margin_bottom;
                return pos;
            }
            if (this.pos == "bottomCenter")
            {
                pos[0] = phWidth / 2 - wmWidth / 2 + margin_left - margin_right;
                pos[1] = phHeight - wmHeight + margin_top - margin_bottom;
                return pos;
            }
            if (this.pos == "middleCenter")
            {
                pos[0] = phWidth / 2 - wmWidth / 2 + margin_left - margin_right;
                pos[1] = phHeight / 2 - wmHeight / 2 + margin_top - margin_bottom;
                return pos;
            }
            if (this.pos == "middleLeft")
            {
                pos[0] = margin_left - margin_right;
                pos[1] = phHeight / 2 - wmHeight / 2 + margin_top - margin_bottom;
                return pos;
            }
            if (this.pos == "middleRight")
            {
                pos[0] = phWidth - wmWidth + margin_left - margin_right;
                pos[1] = phHeight / 2 - wmHeight / 2 + margin_top - margin_bottom;
                return pos;
            }
            // Unknown or empty keyword falls through to (0,0) with no margins applied.
            return pos;
        }
    }
}
