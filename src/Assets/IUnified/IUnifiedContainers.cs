/*
 * Presents a list of serializable containers as a list of the interface values they hold, fetching
 * the list afresh from a delegate on every call. Reads unwrap each container's Result and treat a
 * null container as null. Writes wrap the item in a new container, so the underlying list never
 * stores the interface directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.IUnified
{
	public class IUnifiedContainers<TContainer, TInterface> : IList<TInterface>
		where TContainer : IUnifiedContainer<TInterface>, new()
		where TInterface : class
	{
		private readonly Func<IList<TContainer>> _getList;

		public IUnifiedContainers(Func<IList<TContainer>> getList)
		{
			_getList = getList;
		}

		public int Count
		{
			get { return _getList().Count; }
		}

		public bool IsReadOnly
		{
			get { return _getList().IsReadOnly; }
		}

		public IEnumerator<TInterface> GetEnumerator()
		{
			return _getList().Select(c => c != null ? c.Result : default(TInterface)).GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public void Add(TInterface item)
		{
			IList<TContainer> list;

			list = _getList();

			list.Add(new TContainer { Result = item });
		}

		public void Clear()
		{
			_getList().Clear();
		}

		public bool Contains(TInterface item)
		{
			return IndexOf(_getList(), item) >= 0;
		}

		public void CopyTo(TInterface[] array, int arrayIndex)
		{
			List<TInterface> list = _getList().Select(c => c != null ? c.Result : default(TInterface)).ToList();

			// Copies a snapshot of the unwrapped values; Array.Copy throws if the target array has
			// too little room from arrayIndex onward.
			Array.Copy(list.ToArray(), 0, array, arrayIndex, list.Count);
		}

		public bool Remove(TInterface item)
		{
			IList<TContainer> list;

			list = _getList();

			int index;

			index = IndexOf(list, item);

			if (index < 0)
				return false;

			list.RemoveAt(index);

			return true;
		}

		public int IndexOf(TInterface item)
		{
			return IndexOf(_getList(), item);
		}

		private static int IndexOf(IList<TContainer> list, TInterface item)
		{
			// Matches by reference; a null item matches the first null container or the first
			// container whose result is null.
			return list.FirstIndexWhere(c => item != null ? c != null && c.Result == item : c == null || c.Result == null);
		}

		public void Insert(int index, TInterface item)
		{
			_getList().Insert(index, new TContainer { Result = item });
		}

		public void RemoveAt(int index)
		{
			_getList().RemoveAt(index);
		}

		public TInterface this[int index]
		{
			get
			{
				TContainer container = _getList()[index];
				return container != null ? container.Result : default(TInterface);
			}
			// Replaces the container instead of updating its Result, so any other reference to the
			// old container keeps the old value.
			set { _getList()[index] = new TContainer { Result = value }; }
		}
	}
}
