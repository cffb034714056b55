using System.Windows.Input;
using BelneNor.BaseClasses;
using BelneNor.Data;
using BelneNor.ExtensionMethods;
using BelneNor.Models;
using BelneNor.Models.AppDefaults;
using PE.LabelEditor.Mobile;
using PE.LabelProperties;
using CymeNia.UDF;

namespace BelneNor.PartialViews;

/// <summary>
/// Creates property views based on the provided <see cref="EntityBase"/>.
/// </summary>
public static class PropertyViewFactory
{
    /// <summary>
    /// Creates the appropriate <see cref="PropertyViewBase"/> based on the provided entity, with an optional input data type override.
    /// In some cases the <paramref name="changeInputDataType"/> will not be accounted for based on other factors.
    /// </summary>
    /// <param name="entity">An instance of <see cref="EntityBase"/> that is to be inspected for the creation of the appropriate <see cref="PropertyViewBase"/>.</param>
    /// <param name="editorSurface"><see cref="EditorSurface"/> that contains the entities.</param>
    /// <param name="canAutosize">A value indicating whether the entity can autosize.</param>
    /// <param name="appType">The <see cref="AppType"/> based on the current app.</param>
    /// <param name="drawerContentChangeFunc">A delegate that allow a <see cref="View"/> to change the drawer content.</param>
    /// <param name="changeInputDataType">A <see cref="InputDataType"/> that can be applied to an  <see cref="IDataBoundEntity"/>.</param>
    /// <returns>A new instance of <see cref="PropertyViewBase"/> and set as the drawer content based on the  <see cref="EntityBase"/>.</returns>
    public static PropertyViewBase? CreatePropertyView(EntityBase entity, EditorSurface editorSurface, bool canAutosize, AppType appType, Func<View, View?> drawerContentChangeFunc, InputDataType? changeInputDataType = null)
    {
        if (entity is RichTextEntity richTextEntity)
        {
            // A pick list takes precedence over every input type, including an explicit override,
            // so this check must stay ahead of the switch.
            if (richTextEntity.GetHasPickList())
            {
                return new PickListView(richTextEntity, editorSurface.SelectionPropertiesInstance);
            }

            // An explicit override wins over the stored input type, which lets the panel preview a
            // type before it is applied to the entity.
            var inputDataType = changeInputDataType ?? richTextEntity.GetInputDataType();

            switch (inputDataType)
            {
                case InputDataType.Sequence:
                    return CreateSequencePropertyView(editorSurface.SelectionPropertiesInstance, richTextEntity);
                case InputDataType.Spreadsheet:
                    return CreateSpreadsheetPropertyView(editorSurface, richTextEntity);
                case InputDataType.DateTime:
                    return CreateDateTimePropertyView(editorSurface, richTextEntity);
                case InputDataType.Text:
                default:
                    return CreateTextPropertyView(editorSurface, richTextEntity, canAutosize, appType, drawerContentChangeFunc);
            }
        }

        if (entity is BarcodeEntity barcodeEntity)
        {
            // Barcodes have no date/time panel, so a DateTime value, stored or overridden, falls
            // through to the text panel.
            switch (changeInputDataType ?? barcodeEntity.GetInputDataType())
            {
                case InputDataType.Sequence:
                    return CreateSequencePropertyView(editorSurface.SelectionPropertiesInstance, barcodeEntity);
                case InputDataType.Spreadsheet:
                    return CreateSpreadsheetPropertyView(editorSurface, barcodeEntity);
                case InputDataType.Text:
                default:
                    return CreateTextPropertyView(editorSurface, barcodeEntity, canAutosize, appType, drawerContentChangeFunc);
            }
        }

        // Entities that are neither rich text nor barcode get no property panel; callers must
        // handle null.
        return null;
    }

    /// <summary>
    /// Creates a new instance of <see cref="PropertyViewBase"/> to handle <see cref="EntityBase" /> instances that are of type <see cref="RichTextEntity" />.
    /// </summary>
    /// <param name="editorSurface"><see cref="EditorSurface"/> that contains the entities.</param>
    /// <param name="entity">An instance of <see cref="EntityBase" />.</param>
    /// <param name="canAutosize">A value indicating whether the entity can autosize.</param>
    /// <param name="appType">The <see cref="AppType"/> based on the current app.</param>
    /// <param name="drawerContentChangeFunc">A delegate that allow a <see cref="View"/> to change the drawer content.</param>
    /// <returns>An instance of <see cref="PropertyViewBase"/> for the <paramref name="entity"/>.</returns>
    private static PropertyViewBase? CreateTextPropertyView(EditorSurface editorSurface, EntityBase entity, bool canAutosize, AppType appType, Func<View, View?> drawerContentChangeFunc)
    {
        var tabbedView = new TabbedPropertyView(entity, editorSurface.SelectionPropertiesInstance);

        IDictionary<string, View> tabDictionary = new Dictionary<string, View>();

        // Templates get an empty tab set unless the app is Safety, so the tabbed view may load
        // with no tabs.
        if (!LabelDesignFile.Instance.IsTemplate || appType == AppType.Safety)
        {
            CreateTextAndBarcodeTabs(editorSurface, entity, canAutosize, appType, tabDictionary, drawerContentChangeFunc);
        }

        // Tabs are loaded before the optical code view is asked to update, so the text tab it
        // toggles already exists in the tabbed view.
        tabbedView.LoadTabs(tabDictionary);

        // Only barcode entities add this tab, so for rich text this is null and the view is
        // returned unchanged.
        var opticalCodeTabPropertyView = tabDictionary.Values.OfType<OpticalCodeTabPropertyView>().FirstOrDefault();

        if (opticalCodeTabPropertyView == null)
        {
            return tabbedView;
        }

        opticalCodeTabPropertyView.UpdateTextTabVisibility();

        return tabbedView;
    }

    /// <summary>
    /// Creates Text and Barcode optional tabs and adds them to the <paramref name="tabDictionary"/>.
    /// </summary>
    /// <param name="editorSurface"><see cref="EditorSurface"/> that contains the entities.</param>
    /// <param name="entity">An instance of <see cref="EntityBase" />.</param>
    /// <param name="canAutosize">A value indicating whether the entity can autosize.</param>
    /// <param name="appType">The <see cref="AppType"/> based on the current app.</param>
    /// <param name="tabDictionary">A dictionary containing the tabs hosted in a <see cref="TabbedPropertyView"/>.</param>
    /// <param name="drawerContentChangeFunc">A delegate that allow a <see cref="View"/> to change the drawer content.</param>
    private static void CreateTextAndBarcodeTabs(EditorSurface editorSurface, EntityBase entity, bool canAutosize, AppType appType, IDictionary<string, View> tabDictionary, Func<View, View?> drawerContentChangeFunc)
    {
        var textTabPropertyView = new TextTabPropertyView(editorSurface, canAutosize, appType, drawerContentChangeFunc);

        var canChangeInputDataType = true;

        // Data-bound entities lock the input type choice, except when the selected shape is a rich
        // text entity that the design treats as date/time; a null selection also locks it.
        if (entity is IDataBoundEntity { IsDataBound: true } && (editorSurface.GetCurrentlySelectedShape()?.LabelEntity is not RichTextEntity richTextEntity || !richTextEntity.IsDateTimeEntity(LabelDesignFile.Instance.UdfDesign)))
        {
            canChangeInputDataType = false;
        }

        // Insertion order sets tab order: optical code first for barcodes, then text, then
        // paragraph for rich text, then object.
        if (entity is BarcodeEntity)
        {
            var opticalCodeTabPropertyView = new OpticalCodeTabPropertyView(editorSurface);
            // Each key is a localized title and must be unique, because Add throws on a duplicate
            // key.
            tabDictionary.Add(new KeyValuePair<string, View>("OpticalCodePropertyView_OpticalCodeTab".Localize(), opticalCodeTabPropertyView));
        }

        tabDictionary.Add(new KeyValuePair<string, View>("TextPropertyView_TextTab".Localize(), textTabPropertyView));

        if (entity is RichTextEntity)
        {
            var paragraphTabPropertyView = new ParagraphTabPropertyView(editorSurface, appType);
            tabDictionary.Add(new KeyValuePair<string, View>("TextPropertyView_ParagraphTab".Localize(), paragraphTabPropertyView));
        }

        // These app types stop before the object tab, so they show only the text, paragraph or
        // optical code tabs.
        switch (appType)
        {
            case AppType.CableFlag:
            case AppType.PatchPanel:
            case AppType.Safety:
            case AppType.BreakerBox:
            case AppType.TerminalBlock:
                return;
            default:
                // The input type flag computed above reaches the panel only through this object
                // tab, so apps returning early never offer the choice.
                var objectPropertyView = new ObjectPropertyView(editorSurface, false, canChangeInputDataType, false, false);
                tabDictionary.Add(new KeyValuePair<string, View>("TextPropertyView_ObjectTab".Localize(), objectPropertyView));
                break;
        }
    }

    /// <summary>
    /// Creates a new instance of <see cref="PropertyViewBase"/> to handle <see cref="EntityBase" /> instances that are of type <see cref="RichTextEntity" />
    /// and are Sequence InputDataTypes.
    /// </summary>
    /// <param name="selectionProperties">An instance of <see cref="SelectionProperties" />.</param>
    /// <param name="entity">An instance of <see cref="EntityBase" />.</param>
    /// <returns>An instance of <see cref="PropertyViewBase"/> for the <paramref name="entity"/>.</returns>
    private static PropertyViewBase CreateSequencePropertyView(SelectionProperties selectionProperties, EntityBase entity)
    {
        return new SequenceTabbedPropertyViewHolder(entity, selectionProperties);
    }

    /// <summary>
    /// Creates a new instance of <see cref="PropertyViewBase"/> to handle <see cref="EntityBase" /> instances that are of type <see cref="RichTextEntity" />
    /// and are Spreadsheet InputDataTypes.
    /// </summary>
    /// <param name="editorSurface"><see cref="EditorSurface"/> that contains the entities.</param>
    /// <param name="entity">An instance of <see cref="EntityBase" />.</param>
    /// <returns>An instance of <see cref="PropertyViewBase"/> for the <paramref name="entity"/>.</returns>
    private static PropertyViewBase CreateSpreadsheetPropertyView(EditorSurface editorSurface, EntityBase entity)
    {
        var tabbedView = new TabbedPropertyView(entity, editorSurface.SelectionPropertiesInstance);

        IDictionary<string, View> tabDictionary = new Dictionary<string, View>();

        var spreadsheetTabPropertyView = new SpreadsheetTabPropertyView(entity);

        var spreadsheetTab = new KeyValuePair<string, View>("TextPropertyView_SpreadsheetTab".Localize(), spreadsheetTabPropertyView);

        // Delimiter navigation is wired only for CSV sources; other spreadsheets never raise these
        // events through the drawer.
        if (spreadsheetTabPropertyView.SpreadsheetDataViewModel.IsCsv)
        {
            spreadsheetTabPropertyView.AdvanceToDelimiterView += tabbedView.AdvanceDrawerToView;
            // The delimiter view returns through the tabbed view's drawer, matching the advance
            // handler wired just above.
            spreadsheetTabPropertyView.DelimiterViewInstance.ReturnToParentView += tabbedView.ReturnDrawer;
        }

        tabDictionary.Add(spreadsheetTab);
        tabbedView.LoadTabs(tabDictionary);

        return tabbedView;
    }

    /// <summary>
    /// Creates a new instance of <see cref="PropertyViewBase"/> to handle <see cref="EntityBase" /> instances that are of type <see cref="RichTextEntity" />
    /// and are DateTime InputDataTypes.
    /// </summary>
    /// <param name="editorSurface"><see cref="EditorSurface"/> that contains the entities.</param>
    /// <param name="entity">An instance of <see cref="EntityBase" />.</param>
    /// <returns>An instance of <see cref="PropertyViewBase"/> for the <paramref name="entity"/>.</returns>
    private static PropertyViewBase CreateDateTimePropertyView(EditorSurface editorSurface, RichTextEntity entity)
    {
        var tabbedView = new TabbedPropertyView(entity, editorSurface.SelectionPropertiesInstance);

        IDictionary<string, View> tabDictionary = new Dictionary<string, View>();

        var dateTimeTabPropertyView = new DateTimeTabPropertyView(editorSurface, entity);

        // The variable name is reused from the spreadsheet builder, but this tab holds the
        // date/time view.
        var spreadsheetTab = new KeyValuePair<string, View>("TextPropertyView_DateTimeTab".Localize(), dateTimeTabPropertyView);

        tabDictionary.Add(spreadsheetTab);
        tabbedView.LoadTabs(tabDictionary);

        return tabbedView;
    }

    /// <summary>
    /// Creates the appropriate preview area
    /// </summary>
    /// <param name="entity">An instance of <see cref="EntityBase" />.</param>
    /// <param name="editorSurface"><see cref="EditorSurface"/> that contains the entities.</param>
    /// <param name="showInputTypesCommand">An instance of <see cref="ICommand"/>.</param>
    /// <param name="changeInputDataType">A <see cref="InputDataType"/> that can be applied to an  <see cref="IDataBoundEntity"/>.</param>
    /// <param name="postApplyDataAction">An optional <see cref="Action"/> that can be executed after confirm/accept is pressed.</param>
    /// <returns>An instance of <see cref="View"/> containing the proper preview.</returns>
    public static View? CreatePreviewAreaView(EntityBase entity, EditorSurface editorSurface, ICommand showInputTypesCommand, InputDataType? changeInputDataType = null, Action? postApplyDataAction = null)
    {
        // Only data-bound entities get a preview; anything else returns null.
        if (entity is not IDataBoundEntity dataBoundEntity)
        {
            return null;
        }

        // The override takes precedence here as in the property panel, so preview and panel stay
        // on the same input type.
        switch (changeInputDataType ?? dataBoundEntity.GetInputDataType())
        {
            case InputDataType.Sequence:
                return new SequencePreviewAreaView(entity, editorSurface, showInputTypesCommand, postApplyDataAction);
            case InputDataType.DateTime:
                // The date/time preview takes no post-apply action, so any action passed for this
                // type is ignored.
                return new DateTimePreviewAreaView(entity, editorSurface, showInputTypesCommand);
            case InputDataType.Spreadsheet:
                return new SpreadsheetPreviewAreaView(entity, editorSurface, showInputTypesCommand, postApplyDataAction);
            case InputDataType.Text:
            default:
                // Text and unrecognised input types share the plain text preview.
                return new TextInputPreviewAreaView(entity, editorSurface, showInputTypesCommand, false);
        }
    }

    /// <summary>
    /// Returns the drawer height for the object properties slide view, taller for two specific tool
    /// types.
    /// </summary>
    public static double GetSlideViewHeightForObjectProperties(Guid toolTypeId)
    {
        // The comparison ignores case on the Guid text, so either casing of these two ids yields
        // 250 and every other id yields 150.
        return string.Equals(toolTypeId.ToString(), "CFBE4EB0-037B-11DE-8C30-0800200C9A66", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(toolTypeId.ToString(), "9CA4BBBE-7CF5-441B-984D-BF378F122262", StringComparison.OrdinalIgnoreCase)
            ? 250
            : 150;
    }
}
