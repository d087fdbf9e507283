using System.Collections.Generic;

/// <summary>
/// A list kept in the order of its comparer; an item goes after the items it equals, so equal
/// items keep the order they were added in.
/// </summary>
public class SortList<T>
{
	private List<T> m_listItems = new List<T>();

	private IComparer<T> m_pobjComparer;

	public SortList(IComparer<T> comparer)
	{
		m_pobjComparer = comparer;
	}

	public int Count
	{
		get { return m_listItems.Count; }
	}

	public void Add(T item)
	{
		int index = m_listItems.Count;
		while (index > 0 && m_pobjComparer.Compare(m_listItems[index - 1], item) > 0)
		{
			index--;
		}
		m_listItems.Insert(index, item);
	}

	public void CopyTo(T[] array, int index)
	{
		m_listItems.CopyTo(array, index);
	}

	public T[] ToArray()
	{
		return m_listItems.ToArray();
	}
}
