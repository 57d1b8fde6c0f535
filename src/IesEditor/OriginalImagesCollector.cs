/*
 * Keeps the original background image of each page, keyed by the page's guid, outside the project
 * XML. Save writes every image as "<guid>.png" into a folder and Load reads such files back; a
 * missing folder means no images. The callers end the folder with a backslash, which is taken as a
 * directory separator on every platform.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace IesEditor
{
    public class OriginalImagesCollector
    {
        Dictionary<Guid, Bitmap> m_Images = new Dictionary<Guid, Bitmap>();

        /// <summary>
        /// Null when the page has no image.
        /// </summary>
        public Bitmap GetBitmap(Page page)
        {
            Bitmap bitmap;
            m_Images.TryGetValue(page.guid, out bitmap);
            return bitmap;
        }

        public void SetBitmap(Page page, Bitmap bitmap)
        {
            m_Images[page.guid] = bitmap;
        }

        public void Save(string folder)
        {
            folder = folder.Replace('\\', Path.DirectorySeparatorChar);
            Directory.CreateDirectory(folder);
            foreach (KeyValuePair<Guid, Bitmap> item in m_Images)
                if (item.Value != null)
                    item.Value.Save(Path.Combine(folder, item.Key + ".png"), ImageFormat.Png);
        }

        public void Load(string folder)
        {
            folder = folder.Replace('\\', Path.DirectorySeparatorChar);
            if (!Directory.Exists(folder)) return;
            foreach (string file in Directory.GetFiles(folder, "*.png"))
            {
                Guid guid;
                if (!Guid.TryParse(Path.GetFileNameWithoutExtension(file), out guid)) continue;
                // A copy, so the file is not kept open and can be overwritten by the next Save.
                using (Bitmap bitmap = new Bitmap(file))
                    m_Images[guid] = new Bitmap(bitmap);
            }
        }
    }
}
