/*
 * Wraps a ConcurrentQueue for enqueueing and dequeueing across threads; Clear dequeues until the
 * queue reports empty, so it may also remove items added meanwhile.
 */
using System.Collections.Concurrent;

public class ThreadSafeQueue<T>
{
    private ConcurrentQueue<T> queue = new ConcurrentQueue<T>();

    public void Enqueue(T item)
    {
        queue.Enqueue(item);
    }

    public bool TryDequeue(out T item)
    {
        return queue.TryDequeue(out item);
    }

    public int Count => queue.Count;

    public void Clear()
    {
        while (queue.TryDequeue(out _)) { }
    }
}
