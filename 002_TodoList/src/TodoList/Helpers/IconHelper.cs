using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;

namespace TodoList.Helpers
{
    /// <summary>
    /// 用代码绘制便签图标
    /// </summary>
    public static class IconHelper
    {
        /// <summary>
        /// A yellow note with a folded corner and three ruled lines.
        /// </summary>
        public static Bitmap DrawStickyNote(int size)
        {
            var bitmap = new Bitmap(size, size);
            using (var g = Graphics.FromImage(bitmap))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                float m = size / 16f;
                float fold = size * 0.3f;
                var note = new[]
                {
                    new PointF(m, m), new PointF(size - m, m), new PointF(size - m, size - m - fold),
                    new PointF(size - m - fold, size - m), new PointF(m, size - m)
                };
                using (var fill = new SolidBrush(Color.FromArgb(255, 214, 72)))
                    g.FillPolygon(fill, note);
                using (var edge = new Pen(Color.FromArgb(176, 134, 20), m))
                    g.DrawPolygon(edge, note);
                using (var corner = new SolidBrush(Color.FromArgb(232, 180, 40)))
                    g.FillPolygon(corner, new[] { new PointF(size - m, size - m - fold), new PointF(size - m - fold, size - m - fold), new PointF(size - m - fold, size - m) });
                using (var line = new Pen(Color.FromArgb(120, 90, 20), m))
                    for (int i = 1; i <= 3; i++)
                        g.DrawLine(line, 3 * m, m + i * size / 5f, size - 4 * m - (i == 3 ? fold : 0), m + i * size / 5f);
            }
            return bitmap;
        }

        public static Icon CreateStickyNoteIcon(int size)
        {
            using (var bitmap = DrawStickyNote(size))
                return Icon.FromHandle(bitmap.GetHicon());
        }

        /// <summary>
        /// Writes a 32×32 icon as an .ico file holding one 32-bit bitmap image with its mask.
        /// </summary>
        public static void SaveIco(string path)
        {
            const int size = 32;
            const int maskRow = 4; // 32 mask bits a row, padded to 4 bytes
            using (var bitmap = DrawStickyNote(size))
            using (var w = new BinaryWriter(File.Create(path)))
            {
                int imageLength = 40 + size * size * 4 + size * maskRow;
                w.Write((short)0); // reserved
                w.Write((short)1); // icon
                w.Write((short)1); // one image
                w.Write((byte)size);
                w.Write((byte)size);
                w.Write((byte)0); // no palette
                w.Write((byte)0);
                w.Write((short)1); // planes
                w.Write((short)32); // bits per pixel
                w.Write(imageLength);
                w.Write(6 + 16); // offset of the image

                // BITMAPINFOHEADER; the height counts the colour rows and the mask rows.
                w.Write(40);
                w.Write(size);
                w.Write(size * 2);
                w.Write((short)1);
                w.Write((short)32);
                w.Write(0); // no compression
                w.Write(size * size * 4 + size * maskRow);
                w.Write(0);
                w.Write(0);
                w.Write(0);
                w.Write(0);
                // Rows bottom up, BGRA; the alpha channel gives the transparency, so the mask is empty.
                for (int y = size - 1; y >= 0; y--)
                    for (int x = 0; x < size; x++)
                    {
                        Color c = bitmap.GetPixel(x, y);
                        w.Write(new[] { c.B, c.G, c.R, c.A });
                    }
                w.Write(new byte[size * maskRow]);
            }
        }
    }
}
