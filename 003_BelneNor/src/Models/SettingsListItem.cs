/*
 * Settings row data that adds a title localization key, selected value text and detail image
 * source to BaseSettingItemModel.
 */
namespace BelneNor.Models
{
    public class SettingsListItem : BaseSettingItemModel
    {
        public string TitleLocalizationKey { get; set; }
        public string SelectedItemText { get; set; }
        public string DetailActionImageSource { get; set; }
    }
}
