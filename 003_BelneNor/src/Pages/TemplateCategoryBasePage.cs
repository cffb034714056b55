/*
 * An abstract base for pages that load template categories from default settings and report the
 * outcome through three events. Subclasses implement the loading and call the protected raisers.
 */
using BelneNor.Models;
using BelneNor.Models.AppDefaults;
using System;

namespace BelneNor.Pages
{
    public abstract class TemplateCategoryBasePage : ContentPage
    {
        public event EventHandler? LoadTemplatesCompleted;
        public event EventHandler<LabelDesignFile>? TemplateSelectedEvent;
        public event EventHandler? BlankTemplateSelectedEvent;
        public abstract void LoadTemplateCategories(DefaultSettingsBaseModel defaultSettingsBaseModel);
        protected virtual void OnLoadTemplatesCompleted()
        {
            // The event arguments here are null rather than EventArgs.Empty, so handlers must not
            // dereference e.
            LoadTemplatesCompleted?.Invoke(this, null);
        }
        protected virtual void OnTemplateSelectedEvent(LabelDesignFile labelDesignFile)
        {
            // Handlers receive the chosen design file as the event argument.
            TemplateSelectedEvent?.Invoke(this, labelDesignFile);
        }
        protected virtual void OnBlankTemplateSelectedEvent()
        {
            BlankTemplateSelectedEvent?.Invoke(this, System.EventArgs.Empty);
        }
    }
}
