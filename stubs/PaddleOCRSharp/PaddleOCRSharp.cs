// Working replacement for PaddleOCRSharp (the PaddleOCR engine, Windows-only): DetectText hands the image to
// Debian's tesseract (chi_sim+eng) and returns one TextBlock per recognised line; the structure engine does nothing.
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;

namespace PaddleOCRSharp
{
    public class OCRModelConfig
    {
    }

    public class OCRParameter
    {
        public int cpu_math_library_num_threads;
        public bool enable_mkldnn;
        public bool cls;
        public bool det;
        public bool use_angle_cls;
        public bool det_db_score_mode;
    }

    public class StructureModelConfig
    {
    }

    public class StructureParameter
    {
    }

    public class TextBlock
    {
        public string Text { get; set; }
        public List<Point> BoxPoints { get; set; } = new List<Point>();
    }

    public class OCRResult
    {
        public List<TextBlock> TextBlocks { get; set; } = new List<TextBlock>();
    }

    public class PaddleStructureEngine
    {
        public PaddleStructureEngine(StructureModelConfig config, StructureParameter parameter)
        {
        }
    }

    public class PaddleOCREngine
    {
        /// <summary>
        /// Both arguments are ignored; PaddleOCRSharp loads its detection and recognition models
        /// and applies the parameter settings.
        /// </summary>
        public PaddleOCREngine(OCRModelConfig config, OCRParameter parameter)
        {
        }

        /// <summary>
        /// Each call writes the image to a temporary PNG and runs a separate tesseract process on
        /// it, so tesseract and its chi_sim and eng data must be installed; PaddleOCR runs
        /// in-process.
        /// </summary>
        public OCRResult DetectText(Image image)
        {
            string file = Path.GetTempFileName();
            image.Save(file, ImageFormat.Png);
            ProcessStartInfo psi = new ProcessStartInfo("tesseract", "\"" + file + "\" stdout -l chi_sim+eng --psm 6 tsv")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8
            };
            string tsv;
            using (Process p = Process.Start(psi))
            {
                tsv = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
            }
            File.Delete(file);

            // columns: level page block par line word left top width height conf text; a line (level 4) holds its words (level 5)
            OCRResult result = new OCRResult();
            TextBlock block = null;
            foreach (string[] c in tsv.Split('\n').Select(l => l.TrimEnd('\r').Split('\t')).Where(c => c.Length == 12))
            {
                string word = c[11].Trim();
                if (c[0] == "4")
                {
                    int left = int.Parse(c[6]), top = int.Parse(c[7]), right = left + int.Parse(c[8]), bottom = top + int.Parse(c[9]);
                    block = new TextBlock { Text = "" };
                    block.BoxPoints.AddRange(new[] { new Point(left, top), new Point(right, top), new Point(right, bottom), new Point(left, bottom) });
                    result.TextBlocks.Add(block);
                }
                else if (c[0] == "5" && word.Length > 0)
                {
                    // tesseract splits Chinese into single characters: join them, and closing punctuation, without spaces
                    if (block.Text.Length > 0 && !(block.Text[block.Text.Length - 1] >= 0x2e80 && word[0] >= 0x2e80) && ",.:;!?)".IndexOf(word[0]) < 0)
                    {
                        block.Text += " ";
                    }
                    block.Text += word;
                }
            }
            result.TextBlocks.RemoveAll(b => b.Text.Length == 0);
            return result;
        }
    }
}
