/*
 * Serialises shape-tapped notifications so subscribers handle them one at a time, on a background
 * task that the constructor starts. AddMessage queues a shape/label pair and signals the
 * semaphore. The loop then dequeues one message, marks it as in progress and raises
 * ShapeTappedMessage. No further message is raised until MessageProcessed clears the flag and
 * signals again, so a subscriber must call MessageProcessed once it has finished with each
 * message. Cancelling the token passed to the constructor ends the loop.
 */
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.Shapes;
using CymeNia.Logging;
using Label = PE.LabelEditor.Mobile.Label;

namespace BelneNor.Helpers;

internal class EditorPageShapeTappedMessageHelper
{
    public event EventHandler<Tuple<ShapeBase, Label>> ShapeTappedMessage;

    private readonly Queue<Tuple<ShapeBase, Label>> _messageQueue = new Queue<Tuple<ShapeBase, Label>>();
    /// <summary>
    /// Starts at zero, so the loop blocks until AddMessage or MessageProcessed releases it.
    /// </summary>
    private readonly SemaphoreSlim _messageHandlerSemaphore = new SemaphoreSlim(0);
    private readonly object _queueLock = new object();
    /// <summary>
    /// Read and written by both the caller's thread and the background loop under _queueLock.
    /// </summary>
    private bool _isProcessingMessage = false;

    public EditorPageShapeTappedMessageHelper(CancellationToken cancellationToken)
    {
        Task.Run(() =>
        {
            try
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    // There can be more releases than messages. A wake that finds a message
                    // already in progress, or an empty queue, does nothing and goes back to
                    // waiting.
                    _messageHandlerSemaphore.Wait(cancellationToken);
                    try
                    {
                        Tuple<ShapeBase, Label> message = null;
                        lock (_queueLock)
                        {
                            if (!_isProcessingMessage && _messageQueue.Count > 0)
                            {
                                _isProcessingMessage = true;
                                message = _messageQueue.Dequeue();
                            }
                        }
                        if (message != null)
                        {
                            ShapeTappedMessage?.Invoke(this, message);
                        }
                    }
                    catch (Exception e)
                    {
                        ProxyLogger.Instance.Error(GetType(), e, $"Error occurred within shape tapped message handler queue.");
                        // Clears the in-progress flag when a handler throws; otherwise the queue
                        // would stay blocked for good.
                        MessageProcessed();
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Swallow the cancellation exception.
            }
            catch (Exception e)
            {
                ProxyLogger.Instance.Error(GetType(), e, $"Exception occurred in shape tapped message handler queue.");
            }
        }, cancellationToken);
    }

    public void AddMessage(ShapeBase arg, Label sender)
    {
        lock (_queueLock)
        {
            _messageQueue.Enqueue(new Tuple<ShapeBase, Label>(arg, sender));

            if (!_isProcessingMessage)
            {
                // While a message is in progress no release is needed here, because
                // MessageProcessed releases once that message is done.
                _messageHandlerSemaphore.Release();
            }
        }
    }

    public void MessageProcessed()
    {
        lock (_queueLock)
        {
            _isProcessingMessage = false;
        }
        _messageHandlerSemaphore.Release();
    }
}
