using System.Collections.Generic;

// A cache whose entries each carry a cost; adding evicts the least recently used entries while
// the summed costs would pass the capacity.
public class LRUCache<TKey, TValue>
{
	private class Entry
	{
		public TKey Key;
		public TValue Value;
		public long Cost;
	}

	private readonly long capacity;
	private long total;
	private readonly LinkedList<Entry> order = new LinkedList<Entry>();
	private readonly Dictionary<TKey, LinkedListNode<Entry>> map = new Dictionary<TKey, LinkedListNode<Entry>>();

	public LRUCache(long capacity)
	{
		this.capacity = capacity;
	}

	// The first entry of the list is the most recently used.
	public TValue get(TKey key)
	{
		LinkedListNode<Entry> node;
		if (!map.TryGetValue(key, out node))
		{
			return default(TValue);
		}
		order.Remove(node);
		order.AddFirst(node);
		return node.Value.Value;
	}

	public void add(TKey key, TValue value, long cost)
	{
		LinkedListNode<Entry> old;
		if (map.TryGetValue(key, out old))
		{
			Remove(old);
		}
		while (order.Count > 0 && total + cost > capacity)
		{
			Remove(order.Last);
		}
		map[key] = order.AddFirst(new Entry { Key = key, Value = value, Cost = cost });
		total += cost;
	}

	public void RemoveAll()
	{
		order.Clear();
		map.Clear();
		total = 0;
	}

	private void Remove(LinkedListNode<Entry> node)
	{
		order.Remove(node);
		map.Remove(node.Value.Key);
		total -= node.Value.Cost;
	}
}
