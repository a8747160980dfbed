using System.Collections.Generic;

/// <summary>
/// Keeps freed arrays by length so that arrays of the same length are reused instead of
/// allocated again.
/// </summary>
public class ArrayPool<T>
{
    private Dictionary<int, Stack<T[]>> m_freeArrays = new Dictionary<int, Stack<T[]>>();

    /// <summary>
    /// Returns an array of exactly that length, reused when one is free.
    /// </summary>
    public T[] GetOrCreateArray(int length)
    {
        Stack<T[]> free;
        if (m_freeArrays.TryGetValue(length, out free) && free.Count > 0)
        {
            return free.Pop();
        }
        return new T[length];
    }

    /// <summary>
    /// Gives an array back for reuse; null is ignored.
    /// </summary>
    public void FreeArray(T[] array)
    {
        if (array == null)
        {
            return;
        }
        Stack<T[]> free;
        if (!m_freeArrays.TryGetValue(array.Length, out free))
        {
            free = new Stack<T[]>();
            m_freeArrays[array.Length] = free;
        }
        free.Push(array);
    }
}
