/*
 * Applies the text tab's format controls to the label editor: the reverse-colour toggle, the
 * up/down steppers and pickers for expand/condense, line spacing, text box count and font size,
 * and font family selection. The reverse toggle gathers one change record for each affected
 * entity, across groups, data-bound entities, format links, mirror links and fixed data sets. It
 * then pushes a single undo item and syncs labels to the UDF. Steppers move a value to its nearest
 * neighbour in a picker list and then set the pick index; picker handlers go the other way, from
 * index to value. Font selection swaps the drawer content and puts the saved view back when the
 * user goes back.
 */
using BelneNor.Controls;
using BelneNor.Pages;
using BelneNor.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Platform;
using PE.Fonts;
using PE.LabelEditor.Mobile;
using PE.LabelProperties;
using PE.LabelProperties.PropertyHolders;
using CymeNia.LabelEditor.CommandHistory;
using CymeNia.UDF;

namespace BelneNor.PartialViews;

/// <summary>
/// Partial view
/// </summary>
public partial class TextTabPropertyView : ContentView, IRefreshableView
{
    #region Events

    /// <summary>
    /// ReverseColor is set before the loop because ReverseTextColor and the linked branch read
    /// _reverseColor, not e.Value.
    /// </summary>
    private void ReverseColorsSwitch_OnSwitched(ToggledEventArgs e)
    {
        // Holds a null entry for each visited entity that is not a RichTextEntity, since
        // ReverseTextColor returns null for those.
        List<ReverseTextColorChangedEntity> list = [];
        SelectionProperties selectionProps = _editorSurface.SelectionPropertiesInstance;
        ReverseColor = e.Value;

        foreach (EntityBase entity in selectionProps.GetSelectedEntities())
        {
            // Only the members of a group are changed; the group entity itself is not passed to
            // ReverseTextColor.
            if (entity is GroupEntity groupEntity)
            {
                foreach (var grpEntity in groupEntity.EntityList)
                {
                    list.Add(ReverseTextColor(grpEntity));
                }
            } 
            else if(entity is IDataBoundEntity dataBoundEntity && dataBoundEntity.DataSchemeId != Guid.Empty)
            {
                // Every entity in every region bound to the same DataSchemeId is changed, so the
                // selected entity is reached through this search.
                foreach(var region in _editorSurface.LabelDesign.Regions)
                {
                    foreach (var transverseEntity in region.GetDataAllBoundEntites(dataBoundEntity.DataSchemeId))
                    {
                        list.Add(ReverseTextColor(transverseEntity));
                    }
                }
            }
            else if(IsLinked && _reverseColor)
            {
                // Format-linked entities come only from the first region. This branch runs only
                // when turning reverse on; turning it off falls to the else branch and changes
                // just the entity.
                IEnumerable<EntityWithDynamicProperties> linkedEntities = _editorSurface.LabelDesign.Regions[0].GetAllFormatLinkedEntities().OfType<EntityWithDynamicProperties>();
                foreach (var linkedEnt in linkedEntities)
                {
                    list.Add(ReverseTextColor(linkedEnt));
                }
            }
            else
            {
                list.Add(ReverseTextColor(entity));
            }
            
            // Runs for every selected entity whatever branch was taken above, so one entity can be
            // recorded more than once.
            foreach (var mirrorLinkedEntity in _editorSurface.LabelDesign.Regions[0].GetAllMirrorLinkedEntities(entity))
            {
                list.Add(ReverseTextColor(mirrorLinkedEntity));
            }


            // The HashSet drops repeats in the fixed data set, and the selected entity is skipped
            // because it was handled above.
            HashSet<EntityWithDynamicProperties> fixedDataSet = entity.GetFixedDataSet().ToHashSet();

            foreach (var fixedSetMember in fixedDataSet)
            {
                if (fixedSetMember != entity)
                {
                    list.Add(ReverseTextColor(fixedSetMember));
                }

            }
        }

        // One history item covers the whole toggle, so a single undo reverts every entity gathered
        // above.
        _editorSurface.PushUndoItem(new ReverseTextColorChangedHistoryItem(list));
        _editorSurface.UpdateLabelsToUdf();
    }

    /// <summary>
    /// Records the previous IsReverseColor value and sets the new one. The back colour becomes the
    /// first side's back colour when reversed and transparent otherwise.
    /// </summary>
    ReverseTextColorChangedEntity ReverseTextColor(EntityBase entity)
    {
        if (entity is RichTextEntity richTextEntity)
        {
            bool prevValue = richTextEntity.IsReverseColor;

            richTextEntity.IsReverseColor = _reverseColor;
            if (richTextEntity.IsReverseColor)
            {
                richTextEntity.BackColor = _editorSurface.LabelDesign.FirstSide.BackColor;
            }
            else
            {
                richTextEntity.BackColor = System.Drawing.Color.Transparent;
            }

            // TryEnter does not wait. If the lock is held, the entity still changes but the
            // selection and default properties are not updated in this call.
            if (Monitor.TryEnter(EditorPage.SingleUiPropertyLockObject))
            {
                try
                {
                    SelectionPropertiesInstance.RichTextProperties.IsReverseColor = _reverseColor;
                    DefaultPropertiesInstance.RichTextProperties.IsReverseColor = _reverseColor;
                    _ = SelectionPropertiesInstance.ApplyChanges(false);
                    OnPropertyChanged(nameof(ReverseTextColor));
                }
                finally
                {
                    Monitor.Exit(EditorPage.SingleUiPropertyLockObject);
                }
            }
            return new ReverseTextColorChangedEntity(richTextEntity, prevValue, _reverseColor);
        }

        return null;
    }

    private void ExpandCondenseUp()
    {
        // The guard keeps the Where from being empty, which would make Min throw. With a list of
        // 80, 90, 100, 110 and a current value of 90, the result is 100.
        if (ExpandCondensePercentage != ExpandCondensePickerList.Max())
        {
            ExpandCondensePercentage = ExpandCondensePickerList.Where(x => x > ExpandCondensePercentage).Min();
            // The index is looked up in _expandCondenseValues rather than in the picker list;
            // IndexOf gives -1 if the value is absent there.
            ExpandCondensePickIndex = _expandCondenseValues.IndexOf(ExpandCondensePercentage);
        }
    }
    private void ExpandCondenseDown()
    {
        if (ExpandCondensePercentage != ExpandCondensePickerList.Min())
        {
            ExpandCondensePercentage = ExpandCondensePickerList.Where(x => x < ExpandCondensePercentage).Max();
            ExpandCondensePickIndex = _expandCondenseValues.IndexOf(ExpandCondensePercentage);
        }
    }

    /// <summary>
    /// selectedIndex arrives boxed as an int. An index of -1 means no selection, so the percentage
    /// is left unchanged.
    /// </summary>
    private void ExpandCondensePickerIndexChanged(object selectedIndex)
    {
        ExpandCondensePickIndex = (int)selectedIndex;

        if (ExpandCondensePickIndex > -1)
        {
            ExpandCondensePercentage = ExpandCondensePickerList.ElementAt(ExpandCondensePickIndex);
        }
    }

    private void LineSpacingUp()
    {
        // Same pattern as expand/condense: step to the next larger list value unless already at
        // the maximum.
        if (LineSpacing != LineSpacingPickerList.Max())
        {
            LineSpacing = LineSpacingPickerList.Where(x => x > LineSpacing).Min();
            LineSpacingPickIndex = LineSpacingPickerList.IndexOf(LineSpacing);
        }
    }
    private void LineSpacingDown()
    {
        if (LineSpacing != LineSpacingPickerList.Min())
        {
            LineSpacing = LineSpacingPickerList.Where(x => x < LineSpacing).Max();
            LineSpacingPickIndex = LineSpacingPickerList.IndexOf(LineSpacing);
        }
    }

    private void LineSpacingPickerIndexChanged(object selectedIndex)
    {
        LineSpacingPickIndex = (int)selectedIndex;

        if (LineSpacingPickIndex > -1)
        {
            LineSpacing = LineSpacingPickerList.ElementAt(LineSpacingPickIndex);
        }
    }
    /// <summary>
    /// After the value changes, subscribers get the old and new counts as strings; the event is
    /// skipped if they are equal.
    /// </summary>
    private void TextBoxesUp()
    {
        if (TextBoxes != TextBoxesPickerList.Max())
        {
            int prevValue = TextBoxes;
            TextBoxes = TextBoxesPickerList.Where(x => x > TextBoxes).Min();
            TextBoxesPickIndex = TextBoxesPickerList.IndexOf(TextBoxes);
            var newValue = TextBoxes;
            if (prevValue != newValue)
            {
                TextBoxesChangedEventHandler?.Invoke(this, new Tuple<string, string>(prevValue.ToString(), newValue.ToString()));
            }
        }
    }
    private void TextBoxesDown()
    {
        if (TextBoxes != TextBoxesPickerList.Min())
        {
            int prevValue = TextBoxes;
            TextBoxes = TextBoxesPickerList.Where(x => x < TextBoxes).Max();
            TextBoxesPickIndex = TextBoxesPickerList.IndexOf(TextBoxes);
            var newValue = TextBoxes;
            if (prevValue != newValue)
            {
                TextBoxesChangedEventHandler?.Invoke(this, new Tuple<string, string>(prevValue.ToString(), newValue.ToString()));
            }
        }
    }

    private void TextBoxesPickerIndexChanged(object selectedIndex)
    {
        var prevValue = TextBoxes;
        TextBoxesPickIndex = (int)selectedIndex;
        // A negative index is still stored in TextBoxesPickIndex, but the value stays and no event
        // is raised.
        if (TextBoxesPickIndex < 0)
        {
            return;
        }
        TextBoxes = TextBoxesPickerList.ElementAt(TextBoxesPickIndex);
        var newValue = TextBoxes;
        if (prevValue != newValue)
        {
            TextBoxesChangedEventHandler?.Invoke(this, new Tuple<string, string>(prevValue.ToString(), newValue.ToString()));
        }
    }

    private void FontSizeUp()
    {
        // Any manual size step turns autofit off first.
        IsAutofit = false;

        // An empty FontSize falls back to the selection's numeric size. With a list of 8, 10, 12
        // and a current size of 9, Up gives 10 and Down gives 8.
        if (FontSize == string.Empty)
        {
            if (SelectionPropertiesInstance.FontProperties.FontSize is double currentFontSize)
            {
                // Nothing changes if the current size is already at or beyond the last list value.
                if (BelneNor.ViewModels.FontsViewModel.FontSizePickerList.Any(x => x > currentFontSize))
                {
                    FontSize = BelneNor.ViewModels.FontsViewModel.FontSizePickerList.Where(x => x > currentFontSize).Min().ToString();
                    FontSizePickIndex = _fontSizeStrings.IndexOf(FontSize);
                }
            }
            return;
        }

        // FontSize is parsed with double.Parse, so the text must be numeric in the current
        // culture.
        if (double.Parse(FontSize) < BelneNor.ViewModels.FontsViewModel.FontSizePickerList.Max())
        {
            FontSize = BelneNor.ViewModels.FontsViewModel.FontSizePickerList.Where(x => x > double.Parse(FontSize)).Min().ToString();
            // The index is found by string match, so the ToString form of the list value must
            // equal an entry in _fontSizeStrings.
            FontSizePickIndex = _fontSizeStrings.IndexOf(FontSize);
        }
    }

    private void FontSizeDown()
    {
        IsAutofit = false;
        if (FontSize == string.Empty)
        {
            if (SelectionPropertiesInstance.FontProperties.FontSize is double currentFontSize)
            {
                if (BelneNor.ViewModels.FontsViewModel.FontSizePickerList.Any(x => x < currentFontSize))
                {
                    FontSize = BelneNor.ViewModels.FontsViewModel.FontSizePickerList.Where(x => x < currentFontSize).Max().ToString();
                    FontSizePickIndex = _fontSizeStrings.IndexOf(FontSize);
                }
            }
            return;
        }
        // Mirrors FontSizeUp: step to the largest list value below the current one, unless already
        // at the minimum.
        if (double.Parse(FontSize) > BelneNor.ViewModels.FontsViewModel.FontSizePickerList.Min())
        {
            FontSize = BelneNor.ViewModels.FontsViewModel.FontSizePickerList.Where(x => x < double.Parse(FontSize)).Max().ToString();
            FontSizePickIndex = _fontSizeStrings.IndexOf(FontSize);
        }
    }
    private void FontSizePickerIndexChanged(object selectedIndex)
    {
        FontSizePickIndex = (int)selectedIndex;

        // The index is read from _fontSizeStrings, not from the numeric list, so both are expected
        // to line up.
        if (FontSizePickIndex > -1)
        {
            FontSize = _fontSizeStrings.ElementAt(FontSizePickIndex);
        }
    }

    private static string GetMatchingFontFamily(string fontFamily)
    {
        // iOS matches and returns the FontFamily name; other platforms use FullFontName.
        // Comparisons ignore case.
        var isiOs = DeviceInfo.Platform == DevicePlatform.iOS;
        var printerFontFile = FontMapper.FontCache
            .FirstOrDefault(t => fontFamily.Equals(isiOs ? t.FontFamily : t.FullFontName, StringComparison.OrdinalIgnoreCase));

        // When the font cache has no match, the FontMap keys are searched. If neither matches, the
        // input name is returned unchanged.
        if(printerFontFile == null)
        {
            var mappedKey = FontMapper.FontMap.Keys.FirstOrDefault(t => fontFamily.Equals(isiOs ? t.FontFamily : t.FullFontName, StringComparison.OrdinalIgnoreCase));

            if(mappedKey == null)
            {
                return fontFamily;
            }

            printerFontFile = FontMapper.GetCachedOrMappedFont(mappedKey, true);

            return isiOs ? printerFontFile.FontFamily : printerFontFile.FullFontName;
        }

        printerFontFile = FontMapper.GetCachedOrMappedFont(printerFontFile, true);

        return isiOs ? printerFontFile.FontFamily : printerFontFile.FullFontName;
    }

    private void FontFamilyTapped()
    {
        // The view returned by the drawer swap is kept so OnBackFromListSelection can restore it.
        _originalView = _drawerContentChangeFunc(new FontSelectionView(OnBackFromListSelection, OnFontSelected, FontFamily));
    }
    /// <summary>
    /// Only sets FontFamily; the drawer is not restored here.
    /// </summary>
    private void OnFontSelected(BelneNor.Models.FontListItem fontItem)
    {
        FontFamily = fontItem.FontFamily;
    }
    private void OnBackFromListSelection()
    {
        _ = _drawerContentChangeFunc(_originalView);
        // After the view swap, the expand/condense and line-spacing pickers are re-synced from the
        // current values. A value missing from its list yields index -1, which leaves the value as
        // it is.
        ExpandCondensePickerIndexChanged(_expandCondenseValues.IndexOf(ExpandCondensePercentage));
        LineSpacingPickerIndexChanged(LineSpacingPickerList.IndexOf(LineSpacing));
    }

    #endregion

}
