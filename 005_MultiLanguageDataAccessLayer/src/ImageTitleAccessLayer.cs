using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace MultiLanguageDataAccessLayer
{
    /// <summary>
    /// Структура <see cref="ImageTitle"/>
    /// содержит заголовоки для изображения.
    /// </summary>
    public struct ImageTitle
    {
        /// <summary>
        /// Имя файла с изображением.
        /// </summary>
        public string ImageName { get; private set; }

        /// <summary>
        /// Заголовки.
        /// </summary>
        public IDictionary<string, string> Titles { get; private set; }

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="imageName">Имя изображения.</param>
        /// <param name="titles">Заголовоки.</param>
        public ImageTitle(string imageName, IDictionary<string, string> titles)
        {
            // The titles dictionary is stored as given, so later changes to it by the caller show
            // through this value.
            ImageName = imageName;
            Titles = titles;
        }
    }

    /// <summary>
    /// Содержит наборы заголовков к изображениям на нескольких языках.
    /// </summary>
    public static class ImageTitleAccessLayer
    {
        #region Поля
        /// <summary>
        /// Имя файла с базой символьных заголовков.
        /// </summary>
        private const string ImageTitleBaseFileName = "ImageTitleBase.xml";

        /// <summary>
        /// Содержит <see cref="ImageTitle"/>.
        /// </summary>
        private static readonly IEnumerable<ImageTitle> _imageTitles;
        #endregion
        #region Конструкторы
        /// <summary>
        /// Конструктор статического типа.
        /// </summary>
        static ImageTitleAccessLayer()
        {
            // The base file is looked up in the folder of this assembly, not the current working
            // directory.
            var executingAssembly = Assembly.GetExecutingAssembly();
            var uri = new Uri(executingAssembly.CodeBase);
            var pathToBaseFile = Path.Combine(Path.GetDirectoryName(uri.LocalPath), ImageTitleBaseFileName);
            // The titles are loaded once, when the class is first used. A missing or malformed
            // file makes that first use throw a type initialization exception.
            _imageTitles = LoadImageTitleBase(pathToBaseFile);
        }
        #endregion
        #region Публичные методы
        /// <summary>
        /// Возвращает заголовок для изображения <see cref="string"/> <paramref name="imageName"/>
        /// согласно с указанной <see cref="TitleLocalization"/> <paramref name="titleLocalization"/>.
        /// </summary>
        /// <param name="imageName">Название файла с изображением.</param>
        /// <param name="titleLocalization">Целевая локализация.</param>
        /// <returns>Заголовок из базы заголовков.</returns>
        public static string GetTitleForImage(string imageName, TitleLocalization titleLocalization)
        {
            //Сравнение строк не учитывает культуры,
            //так как в данной задаче сравниваются названия
            //файлов изображений.
            string title = _imageTitles
                .Where(s => string.Equals(s.ImageName, imageName))
                .Select(s => s.Titles
                        .Where(t => t.Key == titleLocalization.ToString())
                        .Select(t => t.Value).FirstOrDefault())
                .FirstOrDefault();

            // This is null when no entry has this image name, or when the entry has no title for
            // the requested localization. The name comparison is ordinal and case-sensitive. Only
            // the first entry with a given name is used.
            return title;
        }
        #endregion
        #region Вспомогательные методы
        /// <summary>
        /// Создаёт <see cref="IEnumerable{ImageTitle}"/> из файла <see cref="string"/> <paramref name="imageTitleBasePath"/>.
        /// </summary>
        /// <param name="imageTitleBasePath">Путь к файлу базы заголовков.</param>
        /// <returns><see cref="IEnumerable{ImageTitle}"/>.</returns>
        private static IEnumerable<ImageTitle> LoadImageTitleBase(string imageTitleBasePath)
        {
            var doc = XDocument.Load(imageTitleBasePath);

            var imageTitles = new List<ImageTitle>();

            // Descendants finds ImageTitle elements at any depth, not just under the root.
            var imageTitleElements = doc.Descendants("ImageTitle");

            foreach (var imageTitleElement in imageTitleElements)
            {
                // Every ImageTitle element must carry an ImageName attribute; otherwise Value is
                // read on null and loading fails.
                var imageName = imageTitleElement.Attribute("ImageName").Value;
                // Every Title element needs a Localization attribute whose text equals a
                // TitleLocalization name, for example "German", or it can never be looked up.
                var titleElements = imageTitleElement.Descendants("Title");
                IDictionary<string, string> titles = new Dictionary<string, string>();

                // A repeated Localization within one image makes Add throw and aborts the whole
                // load.
                foreach (var titleElement in titleElements)
                    titles.Add(titleElement.Attribute("Localization").Value, titleElement.Value);

                imageTitles.Add(new ImageTitle(imageName, titles));
            }

            return imageTitles;
        }
        #endregion
    }
}
