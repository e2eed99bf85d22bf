/*
 * Generates the markup and jQuery script for the search-as-you-type inputs and multi-select
 * filters in forms and report filters. The helpers come in pairs: one emits the elements and the
 * matching Setup helper emits the script that binds to them. They find each other only by id
 * conventions built from a shared name: name + "Suggest" for the visible text box, name + "Id" or
 * the member name for the hidden value field, and name + "MultiSelect" for the select.
 * SuggestSetupFor output is a complete script block that waits for document ready.
 * FilterSuggestSetupFor and MultiSelectSetupFor return bare statements that the caller must put
 * inside its own script.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Html;

namespace TabletDirector.Helpers
{
    public static class SuggestHelper
    {
        /// <summary>
        /// jQuery UI autocomplete calls the action URL with a "term" query value and expects items
        /// with an id and a label; on select, the chosen id goes into the hidden field and is
        /// passed to the optional JavaScript callback.
        /// </summary>
        public static MvcHtmlString SuggestSetupFor<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression, string actionName, string controllerName, string onSelectJSFunction = null)
        {
            var urlHelper = new UrlHelper(htmlHelper.ViewContext.RequestContext);
            string url = urlHelper.Action(actionName, controllerName);
            // The cast throws InvalidCastException unless the lambda body is a plain member access
            // such as m => m.CustomerId.
            var memberExpression = ((MemberExpression)expression.Body).Member;

            // For "CustomerId" this gives text box "CustomerSuggest" and hidden field
            // "CustomerId", the ids SuggestFor with an expression produces for a direct property;
            // Replace drops every "Id", so "IdentityId" gives "entitySuggest".
            string textboxId = memberExpression.Name.Replace("Id", "") + "Suggest";
            string hiddenFieldId = memberExpression.Name;

            string additionalJS = "";
            if (!string.IsNullOrWhiteSpace(onSelectJSFunction))
            {
                // onSelectJSFunction is a bare function name; the selected item's id is passed as
                // its only argument.
                additionalJS = onSelectJSFunction + "(ui.item.id);";
            }

            return new MvcHtmlString(@"
                    <script type=""text/javascript"">
                        $(document).ready(function () {
                            $('#" + textboxId + @"').autocomplete({
                                source: '" + url + @"',
                                minLength: 1,
                                autoFocus: true,
                                select: function (event, ui) {
                                    $('#" + hiddenFieldId + @"').attr('value', ui.item.id);" + additionalJS + @"},
                                change: function (event, ui) {
                                    if (ui.item == null && (typeof(ui.item) != 'undefined'))
                                    {
                                        $('#" + hiddenFieldId + @"').attr('value', (ui.item ? ui.item.Id : ''));
                                    }
                                }
                            });
                        });
                    </script>");
        }

        /// <summary>
        /// Same script as the expression overload, except the ids come straight from
        /// uniqueFieldName, giving name + "Suggest" and name + "Id", and autoFocus is not set.
        /// </summary>
        public static MvcHtmlString SuggestSetupFor<TModel>(this HtmlHelper<TModel> htmlHelper, string uniqueFieldName, string actionName, string controllerName, string onSelectJSFunction = null)
        {
            var urlHelper = new UrlHelper(htmlHelper.ViewContext.RequestContext);
            string url = urlHelper.Action(actionName, controllerName);
            var memberExpression = uniqueFieldName;

            string textboxId = memberExpression + "Suggest";
            string hiddenFieldId = memberExpression + "Id";

            string additionalJS = "";
            if (!string.IsNullOrWhiteSpace(onSelectJSFunction))
            {
                additionalJS = onSelectJSFunction + "(ui.item.id);";
            }

            return new MvcHtmlString(@"
                    <script type=""text/javascript"">
                        $(document).ready(function () {
                            $('#" + textboxId + @"').autocomplete({
                                source: '" + url + @"',
                                minLength: 1,
                                select: function (event, ui) {
                                    $('#" + hiddenFieldId + @"').attr('value', ui.item.id);" + additionalJS + @"},
                                change: function (event, ui) {
                                    if (ui.item == null && (typeof(ui.item) != 'undefined'))
                                    {
                                        $('#" + hiddenFieldId + @"').attr('value', (ui.item ? ui.item.Id : ''));
                                    }
                                }
                            });
                        });
                    </script>");
        }

        /// <summary>
        /// Emits a Bootstrap form-group with the hidden value field from HiddenFor, an optional
        /// label, a search-icon input group holding the visible text box, and the validation
        /// message for the hidden field.
        /// </summary>
        public static MvcHtmlString SuggestFor<TModel, TProperty, TPropertyVal>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression, Expression<Func<TModel, TPropertyVal>> valueExpression, bool withLabel = true, bool doubleColumn = false)
        {
            StringBuilder sb = new StringBuilder();
            string tableName = typeof(TModel).Name;

            var memberExpression = ((MemberExpression)expression.Body).Member;
            string textBoxName = memberExpression.Name.Replace("Id", "");

            string fieldName = textBoxName + "Suggest";

            string hiddenFieldName = textBoxName;

            // The label text is the member name without "Id", unless a Display attribute on the
            // property supplies a name.
            var displayAtt = (DisplayAttribute)Attribute.GetCustomAttribute(memberExpression, typeof(DisplayAttribute));

            if (displayAtt != null)
            {
                hiddenFieldName = displayAtt.Name;
            }

            object requiredAttObj = new
            {
                @class = "form-control"
            };

            // With a Required attribute, the text box gets required="true" and a message
            // attribute, using the attribute's ErrorMessage or, for a label "Customer", "The
            // Customer field is required.".
            var requiredAtt = (RequiredAttribute)Attribute.GetCustomAttribute(memberExpression, typeof(RequiredAttribute));

            if (requiredAtt != null)
            {
                string validationMessage = requiredAtt.ErrorMessage ?? ("The " + hiddenFieldName + " field is required.");

                requiredAttObj = new
                {
                    @class = "form-control",
                    required = "true",
                    message = validationMessage
                };
            }

            string defaultValue = "";
            if (htmlHelper.ViewData.Model != null)
            {
                try
                {
                    // valueExpression supplies the display text shown in the box, for example a
                    // customer name beside the hidden id; any exception while evaluating it leaves
                    // the box empty.
                    defaultValue = valueExpression.Compile().DynamicInvoke(htmlHelper.ViewData.Model).ToString();
                }
                catch (Exception) { }
            }

            sb.AppendLine("<div class=\"form-group\">");
            sb.AppendLine(htmlHelper.HiddenFor(expression).ToString());
            // Bootstrap grid widths: label col-md-2 and input col-md-4 normally, or col-md-5 and
            // col-md-7 when doubleColumn is true.
            if (withLabel)
                sb.AppendLine(htmlHelper.Label(fieldName, hiddenFieldName, new
                {
                    @class = "control-label col-md-" + (!doubleColumn ? "2" : "5")
                }).ToString());
            sb.AppendLine("<div class=\"col-md-" + (!doubleColumn ? "4" : "7") + "\">");
            sb.AppendLine("<div class=\"input-group\">");
            sb.AppendLine("<span class=\"input-group-addon\"><span class=\"glyphicon glyphicon-search\"></span></span>");
            sb.AppendLine(htmlHelper.TextBox(fieldName, defaultValue, requiredAttObj).ToString());
            sb.AppendLine("</div>");
            sb.AppendLine(htmlHelper.ValidationMessageFor(expression).ToString());
            sb.AppendLine("</div>");
            sb.AppendLine("</div>");

            return new MvcHtmlString(sb.ToString());
        }

        /// <summary>
        /// String-named version for use with the string SuggestSetupFor: the hidden field gets id
        /// name + "Id" holding defaultValue, and the text box gets id name + "Suggest" showing
        /// defaultDisplayValue.
        /// </summary>
        public static MvcHtmlString SuggestFor<TModel>(this HtmlHelper<TModel> htmlHelper, string uniqueFieldName, object defaultValue, object defaultDisplayValue, bool surroundWithDiv = true, int size = 20, string placeHolder = "")
        {
            StringBuilder sb = new StringBuilder();
            string tableName = typeof(TModel).Name;

            var memberExpression = uniqueFieldName;
            string textBoxName = memberExpression;

            string textboxId = textBoxName + "Suggest";
            string hiddenFieldId = textBoxName + "Id";

            if (surroundWithDiv)
            {
                sb.AppendLine("<div class=\"form-group\">");
            }
            sb.AppendLine(htmlHelper.Hidden(hiddenFieldId, defaultValue).ToString());
            sb.AppendLine(htmlHelper.TextBox(textboxId, defaultDisplayValue, new { size = size, @class = "form-control", placeholder = placeHolder }).ToString());
            if (surroundWithDiv)
            {
                sb.AppendLine("</div>");
            }

            return new MvcHtmlString(sb.ToString());
        }

        /// <summary>
        /// Binds autocomplete to a filter box that holds only text: selecting or changing puts the
        /// item's label in the box and then calls onUpdateJSFunction, which must be a function name
        /// taking no arguments.
        /// </summary>
        public static MvcHtmlString FilterSuggestSetupFor<TModel>(this HtmlHelper<TModel> htmlHelper, string uniqueFieldName, string actionName, string controllerName, string onUpdateJSFunction)
        {
            var urlHelper = new UrlHelper(htmlHelper.ViewContext.RequestContext);
            string url = urlHelper.Action(actionName, controllerName);
            string textBoxId = uniqueFieldName + "Suggest";

            // Key handling: Enter (13) on a non-empty box blurs it so the change handler runs, and
            // Backspace (8) or Delete (46) that leaves the box empty calls the update function
            // directly, so clearing a filter refreshes too.
            return new MvcHtmlString(@"
                    $('#" + textBoxId + @"').autocomplete({
                        source: '" + url + @"',
                        minLength: 1,
                        select: function (event, ui) {if (ui.item != null){$('#" + textBoxId + @"').val(ui.item.label);} " + onUpdateJSFunction + @"(); },
                        change: function (event, ui) {if (ui.item != null){$('#" + textBoxId + @"').val(ui.item.label);} " + onUpdateJSFunction + @"(); }
                    }).keyup(function (e)
                    {
                        if (e.which == 13 && $('#" + textBoxId + @"').val() != '')
                        {
                            $('#" + textBoxId + @"').blur();
                        };

                        // check for cleared box
                        if ((e.which == 8 || e.which == 46) && $('#" + textBoxId + @"').val() == '')
                        {
                            " + onUpdateJSFunction + @"();
                        };
                    });");
        }

        /// <summary>
        /// The id and name match FilterSuggestSetupFor's text box id, and both the value and the
        /// placeholder are attribute-encoded.
        /// </summary>
        public static MvcHtmlString FilterSuggestFor<TModel> (this HtmlHelper<TModel> htmlHelper, string uniqueFieldName, string placeHolder = "", int size = 20, string defaultValue = "")
        {
            string name = uniqueFieldName + "Suggest";
            return new MvcHtmlString("<input id=\"" + name + "\" name=\"" + name + "\" size=\"" + size + "\" type=\"text\" value=\"" + HttpUtility.HtmlAttributeEncode(defaultValue) + "\" class=\"form-control\" placeholder=\"" + HttpUtility.HtmlAttributeEncode(placeHolder) + "\" />");
        }

        /// <summary>
        /// Script for the bootstrap-multiselect plugin on the select made by MultiSelectFor; "();"
        /// is appended to onUpdateJSFunction, so callers pass only the function name.
        /// </summary>
        public static MvcHtmlString MultiSelectSetupFor<TModel>(this HtmlHelper<TModel> htmlHelper, string uniqueFieldName, string onUpdateJSFunction, bool enableFiltering = false, bool singleValue = false)
        {
            string textBoxId = uniqueFieldName + "MultiSelect";
            // With nothing chosen the button shows, for uniqueFieldName "Status", "Status: All".
            string selectAllText = uniqueFieldName + ":" + " All";
            onUpdateJSFunction += "();";
            string selectSingle = "";
            // In single-value mode every change deselects all options whose value differs from the
            // one just changed, so at most one stays selected.
            if (singleValue)
            {
                selectSingle = @"
                      var values = [];
                      $('#" + textBoxId + @" option').each(function() {
                        if ($(this).val() !== option.val()) {
                            values.push($(this).val());
                        }
                      });
                      $('#" + textBoxId + @"').multiselect('deselect', values);
                      ";
            }

            return new MvcHtmlString(@"
                    $('#" + textBoxId + @"').multiselect({
                        enableCaseInsensitiveFiltering: " + enableFiltering.ToString().ToLower()
                        + @",
                        nonSelectedText: '" + selectAllText
                        + @"',
                        maxHeight: 500,
                        onChange: function(option, checked) {" + selectSingle + onUpdateJSFunction
                        + @" 
                        }
                    });");
        }

        /// <summary>
        /// Builds a multiple select with id name + "MultiSelect", one option per item, taking the
        /// value and text from the two expressions; the value is attribute-encoded and the text
        /// HTML-encoded.
        /// </summary>
        public static MvcHtmlString MultiSelectFor<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, string uniqueFieldName, System.Collections.Generic.List<TProperty> items, Expression<Func<TProperty, object>> valueExpression, Expression<Func<TProperty, object>> displayExpression, bool includeNoneOption = false)
        {
            string textBoxId = uniqueFieldName + "MultiSelect";
            string optionsStr = string.Format("<select id=\"{0}\" multiple=\"multiple\">\n", textBoxId);

            Func<TProperty, object> valueExpressionCompiled = valueExpression.Compile();
            Func<TProperty, object> displayExpressionCompiled = displayExpression.Compile();

            foreach (var item in items)
            {
                // A null result from either expression throws NullReferenceException here.
                string value = valueExpressionCompiled(item).ToString();
                string text = displayExpressionCompiled(item).ToString();

                optionsStr += string.Format("<option value=\"{0}\">{1}</option>\n", HttpUtility.HtmlAttributeEncode(value), HttpUtility.HtmlEncode(text));
            }

            // The optional extra option comes last, with the literal value "NULL" and text such as
            // "No Status".
            if (includeNoneOption)
            {
                optionsStr += string.Format("<option value=\"{0}\">No {1}</option>\n", "NULL", uniqueFieldName);
            }
            optionsStr += "</select>";

            return new MvcHtmlString(optionsStr);
        }
    }
}
