/*
 * URL cache modes and two generic delegates; unlike System.Predicate, this Predicate<T> returns
 * nothing.
 */
using System;
using Telerik.Framework;

namespace Telerik.Cms.Engine
{
	#region Unsorted members declarations
	// Enumerations:
	public enum UrlCacheMode
	{
		All,
		Active,
		None
	}

	// Delegates:
	public delegate bool IsForUpdate<T>(T obj);
	public delegate void Predicate<T>(T obj);
	#endregion
}
