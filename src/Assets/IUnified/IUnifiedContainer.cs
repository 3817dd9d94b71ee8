/*
 * Holds one value as both a typed result and a Unity Object. Each getter fills its empty side from
 * the other by a cast, and setting Result writes both sides.
 */
using UnityEngine;

namespace Assets.IUnified
{
	[System.Serializable]
	public abstract class IUnifiedContainer<TResult> : IUnifiedContainerBase.IUnifiedContainerBase
		where TResult : class
	{
		private TResult _result;
		public TResult Result
		{
			get
			{
				if (_result == null)
					return _result = ObjectField as TResult;
				return _result;
			}
			set
			{
				_result = value;
				ObjectField = _result as Object;
			}
		}


		public Object Object
		{
			get
			{
				if (ObjectField == null)
					return ObjectField = _result as Object;
				return ObjectField;
			}
		}
	}
}
