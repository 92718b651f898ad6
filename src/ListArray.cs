/*
 * List built on a manually managed array. size counts the used slots at the front of array, and
 * Capacity is the array length. Add and Insert double the capacity when full, Resize grows it to
 * at least double, and SetCapacityToSize shrinks it. The indexer and RemoveAt check bounds against
 * size, not capacity. Clear and RemoveAt only lower size, so old values remain in the slots past
 * it, and InternalArray returns the backing array itself with those slots included.
 */
using System;
using UnityEngine;

// C# List equivalent, using just arrays
// I wanted to implement this to know what's the behaviour of the class, and try if versions are better
// when you know in advance the size of the list you are going to use
public class ListArray<T> {
    public const int DefaultCapacity = 8;

    /// <summary>
    /// Number of used slots; slots from size up to array.Length are spare.
    /// </summary>
    private int size;
    private T[] array;

    public ListArray() : this(DefaultCapacity) {
        // NOTHING
    }

    /// <summary>
    /// Growth doubles the capacity, so a capacity of 0 never grows, and the first Add then throws
    /// IndexOutOfRangeException.
    /// </summary>
    public ListArray(int capacity) {        
        this.size  = 0;
        this.array = new T[capacity];
    }

    public int Capacity {
        get {
            return array.Length;
        }
    }

    public int Count {
        get {
            return size;
        }
    }

    /// <summary>
    /// Only slots below size are reachable; spare capacity throws even though the array holds it.
    /// </summary>
    public T this[int i] {
        get {
            if (i >= 0 && i < size) {
                return array[i];
            } else {
                throw new IndexOutOfRangeException("Trying to access elem " + i + " in a list of " + size + " elements");
            }
        }
        set {
            if (i >= 0 && i < size) {
                array[i] = value;
            } else {
                throw new IndexOutOfRangeException("Trying to access elem " + i + " in a list of " + size + " elements");
            }
        }
    }

    /// <summary>
    /// Returns the backing array, not a copy; its length is Capacity, not Count, and it is replaced
    /// whenever the capacity changes.
    /// </summary>
    public T[] InternalArray {
        get {
            return array;
        }
    }

    public void Clear() {
        this.size = 0;
    }

    public void Add(T elem) {
        // Growth doubles, so from 8 the capacity goes to 16, then 32.
        if (size == Capacity) {
            ResizeArray(2 * Capacity);
        }

        array[size] = elem;
        ++size;
    }

    /// <summary>
    /// Shifts elements right from the end down to index. Inserting x at 1 into [a,b,c] copies c to
    /// slot 3 and b to slot 2, then writes x, giving [a,x,b,c]. An index equal to size appends.
    /// </summary>
    public void Insert(int index, T item) {
        if (size == Capacity) {
            ResizeArray(2 * Capacity);
        }

        for (int i = size; i > index; --i) {
            array[i] = array[i-1];
        }
        ++size;
        array[index] = item;
    }

    /// <summary>
    /// Shifts later elements left by one, so removal cost grows with the distance to the end; the
    /// last slot keeps its old value.
    /// </summary>
    public void RemoveAt(int index) {
        if (index < 0 || index >= size) {
            throw new IndexOutOfRangeException("Trying to access elem " + index + " in a list of " + size + " elements");
        }

        for (int i = index; i < size - 1; ++i) {
            array[i] = array[i+1];
        }
        --size;
    }

    public T[] ToArray() {
        T[] copy = new T[size];
        for (int i = 0; i < size; ++i) {
            copy[i] = array[i];
        }
        return copy;
    }

    public void SetCapacityToSize() {
        // Keeps at least one slot, so later doubling can still grow an emptied list.
        int newCapacity = Mathf.Max(size, 1);
        if (Capacity != newCapacity) {
            Array.Resize(ref array, newCapacity);
        }
    }

    /// <summary>
    /// Growing from capacity 8 to size 10 allocates max(10, 16) = 16. Slots between the old size
    /// and newSize keep whatever the array held: defaults in new storage, or old values left by
    /// Clear or RemoveAt. Shrinking only lowers size.
    /// </summary>
    public void Resize(int newSize) {
        if (newSize > Capacity) {
            int newCapacity = Mathf.Max(newSize, 2 * Capacity);
            ResizeArray(newCapacity);
        }
        size = newSize;
    }

    /// <summary>
    /// Copies only the first size elements, so spare slots start at default in the new array.
    /// </summary>
    private void ResizeArray(int newCapacity) {
        if (newCapacity < size) {
            throw new IndexOutOfRangeException("Trying to resize an ListArray to a size that's not enough. Something weird is happening here!");
        }

        T[] newArray = new T[newCapacity];
        for (int i = 0; i < size; ++i) {
            newArray[i] = array[i];
        }
        array = newArray;
    }
}
