/*
 * Backs one prompt row of a form by reading its label and text from the wrapped entity, turning
 * the entity's failed validations into one localized error line, and swapping the row's trailing
 * icon and command between a clear action and the row's own tap command. UpdateViewModel is called
 * after input changes. When the entity holds a value, it binds ClearEntity to the icon.
 * ClearEntity empties the value, restores a group entity from the snapshot taken when one was
 * first assigned, and then broadcasts EntityClearedMessage through WeakReferenceMessenger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls;
using BelneNor.Helpers;
using BelneNor.ExtensionMethods;
using CymeNia.DataValidation;
using CymeNia.UDF;

namespace BelneNor.ViewModels
{
    public class PromptItemViewModel : ViewModel
    {
        public const string EntityClearedMessage = "Entity Cleared";
        /// <summary>
        /// Snapshot of the first GroupEntity assigned to Entity; it is taken only once, so later
        /// group assignments do not replace it, and ClearEntity puts it back.
        /// </summary>
        private GroupEntity _originalImageEntity = null!;

        public int? PromptOrder { get; set; }

        private string _labelText;

        public string LabelText
        {
            get
            {
                // The template prompt wins; otherwise a RichTextEntity shows its hint text,
                // falling back to its name, and any other entity shows its name, falling back to
                // the stored _labelText.
                var templatePrompt = TemplateObjectHelper.GetTemplatePrompt(Entity as EntityWithDynamicProperties);
                if (!string.IsNullOrWhiteSpace(templatePrompt))
                {
                    return templatePrompt;
                }

                return Entity is RichTextEntity templateObject
                    ? string.IsNullOrWhiteSpace(templateObject.HintText?.Text) ? Entity.Name : templateObject.HintText?.Text
                    : string.IsNullOrWhiteSpace(Entity.Name) ? _labelText : Entity.Name;
            }
            set => SetProperty(ref _labelText, value);
        }

        private string _textValue;
        public string TextValue
        {
            // For barcode and rich text entities the value is read from the entity itself, so the
            // setter's _textValue only shows for other entity types such as GroupEntity.
            get => Entity is BarcodeEntity barcodeEntity ? barcodeEntity.Value :
                    Entity is RichTextEntity richTextEntity ? richTextEntity.Value.Text : this._textValue;
            set => SetProperty(ref _textValue, value);
        }

        public bool _isReadOnly;
        public bool IsReadOnly { get => _isReadOnly; set => SetProperty(ref _isReadOnly, value); }

        private ImageSource _inputImageSource;

        public ImageSource InputTypeImage { get => _inputImageSource; set => SetProperty(ref _inputImageSource, value); }

        private ICommand _tappedCommand;

        public ICommand TappedCommand { get => _tappedCommand; set => SetProperty(ref _tappedCommand, value); }

        private ICommand _imageTappedCommand;
        public ICommand ImageTappedCommand { get => _imageTappedCommand; set => SetProperty(ref _imageTappedCommand, value); }

        private bool _hasError;

        public bool HasError
        {
            get => _hasError;
            set => SetProperty(ref _hasError, value);
        }

        private string _errorText;
        public string ErrorText
        {
            get => _errorText;
            set => SetProperty(ref _errorText, value);
        }

        private EntityBase _entity;

        public EntityBase Entity
        {

            get => _entity;

            set
            {
                if (value is GroupEntity groupEntity && _originalImageEntity == null)
                {
                    _originalImageEntity = (GroupEntity)groupEntity.Clone();
                    // The ID is copied after cloning so the restored entity keeps the original's
                    // ID, whatever Clone assigns.
                    _originalImageEntity.ID = groupEntity.ID;
                }
                SetProperty(ref _entity, value);
            }
        }
        public Guid ShapeId { get; set; }
        public string OriginalEntity { get; set; } = null!;

        /// <summary>
        /// Recomputes nothing; it only makes bindings re-read the current HasError and ErrorText.
        /// </summary>
        public void UpdateErrors()
        {
            OnPropertyChanged(nameof(HasError));
            OnPropertyChanged(nameof(ErrorText));
        }

        /// <summary>
        /// A null textValue keeps the current text; imageSelected matters only for a GroupEntity
        /// when choosing the clear icon.
        /// </summary>
        public void UpdateViewModel(string textValue = null, bool imageSelected = false)
        {
            if (textValue != null)
            {
                this.TextValue = textValue;
            }

            // Materialized once because the list is scanned up to three times below.
            var validations = Entity.GetValidationsForEntity().ToList();

            // check if there is an error in validation
            if (validations.Any(v =>
            {
                IList<ValidationErrorType> unused;
                return !v.IsValid(out unused);
            }))
            {
                // Form the error text in this view model from the validations.
                // This will allow multiple error messages to appear on the user interface.
                List<string> errorTexts = new List<string>();

                // This handles masked validations, it is OR operation, no need to
                // print more than one error messages.
                if (validations.OfType<ValueMaskValidation>().FirstOrDefault() != null)
                {
                    errorTexts.Add("DataValidation_NotMatchPattern".Localize());
                }

                foreach (var validation in validations)
                {
                    IList<ValidationErrorType> errors;
                    if (validation.IsValid(out errors)) continue;

                    // Only the first error type of each failed validation is reported, and types
                    // not listed here add no text.
                    switch (errors.First())
                    {
                        case ValidationErrorType.MinimumCharError:
                            errorTexts.Add("DataValidation_TooShort".Localize());
                            break;
                        case ValidationErrorType.MaximumCharError:
                            errorTexts.Add("DataValidation_TooLong".Localize());
                            break;
                        case ValidationErrorType.AlphaNumericError:
                            errorTexts.Add("DataValidation_NotAlphaNumeric".Localize());
                            break;
                        case ValidationErrorType.NumericError:
                            errorTexts.Add("DataValidation_NotNumeric".Localize());
                            break;
                        case ValidationErrorType.AlphabeticError:
                            errorTexts.Add("DataValidation_NotAlphabetic".Localize());
                            break;
                        case ValidationErrorType.DoesNotMatchMaskError:
                        case ValidationErrorType.DoesNotMeetMaskLengthError:
                            errorTexts.Add("DataValidation_NotMatchPattern".Localize());
                            break;
                    }
                }

                // The result has the form "<invalid entry> A, B." and is built only when some
                // validation fails. Otherwise ErrorText is cleared.
                this.ErrorText = "DataValidation_InvalidEntry".Localize() + " " + string.Join(", ", errorTexts) + ".";
            }
            else
            {
                this.ErrorText = string.Empty;
            }

            // The cancel icon and ClearEntity are bound only when there is something to clear;
            // otherwise the current icon and command are left as they are.
            if ((Entity is RichTextEntity richTextEntity && richTextEntity.Value != null
                                                         && !string.IsNullOrWhiteSpace(richTextEntity.Value.Text))
                || (Entity is BarcodeEntity barcodeEntity && !string.IsNullOrWhiteSpace(barcodeEntity.Value))
                || Entity is GroupEntity && imageSelected)
            {
                ImageTappedCommand = new Command(ClearEntity);
                InputTypeImage = ImageSource.FromFile("baseline_cancel_black_24.png");
            }

            // Raised explicitly because LabelText and TextValue are computed from the entity and
            // change without their setters running.
            OnPropertyChanged(nameof(ImageTappedCommand));
            OnPropertyChanged(nameof(HasError));
            OnPropertyChanged(nameof(ErrorText));
            OnPropertyChanged(nameof(InputTypeImage));
            OnPropertyChanged(nameof(LabelText));
            OnPropertyChanged(nameof(TextValue));
        }
        
        public void ClearEntity()
        {
            if (Entity is RichTextEntity richText)
            {
                richText.Value.Text = string.Empty;
                InputTypeImage = ImageSource.FromFile("ic_text_fields_black_24dp.png");
            }
            else if (Entity is BarcodeEntity barcode)
            {
                barcode.Value = string.Empty;
                InputTypeImage = ImageSource.FromFile("ic_barcode.png");
            }
            else if (Entity is GroupEntity)
            {
                // _originalImageEntity is already set, so the Entity setter does not clone again
                // and Entity now refers to the snapshot instance itself.
                Entity = _originalImageEntity;
                TextValue = string.Empty;
                InputTypeImage = ImageSource.FromFile("ic_not_interested_black_24dp.png");
            }
            
            // After a clear, the first icon tap only rebinds ImageTappedCommand to TappedCommand;
            // later taps run the row's normal tap command.
            ImageTappedCommand = new Command(DoNothing);
            OnPropertyChanged(nameof(HasError));
            OnPropertyChanged(nameof(ImageTappedCommand));
            OnPropertyChanged(nameof(ErrorText));
            OnPropertyChanged(nameof(InputTypeImage));
            OnPropertyChanged(nameof(LabelText));
            OnPropertyChanged(nameof(TextValue));
            // Sends this view model as the message, with EntityClearedMessage as the token, so
            // only recipients registered with that token receive it.
            WeakReferenceMessenger.Default.Send(this, EntityClearedMessage);
        }
        
        private void DoNothing()
        {
            ImageTappedCommand = TappedCommand;
        }
    }
}
