/*
 * Wraps a dispatcher timer so that it can be stopped. Each Start captures the current cancellation
 * source. Stop swaps in a fresh source and cancels the old one, so timers started before Stop end
 * on their next tick while later Start calls run normally.
 */
using System;
using System.Threading;
using Microsoft.Maui.Dispatching;

namespace BelneNor.Controls;

public class StoppableTimer
{
    private readonly TimeSpan _timespan;
    private readonly Action _callback;

    private CancellationTokenSource? _cancellation;

    public StoppableTimer(TimeSpan timespan, Action callback)
    {
        _timespan = timespan;
        _callback = callback;
        _cancellation = new CancellationTokenSource();
    }

    public void Start(bool continueTimerAfterElapse = false)
    {
        // Captured locally so this timer keeps the source it started with, even after Stop
        // replaces the field.
        var cts = _cancellation;
        var dispatcher = Dispatcher.GetForCurrentThread();
        if (dispatcher == null)
        {
            // Without a dispatcher on the calling thread, nothing is scheduled and no error is
            // raised.
            return;
        }

        dispatcher.StartTimer(_timespan, () =>
        {
            if (cts.IsCancellationRequested)
            {
                // A cancelled timer stops ticking and skips the callback.
                return false;
            }

            _callback();
            // Returning true keeps the dispatcher timer repeating, and returning false ends it
            // after this tick.
            return continueTimerAfterElapse;
        });
    }

    public void Stop()
    {
        // The exchange installs a new source before the old one is cancelled, so the timer stays
        // restartable.
        var currentCancellation = Interlocked.Exchange(ref _cancellation, new CancellationTokenSource());
        currentCancellation.Cancel();
    }
}
