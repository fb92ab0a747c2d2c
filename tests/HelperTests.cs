/*
 * Tests the PubMethod helpers directly: page-range strings, INI writing, rotation and page-layout
 * string parsing, bitmap rotation, stacking images into long pictures and building a GIF from a
 * folder. Each test gets a temporary folder that Dispose deletes. Image fills solid-colour bitmaps
 * in that folder, and the colour checks judge the decoded pixels loosely.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using PubMethod;
using Xunit;

namespace PubOperate.Tests
{
    public class HelperTests : IDisposable
    {
        private readonly string dir = pubMethod.getTempWorkDir();

        public void Dispose()
        {
            pubMethod.DeleteFolder(dir);
        }

        private string Image(string name, int w, int h, Color color)
        {
            string path = Path.Combine(dir, name);
            using (Bitmap bmp = new Bitmap(w, h))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.Clear(color);
                }
                bmp.Save(path, name.EndsWith(".png") ? ImageFormat.Png : ImageFormat.Jpeg);
            }
            return path;
        }

        /// <summary>
        /// The thresholds are loose because JPEG shifts channel values. For example, pure Lime only
        /// needs G above 100 to count as green.
        /// </summary>
        private static bool IsRed(Color c) { return c.R > 200 && c.G < 60 && c.B < 60; }
        private static bool IsGreen(Color c) { return c.G > 100 && c.R < 60 && c.B < 60; }
        private static bool IsBlue(Color c) { return c.B > 200 && c.R < 60 && c.G < 60; }

        [Fact]
        public void PageRanges()
        {
            // Fullwidth dash, comma and semicolon work as separators. "7－5" gives 5 to 7, "x" is
            // dropped, 9 exceeds the 8 pages and 0 is below 1, which leaves 1, 3, 5, 6, 7 in
            // ascending order.
            Assert.Equal(new[] { 1, 3, 5, 6, 7 }, Fpagenum.GetPage("7－5, 3，1；x,9,0", 8));
            Assert.Empty(Fpagenum.GetPage("abc", 5));
            Assert.Equal(new[] { 1, 2, 3 }, Fpagenum.GetPage("all", 3));
            // Each ';' group is deduplicated, sorted and collapsed separately: " 3,1-2,2" becomes
            // 1-3 and "5，4,8," becomes 4-5,8, while the empty groups from ";;" vanish.
            Assert.Equal("1-3;4-5,8", Fpagenum.strMergeNum(" 3,1-2,2；5，4,8,;;", true));
            // Returns the pages from 1 to the count that are not listed. An empty list also gives
            // "", not every page.
            Assert.Equal("1,3,5-6", Fpagenum.numberDeduction("2,4", 6));
            Assert.Equal("", Fpagenum.numberDeduction("1-6", 6));
            Assert.Equal("", Fpagenum.numberDeduction("", 6));
        }

        [Fact]
        public void IniWriteCreatesReplacesAndKeepsOtherLines()
        {
            string ini = Path.Combine(dir, "a.ini");
            iniHelp.Write(ini, "progress", "progress", "5");
            iniHelp.Write(ini, "outputfiles", "file_0", "x.pdf", "");
            iniHelp.Write(ini, "progress", "done", "no");
            iniHelp.Write(ini, "progress", "progress", "100");
            // An existing key is replaced in place, and a new key goes at the end of its own
            // section, so done=no comes before the later [outputfiles].
            Assert.Equal(new[] { "[progress]", "progress=100", "done=no", "[outputfiles]", "file_0=x.pdf" }, File.ReadAllLines(ini));

            iniHelp.Write("", "progress", "progress", "5"); // writes nothing, does not throw
        }

        [Fact]
        public void RotationAndPageInfoParsing()
        {
            string path = null, style = null, orientation = null, full = null;
            int rotate = -1;
            // Without "?angle" the angle becomes 0 instead of keeping the 90 left over from the
            // previous call.
            pubMethod.AnalyzeRotateInfoSplitStr("d/a.jpg?90", '?', ref path, ref rotate);
            Assert.Equal(Tuple.Create("d/a.jpg", 90), Tuple.Create(path, rotate));
            pubMethod.AnalyzeRotateInfoSplitStr("b.png", '?', ref path, ref rotate);
            Assert.Equal(Tuple.Create("b.png", 0), Tuple.Create(path, rotate));

            // Fields absent from the string come back as empty strings.
            pubMethod.AnalyzePageInfoSplitStr("0:1:1", ':', ref style, ref orientation, ref full);
            Assert.Equal(Tuple.Create("0", "1", "1"), Tuple.Create(style, orientation, full));
            pubMethod.AnalyzePageInfoSplitStr("1", ':', ref style, ref orientation, ref full);
            Assert.Equal(Tuple.Create("1", "", ""), Tuple.Create(style, orientation, full));
        }

        [Fact]
        public void BitmapFlip90SwapsSizeIntoNewBitmapWithDpi()
        {
            Bitmap dst = null;
            using (Bitmap src = new Bitmap(new Bitmap(30, 10)))
            {
                // The source keeps its 30 × 10 size, and the 90-degree result is a new 10 × 30
                // bitmap in dst.
                pubMethod.BitmapFlip(src, 90, ref dst);
                Assert.Equal(new Size(30, 10), src.Size);
            }
            Assert.Equal(new Size(10, 30), dst.Size);
            Assert.True(dst.HorizontalResolution > 0); // ToPdf copies it with SetResolution
        }

        [Fact]
        public void LongPictureStacksInIniOrderAndSplitsAtHeightBound()
        {
            string ini = Path.Combine(dir, "out.ini");
            iniHelp.Write(ini, "outputfiles", "file_0", Image("p1.jpg", 100, 8000, Color.Red));
            iniHelp.Write(ini, "outputfiles", "file_1", Image("p2.jpg", 60, 8000, Color.Lime));
            iniHelp.Write(ini, "outputfiles", "file_2", Image("p3.jpg", 80, 8000, Color.Blue));

            // getIniFiles gives file_0, file_1, … in order. The first two 8000-high images share
            // long_0, and the third starts long_1.
            string[] outs = ToLongPic.toLongPicByPaths(ToLongPic.getIniFiles(ini), Path.Combine(dir, "long.jpg")).Split(',');
            Assert.Equal(new[] { Path.Combine(dir, "long_0.jpg"), Path.Combine(dir, "long_1.jpg") }, outs);
            using (Bitmap first = new Bitmap(outs[0]))
            using (Bitmap second = new Bitmap(outs[1]))
            {
                // The picture is as wide as its widest image. The 60-wide green image leaves white
                // at x = 90 and starts 8000 rows down.
                Assert.Equal(new Size(100, 16000), first.Size);
                Assert.True(IsRed(first.GetPixel(50, 4000)));
                Assert.True(IsGreen(first.GetPixel(30, 12000)));
                Assert.True(first.GetPixel(90, 12000).GetBrightness() > 0.9);
                Assert.Equal(new Size(80, 8000), second.Size);
                Assert.True(IsBlue(second.GetPixel(40, 4000)));
            }
        }

        [Fact]
        public void GifHasOneFramePerImageInWriteTimeOrder()
        {
            string frames = Path.Combine(dir, "frames");
            Directory.CreateDirectory(frames);
            // By name the order would be a, b, c (green, blue, red). The write times 0, 1 and 2
            // seconds apart put c, a, b first, so red, green, blue shows the frames follow write
            // time.
            string[] files = { Image("frames/c.jpg", 40, 30, Color.Red), Image("frames/a.png", 40, 30, Color.Lime), Image("frames/b.jpg", 40, 30, Color.Blue) };
            File.WriteAllText(Path.Combine(frames, "list.ini"), "[outputfiles]");
            for (int i = 0; i < files.Length; i++)
            {
                File.SetLastWriteTimeUtc(files[i], new DateTime(2020, 1, 1, 0, 0, i));
            }

            string outPath = Path.Combine(dir, "anim");
            ToLongPic.toGifWithFolder(frames, outPath);

            byte[] gif = File.ReadAllBytes(outPath + "_0.gif");
            Assert.Equal("GIF89a", System.Text.Encoding.ASCII.GetString(gif, 0, 6));
            using (Image img = System.Drawing.Image.FromFile(outPath + "_0.gif"))
            {
                // Three frames, so list.ini is not made into a frame.
                Assert.Equal(3, img.GetFrameCount(FrameDimension.Time));
                Func<int, Color> pixel = i =>
                {
                    // The Bitmap copy takes only the active frame, so each frame is selected
                    // first.
                    img.SelectActiveFrame(FrameDimension.Time, i);
                    using (Bitmap bmp = new Bitmap(img))
                    {
                        return bmp.GetPixel(20, 15);
                    }
                };
                Assert.True(IsRed(pixel(0)) && IsGreen(pixel(1)) && IsBlue(pixel(2)));
            }
        }
    }
}
