/*
 * Lazily creates one shared T through double-checked locking on a volatile field, so the first
 * Instance call builds it and later calls return the same object.
 */
using System;

namespace Quarolia.Utilities
{
   /// <summary>
   /// 单态类基集
   /// </summary>
	[System.CLSCompliant(false)]
	public class Singleton<T> where T : class, new()
	{
		protected static volatile T _Instance;
		private static object _SyncLockObj = new object();

		protected Singleton()
		{
		}

		public static T Instance
		{
			get
			{
				if (null == _Instance)
				{
					lock (_SyncLockObj)
					{
						if (null == _Instance)
						{
							_Instance = new T();
						}
					}
				}
				return _Instance;
			}
		}
	}

}
