using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;

namespace PubMethod
{
    /// <summary>
    /// Joins page images into long pictures, or into one animated GIF.
    /// </summary>
    public class ToLongPic
    {
        /// <summary>Height bound, in pixels, of one long picture.</summary>
        private const int MaxHeight = 20000;

        /// <summary>Delay between GIF frames, in hundredths of a second.</summary>
        private const int GifDelay = 100;

        /// <summary>
        /// The [outputfiles] file_0, file_1, ... values of an INI file, in that order.
        /// </summary>
        public static List<string> getIniFiles(string iniPath)
        {
            Dictionary<string, string> keys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            bool inSection = false;
            foreach (string line in File.ReadAllLines(iniPath, Encoding.UTF8))
            {
                string text = line.Trim();
                if (text.StartsWith("["))
                {
                    inSection = text.Equals("[outputfiles]", StringComparison.OrdinalIgnoreCase);
                }
                else if (inSection && text.IndexOf('=') > 0)
                {
                    keys[text.Substring(0, text.IndexOf('=')).Trim()] = text.Substring(text.IndexOf('=') + 1);
                }
            }
            List<string> files = new List<string>();
            for (int n = 0; keys.ContainsKey("file_" + n); n++)
            {
                files.Add(keys["file_" + n]);
            }
            return files;
        }

        /// <summary>
        /// Joins the images top to bottom (width of the widest, white background) into JPEG long
        /// pictures "outPath-without-extension_n.ext", n from 0. A new picture starts where the
        /// height would pass MaxHeight. Returns their paths joined by ','.
        /// </summary>
        public static string toLongPicByPaths(List<string> paths, string outPath)
        {
            string ext = Path.GetExtension(outPath);
            string stem = outPath.Substring(0, outPath.Length - ext.Length);
            List<string> outFiles = new List<string>();
            List<Image> group = new List<Image>();
            int height = 0;
            foreach (string path in paths)
            {
                Image img = Image.FromFile(path);
                if (group.Count > 0 && height + img.Height > MaxHeight)
                {
                    outFiles.Add(SaveLongPic(group, stem + "_" + outFiles.Count + ext));
                    height = 0;
                }
                group.Add(img);
                height += img.Height;
            }
            if (group.Count > 0)
            {
                outFiles.Add(SaveLongPic(group, stem + "_" + outFiles.Count + ext));
            }
            return string.Join(",", outFiles);
        }

        /// <summary>
        /// Draws the images one under another into a JPEG at path, then disposes and clears them.
        /// </summary>
        private static string SaveLongPic(List<Image> group, string path)
        {
            using (Bitmap bmp = new Bitmap(group.Max(i => i.Width), group.Sum(i => i.Height), PixelFormat.Format24bppRgb))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.White);
                    int y = 0;
                    foreach (Image img in group)
                    {
                        g.DrawImage(img, 0, y, img.Width, img.Height);
                        y += img.Height;
                        img.Dispose();
                    }
                }
                bmp.Save(path, ImageFormat.Jpeg);
            }
            group.Clear();
            return path;
        }

        /// <summary>
        /// Writes one looping animated GIF at outPath + "_0.gif" from the images in the folder
        /// (other files are skipped), a frame per image in order of last-write time, then name.
        /// System.Drawing saves single-frame GIFs only, so each frame is encoded on its own and its
        /// colour table and image data are put together into a GIF89a here.
        /// </summary>
        public static void toGifWithFolder(string folder, string outPath)
        {
            string[] imageExts = { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".tif", ".tiff" };
            List<string> files = Directory.GetFiles(folder)
                .Where(f => imageExts.Contains(Path.GetExtension(f).ToLower()))
                .OrderBy(f => File.GetLastWriteTimeUtc(f)).ThenBy(f => f, StringComparer.Ordinal).ToList();

            int screenW = 0;
            int screenH = 0;
            List<byte[]> frames = new List<byte[]>();
            foreach (string file in files)
            {
                using (Image img = Image.FromFile(file))
                using (MemoryStream ms = new MemoryStream())
                {
                    img.Save(ms, ImageFormat.Gif);
                    frames.Add(GifFrame(ms.ToArray()));
                    screenW = Math.Max(screenW, img.Width);
                    screenH = Math.Max(screenH, img.Height);
                }
            }

            using (BinaryWriter w = new BinaryWriter(File.Create(outPath + "_0.gif")))
            {
                w.Write(Encoding.ASCII.GetBytes("GIF89a"));
                // Logical screen: no global colour table, 8-bit colour resolution.
                w.Write((ushort)screenW);
                w.Write((ushort)screenH);
                w.Write(new byte[] { 0x70, 0, 0 });
                // NETSCAPE2.0 application extension: loop forever.
                w.Write(new byte[] { 0x21, 0xFF, 11 });
                w.Write(Encoding.ASCII.GetBytes("NETSCAPE2.0"));
                w.Write(new byte[] { 3, 1, 0, 0, 0 });
                foreach (byte[] frame in frames)
                {
                    // Graphic control extension: restore to background after the frame, delay.
                    w.Write(new byte[] { 0x21, 0xF9, 4, 0x08 });
                    w.Write((ushort)GifDelay);
                    w.Write(new byte[] { 0, 0 });
                    w.Write(frame);
                }
                w.Write((byte)0x3B);
            }
        }

        /// <summary>
        /// From a single-frame GIF, the image descriptor (placed at 0,0, with the frame's colour
        /// table as its local table), the table, and the LZW image data up to its end block.
        /// </summary>
        private static byte[] GifFrame(byte[] gif)
        {
            int pos = 13;
            byte[] table = new byte[0];
            int tableBits = 0;
            if ((gif[10] & 0x80) != 0)
            {
                tableBits = gif[10] & 7;
                table = gif.Skip(pos).Take(3 << (tableBits + 1)).ToArray();
                pos += table.Length;
            }
            // Skip extension blocks up to the image descriptor.
            while (gif[pos] == 0x21)
            {
                pos += 2;
                while (gif[pos] != 0)
                {
                    pos += gif[pos] + 1;
                }
                pos++;
            }
            byte[] descriptor = gif.Skip(pos).Take(10).ToArray();
            pos += 10;
            byte packed = descriptor[9];
            if ((packed & 0x80) != 0)
            {
                tableBits = packed & 7;
                table = gif.Skip(pos).Take(3 << (tableBits + 1)).ToArray();
                pos += table.Length;
            }
            // LZW minimum code size, then data sub-blocks up to the zero-length block.
            int dataStart = pos;
            pos++;
            while (gif[pos] != 0)
            {
                pos += gif[pos] + 1;
            }
            pos++;

            for (int i = 1; i <= 4; i++)
            {
                descriptor[i] = 0;
            }
            descriptor[9] = (byte)(0x80 | (packed & 0x40) | tableBits);
            return descriptor.Concat(table).Concat(gif.Skip(dataStart).Take(pos - dataStart)).ToArray();
        }
    }
}
