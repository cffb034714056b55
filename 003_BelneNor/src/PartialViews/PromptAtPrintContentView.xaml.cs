using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Input;
using BelneNor.Controls;
using BelneNor.ExtensionMethods;
using BelneNor.Models;
using BelneNor.ViewModels;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.Shapes;
using CymeNia.LabelPartsDB;
using PE.Renderers;
using CymeNia.Common;
using static CymeNia.Common.DI;
using CymeNia.DataValidation;
using CymeNia.UDF;
using Color = System.Drawing.Color;

namespace BelneNor.PartialViews;

public partial class PromptAtPrintContentView
{
    public List<PromptItemViewModel> PromptItemsList
    {
        get => _promptItemsList;

        set
        {
            if (Equals(_promptItemsList, value))
            {
                return;
            }

            _promptItemsList = value;
            OnPropertyChanged(nameof(PromptItemsList));
        }
    }
    private ICommand ShowInputTypesCommand { get; set; }

    private List<PromptItemViewModel> _promptItemsList = new List<PromptItemViewModel>();
    private readonly EditorSurface _editorSurface;
    public PromptItemViewModel ViewModel;
    public View PreviewAreaView;

    public PromptAtPrintContentView(EditorSurface editorSurface, ICommand showInputTypesCommand)
    {
        ShowInputTypesCommand = showInputTypesCommand;
        InitializeComponent();

        var entities = editorSurface.LabelDesign.FirstSide.LabelEntities.GetNonContainerEntities().ToList();

        _editorSurface = editorSurface;
        // Editable borders are turned off while prompting.
        _editorSurface.ToggleBorderForEditableTemplateObjects(false);
        BindingContext = this;

        var itemsList = new List<PromptItemViewModel>();

        var curGraphicCount = 1;
        foreach (var entity in entities)
        {
            if (entity.IsStatic())
            {
                continue;
            }

            // Only entities with a pick list or a placeholder are prompted for. Static entities
            // were already excluded above.
            if (!entity.HasPickList() && !entity.IsPlaceholder())
            {
                continue;
            }

            //Hide prompts for Richtext objects that the user can't edit directly.
            if (entity is RichTextEntity r && r.IsWiremarkGenerated())
            {
                continue;
            }

            PromptItemViewModel promptItemViewModel = new PromptItemViewModel()
            {
                IsReadOnly = true,
                Entity = entity,
            };

            if (promptItemViewModel.Entity is RichTextEntity ritchTextEntity)
            {
                promptItemViewModel.InputTypeImage = ImageSource.FromFile("ic_text_fields_black_24dp.png");
                if (!string.IsNullOrWhiteSpace(ritchTextEntity.Value.Text))
                {
                    promptItemViewModel.UpdateViewModel();
                }
                // This value is kept as the reset value for ClearFields. It is captured even when
                // empty, so clearing restores an empty field too.
                promptItemViewModel.OriginalEntity = ritchTextEntity.Value.Text;
            }
            else if (promptItemViewModel.Entity is BarcodeEntity barcodeEntity)
            {
                promptItemViewModel.InputTypeImage = ImageSource.FromFile("ic_barcode.png");
                if (!string.IsNullOrWhiteSpace(barcodeEntity.Value))
                {
                    promptItemViewModel.UpdateViewModel();
                }
                promptItemViewModel.OriginalEntity = barcodeEntity.Value;
            }
            else if (promptItemViewModel.Entity is GroupEntity)
            {
                promptItemViewModel.InputTypeImage = ImageSource.FromFile("ic_not_interested_black_24dp.png");
                // Graphics get sequential names in entity order, before sorting, so "Graphic 1"
                // may not appear first once the list is ordered by prompt order.
                promptItemViewModel.LabelText = "Graphic " + curGraphicCount;
                curGraphicCount = curGraphicCount + 1;
            }

            promptItemViewModel.TappedCommand = new Command(_ => 
            {
                UpdateEntity(promptItemViewModel);
            });
               
            promptItemViewModel.PromptOrder = entity.GetTemplatePromptOrder();

            itemsList.Add(promptItemViewModel);
        }

        // Items with a prompt order come first, in ascending order, followed by those without (i.e. 1, 2, 3, null, null, null)
        itemsList = itemsList
            .OrderByDescending(li => li.PromptOrder.HasValue)
            .ThenBy(li => li.PromptOrder)
            .ToList();

        PromptItemsList = itemsList;
    }

    public void CheckListForErrors()
    {
        foreach (var promptItemViewModel in _promptItemsList)
        {
            // The flag is reset for each item so that errors from an earlier run don't linger once
            // the field is fixed. ErrorText is overwritten at the end of this pass.
            promptItemViewModel.HasError = false;
            var errorList = new List<string>();
            var validationsForEntity = promptItemViewModel.Entity.GetValidationsForEntity().ToList();
            // Each validation's IsValid runs twice, once here to decide whether any fails and
            // again below to collect messages, so it needs to give the same result both times.
            if (validationsForEntity.Any(v => !v.IsValid(out _)))
            {
                promptItemViewModel.HasError = true;
                var listOfDataValidationErrors = new List<string>();

                foreach (var validation in validationsForEntity)
                {
                    if (!validation.IsValid(out var errorTypes))
                    {
                        // Only the first error type of each failing validation gets a message; any
                        // further error types it reports are not shown. Error types with no case
                        // here add no text.
                        switch (errorTypes.First())
                        {
                            case ValidationErrorType.TooShort:
                                listOfDataValidationErrors.Add("DataValidation_TooShort".Localize());
                                break;
                            case ValidationErrorType.TooLong:
                                listOfDataValidationErrors.Add("DataValidation_TooLong".Localize());
                                break;
                            case ValidationErrorType.NotAlphaNumeric:
                                listOfDataValidationErrors.Add("DataValidation_NotAlphaNumeric".Localize());
                                break;
                            case ValidationErrorType.NotNumeric:
                                listOfDataValidationErrors.Add("DataValidation_NotNumeric".Localize());
                                break;
                            case ValidationErrorType.NotAlphabetic:
                                listOfDataValidationErrors.Add("DataValidation_NotAlphabetic".Localize());
                                break;
                            case ValidationErrorType.InvalidPrefix:
                            case ValidationErrorType.InvalidBitWidth:
                                listOfDataValidationErrors.Add("DataValidation_NotMatchPattern".Localize());
                                break;
                        }
                    }
                }

                // The failing messages are joined into one entry: with TooShort and NotNumeric it
                // reads as the InvalidEntry text, then "too short, not numeric" in localized form,
                // then a full stop.
                errorList.Add("DataValidation_InvalidEntry".Localize() + " " +
                    string.Join(", ", listOfDataValidationErrors) + ".");
            }

            // Only the first region of the UDF design is checked. First() throws if there are no
            // regions.
            var regions = BelneNor.Models.LabelDesignFile.Instance.UdfDesign.Regions.First();
            foreach (var labelContent in regions.LabelContents)
            {
                var printableZones = BelneNor.Models.LabelDesignFile.Instance.PartInfo.GetPrintableZoneBoundsInInchesForLabelContentRectangleF(true, labelContent);
                // Zones are tried nearest-centre first. A bounds error adds one message and stops
                // the search for this label content. When the entity reports no error, the search
                // also stops after the nearest zone.
                foreach (var rectF in promptItemViewModel.Entity.SortZonesByClosestCenterToEntityCenter(printableZones))
                {
                    // A barcode with no value skips the placement check for every zone, so an
                    // empty barcode never gets an "outside" message. It still goes through the
                    // barcode validity check below.
                    var isBarcodeWithoutValue = promptItemViewModel.Entity is BarcodeEntity barcodeEntity && string.IsNullOrWhiteSpace(barcodeEntity.Value);
                    if (isBarcodeWithoutValue)
                    {
                        continue;
                    }

                    if (promptItemViewModel.Entity.CheckIfEntityHasBoundsError(_editorSurface, rectF))
                    {
                        errorList.Add(string.Format("LabelErrorBaseMessage_ObjectIsOutsideOf1".Localize(), 1));
                        promptItemViewModel.HasError = true;
                        break;
                    }

                    if (!promptItemViewModel.Entity.HasError)
                    {
                        break;
                    }
                }
            }

            if (promptItemViewModel.Entity is BarcodeEntity)
            {
                ICommonBarcodeRenderer barcodeRenderer = Container.GetInstance<ICommonBarcodeRenderer>();
                // If the renderer throws, the barcode is flagged the same way as a value it
                // rejects, so one bad field doesn't abort the check for the rest of the list.
                try
                {
                    if (!barcodeRenderer.IsBarcodeValid(promptItemViewModel.Entity).ValidBarcode)
                    {
                        promptItemViewModel.HasError = true;
                        errorList.Add("InvalidBarcodeValue_Error".Localize());
                    }
                }
                catch (Exception)
                {
                    promptItemViewModel.HasError = true;
                    errorList.Add("InvalidBarcodeValue_Error".Localize());
                }
            }
            promptItemViewModel.ErrorText = string.Join(Environment.NewLine, errorList);
            promptItemViewModel.UpdateErrors();
        }
    }

    public void ClearFields()
    {
        foreach (var promptItemViewModel in PromptItemsList)
        {
            if (promptItemViewModel.Entity is GroupEntity)
            {
                // Graphics are reset through ClearEntity rather than restored from OriginalEntity,
                // which is only recorded for text and barcode items.
                promptItemViewModel.ClearEntity();
            }
            else
            {
                promptItemViewModel.ErrorText = string.Empty;
                promptItemViewModel.HasError = false;
                if (promptItemViewModel.Entity is RichTextEntity richTextEntity)
                {
                    promptItemViewModel.InputTypeImage = ImageSource.FromFile("ic_text_fields_black_24dp.png");
                    // Text is restored from the value captured when the view was built, undoing
                    // every edit made on this screen.
                    richTextEntity.Value.Text = promptItemViewModel.OriginalEntity;
                    promptItemViewModel.UpdateViewModel();
                }
                else if (promptItemViewModel.Entity is BarcodeEntity barcodeEntity)
                {
                    promptItemViewModel.InputTypeImage = ImageSource.FromFile("ic_barcode.png");
                    barcodeEntity.Value = promptItemViewModel.OriginalEntity;
                    if (!string.IsNullOrWhiteSpace(barcodeEntity.Value))
                    {
                        promptItemViewModel.UpdateViewModel();
                    }
                }
                promptItemViewModel.UpdateViewModel();
            }
        }
    }

    public void SelectNextLinemodePromptItem()
    {
        // ViewModel is the item last chosen through UpdateEntity. If it is null or not in the
        // list, IndexOf returns -1 and nothing is selected. On the last item, nothing is selected
        // either.
        var itemIndex = PromptItemsList.IndexOf(ViewModel);
        if (itemIndex > -1 && itemIndex < PromptItemsList.Count - 1)
        {
            UpdateEntity(PromptItemsList[itemIndex+1]);
        }
    }

    public void SelectFirstLinemodePromptItem()
    {
        var itemIndex = 0;
        // This guards against an empty list, where index 0 would be out of range.
        if (itemIndex < PromptItemsList.Count)
        {
            UpdateEntity(PromptItemsList[itemIndex]);
        }
    }

    public event EventHandler EntitySelectedEvent;
    public event EventHandler PicklistEntitySelectedEvent;
    public event EventHandler ImageSelectedEvent;

    private void UpdateEntity(PromptItemViewModel viewModel)
    {
        // ViewModel is set before any event fires, so handlers and SelectNextLinemodePromptItem
        // see the item that was just tapped.
        ViewModel = viewModel;

        if (viewModel.Entity is RichTextEntity or BarcodeEntity)
        {
            // A pick-list field raises only PicklistEntitySelectedEvent and skips shape selection
            // and the preview.
            if ((viewModel.Entity as EntityWithDynamicProperties).GetHasPickList())
            {
                PicklistEntitySelectedEvent?.Invoke(this, EventArgs.Empty);
                return;
            }

            var shape = _editorSurface.GetShapeOnCurrentLabelByEntityId(viewModel.Entity.ID);
            _editorSurface.CurrentSelectedLabel.SelectShape((ShapeBase)shape);

            // EntitySelectedEvent is raised only when a preview view was created. Text previews
            // are switched to prompt-at-print mode before listeners receive it.
            PreviewAreaView = PropertyViewFactory.CreatePreviewAreaView(viewModel.Entity, _editorSurface, ShowInputTypesCommand);
            if (PreviewAreaView != null)
            {
                if (PreviewAreaView is TextInputPreviewAreaView tiPreview)
                {
                    tiPreview.IsPromptAtPrintMode = true;
                }

                EntitySelectedEvent?.Invoke(this, EventArgs.Empty);
            }
        }
        else
        {
            // Every other entity kind, which here means graphics, goes to image selection.
            ImageSelectedEvent?.Invoke(this, EventArgs.Empty);
        }
    }
}
