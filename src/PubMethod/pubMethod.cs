using System;
using System.Drawing;
using System.IO;

namespace PubMethod
{
    /// <summary>
    /// Small shared helpers: logging, file names, paths, bitmaps and folders.
    /// </summary>
    public static class pubMethod
    {
        /// <summary>
        /// Appends one line to the log file. A log that cannot be written is skipped, since the
        /// callers log from inside their catch blocks.
        /// </summary>
        public static void writelog(string path, string text)
        {
            try
            {
                File.AppendAllText(path, text + Environment.NewLine);
            }
            catch { }
        }

        /// <summary>
        /// Asks the garbage collector to run; the object is not used.
        /// </summary>
        public static void memoryDispose(object obj)
        {
            GC.Collect();
        }

        /// <summary>
        /// Replaces the characters Windows does not allow in a file name with '_'.
        /// </summary>
        public static string ReplaceFileNameStr(string name)
        {
            foreach (char c in "\\/:*?\"<>|")
            {
                name = name.Replace(c, '_');
            }
            return name;
        }

        /// <summary>
        /// Splits "a.jpg?90" into the path "a.jpg" and the rotation 90. Without the separator the
        /// whole string is the path and the rotation is 0.
        /// </summary>
        public static void AnalyzeRotateInfoSplitStr(string str, char sep, ref string path, ref int rotate)
        {
            int index = str.LastIndexOf(sep);
            if (index < 0)
            {
                path = str;
                rotate = 0;
                return;
            }
            path = str.Substring(0, index);
            int.TryParse(str.Substring(index + 1), out rotate);
        }

        /// <summary>
        /// Gives a new bitmap holding src turned clockwise by 90, 180 or 270 degrees (any other
        /// value: an unturned copy), at 96 dpi when src has none.
        /// </summary>
        public static void BitmapFlip(Bitmap src, int rotate, ref Bitmap dst)
        {
            dst = (Bitmap)src.Clone();
            // Under Mono, new Bitmap(Image) has 0 dpi, where GDI+ gives 96; ToPdf sets this
            // bitmap's dpi on another one, which throws on 0.
            if (dst.HorizontalResolution == 0 || dst.VerticalResolution == 0)
            {
                dst.SetResolution(96, 96);
            }
            switch (rotate)
            {
                case 90:
                    dst.RotateFlip(RotateFlipType.Rotate90FlipNone);
                    break;
                case 180:
                    dst.RotateFlip(RotateFlipType.Rotate180FlipNone);
                    break;
                case 270:
                    dst.RotateFlip(RotateFlipType.Rotate270FlipNone);
                    break;
            }
        }

        /// <summary>
        /// Splits "style:orientation:fullScale"; missing parts are empty.
        /// </summary>
        public static void AnalyzePageInfoSplitStr(string str, char sep, ref string style, ref string orientation, ref string fullScale)
        {
            string[] parts = (str ?? "").Split(sep);
            style = parts[0];
            orientation = parts.Length > 1 ? parts[1] : "";
            fullScale = parts.Length > 2 ? parts[2] : "";
        }

        /// <summary>
        /// Creates a new empty folder under the system temp folder and returns its path.
        /// </summary>
        public static string getTempWorkDir()
        {
            string path = Path.Combine(Path.GetTempPath(), "PubOperate_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Deletes a folder with everything in it; errors are ignored.
        /// </summary>
        public static void DeleteFolder(string path)
        {
            try
            {
                Directory.Delete(path, true);
            }
            catch { }
        }

        /// <summary>
        /// Path.Combine(folder, name), with the name cut so that the whole path keeps to maxLength.
        /// The callers pass 0 for a folder and 1 for a file base name; both are cut the same way, so
        /// the kind has no effect here.
        /// </summary>
        public static string SubFilePathStr(string folder, string name, int kind, int maxLength)
        {
            string path = Path.Combine(folder, name);
            if (path.Length > maxLength)
            {
                int keep = Math.Max(1, name.Length - (path.Length - maxLength));
                path = Path.Combine(folder, name.Substring(0, keep));
            }
            return path;
        }

        /// <summary>
        /// The current time as milliseconds since 1970-01-01 UTC.
        /// </summary>
        public static string GetTimeStamp()
        {
            return ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds).ToString();
        }

        /// <summary>
        /// Renames (moves) a file.
        /// </summary>
        public static void RenameFile(string from, string to)
        {
            File.Move(from, to);
        }

        /// <summary>
        /// Total size in bytes of the files in a folder and its subfolders; 0 for a missing folder.
        /// </summary>
        public static long GetDirectoryFileSize(string path)
        {
            long size = 0;
            if (Directory.Exists(path))
            {
                foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
                {
                    size += new FileInfo(file).Length;
                }
            }
            return size;
        }

        /// <summary>
        /// Reads an image's size in pixels; false when the file cannot be read as an image.
        /// </summary>
        public static bool GetPicResolution(string path, out int width, out int height)
        {
            width = 0;
            height = 0;
            try
            {
                using (Image img = Image.FromFile(path))
                {
                    width = img.Width;
                    height = img.Height;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
