// Stands in for PagedList (not served): `ToPagedList(pageNumber, pageSize)` on queries and lists
// and `IPagedList<T>`, a page of items with what a pager needs. Pages count from 1; a page number
// or size below 1 throws ArgumentOutOfRangeException, a page past the end is empty. A query is
// counted and then fetched with Skip/Take, so Entity Framework wants it ordered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PagedList
{
    public interface IPagedList<out T> : IEnumerable<T>
    {
        T this[int index] { get; }
        int Count { get; }
        int PageNumber { get; }
        int PageSize { get; }
        int PageCount { get; }
        int TotalItemCount { get; }
        bool HasPreviousPage { get; }
        bool HasNextPage { get; }
    }

    public class PagedList<T> : IPagedList<T>
    {
        readonly List<T> items;

        public PagedList(IQueryable<T> superset, int pageNumber, int pageSize)
        {
            if (pageNumber < 1) throw new ArgumentOutOfRangeException(nameof(pageNumber), pageNumber, "PageNumber cannot be below 1.");
            if (pageSize < 1) throw new ArgumentOutOfRangeException(nameof(pageSize), pageSize, "PageSize cannot be less than 1.");
            PageNumber = pageNumber;
            PageSize = pageSize;
            TotalItemCount = superset.Count();
            PageCount = (TotalItemCount + pageSize - 1) / pageSize;
            items = TotalItemCount == 0 ? new List<T>() : superset.Skip((pageNumber - 1) * pageSize).Take(pageSize).ToList();
        }

        public T this[int index] => items[index];
        public int Count => items.Count;
        public int PageNumber { get; }
        public int PageSize { get; }
        public int PageCount { get; }
        public int TotalItemCount { get; }
        public bool HasPreviousPage => PageNumber > 1;
        public bool HasNextPage => PageNumber < PageCount;

        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class PagedListExtensions
    {
        public static IPagedList<T> ToPagedList<T>(this IQueryable<T> superset, int pageNumber, int pageSize) =>
            new PagedList<T>(superset, pageNumber, pageSize);

        public static IPagedList<T> ToPagedList<T>(this IEnumerable<T> superset, int pageNumber, int pageSize) =>
            new PagedList<T>(superset.AsQueryable(), pageNumber, pageSize);
    }
}
