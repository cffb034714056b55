/*
 * On each scroll of a CollectionView, sets DoRotate on every PreprintSelectionListItemViewModel
 * with HasRotate in the visible index range. Items scrolled out of view keep DoRotate true, since
 * nothing here resets it.
 */
using System.Linq;
using CommunityToolkit.Mvvm.Messaging;
using BelneNor.ViewModels;
using Microsoft.Maui.Controls;

namespace BelneNor.Behaviors;

public class PreprintSelectionListItemVisibilityBehavior : Behavior<CollectionView>
{
    protected override void OnAttachedTo(CollectionView bindable)
    {
        base.OnAttachedTo(bindable);
        bindable.Scrolled += OnCollectionViewScrolled;
    }

    protected override void OnDetachingFrom(CollectionView bindable)
    {
        base.OnDetachingFrom(bindable);
        bindable.Scrolled -= OnCollectionViewScrolled;
    }

    private void OnCollectionViewScrolled(object? sender, ItemsViewScrolledEventArgs e)
    {
        if (sender is not CollectionView collectionView) {
            return;
        }

        // The visible indices are applied to this filtered list, so they match the view's
        // positions only when ItemsSource holds just these view models.
        var visibleItems = collectionView.ItemsSource.OfType<PreprintSelectionListItemViewModel>().ToList();

        for (int i = e.FirstVisibleItemIndex; i <= e.LastVisibleItemIndex; i++) {
            var viewModel = visibleItems[i];

            if (viewModel.HasRotate) {
                viewModel.DoRotate = true;
            }
        }
    }
}
