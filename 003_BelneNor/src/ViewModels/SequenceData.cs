/*
 * Holds one or two sequence elements (counters) for a selected data-bound label entity. They are
 * loaded from the entity's serialized data adapter, or default to a single numeric 1-to-1 element
 * when there is no adapter. Element property changes, adding or removing the second element, and
 * each SequencePreviewCreatedMessage all send a SequenceDataChangedMessage carrying this instance
 * on the default weak-reference messenger. Cleanup removes the preview registration when the
 * instance is finished with.
 */
using System.ComponentModel;

using CommunityToolkit.Mvvm.Messaging;

using BelneNor.Messages;
using BelneNor.Models;

using PE.UDF.Extension_Methods;

using CymeNia.Logging;
using CymeNia.UDF;
using CymeNia.UDF.Databinding.SerializedData;
using CymeNia.UDF.Enumerations;

namespace BelneNor.ViewModels;

public class SequenceData : ViewModel
{
    public const string SequenceDataChangedMessage = "Sequence data changed";
    public const string SequencePreviewCreatedMessage = "Sequence data preview created";

    /// <summary>
    /// Values are also indexes into the priority picker list of SequenceElementViewModel, so their
    /// order must match that list.
    /// </summary>
    public enum PriorityAdvancesType
    {
        Independently = 0,
        Element1First,
        Element2First
    }

    public SequenceData(EntityBase selectedEntity)
    {
        RefreshDataFromEntity(selectedEntity);

        // Announces the loaded state at once. The registration below re-sends it with this same
        // instance each time a preview is created.
        WeakReferenceMessenger.Default.Send(new SequenceDataChangedMessage(this));
        WeakReferenceMessenger.Default.Register<SequencePreviewCreatedMessage>(this, async (recipient, message) =>
        {
            WeakReferenceMessenger.Default.Send(new SequenceDataChangedMessage(this));
        });
    }

    public EntityBase? SelectedEntity { get; set; }

    /// <summary>
    /// Derived only from whether SecondSequence is set, so it is always 1 or 2.
    /// </summary>
    public int NumberOfSequenceElements => SecondSequence == null ? 1 : 2;

    public SequenceElementViewModel FirstSequence { get; private set; }

    public SequenceElementViewModel? SecondSequence { get; private set; }

    /// <summary>
    /// Requires SelectedEntity to be set and to implement IDataBoundEntity, because the cast throws
    /// otherwise.
    /// </summary>
    public Guid SchemeId => ((IDataBoundEntity)SelectedEntity!).DataSchemeId;

    public bool IsValid
    {
        get
        {
            // The first element must pass all four checks. The second element, when present, must
            // pass the same four, so a label count outside 1..9999 also fails.
            if (FirstSequence is not { StartValueValid: true, EndValueValid: true, StepValueValid: true, LabelCountValid: true })
            {
                return false;
            }

            return SecondSequence is null or { StartValueValid: true, EndValueValid: true, StepValueValid: true, LabelCountValid: true };
        }
    }


    /// <summary>
    /// Re-evaluated on every access against the current design. It is null when the entity has no
    /// adapter or the adapter is not a SerializedDataAdapter.
    /// </summary>
    private SerializedDataAdapter? DataAdapter => SelectedEntity.GetAdapterIfDatabound(LabelDesignFile.Instance.UdfDesign) as SerializedDataAdapter;

    public void AddSecondSequence()
    {
        // The second element starts as numeric 1 to 1 and cannot carry prefix or suffix text,
        // which belongs to the first element. It is subscribed so that its later edits send change
        // messages.
        var defaultSequence = CreateDefaultSequence();
        defaultSequence.PropertyChanged += OnSequencePropertyChanged;
        defaultSequence.CanAddTextBeforeAfter = false;
        SecondSequence = defaultSequence;

        // Sends one change message for the addition itself.
        OnSequencePropertyChanged(this, null);
    }

    public void RemoveSecondSequence()
    {
        // Clears every counter stored in the adapter, including the first one.
        DataAdapter?.Counters?.Clear();



        // Unsubscribing stops the removed element from sending further change messages.
        SecondSequence.PropertyChanged -= OnSequencePropertyChanged;
        SecondSequence = null;

        OnSequencePropertyChanged(this, null);
    }

    public void Cleanup()
    {
        WeakReferenceMessenger.Default.Unregister<SequencePreviewCreatedMessage>(this);
    }

    /// <summary>
    /// A null entity leaves everything unset. A missing adapter produces a default first element.
    /// An adapter without counters logs a warning and returns before FirstSequence is set or any
    /// notification is raised.
    /// </summary>
    private void RefreshDataFromEntity(EntityBase selectedEntity)
    {
        if (selectedEntity == null)
        {
            return;
        }

        SelectedEntity = selectedEntity;

        var counterAdapter = DataAdapter;
        if (counterAdapter == null)
        {
            FirstSequence = CreateDefaultSequence();
            FirstSequence.CanAddTextBeforeAfter = true;
        }
        else
        {
            var counters = counterAdapter.Counters;
            if (counters == null)
            {
                ProxyLogger.Instance.Warn(GetType(), "Sequence adapter doesn't contain any counters.");
                return;
            }

            var firstCounter = counters[0];
            var priorityAdvances = PriorityAdvancesType.Independently;
            // Priority is read only from the first counter. An independent counter gives
            // Independently, Priority 1 gives Element1First and any other priority gives
            // Element2First. With a single counter the priority stays Independently.
            if (counters.Count > 1)
            {
                if (!counters[0].IsIndependent)
                {
                    priorityAdvances = counters[0].Priority == 1 ? PriorityAdvancesType.Element1First : PriorityAdvancesType.Element2First;
                }
            }
            FirstSequence = new SequenceElementViewModel
            {
                SequenceType = firstCounter.BaseSequenceType,
                StartValue = firstCounter.StartValue,
                EndValue = firstCounter.EndValue,
                StepValue = firstCounter.StepValue,
                PriorityAdvances = priorityAdvances,
                CanAddTextBeforeAfter = true,
                PrefixText = counterAdapter.Prefix,
                SuffixText = counterAdapter.Suffix
            };

            // When no end value is stored, the stored label count is applied instead, and the
            // LabelCount setter derives EndValue from start, step and count.
            if (string.IsNullOrWhiteSpace(firstCounter.EndValue))
            {
                FirstSequence.LabelCount = counterAdapter.NumberOfLabels;
            }

            if (counters.Count > 1)
            {
                var secondCounter = counters[1];

                SecondSequence = new SequenceElementViewModel
                {
                    SequenceType = secondCounter.BaseSequenceType,
                    StartValue = secondCounter.StartValue,
                    EndValue = secondCounter.EndValue,
                    StepValue = secondCounter.StepValue,
                    CanAddTextBeforeAfter = false,
                    PriorityAdvances = priorityAdvances
                };
                SecondSequence.PropertyChanged += OnSequencePropertyChanged;
            }
        }

        OnPropertyChanged(nameof(NumberOfSequenceElements));
        OnPropertyChanged(nameof(FirstSequence));
        OnPropertyChanged(nameof(SecondSequence));

        // Subscribed only after setup, so the initializer assignments and any LabelCount
        // adjustment send no change messages.
        FirstSequence.PropertyChanged += OnSequencePropertyChanged;
    }

    private void OnSequencePropertyChanged(object? sender, PropertyChangedEventArgs? e)
    {
        WeakReferenceMessenger.Default.Send(new SequenceDataChangedMessage(this));
    }

    /// <summary>
    /// Numeric, 1 to 1, step 1, which is one label. SequenceType comes first in the initializer
    /// because its setter overwrites StartValue, EndValue and StepValue.
    /// </summary>
    private static SequenceElementViewModel CreateDefaultSequence()
    {
        return new SequenceElementViewModel
        {
            SequenceType = BaseSequenceType.Numeric,
            StartValue = "1",
            EndValue = "1",
            StepValue = 1,
            PrefixText = string.Empty,
            SuffixText = string.Empty
        };
    }
}
