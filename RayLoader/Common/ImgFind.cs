using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using OpenCvSharp;
using OpenCvSharp.XFeatures2D;
using Point = OpenCvSharp.Point;
using Rect = OpenCvSharp.Rect;

namespace RayLoader.Common
{
    /// <summary>
    /// Looks for a small image inside a larger one.
    /// </summary>
    public static class ImgFind
    {
        /// <summary>
        /// PNG bytes of the image, or null when it cannot be encoded.
        /// </summary>
        public static byte[] ImageToBytes(Bitmap img)
        {
            try
            {
                using var ms = new MemoryStream();
                img.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Top-left corner of the best template match, or (-1,-1) when its normalised score stays
        /// below threshold.
        /// </summary>
        public static Point Find(Mat source, Mat pattern, double threshold)
        {
            using var result = new Mat();
            Cv2.MatchTemplate(source, pattern, result, TemplateMatchModes.CCoeffNormed);
            Cv2.MinMaxLoc(result, out _, out double maxVal, out _, out Point maxLoc);
            return maxVal >= threshold ? maxLoc : new Point(-1, -1);
        }

        /// <summary>
        /// Matches SURF features of pattern in source and returns the bounding box of the pattern's
        /// corners carried over by the homography, or an empty Rect when fewer than 4 matches
        /// pass the ratio test.
        /// </summary>
        public static Rect MatchImgBySurf(Mat source, Mat pattern, double hessianThreshold)
        {
            using var surf = SURF.Create(hessianThreshold);
            using var srcDesc = new Mat();
            using var patDesc = new Mat();
            surf.DetectAndCompute(source, null, out var srcKeys, srcDesc);
            surf.DetectAndCompute(pattern, null, out var patKeys, patDesc);
            if (srcKeys.Length < 2 || patKeys.Length < 2)
            {
                return new Rect();
            }

            using var matcher = new BFMatcher();
            var good = matcher.KnnMatch(patDesc, srcDesc, 2)
                .Where(m => m.Length > 1 && m[0].Distance < 0.7 * m[1].Distance)
                .Select(m => m[0]).ToList();
            if (good.Count < 4)
            {
                return new Rect();
            }

            var patPoints = good.Select(m => new Point2d(patKeys[m.QueryIdx].Pt.X, patKeys[m.QueryIdx].Pt.Y));
            var srcPoints = good.Select(m => new Point2d(srcKeys[m.TrainIdx].Pt.X, srcKeys[m.TrainIdx].Pt.Y));
            using var homography = Cv2.FindHomography(patPoints, srcPoints, HomographyMethods.Ransac);
            if (homography.Empty())
            {
                return new Rect();
            }

            var corners = new[]
            {
                new Point2f(0, 0), new Point2f(pattern.Width, 0),
                new Point2f(pattern.Width, pattern.Height), new Point2f(0, pattern.Height)
            };
            return Cv2.BoundingRect(Cv2.PerspectiveTransform(corners, homography));
        }
    }
}
