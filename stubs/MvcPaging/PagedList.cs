// Stand-in for MvcPaging (not served here): one page of a list or query, with its page numbers, and
// the pager links a view renders for it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;

namespace MvcPaging
{
    public interface IPagedList<T> : IList<T>
    {
        int PageCount { get; }
        int TotalItemCount { get; }
        int PageIndex { get; }
        int PageNumber { get; }
        int PageSize { get; }
        bool HasPreviousPage { get; }
        bool HasNextPage { get; }
    }

    public class PagedList<T> : List<T>, IPagedList<T>
    {
        // pageIndex is zero-based. Without totalItemCount the source is counted and this page taken
        // from it; with it, the source is already the page.
        public PagedList(IEnumerable<T> source, int pageIndex, int pageSize, int? totalItemCount = null)
            : this(source.AsQueryable(), pageIndex, pageSize, totalItemCount)
        {
        }

        public PagedList(IQueryable<T> source, int pageIndex, int pageSize, int? totalItemCount = null)
        {
            // No check rejects a negative pageIndex or a pageSize below 1 here, while MvcPaging
            // throws ArgumentOutOfRangeException for both.
            PageIndex = pageIndex;
            PageSize = pageSize;
            if (totalItemCount.HasValue)
            {
                TotalItemCount = totalItemCount.Value;
                AddRange(source);
            }
            else
            {
                TotalItemCount = source.Count();
                AddRange(source.Skip(pageIndex * pageSize).Take(pageSize));
            }
        }

        public int PageCount { get { return PageSize > 0 ? (int)Math.Ceiling(TotalItemCount / (double)PageSize) : 0; } }
        public int TotalItemCount { get; private set; }
        public int PageIndex { get; private set; }
        public int PageNumber { get { return PageIndex + 1; } }
        public int PageSize { get; private set; }
        public bool HasPreviousPage { get { return PageIndex > 0; } }
        public bool HasNextPage { get { return PageNumber < PageCount; } }
    }

    public static class PagingExtensions
    {
        public static IPagedList<T> ToPagedList<T>(this IEnumerable<T> source, int pageIndex, int pageSize, int? totalItemCount = null)
        {
            return new PagedList<T>(source, pageIndex, pageSize, totalItemCount);
        }

        public static IPagedList<T> ToPagedList<T>(this IQueryable<T> source, int pageIndex, int pageSize, int? totalItemCount = null)
        {
            return new PagedList<T>(source, pageIndex, pageSize, totalItemCount);
        }

        // Links to the pages around currentPage (one-based): the current URL with its "page" value replaced.
        public static MvcHtmlString Pager(this HtmlHelper html, int pageSize, int currentPage, int totalItemCount)
        {
            // The result is finished markup with no options to set, whereas MvcPaging's Pager
            // returns a Pager object that takes options, such as the action, before it renders.
            var pageCount = pageSize > 0 ? (int)Math.Ceiling(totalItemCount / (double)pageSize) : 0;
            var request = html.ViewContext.HttpContext.Request;
            var query = new StringBuilder();
            foreach (string key in request.QueryString)
            {
                if (key == null || key == "page") continue;
                foreach (var value in request.QueryString.GetValues(key))
                {
                    query.Append("&").Append(HttpUtility.UrlEncode(key)).Append("=").Append(HttpUtility.UrlEncode(value));
                }
            }
            var sb = new StringBuilder("<div class=\"pager\">");
            Action<int, string> link = (page, text) =>
            {
                if (page == currentPage || page < 1 || page > pageCount)
                {
                    sb.AppendFormat("<span class=\"{0}\">{1}</span>", page == currentPage ? "current" : "disabled", text);
                    return;
                }
                sb.AppendFormat("<a href=\"{0}\" data-page=\"{1}\">{2}</a>",
                    HttpUtility.HtmlAttributeEncode(request.Path + "?page=" + page + query), page, text);
            };
            link(currentPage - 1, "&lt;");
            for (var page = Math.Max(1, currentPage - 5); page <= Math.Min(pageCount, currentPage + 5); page++)
            {
                link(page, page.ToString());
            }
            link(currentPage + 1, "&gt;");
            return MvcHtmlString.Create(sb.Append("</div>").ToString());
        }
    }
}
