/*
 * Finds, describes and loads fonts on Android. LoadSystemFonts gathers files from the system font
 * folders and fills a FontFile for each through HydrateFontFileFromPath. That method reads the
 * family and full names from the font's name records with ParseFontName and takes the bold and
 * italic flags from an Android Typeface. LoadTypeface later builds a Typeface from an embedded
 * asset or a file path and styles it to match those flags. Default and substitute fonts come from
 * FontMapper.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Graphics;
using CloudFileProvider.ServiceProxy;
using CloudFileProvider.ServiceProxy.RequestObjects;
using PE.Fonts;
using static CymeNia.Common.DI;
using FontFile = PE.Fonts.FontFile;
using Application = Android.App.Application;

namespace BelneNor.Droid.PlatformDependencies
{
    public class AndroidFontServices : IFontServices
    {
        public FontFile DefaultFont => FontMapper.DefaultFont;

        public List<FontFile> LoadSystemFonts()
        {
            // Missing folders are skipped and a folder that fails to enumerate is logged, so one
            // bad folder does not stop the others.
            string[] systemFontFolders = { "/system/fonts", "/system/font", "/data/fonts" };
            var systemFontFiles = new List<string>();
            foreach (var folder in systemFontFolders)
            {
                try
                {
                    if (!Directory.Exists(folder))
                    {
                        continue;
                    }

                    systemFontFiles.AddRange(Directory.GetFiles(folder));
                }
                catch (Exception e)
                {
                    CymeNia.Logging.ProxyLogger.Instance.Warn(GetType(), $"Error enumerating system fonts from folder {folder}: {e.Message}.");
                }
            }

            var systemFonts = new List<FontFile>();
            var lockObject = new object();
            // Distinct drops paths listed twice. Hydration runs in parallel, each worker blocks on
            // the async call, and the lock guards the shared list, so the order of the result is
            // not fixed.
            Parallel.ForEach(systemFontFiles.Distinct(), fontFile =>
            {
                try
                {
                    var fontFileObject = new FontFile { Path = fontFile };
                    HydrateFontFileFromPath(fontFileObject).GetAwaiter().GetResult();

                    // Fonts lacking either name are left out, including files that
                    // HydrateFontFileFromPath returned from early.
                    if (!string.IsNullOrWhiteSpace(fontFileObject.FullFontName) && !string.IsNullOrWhiteSpace(fontFileObject.FontFamily))
                    {
                        lock (lockObject)
                        {
                            systemFonts.Add(fontFileObject);
                        }
                    }
                }
                catch (Exception e)
                {
                    CymeNia.Logging.ProxyLogger.Instance.Warn(GetType(), $"Error hydrating system font {fontFile}: {e.Message}.");
                }
            });

            return systemFonts;
        }

        public object LoadTypeface(FontFile fontFile)
        {
            // Embedded fonts load from the app assets under the fonts folder; all other fonts load
            // straight from their path.
            var typeface = fontFile.IsEmbedded ?
                                       global::Android.Graphics.Typeface.CreateFromAsset(Application.Context.Assets, "Platforms/Android/Assets/Fonts/" + fontFile.Path) :
                                       global::Android.Graphics.Typeface.CreateFromFile(fontFile.Path);
            var typefaceStyle = TypefaceStyle.Normal;
            // Example: a font that supports bold but not italic gets Bold, and one that supports
            // both gets BoldItalic.
            if (fontFile.SupportsBold && fontFile.SupportsItalic)
            {
                typefaceStyle = TypefaceStyle.BoldItalic;
            }
            else if (fontFile.SupportsBold)
            {
                typefaceStyle = TypefaceStyle.Bold;
            }
            else if (fontFile.SupportsItalic)
            {
                typefaceStyle = TypefaceStyle.Italic;
            }

            // A new Typeface is derived only when the loaded style differs from the wanted one.
            if (typeface.Style != typefaceStyle)
            {
                typeface = global::Android.Graphics.Typeface.Create(typeface, typefaceStyle);
            }

            return typeface;
        }

        public async Task HydrateFontFileFromPath(FontFile fontFile)
        {
            var localFileService = Container.GetInstance<ILocalFileService>();
            if (fontFile.IsEmbedded)
            {
                // The asset is copied into a MemoryStream, which ParseFontName can Seek within.
                using (var stream = Application.Context.Assets.Open(
                           "Platforms/Android/Assets/Fonts/" + fontFile.Path))
                using (var memoryStream = new MemoryStream())
                {
                    stream.CopyTo(memoryStream);
                    memoryStream.Position = 0;
                    ParseFontName(memoryStream, out string fontFamilyName, out string fullFontName);
                    memoryStream.Close();
                    stream.Close();

                    fontFile.FontFamily = fontFamilyName;
                    fontFile.FullFontName = fullFontName;
                }

                var typeface = global::Android.Graphics.Typeface.CreateFromAsset(Application.Context.Assets, "Platforms/Android/Assets/Fonts/" + fontFile.Path);
                fontFile.SupportsBold = typeface.IsBold;
                fontFile.SupportsItalic = typeface.IsItalic;
                return;
            }

            var pathRequest = new PathRequest { Path = fontFile.Path };
            // A missing file leaves the names and flags unset, so LoadSystemFonts drops it.
            if (!await localFileService.FileExists(pathRequest).ConfigureAwait(false))
            {
                return;
            }

            using (var fileStream = await localFileService.OpenFile(pathRequest).ConfigureAwait(false))
            {
                ParseFontName(fileStream, out string fontFamilyName, out string fullFontName);
                fontFile.FontFamily = fontFamilyName;
                fontFile.FullFontName = fullFontName;
            }

            var fileTypeface = global::Android.Graphics.Typeface.CreateFromFile(fontFile.Path);
            if (fileTypeface != null)
            {
                fontFile.SupportsBold = fileTypeface.IsBold;
                fontFile.SupportsItalic = fileTypeface.IsItalic;
            }
        }

        public FontFile GetSubstituteFont(FontFile fontFile)
        {
            return FontMapper.GetCachedOrMappedFont(fontFile);
        }

        /// <summary>
        /// Walks the table directory and scans the name records of the table whose tag matches the
        /// constant. In that table the record count is at byte 2, the string storage offset at byte
        /// 4, and 12-byte records start at byte 6. Each record holds the platform id at +0, the
        /// name id at +6, and the string length and offset at +8 and +10. Name id 1 fills
        /// fontFamily and name id 4 fills fullFontName, and scanning stops once both are set.
        /// Either stays null if not found or if the signature is none of the three accepted values.
        /// </summary>
        private static void ParseFontName(Stream fontStream, out string fontFamily, out string fullFontName)
        {
            fontFamily = fullFontName = null;
            var signature = ReadDword(fontStream);
            if (signature is 0x74727565 or 0x00010000 or 0x4F54544F)
            {
                // The table count is followed by three words this parser skips, then 16-byte table
                // records.
                var numTables = ReadWord(fontStream);
                ReadWord(fontStream);
                ReadWord(fontStream);
                ReadWord(fontStream);

                for (var i = 0; i < numTables; i++)
                {
                    var tableTag = ReadDword(fontStream);
                    ReadDword(fontStream);
                    var tableOffset = ReadDword(fontStream);
                    var tableLength = ReadDword(fontStream);
                    if (tableTag == 0x6e616d65)
                    {
                        var tableBytes = new byte[tableLength];
                        // Seek goes to the table's absolute offset from the start of the stream.
                        fontStream.Seek(tableOffset, SeekOrigin.Begin);
                        fontStream.Read(tableBytes, 0, tableLength);
                        var count = GetWord(tableBytes, 2);
                        var stringOffset = GetWord(tableBytes, 4);

                        for (var j = 0; j < count; j++)
                        {
                            // Example: record 2 starts at 2 × 12 + 6 = 30.
                            var recordOffset = j * 12 + 6;
                            var platformId = GetWord(tableBytes, recordOffset);
                            var nameId = GetWord(tableBytes, recordOffset + 6);
                            if (nameId == 1)
                            {
                                var length = GetWord(tableBytes, recordOffset + 8);
                                var offset = GetWord(tableBytes, recordOffset + 10);
                                // Record offsets are relative to the string storage, hence the
                                // shift by stringOffset; a string failing the bounds check is
                                // skipped.
                                offset += stringOffset;
                                if (offset < 0 || offset + length >= tableBytes.Length)
                                {
                                    continue;
                                }

                                // Platform 1 (Macintosh) strings are decoded as ASCII, and all
                                // others as UTF-16 big-endian.
                                fontFamily = platformId == 1 ? Encoding.ASCII.GetString(tableBytes, offset, length) : Encoding.BigEndianUnicode.GetString(tableBytes, offset, length);
                            }
                            else if (nameId == 4)
                            {
                                var length = GetWord(tableBytes, recordOffset + 8);
                                var offset = GetWord(tableBytes, recordOffset + 10);
                                offset += stringOffset;
                                if (offset < 0 || offset + length >= tableBytes.Length)
                                {
                                    continue;
                                }

                                fullFontName = platformId == 1 ? Encoding.ASCII.GetString(tableBytes, offset, length) : Encoding.BigEndianUnicode.GetString(tableBytes, offset, length);
                            }

                            if (fontFamily != null && fullFontName != null)
                            {
                                return;
                            }
                        }
                    }
                }
            }
        }

        private static int ReadByte(Stream fs)
        {
            // At end of stream, Stream.ReadByte returns -1, which the mask turns into 0xFF.
            return fs.ReadByte() & 0xff;
        }

        private static int ReadWord(Stream fs)
        {
            var b1 = ReadByte(fs);
            var b2 = ReadByte(fs);

            // Big-endian: bytes 0x01 then 0x02 give 0x0102, or 258.
            return b1 << 8 | b2;
        }

        private static int ReadDword(Stream fs)
        {
            var b1 = ReadByte(fs);
            var b2 = ReadByte(fs);
            var b3 = ReadByte(fs);
            var b4 = ReadByte(fs);

            // Big-endian like ReadWord: bytes 0x12, 0x34, 0x56, 0x78 give 0x12345678.
            return b1 << 24 | b2 << 16 | b3 << 8 | b4;
        }

        private static int GetWord(byte[] array, int offset)
        {
            var b1 = array[offset] & 0xff;
            var b2 = array[offset + 1] & 0xff;
            return b1 << 8 | b2;
        }
    }
}
