/*
 * Runs PaddleOCR on an image and returns the recognised text, either as a JSON array of text
 * blocks with rectangles or as plain lines in reading order. The constructor sets the recognition
 * parameters and builds both engines, so it must finish before DetectText is called. For plain
 * output, OptimizeResult groups blocks into rows by their top-left Y and sorts them row by row,
 * then left to right.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.Json;
using PaddleOCRSharp;

namespace DaltaVel
{
    public class OCR
    {
     
        #region basic
        PaddleOCREngine engine;
        PaddleStructureEngine structengine;
        StructureModelConfig structureModelConfig;
        StructureParameter structureParameter;
        OCRModelConfig config;
        OCRParameter ocrParameter;

        public OCR()
        {
            ocrParameter = new OCRParameter();
            ocrParameter.cpu_math_library_num_threads = 10;//预测并发线程数
            ocrParameter.enable_mkldnn = true;//web部署该值建议设置为0,否则出错，这个靠谱的推理引擎
            ocrParameter.cls = false;//是否执行文字方向分类；默认false
            ocrParameter.det = true;//是否开启文字检测
            ocrParameter.use_angle_cls = false;//是否开启方向检测，用于检测识别180旋转
            ocrParameter.det_db_score_mode = true;//是否使用多段线，即文字区域是用多段线还是用矩形，
            engine = new PaddleOCREngine(config, ocrParameter);

            structureParameter = new StructureParameter();
            structengine = new PaddleStructureEngine(structureModelConfig, structureParameter);

        }
        #endregion


        //调用OCR  rowHeight行高（误差），posFlag是否返回位置信息
        public string DetectText(Image img, int rowHeight, bool posFlag)
        {
            var txts = engine.DetectText(img);
            string result = "";
            if (posFlag)
            {
                List<TxtBlock> txtBlocks = new List<TxtBlock>();
                foreach (var item in txts.TextBlocks)
                {
                    if (item.Text.Length > 0)
                    {
                        TxtBlock txtBlock = new TxtBlock();
                        // The rectangle spans BoxPoints[0] to BoxPoints[2]; for example, points
                        // (10,20) and (110,45) give X=10, Y=20, Width=100, Height=25. Blocks with
                        // empty text are dropped.
                        txtBlock.Rect = new Rectangle(item.BoxPoints[0].X, item.BoxPoints[0].Y,
                            item.BoxPoints[2].X - item.BoxPoints[0].X, item.BoxPoints[2].Y - item.BoxPoints[0].Y);
                        txtBlock.Text = item.Text;
                        txtBlocks.Add(txtBlock);
                    }
                }

                result = Newtonsoft.Json.JsonConvert.SerializeObject(txtBlocks);
            }
            else
            {
                // Plain mode ignores positions and joins the ordered texts with CRLF.
                result = string.Join("\r\n", OptimizeResult(txts.TextBlocks, rowHeight));
            }
            return result;
        }


        private List<string> OptimizeResult(List<TextBlock> blocks, int rowHeight)
        {
            List<string> result = new List<string>();
            Dictionary<int, string> dict = new Dictionary<int, string>();
            List<int> keys = new List<int>();
            List<int> yGroup = new List<int>();
            foreach (var item in blocks)
            {
                int y = item.BoxPoints[0].Y;
                // A block joins the first existing row whose Y is strictly within rowHeight. With
                // rowHeight 20 and a row at 100, Y=115 snaps to 100, while Y=120 starts a new row.
                var exists = yGroup.Where(x => Math.Abs(x - y) < rowHeight);
                if (exists.Count() > 0)
                {
                    y = exists.First();
                }
                else
                {
                    yGroup.Add(y);
                }
                // Y times 10000 plus X sorts by row, then by X, as long as X stays below 10000.
                // For example, X=500 in row 40 gives 400500, which sorts before X=30 in row 100 at
                // 1000030. Two blocks with the same key make Dictionary.Add throw.
                int key = item.BoxPoints[0].X + y * 10000;
                dict.Add(key, item.Text);
                keys.Add(key);
            }

            keys.Sort();
            foreach (var item in keys)
            {
                result.Add(dict[item]);
            }
            return result;

        }

    }
}
