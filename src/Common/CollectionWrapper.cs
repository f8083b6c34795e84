using System.Collections.Generic;

/// <summary>
/// A read-only view of a list, as the JSON reader creates for collections; Data's AOT list names
/// each element type used with one.
/// </summary>
public class CollectionWrapper<T>
{
    private readonly IList<T> list;

    public CollectionWrapper(IList<T> list)
    {
        this.list = list;
    }

    public int Count => list.Count;
}
