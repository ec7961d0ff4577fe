using System;
using System.Collections.Generic;

namespace Engine.Utils
{
	public static class ListUtils
	{
		/// <summary>
		/// Sorts the list in place, smallest first by the comparison.
		/// </summary>
		public static void SelectionSort<T>( IList<T> list, Comparison<T> comparison )
		{
			for( int i = 0; i < list.Count - 1; i++ )
			{
				int min = i;
				for( int j = i + 1; j < list.Count; j++ )
					if( comparison( list[ j ], list[ min ] ) < 0 )
						min = j;
				if( min != i )
				{
					T item = list[ i ];
					list[ i ] = list[ min ];
					list[ min ] = item;
				}
			}
		}
	}
}
