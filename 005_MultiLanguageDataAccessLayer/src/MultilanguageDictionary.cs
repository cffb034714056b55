using System.Collections.Generic;
using System.Linq;

namespace MultiLanguageDataAccessLayer
{
    /// <summary>
    /// Представляет собой словарь, хранящий перечисления одних и тех же по своей сути 
    /// образцов <see cref="IEnumerable{TValue}"/> для разных языков.
    /// </summary>
    /// <typeparam name="TValue">Тип храимых данных.</typeparam>
    public class MultilanguageDictionary<TValue>
    {
        #region Поля

        /// <summary>
        /// Словарь, содержащий перечисления образцов <see cref="IEnumerable{TValue}"/> для
        /// разных языков.
        /// </summary>
        private readonly Dictionary<string, IEnumerable<TValue>> _dictionary = new Dictionary<string, IEnumerable<TValue>>();
        #endregion

        /// <summary>
        /// Представление <see cref="IEnumerable{string}"/> поддерживаемых языков.
        /// </summary>
        public IEnumerable<string> Languages
        {
            get
            {
                // This is a live view of the keys, not a copy.
                return _dictionary.Keys;
            }
        }

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="dictionary">Размеченные по языкам <see cref="IEnumerable{TValue}"/> образцов.</param>
        public MultilanguageDictionary(Dictionary<string, IEnumerable<TValue>> dictionary)
        {
            // Only the top-level map is copied; the value sequences are shared with the caller's
            // dictionary.
            foreach (var element in dictionary)
                _dictionary.Add(element.Key, element.Value);
        }

        /// <summary>
        /// Возвращает перечисление образцов на запрашиваемом в аргументе <see cref="string"/> <paramref name="language"/>.
        /// Если данный язык не поддерживается, то возвращает <see cref="Enumerable.Empty"/> перечисление.
        /// </summary>
        /// <param name="language">Язык для образцов.</param>
        /// <returns>Перечисление образцов на запрашиваемом языке</returns>
        public IEnumerable<TValue> GetLocalizations(string language)
        {
            // This guard is needed because TryGetValue throws on a null key.
            if (string.IsNullOrEmpty(language))
                return Enumerable.Empty<TValue>();

            if (_dictionary.TryGetValue(language, out IEnumerable<TValue> localizations))
                return localizations;

            return Enumerable.Empty<TValue>();
        }

        /// <summary>
        /// Пытается получить другое значение <see cref="TValue"/> <paramref name="localizedValue"/>,
        /// ссылающееся на тот же самый образец,
        /// что и указанный в запросе образец <see cref="TValue"/> <paramref name="value"/>,
        /// согласно с указанным в запросе языком <see cref="string"/> <paramref name="language"/>.
        /// Возвращает номер индикатор успешности получения значения.
        /// </summary>
        /// <param name="value">Исходный образец.</param>
        /// <param name="language">Язык.</param>
        /// <param name="localizedValue">Локализованное по значение <see cref="TValue"/> <paramref name="value"/>.</param>
        /// <returns>Успешность выполнения операции.</returns>
        public virtual bool TryLocalize(TValue value, string language, out TValue localizedValue)
        {
            var localizations = GetLocalizations(language);
            // The source language is the first language whose list contains the value. If the same
            // text appears in several languages, the first one found in enumeration order wins.
            var localizationCodes = _dictionary.Values.FirstOrDefault(x => x.Contains(value));

            if (localizationCodes == null)
            {
                localizedValue = default(TValue);
                return false;
            }

            // Translation is positional: the value at index i in one language is taken to match
            // index i in the target. For example, the third name in one list maps to the third in
            // another.
            var countOfBasicValues = localizationCodes.ToList().IndexOf(value);

            // A target list shorter than the source position, or an unknown target language with
            // an empty list, gives false.
            if (localizations.Count() <= countOfBasicValues)
            {
                localizedValue = default(TValue);
                return false;
            }

            localizedValue = localizations.ToList()[countOfBasicValues];
            return true;
        }
    }
}
