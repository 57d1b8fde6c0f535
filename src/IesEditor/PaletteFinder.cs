/*
 * Learns a palette of up to 255 colours from raw four-byte pixels, turns it into palette entries,
 * and maps bitmap pixels onto a given palette with optional error diffusion. NeuQuant keeps all of
 * its learning state in static fields, so a run goes initnet, then learn, then inxbuild, before
 * ReturnPalette or the lookup and dithering methods read the sorted colormap. PaletteFinder keeps
 * its own state per instance: assigning Palette builds a colormap and netindex sorted by green,
 * and GetPixelMapDithering then returns a grid of palette ids and flags each id it hands out so
 * that GetUsedPalette can report them. Both classes find the nearest colour by starting at the
 * colormap entry indexed by the pixel's green value and walking outwards. BitmapToFormat32bppArgb
 * copies a bitmap into a new 32-bit ARGB bitmap.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
namespace IesEditor
{
    /// <summary>
    /// A Palette must be assigned before GetPixelMapDithering, because with the starting empty
    /// colormap inxsearch has no entry to pick.
    /// </summary>
    public class PaletteFinder //NM
    {
        #region NM
        /// <summary>
        /// Holds the colour of each kept entry plus one final transparent slot, reordered by
        /// ascending green; IndexToPaletteId is permuted in step so both arrays stay aligned.
        /// </summary>
        private nq_colormap[] colormap = new nq_colormap[0];
        /// <summary>
        /// For each green value 0–255, gives the colormap index where a nearest-colour search
        /// begins.
        /// </summary>
        private int[] netindex = new int[256]; //for network lookup - really 256
        /// <summary>
        /// Maps a colormap position back to the palette id it came from; the appended transparent
        /// slot maps to 255.
        /// </summary>
        private byte[] IndexToPaletteId = new byte[0];
        private PaletteEntry[] m_Palette = new PaletteEntry[0];
        /// <summary>
        /// Setting rebuilds the lookup: entries with an id below 255 and a positive T are kept, the
        /// first entry wins when ids repeat, and one transparent black slot with id 255 is
        /// appended. The getter returns the array as it was given, including dropped entries.
        /// </summary>
        public PaletteEntry[] Palette { get { return m_Palette; } set { m_Palette = value; 
            // Ids 0–254 are each counted once, so size is the number of distinct usable ids and
            // colormap gets size + 1 slots.
            bool[] used = new bool[255]; for (int i = 0; i < 255; i++) { used[i] = false; } for (int i = 0; i < value.Length; i++) { if (value[i].id < 255 && value[i].T > 0) { used[value[i].id] = true; } }
            int size = 0; for (int i = 0; i < 255; i++) { if (used[i]) { size++; } }
            colormap = new nq_colormap[size + 1];
            IndexToPaletteId = new byte[size + 1];
            
            {
                // The second pass clears used again so that the duplicate check starts fresh, then
                // fills the slots in input order.
                for (int i = 0; i < 255; i++) { used[i] = false; } int count = 0; for (int i = 0; i < value.Length; i++) { if (value[i].id < 255 && value[i].T > 0 && !used[value[i].id]) { var c = value[i].ARGB; colormap[count].r = c.R; colormap[count].g = c.G; colormap[count].b = c.B; colormap[count].al = c.A; IndexToPaletteId[count] = value[i].id; count++; used[value[i].id] = true; } }
                // The extra slot gives fully transparent pixels a colour with alpha 0 to match,
                // and it maps to id 255.
                colormap[count].r = 0; colormap[count].g = 0; colormap[count].b = 0; colormap[count].al = 0; IndexToPaletteId[count] = 255;
            }

            // Selection sort on green. Each time a new green value appears, the previous value's
            // netindex is set to the middle of its run, and the skipped green values in between
            // point at the start of the new run. Example: sorted greens 10, 10, 40 give
            // netindex[0..9] = 0, netindex[10] = (0 + 2) >> 1 = 1 and netindex[11..39] = 2.
            int j, smallpos, smallval;
            int previouscol = 0; int startpos = 0;
            for (int i = 0; i < colormap.Length; i++)
            {
                smallpos = i; smallval = colormap[i].g; /* Index on g */
                j = i + 1;
                while (j < colormap.Length) /* Find smallest val */
                {
                    if (colormap[j].g < smallval)
                    {
                        /* Find smallest */
                        smallpos = j;
                        smallval = colormap[j].g; /* Index on g */
                    }
                    j++;
                }
                if (i != smallpos)
                {
                    // Both arrays are swapped together so that IndexToPaletteId keeps naming the
                    // colour at the same position.
                    nq_colormap a = colormap[smallpos]; colormap[smallpos] = colormap[i]; colormap[i] = a;
                    byte b = IndexToPaletteId[smallpos]; IndexToPaletteId[smallpos] = IndexToPaletteId[i]; IndexToPaletteId[i] = b;
                }
                /* Swap entries smallpos and i */
                if (smallval != previouscol)
                {
                    netindex[previouscol] = (startpos + i) >> 1;
                    j = previouscol + 1;
                    while (j < smallval)
                    {
                        netindex[j] = i;
                        j = j + 1;
                    }
                    previouscol = smallval;
                    startpos = i;
                }
            }
            // The last green run gets its midpoint, and every higher green points at the final
            // entry. Continuing the example with three entries: netindex[40] = (2 + 3 - 1) >> 1 =
            // 2, and netindex[41..255] = 2.
            netindex[previouscol] = (startpos + colormap.Length - 1) >> 1;
            j = previouscol + 1;
            while (j < 256)
            {
                netindex[j] = colormap.Length - 1; /* really 256 */
                j = j + 1;
            }
        } }

        /// <summary>
        /// Returns copies of the palette entries whose ids were flagged by inxsearch, in Palette
        /// order. Flags gather over every search made by this instance, id 255 is skipped, and
        /// entries that share a flagged id are each copied.
        /// </summary>
        public PaletteEntry[] GetUsedPalette()
        {
            List<PaletteEntry> used = new List<PaletteEntry>();
            foreach (PaletteEntry entry in Palette)
            {
                if (entry.id < 255 && PaletteColorUse[entry.id])
                {
                    used.Add(entry.Clone());
                }
            }
            return used.ToArray();
        }
        #endregion
        #region NM
        public PaletteFinder() { }

        /// <summary>
        /// Returns the palette id nearest to the pixel. Colour differences are squared and scaled
        /// by al/255, and the alpha difference is squared unscaled, so a fully transparent pixel is
        /// matched on alpha alone. Because colormap is sorted by green, the search starts at
        /// netindex[g] and alternates upward and downward; once the green term alone exceeds the
        /// best distance, the whole loop ends, the other direction included.
        /// </summary>
        private byte inxsearch(byte al, byte r, byte g, byte b, out bool identical)
        {
            int i, j;
            double dist, a;
            Color c;
            // Starts above any reachable distance: the three scaled terms and the alpha term are
            // each at most 255 squared, far below 2^30.
            double bestd = 1 << 30;
            int best = 0;
            i = netindex[g]; /* Start at netindex[g] and work outwards */
            j = i - 1;

            // Example: al = 51 gives 0.2, so a red difference of 10 adds 20 instead of 100.
            double alphaScale = al / 255.0;

            while ((i < colormap.Length) || (j >= 0))
            {
                if (i < colormap.Length)
                {
                    a = (colormap[i].g - g);
                    dist = a * a * alphaScale;
                    if (dist > bestd)
                        break;  /* Stop searching */
                    a = (colormap[i].r - r);
                    dist += a * a * alphaScale;
                    // The remaining terms are added only while this entry can still win; on ties,
                    // the entry found first is kept.
                    if (dist < bestd)
                    {
                        a = (colormap[i].b - b); dist += a * a * alphaScale;
                        if (dist < bestd)
                        {
                            a = (colormap[i].al - al);
                            dist += a * a;
                            if (dist < bestd)
                            {
                                bestd = dist;
                                best = i;
                            }
                        }
                    }
                    i++;
                }
                if (j >= 0)
                {
                    a = (colormap[j].g - g);
                    dist = a * a * alphaScale;
                    if (dist > bestd)
                        break;  /* Stop searching */
                    a = (colormap[j].b - b);
                    dist += a * a * alphaScale;
                    if (dist < bestd)
                    {
                        a = (colormap[j].r - r);
                        dist += a * a * alphaScale;
                        if (dist < bestd)
                        {
                            a = (colormap[j].al - al); dist += a * a;
                            if (dist < bestd)
                            {
                                bestd = dist; best = j;
                            }
                        }
                    }
                    j--;
                }
            }
            // identical means equal alpha and equal premultiplied channels after integer division.
            // Example: al = 128 and r = 200 give 25600 / 255 = 100; a palette red of 201 gives
            // 25728 / 255 = 100 and still counts, while 199 gives 99 and does not. With al = 0
            // every product is 0, so only the palette alpha has to match.
            identical = (
                colormap[best].al == al &&
                (colormap[best].al * colormap[best].r) / 255 == (al * r) / 255 &&
                (colormap[best].al * colormap[best].g) / 255 == (al * g) / 255 &&
                (colormap[best].al * colormap[best].b) / 255 == (al * b) / 255
            );
            // Translates the colormap slot into the palette id and records that id as used for
            // GetUsedPalette.
            byte ret = IndexToPaletteId[best];
            PaletteColorUse[ret] = true;
            return ret; /* Return palette id, not colormap id */
        }

        private bool[] PaletteColorUse = new bool[256];

        /// <summary>
        /// Needed after the carried error is subtracted, which can push a channel outside 0–255.
        /// </summary>
        private static byte ClampToByte(int x)
        {
            if (x > 255) return 255;
            else if (x < 0) return 0;
            else return (byte)x;
        }

        /// <summary>
        /// Returns a [row, column] grid of palette ids for the bitmap, diffusing each pixel's
        /// colour error onto unvisited neighbours. level scales the carried error in tenths: 10
        /// applies it fully and 0 turns dithering off. identical comes back true only if every
        /// pixel matched exactly, and it stays true for an image with no pixels.
        /// </summary>
        public byte[,] GetPixelMapDithering(Bitmap bitmap, byte level, out bool identical)
        {
            int ditherLevel = level;
            byte[,] ret = new byte[bitmap.Height, bitmap.Width];

            int width = bitmap.Width;
            Bitmap bmp = bitmap;
            // Other pixel formats are redrawn into a 32-bit ARGB bitmap, so the bytes read below
            // always hold four channels per pixel.
            if (bitmap.PixelFormat != PixelFormat.Format32bppArgb)
            {
                bmp = new Bitmap(bitmap.Width, bitmap.Height, PixelFormat.Format32bppArgb);
                Graphics gfx = Graphics.FromImage(bmp);
                gfx.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                gfx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                gfx.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                gfx.DrawImage(bitmap, 0, 0, bitmap.Width, bitmap.Height);
                gfx.Dispose();
            }
            var rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
            var imgData = bmp.LockBits(rect, ImageLockMode.ReadOnly, bmp.PixelFormat);
            var p = imgData.Scan0;
            // The index arithmetic below treats rows as packed at width * 4 bytes, which is the
            // row size of a 32-bit bitmap.
            var imgSize = bmp.Width * bmp.Height * 4; //4 - count chanels

            var bArr = new byte[imgSize]; //bgra(yes! this order)
            System.Runtime.InteropServices.Marshal.Copy(p, bArr, 0, imgSize);
            bmp.UnlockBits(imgData);

            // Maps each palette id to its colour so that the error can be measured against the
            // colour actually chosen; slot 255 is the transparent black that the setter appends.
            Color[] palette = new Color[256];
            for (int i = 0; i < m_Palette.Length; i++)
            {
                palette[m_Palette[i].id] = m_Palette[i].ARGB;
            }
            palette[255] = Color.FromArgb(0, 0, 0, 0);

            // Holds the error carried into the current row, one slot per column plus a spare, so
            // the write to x + 1 at the last column stays in range.
            int[] cror = new int[width + 1];
            int[] crog = new int[width + 1];
            int[] crob = new int[width + 1];
            
            identical = true;
            for (int y = 0; y < bmp.Height; y++)
            {
                // Fresh accumulators for the row below; they become the carried arrays once this
                // row is done.
                int[] rnr = new int[width + 1];
                int[] rng = new int[width + 1];
                int[] rnb = new int[width + 1];
                for (int x = 0; x < bmp.Width; x++)
                {
                    // The carried error is subtracted because er below is palette minus pixel.
                    // Example: level 5 with 20 carried gives 20 * 5 / 10 = 10 taken off the blue
                    // value. Alpha is read as it is and never dithered.
                    var b = ClampToByte(bArr[(y * bmp.Width + x) * 4 + 0] - crob[x] * ditherLevel / 10);
                    var g = ClampToByte(bArr[(y * bmp.Width + x) * 4 + 1] - crog[x] * ditherLevel / 10);
                    var r = ClampToByte(bArr[(y * bmp.Width + x) * 4 + 2] - cror[x] * ditherLevel / 10);
                    var al = bArr[(y * bmp.Width + x) * 4 + 3];
                    bool id;
                    ret[y, x] = inxsearch(al, r, g, b, out id);
                    identical = identical && id;

                    //-----zating
                    Color pc = palette[ret[y, x]];
                    // The error is measured against the clamped, already adjusted value, so any
                    // amount lost to clamping is not passed on.
                    int er = pc.R - r;
                    int eg = pc.G - g;
                    int eb = pc.B - b;

                    //koef za dithering 7..
                    int r1 = (er * 7 / 16), r2 = (er * 5 / 16), r3 = (er * 3 / 16), r4 = (er - r1 - r2 - r3);
                    // The shares are 7/16 right, 5/16 below, 3/16 below-left, and whatever remains
                    // below-right, so the four always add up to the full error. Example: er = 10
                    // gives 4, 3, 1 and 10 - 8 = 2; er = -10 gives -4, -3, -1 and -2, because
                    // integer division truncates toward zero.
                    int g1 = (eg * 7 / 16), g2 = (eg * 5 / 16), g3 = (eg * 3 / 16), g4 = (eg - g1 - g2 - g3);
                    int b1 = (eb * 7 / 16), b2 = (eb * 5 / 16), b3 = (eb * 3 / 16), b4 = (eb - b1 - b2 - b3);

                    //alroiritam: http://en.wikipedia.org/wiki/Floyd-Steinberg_dithering
                    cror[x + 1] += r1; crog[x + 1] += g1; crob[x + 1] += b1;
                    // The 7/16 share just added to the current-row arrays is read at the next
                    // column; this share and the next two go to the row below.
                    rnr[x] += r2; rng[x] += g2; rnb[x] += b2;
                    // Column 0 has no left neighbour, so the 3/16 share is dropped there.
                    if (x != 0)
                    {
                        rnr[x - 1] += r3; rng[x - 1] += g3; rnb[x - 1] += b3;
                    }
                    // At the last column this lands in the spare slot, which the next row never
                    // reads.
                    rnr[x + 1] += r4; rng[x + 1] += g4; rnb[x + 1] += b4;
                }
                // Swaps in the next row's accumulators; the old carried arrays are discarded.
                crob = rnb;
                crog = rng;
                cror = rnr;
            }
            if (bmp != bitmap) bmp.Dispose();
            return ret;
        }

        /// <summary>
        /// Four channel bytes per palette slot; the search uses g as the sort key.
        /// </summary>
        private struct nq_colormap
        {
            public byte r;
            public byte g;
            public byte b;
            public byte al;
        }

        #endregion
    }

    //replaces neuquant.c
    internal class NeuQuant
    {
        /// <summary>
        /// One neuron. Its channels are doubles so that small learning steps add up; r, g and b
        /// hold gamma-biased values, while al holds alpha unbiased.
        /// </summary>
        struct nq_pixel
        {
            public double r;
            public double g;
            public double b;
            public double al;
        }

        //default params
        private const int MAXNETSIZE = 255; //save it for further use maybe
        /// <summary>
        /// Candidates for the sampling step: learn picks four times the first prime that does not
        /// divide the pixel byte count, so that stepping with wrap-around spreads the samples over
        /// the data.
        /// </summary>
        private const int prime1 = 499;
        private const int prime2 = 491;
        private const int prime3 = 487;
        private const int prime4 = 503;
        private const int minpicturebytes = (4 * prime4);
        private const int maxnetpos = (MAXNETSIZE - 1);
        private const int ncycles = 100; /* no. of learning cycles */
        private const int gammashift = 10; /* gamma = 1024 */
        private const double gamma = (1 << gammashift);
        private const int betashift = 10;
        private const double beta = (1.0 / (1 << betashift)); /* beta = 1/1024 */
        private const double betagamma = (1 << (gammashift - betashift));
        /// <summary>
        /// Starting neighbourhood radius, 255 &gt;&gt; 3 = 31, which is also the length of
        /// radpower.
        /// </summary>
        private const int initrad = (MAXNETSIZE >> 3); /* for 256 cols, radius starts */
        private const double initradius = (MAXNETSIZE >> 3); /* for 256 cols, radius starts at 32 */
        private const int radiusdec = 30; /* factor of 1/30 each cycle */
        private const int alphabiasshift = 10; /* alpha starts at 1 */
        /// <summary>
        /// The learning rate starts at 1024, which altersingle divides back out to a factor of 1.
        /// </summary>
        private const double initalpha = (1 << alphabiasshift); /* biased by 10 bits */
        private const int radbiasshift = 8;
        private const int radbias = (1 << radbiasshift);
        private const int alpharadbshift = (alphabiasshift + radbiasshift);
        /// <summary>
        /// 2^18: a radpower value divided by this gives a neighbour's step factor.
        /// </summary>
        private const double alpharadbias = (1 << alpharadbshift);

        //my variables
        private static nq_pixel[] network = new nq_pixel[MAXNETSIZE]; /* the network itself */
        /// <summary>
        /// Frequency and bias per neuron, which steer contest away from neurons that win too often.
        /// </summary>
        private static double[] bias = new double[MAXNETSIZE]; //bias and freq arrays for learning
        private static double[] freq = new double[MAXNETSIZE];
        private static double[] radpower = new double[initrad]; //radpower for precomputation
        /// <summary>
        /// Pixel bytes for learn, four per pixel with alpha in byte 3; lengthcount is their byte
        /// count and netsize the number of neurons in use.
        /// </summary>
        private static byte[] thecolors; //so slow to pass to the function, but is not straightforward in c#(native mem)
        private static int lengthcount;
        private static int netsize;
        private static double alphadec;
        /// <summary>
        /// Gamma curve table: biasvalues[v] maps a 0–255 channel into the biased space that the
        /// network and colormap work in.
        /// </summary>
        private static byte[] biasvalues = new byte[radbias]; //(!!!)biased colors and sizes
        private static double gamma_correction;

        /// <summary>
        /// Join all byte arrays to one, using given restriction 
        /// (use only pixels with alpha != 0)
        /// </summary>
        public static byte[] join_colors(byte[][] colors)
        {
            // Each array is read in steps of 4, so every length must be a multiple of 4. Example:
            // two arrays of three pixels, each with one alpha-0 pixel, give 16 bytes.
            int newlength = 0;
            foreach (byte[] i in colors) newlength += i.Length;
            byte[] ret = new byte[newlength];
            int index = 0;
            foreach (byte[] i in colors) //couldn't find Array.Concat so i leave it manual, much more effective when removing tranparent pixels
                for (int j = 0; j < i.Length; j += 4)
                    if (i[j + 3] != 0) //only if alpha != 0
                    {
                        System.Array.Copy(i, j, ret, index, 4);
                        index += 4;
                    }
            // Trims the result to the bytes kept; when nothing is kept the result is empty.
            System.Array.Resize(ref ret, index);
            return ret;
        }

        /// <summary>
        /// The callee sets abort to true to stop learning.
        /// </summary>
        public delegate void OnProgressDelegate(float value, out bool abort);
        public static OnProgressDelegate progress = null;

        /// <summary>
        /// Prepares a run: stores the pixel data and length, sets netsize to colours, builds the
        /// gamma table and seeds a grey ramp. colours must not exceed 255, since network, freq and
        /// bias hold 255 neurons. Only network is reallocated; colormap and netindex keep their
        /// earlier contents until inxbuild runs.
        /// </summary>
        public static void initnet(byte[] theclrs, int len, int colours, double gamma_c)
        {
            gamma_correction = gamma_c;
            network = new nq_pixel[MAXNETSIZE];
            thecolors = theclrs; lengthcount = len; netsize = colours;

            //biased color and rad inits
            int i = 0;
            for (; i < radbias; i++)
            {
                // Example: gamma_c = 2 and i = 64 give sqrt(64 / 255) * 255 = 127.75, rounded to
                // 128; gamma_c = 1 leaves every value unchanged.
                double a = Math.Pow(i / 255.0, 1.0 / gamma_correction) * 255.0;
                a = Math.Round(a);

                biasvalues[i] = (byte)a;
            }

            for (i = 0; i < netsize; i++)
            {
                // Neuron i starts grey at biasvalues[i * 256 / netsize]; with 16 neurons, neuron 1
                // uses biasvalues[16].
                network[i].b = network[i].g = network[i].r = (biasvalues[(i * radbias) / netsize]);
                // The first 16 neurons start with alpha 0, 16, ..., 240, giving a spread of alpha
                // levels; all others start opaque.
                if (i < 16)
                {
                    network[i].al = i * 16;
                }
                else
                {
                    network[i].al = 255;
                }
                // Equal frequencies and zero bias give every neuron the same footing in contest.
                freq[i] = (1.0 / netsize);
                bias[i] = 0.0;
            }
        }

        /// <summary>
        /// Applies the inverse of the biasvalues curve, then scales by 256/255, floors and clamps
        /// to 0–255. Example with gamma 1: 127.5 gives 128, and 255 gives 256, which is clamped to
        /// 255.
        /// </summary>
        private static byte unbiasvalue(double temp)
        {
            if (temp < 0) return 0;
            //taking gamma_correction into account
            temp = Math.Pow(temp / 255.0, gamma_correction) * 255.0;

            temp = Math.Floor(temp / 255 * 256);
            if (temp > 255) return 255;
            return (byte)(temp);
        }

        /// <summary>
        /// Applies the same scaling without the gamma step; it is used for alpha, which is never
        /// biased. Example: 254.5 gives floor(255.498) = 255.
        /// </summary>
        private static byte round_biased(double temp)
        {
            if (temp < 0) return 0;
            temp = Math.Floor(temp /255 * 256);
            if (temp > 255) return 255;
            return (byte)(temp);
        }

        /// <summary>
        /// Writes four values per neuron in r, g, b, al order, so map needs 4 * netsize slots.
        /// </summary>
        private static void getcolormap(uint[] map)
        {
            int j = 0;
            for (int i = 0; i < netsize; i++)
            {
                map[j++] = unbiasvalue(network[i].r);
                map[j++] = unbiasvalue(network[i].g);
                map[j++] = unbiasvalue(network[i].b);
                map[j++] = round_biased(network[i].al);
            }
        }

        private struct nq_colormap
        {
            public byte r;
            public byte g;
            public byte b;
            public byte al;
        };

        /// <summary>
        /// Converts each neuron to bytes and sorts the neurons and colormap together by green,
        /// building netindex the same way the PaletteFinder setter does. Colour channels are
        /// unbiased and then passed through biasvalues again, so colormap stays in the biased space
        /// that inxsearch compares against. Must run after learn and before any lookup or
        /// ReturnPalette.
        /// </summary>
        public static void inxbuild()
        {
            int i;

            for (i = 0; i < netsize; i++)
            {
                colormap[i].r = biasvalues[unbiasvalue(network[i].r)];
                colormap[i].g = biasvalues[unbiasvalue(network[i].g)];
                colormap[i].b = biasvalues[unbiasvalue(network[i].b)];
                colormap[i].al = round_biased(network[i].al);
            }

            int j, smallpos, smallval;
            int previouscol = 0; int startpos = 0;
            for (i = 0; i < netsize; i++)
            {
                smallpos = i; smallval = colormap[i].g; /* Index on g */
                j = i + 1;
                while (j < netsize) /* Find smallest val */
                {
                    if (colormap[j].g < smallval)
                    {
                        /* Find smallest */
                        smallpos = j;
                        smallval = colormap[j].g; /* Index on g */
                    }
                    j++;
                }
                if (i != smallpos)
                {
                    // network is swapped together with colormap so that index i names the same
                    // neuron in both.
                    nq_pixel a = network[smallpos]; network[smallpos] = network[i]; network[i] = a;
                    nq_colormap b = colormap[smallpos]; colormap[smallpos] = colormap[i]; colormap[i] = b;
                }
                /* Swap entries smallpos and i */
                if (smallval != previouscol)
                {
                    netindex[previouscol] = (startpos + i) >> 1;
                    j = previouscol + 1;
                    while (j < smallval)
                    {
                        netindex[j] = i;
                        j = j + 1;
                    }
                    previouscol = smallval;
                    startpos = i;
                }
            }
            // The final midpoint and the fill above it are based on the last neuron in use.
            netindex[previouscol] = (startpos + netsize - 1) >> 1;
            j = previouscol + 1;
            while (j < radbias)
            {
                netindex[j] = netsize - 1;
                j = j + 1;
            }
        }

        /// <summary>
        /// Weight for colour differences: 0 for a transparent pixel, 1 for an opaque one, and about
        /// 0.5 at alpha 128.
        /// </summary>
        static double colorimportance(double al)
        {
            return (al/255);
        }

        /// <summary>
        /// Checks every neuron with the same distance as inxsearch instead of starting from
        /// netindex; ties keep the lowest index. Unlike inxsearch, it gives alpha 0 no special
        /// case.
        /// </summary>
        public static int slowinxsearch(byte al, byte b, byte g, byte r)
        {
            int i, j;
            double dist, a, bestd;
            int best;

            bestd = 1 << 30;
            best = 0;
            r = biasvalues[r];
            g = biasvalues[g];
            b = biasvalues[b];
            double alphaScale = colorimportance(al);
            
            for (i = 0; i < netsize; i++)
            {
                a = (colormap[i].r - r);
                double dist2 = (a * a) * alphaScale;
                a = (colormap[i].g - g);
                dist2 += (a * a) * alphaScale;
                a = (colormap[i].b - b);
                dist2 += (a * a) * alphaScale;
                a = (colormap[i].al - al);
                dist2 += (a * a); //no alphaScale, due to palette creation
                if (dist2 < bestd)
                {
                    bestd = dist2;
                    best = i;
                }
            }
            return (best);
        }

        /// <summary>
        /// Turns colormap into sorted palette entries, drops entries whose T is 0 and entries that
        /// compare equal to the one kept just before, and renumbers the survivors 0, 1, 2 in order.
        /// Color.FromArgb takes the field named b as red and r as blue; learn fills b from byte 2
        /// and r from byte 0 of each pixel, so with blue-green-red-alpha input the resulting colour
        /// has the right channels.
        /// </summary>
        public static PaletteEntry[] ReturnPalette()
        {
            PaletteEntry[] pal = new PaletteEntry[netsize];
            for (int i = 0; i < netsize; i++)
            {
                pal[i] = new PaletteEntry();
                pal[i].ARGB = Color.FromArgb(colormap[i].al, colormap[i].b, colormap[i].g, colormap[i].r);
                
            }
            Array.Sort(pal);

            int j = 0;
            var ret = new PaletteEntry[netsize];
            for (int i = 0; i < netsize; i++)
            {
                if (pal[i].T!=0) //do not save transparent it is not usefull
                {
                    // Only the last kept entry is compared, which removes every duplicate as long
                    // as Array.Sort has placed equal entries next to each other.
                    if (j == 0 || (j > 0 && pal[i].CompareTo(ret[j - 1]) != 0)) //no duplicates
                    {
                        ret[j] = pal[i];
                        ret[j].id = (byte)j;
                        j++;
                    }
                }
            }
            Array.Resize(ref ret, j);
            return ret;
        }

        /// <summary>
        /// Returns the colormap index nearest to the pixel, or MAXNETSIZE for alpha 0, which
        /// callers turn into transparent black. The colour arguments are first biased through
        /// biasvalues to match colormap; the search then runs outwards from netindex[g] as in
        /// PaletteFinder.inxsearch.
        /// </summary>
        public static int inxsearch(byte al, byte b, byte g, byte r)
        {
            if (al == 0) return MAXNETSIZE;
            int i, j;
            double dist, a, bestd;
            int best;

            bestd = 1 << 30;
            best = 0;
            r = biasvalues[r];
            g = biasvalues[g];
            b = biasvalues[b];
            i = netindex[g];
            j = i - 1;

            double alphaScale = colorimportance(al);
            
            while ((i < netsize) || (j >= 0))
            {
                if (i < netsize)
                {
                    a = (colormap[i].g - g);
                    dist = (a * a) * alphaScale;
                    if (dist > bestd)
                        break;  /* Stop searching */
                    a = (colormap[i].r - r);
                    dist += (a * a) * alphaScale;
                    if (dist < bestd)
                    {
                        a = (colormap[i].b - b);
                        dist += (a * a) * alphaScale;
                        if (dist < bestd)
                        {
                            a = (colormap[i].al - al);
                            dist += (a * a); //no alphaScale
                            if (dist < bestd)
                            {
                                bestd = dist;
                                best = i;
                            }
                        }
                    }
                    i++;
                }
                if (j >= 0)
                {
                    a = (colormap[j].g - g);
                    dist = (a * a) * alphaScale;
                    if (dist > bestd)
                        break;  /* Stop searching */
                    a = (colormap[j].b - b);
                    dist += (a * a) * alphaScale;
                    if (dist < bestd)
                    {
                        a = (colormap[j].r - r);
                        dist += (a * a) * alphaScale;
                        if (dist < bestd)
                        {
                            a = (colormap[j].al - al);
                            dist += (a * a); //no alphaScale
                            if (dist < bestd)
                            {
                                bestd = dist;
                                best = j;
                            }
                        }
                    }
                    j--;
                }
            }
            return (best);
        }
        
        /// <summary>
        /// Maps each pixel to its colormap colour and keeps the input byte order: byte 2 goes in as
        /// b and comes back from colormap.b. Requires inxbuild first, and picture must hold 4 *
        /// width * height bytes.
        /// </summary>
        public static byte[] get256argb(byte[] picture, int width, int height)
        {
            byte[] ret = new byte[4 * width * height];

            int i;

            for (int pix = 0; pix < 4 * width * height; pix += 4)
            {
                
                i = inxsearch(picture[pix + 3], picture[pix + 2], picture[pix + 1], picture[pix + 0]);

                if (i != MAXNETSIZE)
                {
                    ret[pix] = colormap[i].r;
                    ret[pix + 1] = colormap[i].g;
                    ret[pix + 2] = colormap[i].b;
                    ret[pix + 3] = colormap[i].al;
                }
                else
                {
                    ret[pix] = ret[pix + 1] = ret[pix + 2] = ret[pix + 3] = 0;
                }
            }
            return ret;
        }

        /// <summary>
        /// Performs the same lookup as one pixel of get256argb, returning zeros for alpha 0.
        /// </summary>
        private static nq_colormap get_palette_color(byte al, byte b, byte g, byte r)
        {
            nq_colormap ret;
            int i = inxsearch(al, b, g, r);
            if (i != MAXNETSIZE)
            {
                ret.r = colormap[i].r;
                ret.g = colormap[i].g;
                ret.b = colormap[i].b;
                ret.al = colormap[i].al;
            }
            else
            {
                ret.r = ret.g = ret.b = ret.al = 0;
            }

            return ret;
        }

        /// <summary>
        /// Adds mul times the error to each of the pixel's four bytes, then rounds and clamps to
        /// 0–255. Example: 100 plus an error of 16 at 7/16 gives 107.
        /// </summary>
        private static void add_color(byte[] pixels, int index, int[] quant_error, float mul)
        {
            for (int i=0; i<4; ++i)
            {
                pixels[index * 4 + i] = (byte)Math.Min(255, Math.Max(0, Math.Round(pixels[index * 4 + i] + quant_error[i] * mul)));
            }
        }

        /// <summary>
        /// Diffuses error over all four bytes, alpha included, with 7/16 right, 3/16 below-left,
        /// 5/16 below and 1/16 below-right. Each pixel is looked up after the earlier shares have
        /// been added into a copy of picture, so picture itself stays as given. Shares that would
        /// fall outside the image are dropped.
        /// </summary>
        public static byte[] getdithering256argb(byte[] picture, int width, int height)
        {
            byte[] ret = new byte[picture.Length];
            byte[] img = new byte[picture.Length];
            Array.Copy(picture, img, picture.Length);

            int[] quant_error = new int[4];

            for (int y = 0; y < height; ++y)
                for (int x = 0; x < width; ++x)
                {
                    int indx = ((y * width + x) << 2);
                    nq_colormap pal_col = get_palette_color(img[indx + 3], img[indx + 2], img[indx + 1], img[indx+0]);

                    ret[indx + 0] = pal_col.r;
                    ret[indx + 1] = pal_col.g;
                    ret[indx + 2] = pal_col.b;
                    ret[indx + 3] = pal_col.al;

                    // Here the error is original minus chosen and is added to the neighbours, the
                    // opposite sign from PaletteFinder with the same effect.
                    quant_error[0] = img[indx + 0] - ret[indx + 0];
                    quant_error[1] = img[indx + 1] - ret[indx + 1];
                    quant_error[2] = img[indx + 2] - ret[indx + 2];
                    quant_error[3] = img[indx + 3] - ret[indx + 3];

                    if (x + 1 < width)
                    {
                        add_color(img, y * width + x + 1, quant_error, 7.0f/16);
                    }
                    if (x - 1 >= 0 && y + 1 < height)
                    {
                        add_color(img, (y + 1) * width + x - 1, quant_error, 3.0f/16);
                    }
                    if (y + 1 < height)
                    {
                        add_color(img, (y+1) * width + x, quant_error, 5.0f / 16);
                    }
                    if (y + 1 < height && x + 1 < width)
                    {
                        add_color(img, (y + 1) * width + x + 1, quant_error, 1.0f / 16);
                    }

                }
            
            return ret;
        }

        /// <summary>
        /// Distance is the sum of absolute differences, with colours scaled by colorimportance; b
        /// and r are summed first, and g and alpha are added only if the partial sum can still beat
        /// either the plain or the biased best. Every neuron's frequency decays by 1/1024 and its
        /// bias rises by the old frequency; the closest neuron then gains 1/1024 in frequency and
        /// loses 1 in bias.
        /// </summary>
        private static int contest(double al, double b, double g, double r)
        {
            /*
            ** finds closest neuron (min dist) and updates freq
            ** finds best neuron (min dist-bias) and returns position
            ** for frequently chosen neurons, freq[i] is high and bias[i] is negative
            ** bias[i] = gamma*((1/netsize)-freq[i])
            */
            int i;
            double dist, a, biasdist, betafreq;
            int bestpos, bestbiaspos;
            double bestd, bestbiasd;

            bestd = 1073741824;
            bestbiasd = bestd;
            bestpos = 0;
            bestbiaspos = bestpos;
            double alphaScale = colorimportance(al);

            for (i = 0; i < netsize; i++)
            {
                // Comparing dist with bestbiasd + bias[i] is the same as comparing dist - bias[i]
                // with bestbiasd.
                double bestbiasd2 = bestbiasd + bias[i];
                a = (network[i].b - b); dist = Math.Abs(a) * alphaScale;
                a = (network[i].r - r); dist += Math.Abs(a) * alphaScale;
                if ((dist < bestd) || (dist < bestbiasd2))
                {
                    a = (network[i].g - g); dist += Math.Abs(a) * alphaScale;
                    a = (network[i].al - al); dist += Math.Abs(a); //no alphaScale 
                    if (dist < bestd)
                    {
                        bestd = dist;
                        bestpos = i;
                    }
                    if (dist < bestbiasd2)
                    {
                        bestbiasd = dist - bias[i];
                        bestbiaspos = i;
                    }
                }
                betafreq = (freq[i] / (1 << betashift));
                freq[i] -= betafreq;
                bias[i] += betafreq * (1 << gammashift);
            }
            freq[bestpos] += beta;
            bias[bestpos] -= betagamma;
            return (bestbiaspos);
        }

        /// <summary>
        /// Moves neuron i alpha / 1024 of the way toward the sample on all four channels; at the
        /// start alpha is 1024, so the neuron lands on the sample. The local beta of 1 hides the
        /// class constant.
        /// </summary>
        private static void altersingle(double alpha, int i, double al, double b, double g, double r)
        {
            /* Move neuron i towards biased (b,g,r) by factor alpha */
            double beta = 1;

            alpha /= initalpha;
            network[i].al -= alpha * (network[i].al - al);
            network[i].b -= beta * alpha * (network[i].b - b);
            network[i].g -= beta * alpha * (network[i].g - g);
            network[i].r -= beta * alpha * (network[i].r - r);
        }

        /// <summary>
        /// Pulls neurons up to rad positions on either side of i toward the sample, stopping at the
        /// ends of the network. The m-th step outward uses radpower[m] / 2^18; at the start (rad
        /// 31, alpha 1024), m = 0 gives 1 and m = 15 gives 196 * 1024 / 262144 ≈ 0.77.
        /// </summary>
        private static void alterneigh(int rad, int i, double al, double b, double g, double r)
        {
            int j, k, lo, hi;
            double a;

            lo = i - rad;
            if (lo < 0) lo = 0;
            hi = i + rad;
            if (hi > netsize - 1) hi = netsize - 1;

            j = i + 1; /* Move outwards */
            k = i - 1;

            int m = 0; /* Radius index */
            double beta = 1;
            // Neighbours at the same distance on both sides share one factor, and m never passes
            // rad - 1, which stays inside radpower's 31 slots.
            while ((j <= hi) || (k >= lo))
            {
                a = radpower[m++] / alpharadbias;
                
                if (j <= hi)
                {
                    network[j].al -= beta * a * (network[j].al - al);
                    network[j].b -= beta * a * (network[j].b - b);
                    network[j].g -= beta * a * (network[j].g - g);
                    network[j].r -= beta * a * (network[j].r - r);
                    j++;
                }
                if (k >= lo)
                {
                    network[k].al -= beta * a * (network[k].al - al);

                    network[k].b -= beta * a * (network[k].b - b);
                    network[k].g -= beta * a * (network[k].g - g);
                    network[k].r -= beta * a * (network[k].r - r);
                    k--;
                }
            }
        }

        /// <summary>
        /// Start index for inxsearch for each biased green value, filled by inxbuild.
        /// </summary>
        private static int[] netindex = new int[256]; //for network lookup - really 256
        /// <summary>
        /// Byte form of the network sorted by green; ReturnPalette and the lookups read it.
        /// </summary>
        private static nq_colormap[] colormap = new nq_colormap[MAXNETSIZE];

        /* 
         * Main Learning Loop...
         * 
         * Note: the number of learning cycles is crucial and the parameters are not
         * optimized for net sizes < 26 or > 256. 1064 colors seems to work fine.
         *
        */
        public static bool learn(int samplefac)
        {
            // A larger samplefac slows the fall of the learning rate: samplefac 10 gives 30 + 9 /
            // 3 = 33. One sample is taken per samplefac pixels, and alpha and radius shrink about
            // 100 times over the run. Returns false if the progress callback cancels, true
            // otherwise.
            alphadec = radiusdec + (samplefac - 1) / 3;
	        int i, j, b, g, r, al, rad, step, delta, samplepixels;
            double alpha, radius;
            int pix, lim;
	        
            pix = 0;
	        lim = lengthcount;
            // Example: 4000 bytes (1000 pixels) with samplefac 1 give 1000 samples and a delta of
            // 10.
            samplepixels = lengthcount / (4 * samplefac);
	        delta = samplepixels / ncycles;
	        if(delta == 0) delta = 1;
            alpha = initalpha;

            radius = initradius;
	        rad = (int)radius;
	        if (rad <= 1) rad = 0;
            // The fraction uses integer division before it is multiplied by alpha, so the weight
            // falls in whole steps from 256 at the centre; rad 31 and i = 30 give 61 * 256 / 961 =
            // 16.
            for (i = 0; i < rad; i++)
                radpower[i] = Math.Floor(alpha * (((rad * rad - i * i) * radbias) / (rad * rad)));

            // Example: 4000 % 499 = 8, so step = 1996 bytes, and pix runs 0, 1996, 3992, then 5988
            // wraps to 1988.
            if (lengthcount % prime1 != 0) step = 4 * prime1;
            else
            {
                if (lengthcount % prime2 != 0) step = 4 * prime2;
                else
                {
                    if (lengthcount % prime3 != 0) step = 4 * prime3;
                    else step = 4 * prime4;
                }
            }

            i = 0;
	        while (i < samplepixels) {
                // A transparent sample becomes all zeros instead of a biased colour.
                if (thecolors[pix + 3] != 0)
                {
                    al = thecolors[pix + 3];
                    r = biasvalues[thecolors[pix + 2]];
                    g = biasvalues[thecolors[pix + 1]];
                    b = biasvalues[thecolors[pix + 0]];
                }
                else
                {
                    al = g = r = b = 0;
                }
                // contest and the alter methods take (al, b, g, r), so the variable r, read from
                // byte 2, lands in the neuron's b field.
                j = contest(al, r, g, b);
	    
                altersingle(alpha, j, al, r, g, b);
                if (rad != 0) alterneigh(rad, j, al, r, g, b);   /* Alter neighbours */
	    
                pix += step;
                while (pix >= lim) pix -= lengthcount;
	    
                i++;
                if (i % delta == 0)
                {
                    // Example: alpha 1024 with alphadec 30 becomes 989.87, and radius 31 becomes
                    // 29.97, so rad is 29; once rad reaches 1 or less, neighbours are no longer
                    // moved.
                    alpha -= alpha / alphadec;
                    radius -= radius / radiusdec;
                    rad = (int)radius;
                    if (rad <= 1) rad = 0;
                    for (j = 0; j < rad; j++)
                        radpower[j] = Math.Floor(alpha * (((rad*rad - j*j) * radbias) / (rad*rad)));
                }
                // Progress is reported at samples 1, 10001, 20001 and so on, and at the last
                // sample; cancelling returns false with the network only partly trained.
                if (progress != null)
                    if (i % 10000 == 1 || i == samplepixels)
                    {
                        bool cancel;
                        progress((float)(i) / (float)(samplepixels),out cancel);
                        if (cancel) return false;
                    }
                    
            }
            
            return true;
        }
    }

    public static class BitmapToFormat32bppArgb
    {
        /// <summary>
        /// Returns a new 32-bit ARGB bitmap holding the pixels of value, choosing among four cases
        /// by size.
        /// </summary>
        public static Bitmap Convert(Bitmap value)
        {
            if (value.Width == 0 || value.Height == 0)
            {
                return new Bitmap(0, 0, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            }
            else if (value.Width == 1 && value.Height == 1)
            {
                // A single pixel is copied with GetPixel and SetPixel.
                Bitmap bmp32bit1 = new Bitmap(1, 1, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                bmp32bit1.SetPixel(0, 0, value.GetPixel(0, 0));
                return bmp32bit1;
            }
            else if (value.Height == 1)
            {
                // For one-row images, all but the last pixel are cloned to 32-bit ARGB and copied
                // as ints into a full-width bitmap, then the last pixel is set separately. Width
                // is at least 2 here, so the clone is at least one pixel wide.
                Bitmap bmp32bit = value.Clone(new Rectangle(0, 0, value.Width - 1, 1), System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                Bitmap bmp32bit2 = new Bitmap(value.Width, 1, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                var rect = new Rectangle(0, 0, bmp32bit.Width, bmp32bit.Height);
                var imgData = bmp32bit.LockBits(rect, ImageLockMode.ReadOnly, bmp32bit.PixelFormat);
                var p = imgData.Scan0;
                // Counts pixels, not bytes, because the copy moves one int per pixel; a single row
                // has no second row to step to.
                var imgSize = bmp32bit.Width * bmp32bit.Height;

                var bArr = new int[imgSize]; //bgra(yes! this order)
                System.Runtime.InteropServices.Marshal.Copy(p, bArr, 0, imgSize);
                bmp32bit.UnlockBits(imgData);
                bmp32bit.Dispose();

                rect = new Rectangle(0, 0, bmp32bit2.Width, bmp32bit2.Height);
                imgData = bmp32bit2.LockBits(rect, ImageLockMode.WriteOnly, bmp32bit2.PixelFormat);
                p = imgData.Scan0;
                System.Runtime.InteropServices.Marshal.Copy(bArr, 0, p, imgSize);
                bmp32bit2.UnlockBits(imgData);

                bmp32bit2.SetPixel(bmp32bit2.Width - 1, 0, value.GetPixel(value.Width - 1, 0));

                return bmp32bit2;
            }
            else
            {
                // For taller images, every row but the last is cloned, the last row is cloned on
                // its own, and the two int arrays are joined and written into a new bitmap of the
                // full size; together they hold width * height ints, one per pixel.
                Bitmap bmp32bit = value.Clone(new Rectangle(0, 0, value.Width, value.Height - 1), System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                var rect = new Rectangle(0, 0, bmp32bit.Width, bmp32bit.Height);
                var imgData = bmp32bit.LockBits(rect, ImageLockMode.ReadOnly, bmp32bit.PixelFormat);
                var p = imgData.Scan0;
                var imgSize = bmp32bit.Width * bmp32bit.Height;

                var bArr = new int[imgSize]; //bgra(yes! this order)
                System.Runtime.InteropServices.Marshal.Copy(p, bArr, 0, imgSize);
                bmp32bit.UnlockBits(imgData);
                bmp32bit.Dispose();

                Bitmap bmp32bit_lastRow = value.Clone(new Rectangle(0, value.Height - 1, value.Width, 1), System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                var rectr = new Rectangle(0, 0, bmp32bit_lastRow.Width, bmp32bit_lastRow.Height);
                var imgDatar = bmp32bit_lastRow.LockBits(rectr, ImageLockMode.ReadOnly, bmp32bit_lastRow.PixelFormat);
                var pr = imgDatar.Scan0;
                var imgSizer = bmp32bit_lastRow.Width * bmp32bit_lastRow.Height;

                var bArrr = new int[imgSizer]; //bgra(yes! this order)
                System.Runtime.InteropServices.Marshal.Copy(pr, bArrr, 0, imgSizer);
                bmp32bit_lastRow.UnlockBits(imgDatar);
                bmp32bit_lastRow.Dispose();

                // The last row follows the others, so the row order is kept.
                int[] bArrarr = new int[imgSize + imgSizer];
                System.Array.Copy(bArr, 0, bArrarr, 0, imgSize);
                System.Array.Copy(bArrr, 0, bArrarr, imgSize, imgSizer);

                Bitmap bmp32_ret = new Bitmap(value.Width, value.Height, PixelFormat.Format32bppArgb);
                {
                    var rectret = new Rectangle(0, 0, bmp32_ret.Width, bmp32_ret.Height);
                    var imgDataret = bmp32_ret.LockBits(rectret, ImageLockMode.WriteOnly, bmp32_ret.PixelFormat);
                    var pret = imgDataret.Scan0;
                    // The flat copy treats each locked row as width * 4 bytes, which is the row
                    // size of this 32-bit format.
                    System.Runtime.InteropServices.Marshal.Copy(bArrarr, 0, pret, imgSize + imgSizer);
                    bmp32_ret.UnlockBits(imgDataret);
                }

                return bmp32_ret;
            }
        }
    }
}
