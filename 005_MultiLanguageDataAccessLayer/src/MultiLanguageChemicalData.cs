using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace MultiLanguageDataAccessLayer
{
    /// <summary>
    /// Класс, содержащий классификационные данные.
    /// </summary>
    public static class MultiLanguageChemicalData
    {
        #region Публичные свойства
        #region Поля
        /// <summary>
        /// Имя файла с базой символьных наименований химических веществ.
        /// </summary>
        private const string ChemicalNamesBaseFileName = "ChemicalNamesBase.xml";

        /// <summary>
        /// Имя файла с базой кодированных фраз угрозы.
        /// </summary>
        private const string RiskPhrasesBaseFileName = "RiskPhrasesBase.xml";

        /// <summary>
        /// Имя файла с базой кодированных фраз безопасности.
        /// </summary>
        private const string SafetyPhrasesBaseFileName = "SafetyPhrasesBase.xml";

        /// <summary>
        /// Имя файла с базой кодированных указаний опасности.
        /// </summary>
        private const string HazardousStatementsBaseFileName = "HazardousStatementsBase.xml";

        /// <summary>
        /// Имя файла с базой кодированных предупредительных указаний.
        /// </summary>
        private const string PrecautionaryStatementsBaseFileName = "PrecautionaryStatementsBase.xml";

        /// <summary>
        /// Имя файла с базой сигнальных слов.
        /// </summary>
        private const string SignalWordsBaseFileName = "SignalWordsBase.xml";

        /// <summary>
        /// Имя файла с базой кодированных дополнительных кодов опасности.
        /// </summary>
        private const string SupplementalHazardInformationBaseFileName = "SupplementalHazardInformationBase.xml";
        #endregion
        /// <summary>
        /// Содержит символьные наименования химических веществ на нескольких языках.
        /// </summary>
        public static MultilanguageDictionary<string> ChemicalNames { get; private set; }

        /// <summary>
        /// Содержит кодированные фразы угрозы на нескольких языках.
        /// </summary>
        public static IndexedMultilanguageDictionary RiskPhrases { get; private set; }

        /// <summary>
        /// Содержит кодированные фразы безопасности на нескольких языках.
        /// </summary>
        public static IndexedMultilanguageDictionary SafetyPhrases { get; private set; }

        /// <summary>
        /// Содержит кодированные фразы указания опасности на нескольких языках.
        /// </summary>
        public static IndexedMultilanguageDictionary HazardousStatements { get; private set; }

        /// <summary>
        /// Содержит кодированные предупредительные указания на нескольких языках.
        /// </summary>
        public static IndexedMultilanguageDictionary PrecautionaryStatements { get; private set; }

        /// <summary>
        /// Содержит сигнальные слова на нескольких языках.
        /// </summary>
        public static MultilanguageDictionary<string> SignalWords { get; private set; }

        /// <summary>
        /// Содержит кодированные дополнительные коды опасности на нескольких языках.
        /// </summary>
        public static IndexedMultilanguageDictionary SupplementalHazardInformation { get; private set; }

        /// <summary>
        /// Возвращает <see cref="string"/>-представления языков локализации.
        /// </summary>
        public static IEnumerable<string> LocalizationLanguages { get; private set; }

        #endregion

        #region Конструкторы
        /// <summary>
        /// Конструктор статического типа.
        /// </summary>
        static MultiLanguageChemicalData()
        {
            // All base files are read from the folder that holds this assembly.
            var executingAssembly = Assembly.GetExecutingAssembly();
            var uri = new Uri(executingAssembly.CodeBase);
            var localFolder = Path.GetDirectoryName(uri.LocalPath);

            Func<string, string> getPathToBaseFile = fileName => Path.Combine(localFolder, fileName);

            // Every base file is loaded here once, on first access to any member. A single missing
            // or malformed file makes the whole class unusable.
            ChemicalNames = LoadMultilanguageStrings(getPathToBaseFile(ChemicalNamesBaseFileName), isSortingNeeded: true);

            RiskPhrases = LoadMultilanguageIndexedStrings(getPathToBaseFile(RiskPhrasesBaseFileName));

            SafetyPhrases = LoadMultilanguageIndexedStrings(getPathToBaseFile(SafetyPhrasesBaseFileName));

            HazardousStatements = LoadMultilanguageIndexedStrings(getPathToBaseFile(HazardousStatementsBaseFileName));

            PrecautionaryStatements = LoadMultilanguageIndexedStrings(getPathToBaseFile(PrecautionaryStatementsBaseFileName));

            SignalWords = LoadMultilanguageStrings(getPathToBaseFile(SignalWordsBaseFileName), isSortingNeeded: false);

            SupplementalHazardInformation = LoadMultilanguageIndexedStrings(getPathToBaseFile(SupplementalHazardInformationBaseFileName));

            // The language list is taken from the safety phrases file only. Languages present only
            // in other files are not listed.
            LocalizationLanguages = SafetyPhrases.Languages;
        }
        #endregion
        #region Вспомогательные методы
        /// <summary>
        /// Создаёт <see cref="Dictionary{string, IEnumerable}"/> из файла с заданным
        /// <see cref="string"/> <paramref name="baseFileName"/>.
        /// </summary>
        /// <param name="baseFileName">Имя файла с базой данных.</param>
        /// <param name="read">Метод чтения данных из конкретного элемента XML базы данных и представления их
        /// в виде объекта класса <see cref="T"/>.</param>
        /// <param name="isSortingNeeded">Необходимо ли сортировать перечисления словаря.</param>
        /// <typeparam name="T">Тип значения данных в словаре</typeparam>
        /// <returns><see cref="Dictionary{T}"/>.</returns>
        private static Dictionary<string, IEnumerable<T>> LoadMultilanguageData<T>(string baseFileName, Func<XElement, T> read, bool isSortingNeeded)
        {
            var doc = XDocument.Load(baseFileName);

            var dictionary = new Dictionary<string, IEnumerable<T>>();

            // Each LocalizedStrings element is one language, and its String elements are the
            // values in file order.
            var localizedStringsElements = doc.Descendants("LocalizedStrings");

            List<int> sortOrder = null;

            foreach (var localizedStringsElement in localizedStringsElements)
            {
                // A missing Language attribute makes loading fail. A language repeated in the same
                // file makes Add below throw.
                var language = localizedStringsElement.Attribute("Language").Value;

                var dataElements = localizedStringsElement.Descendants("String");

                // The values are read immediately into a list, so the XML is not re-read on later
                // enumeration.
                var values = new List<T>(dataElements.Select(dataElement => read(dataElement)));

                if (isSortingNeeded)
                {
                    var sourceValues = values;
                    // Strings sort with the default culture-aware comparer by the first language in
                    // the file, and every other language takes the same order.
                    if (sortOrder == null)
                        sortOrder = Enumerable.Range(0, sourceValues.Count).OrderBy(i => sourceValues[i], Comparer<T>.Default).ToList();
                    // A shorter language skips the positions it lacks, and a longer one keeps its
                    // extra values at the end in file order.
                    var sortedValues = new List<T>(sortOrder.Where(i => i < sourceValues.Count).Select(i => sourceValues[i]).Concat(sourceValues.Skip(sortOrder.Count)));
                    values = sortedValues;
                }

                // Position-based translation in MultilanguageDictionary relies on the order kept
                // here for each language.
                dictionary.Add(language, values);
            }

            return dictionary;
        }

        /// <summary>
        /// Создаёт <see cref="MultilanguageDictionary{string}"/> из файла с заданным
        /// <see cref="string"/> <paramref name="baseFileName"/>.
        /// </summary>
        /// <param name="baseFileName">Имя файла с базой данных.</param>
        /// <param name="isSortingNeeded">Необходимо ли сортировать перечисления словаря.</param>
        /// <returns><see cref="MultilanguageDictionary{string}"/>.</returns>
        private static MultilanguageDictionary<string> LoadMultilanguageStrings(string baseFileName, bool isSortingNeeded)
        {
            return new MultilanguageDictionary<string>
                (LoadMultilanguageData(baseFileName, e => e.Value, isSortingNeeded));
        }

        /// <summary>
        /// Создаёт <see cref="MultilanguageDictionary{KeyValuePair}"/> из файла с заданным
        /// <see cref="string"/> <paramref name="baseFileName"/>.
        /// </summary>
        /// <param name="baseFileName">Имя файла с базой данных.</param>
        /// <returns><see cref="MultilanguageDictionary{string}"/>.</returns>
        private static IndexedMultilanguageDictionary LoadMultilanguageIndexedStrings
            (string baseFileName)
        {
            var result = new IndexedMultilanguageDictionary
                (LoadMultilanguageData
                (baseFileName,
                e => new KeyValuePair<string, string>(e.Attribute("Index").Value, e.Value), isSortingNeeded: false));
            return result;
        }
        #endregion
    }
}
