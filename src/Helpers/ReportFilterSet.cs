/*
 * Builds a client-side filter bar for a report page. A view creates a set, registers filters with
 * the Add methods, then writes DisplayFilters for the inputs and SetupJs for the script. Each
 * filter is a BaseFilter subclass that supplies its own markup and initialisation script. The
 * generated loadFilteredTable collects sort fields and filter values into a query string and loads
 * the configured action's output into the target div with jQuery. Every filter's id is its name
 * plus a type suffix, and the markup and the script must agree on that id.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.Mvc;
using System.Web.Mvc.Html;
using DataAnnotationsExtensions;
using TabletDirector.Models;

namespace TabletDirector.Helpers
{
    public class ReportFilterSet<TModel>
    {
        private readonly HtmlHelper<TModel> _htmlHelper;
        private readonly string _controllerName;
        private readonly string _actionName;
        private readonly string _targetDivId;
        /// <summary>
        /// Registration order sets the order of the inputs, the setup scripts and the query
        /// parameters.
        /// </summary>
        private readonly List<BaseFilter> _filterList = new List<BaseFilter>();

        public ReportFilterSet(HtmlHelper<TModel> htmlHelper, string actionName, string controllerName, string targetDivId)
        {
            _htmlHelper = htmlHelper;
            _actionName = actionName;
            _controllerName = controllerName;
            _targetDivId = targetDivId;
        }

        public void AddSuggestFilter(string uniqueFilterName, string controller, string action, string placeHolderText, int size = 20)
        {
            SuggestFilter filter = new SuggestFilter
            {
                FilterName = uniqueFilterName,
                FilterId = uniqueFilterName + "Suggest",
                SuggestController = controller,
                SuggestAction = action,
                PlaceHolderText = placeHolderText,
                Size = size
            };
            _filterList.Add(filter);
        }

        /// <summary>
        /// The two expressions pick each item's option value and label; enableFiltering and
        /// singleValue go to the setup helper, and includeNoneOption goes to the markup helper.
        /// </summary>
        public void AddMultiFilter<T>(string uniqueFilterName, List<T> items, System.Linq.Expressions.Expression<Func<T, object>> valueExpression, System.Linq.Expressions.Expression<Func<T, object>> displayExpression, bool includeNoneOption = false, bool enableFiltering = false, bool singleValue = false)
        {
            MultiSelectFilter<T> filter = new MultiSelectFilter<T>
            {
                FilterName = uniqueFilterName,
                FilterId = uniqueFilterName + "MultiSelect",
                Items = items,
                ValueExpression = valueExpression,
                DisplayExpression = displayExpression,
                IncludeNoneOption = includeNoneOption,
                EnableFiltering = enableFiltering,
                SingleValue = singleValue
            };
            _filterList.Add(filter);
        }

        public void AddDateFilter(string uniqueFilterName, DateTime? initialDate = null, string placeHolderText = "", int size = 20)
        {
            DateFilter filter = new DateFilter
            {
                FilterName = uniqueFilterName,
                FilterId = uniqueFilterName + "Date",
                InitialDate = initialDate,
                PlaceHolderText = placeHolderText,
                Size = size
            };

            _filterList.Add(filter);
        }

        public void AddNumberFilter(string uniqueFilterName, string placeHolderText = "", int size = 20)
        {
            NumberFilter filter = new NumberFilter
            {
                FilterName = uniqueFilterName,
                FilterId = uniqueFilterName + "Number",
                PlaceHolderText = placeHolderText,
                Size = size
            };

            _filterList.Add(filter);
        }

        /// <summary>
        /// Resolves the report action's URL once, on the server, for embedding in
        /// loadFilteredTable.
        /// </summary>
        public MvcHtmlString SetupJs()
        {
            UrlHelper urlHelper = new UrlHelper(_htmlHelper.ViewContext.RequestContext);

            StringBuilder sb = new StringBuilder();

            sb.AppendLine("<script type=\"text/javascript\">");
            sb.AppendLine("$(function (){");
            // Each setup runs inside the jQuery ready handler, and the table loads once
            // afterwards, so the first request already sees initial values such as a date filter's
            // InitialDate.
            foreach (BaseFilter filter in _filterList)
            {
                sb.AppendLine(filter.Setup(_htmlHelper).ToString());
            }

            sb.AppendLine("loadFilteredTable();");
            sb.AppendLine("});");
            sb.AppendLine();

            sb.AppendLine("function buildUrlParams(){");
            // The query starts as '/?' and each parameter is appended with a leading '&'. For
            // example, sorting by Name ascending with number filter Qty 5 gives
            // '/?&sidx=Name&sord=asc&Qty=5'. If #sidx is absent, val() gives undefined, which the
            // null test skips.
            sb.AppendLine("  var data = '/?'");
            sb.AppendLine("  var sidx = $('#sidx').val();");
            sb.AppendLine("  if (sidx != null && sidx != ''){");
            sb.AppendLine("    data = data + '&sidx=' + sidx;");
            sb.AppendLine("  }");
            sb.AppendLine("  var sord = $('#sord').val();");
            sb.AppendLine("  if (sord != null && sord != ''){");
            sb.AppendLine("    data = data + '&sord=' + sord;");
            sb.AppendLine("  }");
            sb.AppendLine();

            foreach (BaseFilter filter in _filterList)
            {
                if (filter is SuggestFilter)
                {
                    // FilterName becomes a JavaScript variable and a query parameter, so it must
                    // be a valid identifier and unique within the set. Suggest values are
                    // URI-encoded.
                    sb.AppendLine("  var " + filter.FilterName + " = $('#" + filter.FilterId + "').val();");
                    sb.AppendLine("  if (" + filter.FilterName + " != null && " + filter.FilterName + " != ''){");
                    sb.AppendLine("    data = data + '&" + filter.FilterName + "=' + encodeURIComponent(" + filter.FilterName + ");");
                    sb.AppendLine("  }");
                }
                else if (filter is DateFilter || filter is NumberFilter)
                {
                    // Date and number values are appended exactly as typed, without URI encoding.
                    sb.AppendLine("  var " + filter.FilterName + " = $('#" + filter.FilterId + "').val();");
                    sb.AppendLine("  if (" + filter.FilterName + " != null && " + filter.FilterName + " != ''){");
                    sb.AppendLine("    data = data + '&" + filter.FilterName + "=' + " + filter.FilterName + ";");
                    sb.AppendLine("  }");
                }
                else
                {
                    // Any other filter is treated as a multiselect: each selected option adds its
                    // own pair, so three selections repeat the parameter three times.
                    sb.AppendLine("  $('#" + filter.FilterId + " option:selected').each(function (){");
                    sb.AppendLine("    data = data + '&" + filter.FilterName + "=' + encodeURIComponent($(this).val());");
                    sb.AppendLine("  });");
                }
                sb.AppendLine();
            }

            sb.AppendLine("  return data;");
            sb.AppendLine("}");
            sb.AppendLine();

            sb.AppendLine("function loadFilteredTable(){");
            sb.AppendLine("  var data = buildUrlParams();");
            // The appended query yields URLs like '/Reports/Sales' + '/?&Qty=5' =
            // '/Reports/Sales/?&Qty=5'.
            sb.AppendLine("  var urlString = '" + urlHelper.Action(_actionName, _controllerName) + "' + data;");
            sb.AppendLine("  $('#" + _targetDivId + "').load(urlString);");
            sb.AppendLine("}");
            sb.AppendLine();
            sb.AppendLine("</script>");

            return new MvcHtmlString(sb.ToString());
        }

        public MvcHtmlString DisplayFilters()
        {
            StringBuilder sb = new StringBuilder();

            foreach (BaseFilter filter in _filterList)
            {
                sb.AppendLine(filter.Display(_htmlHelper).ToString());
            }

            return new MvcHtmlString(sb.ToString());
        }
    }

    /// <summary>
    /// Each filter supplies two fragments: Setup returns JavaScript that runs in the ready handler,
    /// and Display returns its input markup. ReportFilterSet's Add methods fill in FilterName and
    /// FilterId.
    /// </summary>
    public abstract class BaseFilter
    {
        public string FilterName { get; set; }
        public string FilterId { get; set; }

        public abstract MvcHtmlString Setup<TModel>(HtmlHelper<TModel> htmlHelper);
        public abstract MvcHtmlString Display<TModel>(HtmlHelper<TModel> htmlHelper);
    }

    public class SuggestFilter : BaseFilter
    {
        public string SuggestController { get; set; }
        public string SuggestAction { get; set; }
        public string PlaceHolderText { get; set; }
        public int Size { get; set; }

        /// <summary>
        /// buildUrlParams reads the element with id FilterName + 'Suggest', so the markup from
        /// FilterSuggestFor has to carry that id.
        /// </summary>
        public override MvcHtmlString Setup<TModel>(HtmlHelper<TModel> htmlHelper)
        {
            return htmlHelper.FilterSuggestSetupFor(FilterName, SuggestAction, SuggestController, "loadFilteredTable");
        }

        public override MvcHtmlString Display<TModel>(HtmlHelper<TModel> htmlHelper)
        {
            return htmlHelper.FilterSuggestFor(FilterName, PlaceHolderText, Size, "");
        }
    }

    public class MultiSelectFilter<T> : BaseFilter
    {
        public List<T> Items { get; set; }
        public System.Linq.Expressions.Expression<Func<T, object>> ValueExpression { get; set; }
        public System.Linq.Expressions.Expression<Func<T, object>> DisplayExpression { get; set; }
        public bool EnableFiltering { get; set; }
        public bool SingleValue { get; set; }
        public bool IncludeNoneOption { get; set; }

        public override MvcHtmlString Setup<TModel>(HtmlHelper<TModel> htmlHelper)
        {
            return htmlHelper.MultiSelectSetupFor(FilterName, "loadFilteredTable", EnableFiltering, SingleValue);
        }

        public override MvcHtmlString Display<TModel>(HtmlHelper<TModel> htmlHelper)
        {
            // buildUrlParams reads selected options under id FilterName + 'MultiSelect', so this
            // markup has to carry that id.
            return htmlHelper.MultiSelectFor(FilterName, Items, ValueExpression, DisplayExpression, IncludeNoneOption);
        }
    }

    public class DateFilter : BaseFilter
    {
        public DateTime? InitialDate { get; set; }
        public string PlaceHolderText { get; set; }
        public int Size { get; set; }

        public override MvcHtmlString Setup<TModel>(HtmlHelper<TModel> htmlHelper)
        {
            StringBuilder sb = new StringBuilder();

            // Picking a date in the datepicker reloads the table straight away.
            sb.AppendLine("$('#" + FilterId + "').datepicker({");
            sb.AppendLine("  onSelect: function (dateText, inst) {");
            sb.AppendLine("    loadFilteredTable();");
            sb.AppendLine("  }");
            sb.AppendLine("});");

            return new MvcHtmlString(sb.ToString());
        }

        public override MvcHtmlString Display<TModel>(HtmlHelper<TModel> htmlHelper)
        {
            // Writes the id as FilterName + 'Date', the same as the FilterId set by AddDateFilter,
            // and formats InitialDate as MM/dd/yyyy.
            return new MvcHtmlString(string.Format("<input type=\"text\" id=\"{0}Date\" class=\"form-control\" value=\"{1}\" placeholder=\"{2}\" size=\"{3}\" />", FilterName, InitialDate == null ? "" : InitialDate.Value.ToString("MM/dd/yyyy"), PlaceHolderText, Size));
        }
    }

    public class NumberFilter : BaseFilter
    {
        public string PlaceHolderText { get; set; }
        public int Size { get; set; }

        public override MvcHtmlString Setup<TModel>(HtmlHelper<TModel> htmlHelper)
        {
            StringBuilder sb = new StringBuilder();

            // Enter (13) blurs the field, and Backspace (8) or Delete (46) blurs it once it is
            // empty, so clearing the box triggers a reload.
            sb.AppendLine("$('#" + FilterId + "').keyup(function (e) {");
            sb.AppendLine("  if (e.which == 13){");
            sb.AppendLine("    $(this).blur();");
            sb.AppendLine("  }");
            sb.AppendLine("  else if ((e.which == 8 || e.which == 46) && $(this).val() == ''){");
            sb.AppendLine("    $(this).blur();");
            sb.AppendLine("  }");
            sb.AppendLine("});");

            // A reload happens only for numeric or empty input: '12' or '' reloads, while '12a'
            // leaves the table unchanged.
            sb.AppendLine("$('#" + FilterId + "').on('blur', function () {");
            sb.AppendLine("  var value = $(this).val();");
            sb.AppendLine("  if ($.isNumeric(value) || value == ''){");
            sb.AppendLine("    loadFilteredTable();");
            sb.AppendLine("  }");
            sb.AppendLine("});");

            return new MvcHtmlString(sb.ToString());
        }

        public override MvcHtmlString Display<TModel>(HtmlHelper<TModel> htmlHelper)
        {
            return new MvcHtmlString(string.Format("<input type=\"text\" id=\"{0}Number\" class=\"form-control\" placeholder=\"{1}\" size=\"{2}\" />", FilterName, PlaceHolderText, Size));
        }
    }
}
