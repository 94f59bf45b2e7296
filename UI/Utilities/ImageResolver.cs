/*
 * Cuts 16×16 icons out of one source image loaded from the Resources folder under the application
 * directory, and caches each result by its index string.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace UI.Utilities
{
    public class ImageResolver
    {
        public Bitmap Source;

        public Dictionary<string, Bitmap> Cache;

        public ImageResolver()
        {
            Cache = new Dictionary<string, Bitmap>();
            string appPath = PathHelper.AppDir;
            Source = new Bitmap(Path.Combine(Path.Combine(appPath, "Resources"), GlobalConstants.IMAGES_FILENAME));
        }

        public Bitmap GetComposedBitmap(string image)
        {
            if (Cache.ContainsKey(image))
                return Cache[image];

            // The index counts tiles left to right in rows of 16; for "18", posX = 2×16 = 32 and
            // posY = 1×16 = 16. Non-numeric text makes int.Parse throw before anything is cached,
            // and a negative index yields a blank transparent tile.
            int pos = int.Parse(image);
            Bitmap imageBit = new Bitmap(16, 16);
            Graphics imageComp = Graphics.FromImage(imageBit);
            imageComp.Clear(Color.Transparent);
            if (pos >= 0)
            {
                int posX = (pos % 16) * 16;
                int posY = (pos / 16) * 16;

                imageComp.DrawImage(Source,
                    new Rectangle(0, 0, 16, 16),
                    new Rectangle(posX, posY, 16, 16),
                    GraphicsUnit.Pixel);
            }
            imageComp.Dispose();

            Cache[image] = imageBit;
            return imageBit;
        }

    }
}
