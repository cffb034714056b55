using System.Collections.Generic;
using System.Linq;

namespace MultiLanguageDataAccessLayer
{
    /// <summary>
    /// Многоязыковой словарь,
    /// хранящий пару <see cref="string"/> <paramref name="index"/> и <see cref="string"/> <paramref name="text"/> для значения.
    /// </summary>
    public class IndexedMultilanguageDictionary : MultilanguageDictionary<KeyValuePair<string, string>>
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="values">Множество значений, размеченных по языкам.</param>
        public IndexedMultilanguageDictionary(Dictionary<string, IEnumerable<KeyValuePair<string, string>>> values) : base(values)
        {
        }

        /// <summary>
        /// Пытается получить другое значение <see cref="KeyValuePair{string, string}"/> <paramref name="localizedValue"/>,
        /// ссылающееся на тот же самый образец,
        /// что и указанный в запросе образец <see cref="KeyValuePair{string, string}"/> <paramref name="value"/>,
        /// согласно с указанным в запросе языком <see cref="string"/> <paramref name="language"/>.
        /// Возвращает номер индикатор успешности получения значения.
        /// </summary>
        /// <param name="value">Исходный образец.</param>
        /// <param name="language">Язык.</param>
        /// <param name="localizedValue">Локализованное по значение <see cref="KeyValuePair{string, string}"/> <paramref name="value"/>.</param>
        /// <returns>Успешность выполнения операции.</returns>
        public override bool TryLocalize(KeyValuePair<string, string> value, string language, out KeyValuePair<string, string> localizedValue)
        {
            // An unknown, null or empty language gives an empty sequence here, so the lookup below
            // fails rather than throws.
            var localizations = GetLocalizations(language);
            // Matching is by the Index part only; the text of the source pair is ignored. This
            // means a pair with text from any language maps to the same index in the target
            // language.
            localizedValue = localizations.FirstOrDefault(x => x.Key == value.Key);
            // A default KeyValuePair has a null Key, so a null Key here means no pair with this
            // index was found.
            return localizedValue.Key != null;
        }
    }
}
