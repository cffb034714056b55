/*
 * Launches the CableFlag app through the base flow, forcing settings that support rows down to one
 * row before the editor opens.
 */
using BelneNor.Models.AppDefaults;

namespace BelneNor.Models.AppLaunchers
{
    internal class CableFlagAppLauncher : BaseAppLauncher
    {
        protected override AppType ApplicationType => AppType.CableFlag;

        public async override Task<DefaultSettingsBaseModel> HandleModelBeforeCreatingNewLabel(DefaultSettingsBaseModel model)
        {
            await base.HandleModelBeforeCreatingNewLabel(model);

            // Settings types without a row count pass through untouched; the change is made in
            // place because the base launch ignores the returned model.
            if (model is DefaultSettingsSupportsNumberOfRowsBaseModel numberOfRowsModel)
            {
                numberOfRowsModel.NumberOfRows = 1;
            }

            return model;
        }
    }
}
