/*
 * Extension methods that render shared pieces of the MVC views: links to entity edit pages,
 * Bootstrap form rows, enum dropdowns, action buttons, version and build text, and merged route
 * values for paging links. Each entity link helper returns a non-breaking space instead of a link
 * when its input is null. The form-row helpers build in layers. Label and input helpers produce
 * HTML strings, and the string-based EditRowFor wraps them in a form-group div whose column widths
 * depend on the doubleColumn flag. The typed EditRowFor overloads pick an input by the property's
 * type before handing off to those layers.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Html;
using System.Web.Routing;
using TabletDirector.Models.DatabaseModels;


namespace TabletDirector.Helpers
{
    public static class ViewHelper
    {
        /// <summary>
        /// Renders the location's display name as a link to Location/Edit by id. A location whose
        /// Name is "UNKNOWN" gets plain text instead of a link, and a null location gets a
        /// non-breaking space.
        /// </summary>
        public static MvcHtmlString LinkLocation(this HtmlHelper htmlHelper, Location location)
        {
            if (location == null)
            {
                return new MvcHtmlString("&nbsp;");
            }
            else
            {
                // This is a case-sensitive comparison, so a Name of "Unknown" or "unknown" is
                // still rendered as a link.
                if (location.Name == "UNKNOWN" )
                {
                    // HtmlEncode is needed because an MvcHtmlString is written to the page as is,
                    // whereas ActionLink encodes its link text itself.
                    return new MvcHtmlString(HttpUtility.HtmlEncode(location.DisplayName));
                }
                else
                {
                    // The trailing null is the htmlAttributes argument, so the anonymous object is
                    // read as route values and the id becomes a route value of the link.
                    return htmlHelper.ActionLink(location.DisplayName, "Edit", "Location", new { id = location.Id }, null);
                }
            }
        }

        /// <summary>
        /// Uses ItemNumber as the link text and the item's Id as the route id for ItemMaster/Edit.
        /// </summary>
        public static MvcHtmlString LinkItem(this HtmlHelper htmlHelper, ItemMaster item)
        {
            if (item == null)
            {
                return new MvcHtmlString("&nbsp;");
            }
            else
            {
                return htmlHelper.ActionLink(item.ItemNumber, "Edit", "ItemMaster", new { id = item.Id }, null);
            }
        }

        /// <summary>
        /// Uses the box's Label as the link text for ShippingBox/Edit.
        /// </summary>
        public static MvcHtmlString LinkShippingBox(this HtmlHelper htmlHelper, ShippingBox item)
        {
            if (item == null)
            {
                return new MvcHtmlString("&nbsp;");
            }
            else
            {
                return htmlHelper.ActionLink(item.Label, "Edit", "ShippingBox", new { id = item.Id }, null);
            }
        }

        /// <summary>
        /// Delegates to the id and number overload below, so both entry points build the same link.
        /// </summary>
        public static MvcHtmlString LinkOrder(this HtmlHelper htmlHelper, OrderHeader order)
        {
            if (order == null)
            {
                return new MvcHtmlString("&nbsp;");
            }
            else
            {
                return htmlHelper.LinkOrder(order.Id, order.OrderNumber);
            }
        }

        /// <summary>
        /// Serves views that hold only the order's id and number without a loaded OrderHeader. A
        /// null id yields a non-breaking space even when orderNumber is set.
        /// </summary>
        public static MvcHtmlString LinkOrder(this HtmlHelper htmlHelper, int? orderHeaderId, string orderNumber)
        {
            if (!orderHeaderId.HasValue)
            {
                return new MvcHtmlString("&nbsp;");
            }
            else
            {
                return htmlHelper.ActionLink(orderNumber, "Edit", "Order", new { id = orderHeaderId.Value }, null);
            }
        }       

        /// <summary>
        /// Order lines are edited through the Order controller's EditDetail action. The link text
        /// is the line number converted with ToString.
        /// </summary>
        public static MvcHtmlString LinkOrderDetail(this HtmlHelper htmlHelper, OrderDetail detail)
        {
            if (detail == null)
            {
                return new MvcHtmlString("&nbsp;");
            }
            else
            {
                return htmlHelper.ActionLink(detail.LineNumber.ToString(), "EditDetail", "Order", new { id = detail.Id }, null);
            }
        }

        /// <summary>
        /// Uses PoNumber as the link text for PoHeader/Edit.
        /// </summary>
        public static MvcHtmlString LinkPoHeader(this HtmlHelper htmlHelper, PoHeader poHeader)
        {
            if (poHeader == null)
            {
                return new MvcHtmlString("&nbsp;");
            }
            else
            {
                return htmlHelper.ActionLink(poHeader.PoNumber, "Edit", "PoHeader", new { id = poHeader.Id }, null);
            }
        }

        /// <summary>
        /// Unlike order lines, purchase order lines have their own PoDetail controller and use its
        /// Edit action.
        /// </summary>
        public static MvcHtmlString LinkPoDetail(this HtmlHelper htmlHelper, PoDetail detail)
        {
            if (detail == null)
            {
                return new MvcHtmlString("&nbsp;");
            }
            else
            {
                return htmlHelper.ActionLink(detail.LineNumber.ToString(), "Edit", "PoDetail", new { id = detail.Id }, null);
            }
        }

        /// <summary>
        /// Uses the batch Name as the link text for Batch/Edit.
        /// </summary>
        public static MvcHtmlString LinkBatch(this HtmlHelper htmlHelper, Batch batch)
        {
            if (batch == null)
            {
                return new MvcHtmlString("&nbsp;");
            }
            else
            {
                return htmlHelper.ActionLink(batch.Name, "Edit", "Batch", new { id = batch.Id }, null);
            }
        }

        /// <summary>
        /// Sets the Bootstrap grid width of the label: col-md-5 in double-column layouts and
        /// col-md-2 otherwise. EditRowFor pairs these with input columns of 7 and 4, so a row spans
        /// 5+7=12 or 2+4=6 of the 12 grid columns.
        /// </summary>
        public static MvcHtmlString EditRowLabelFor<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression, bool doubleColumn = false)
        {
            if (doubleColumn)
            {
                return htmlHelper.LabelFor(expression, new { @class = "control-label col-md-5" });
            }
            else
            {
                return htmlHelper.LabelFor(expression, new { @class = "control-label col-md-2" });
            }

        }

        /// <summary>
        /// Uses the same column widths as above, with the text taken from labelString instead of
        /// the expression's metadata.
        /// </summary>
        public static MvcHtmlString EditRowLabelFor<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression, string labelString, bool doubleColumn = false)
        {
            if (doubleColumn)
            {
                return htmlHelper.Label(labelString, new { @class = "control-label col-md-5" });
            }
            else
            {
                return htmlHelper.Label(labelString, new { @class = "control-label col-md-2" });
            }

        }

        /// <summary>
        /// Builds the label for rows that have no model expression, such as checkbox groups and
        /// plain display rows.
        /// </summary>
        public static MvcHtmlString EditRowLabel<TModel>(this HtmlHelper<TModel> htmlHelper, string labelString, bool doubleColumn = false)
        {
            if (doubleColumn)
            {
                return htmlHelper.Label(labelString, new { @class = "control-label col-md-5" });
            }
            else
            {
                return htmlHelper.Label(labelString, new { @class = "control-label col-md-2" });
            }

        }

        /// <summary>
        /// The string overload that the other EditRowFor, EditRowDropdownFor and EditRowDisplayFor
        /// overloads end in. It concatenates label, input and validation HTML inside a form-group
        /// div, with an input column 7 wide for double-column rows and 4 otherwise. Nothing is
        /// encoded here, so all three strings are inserted as raw HTML.
        /// </summary>
        public static MvcHtmlString EditRowFor<TModel>(this HtmlHelper<TModel> htmlHelper, string labelString, string inputString, string validationString, bool doubleColumn = false)
        {
            return new MvcHtmlString("<div class=\"form-group\">" + labelString + "<div class=\"col-md-" + (doubleColumn ? "7" : "4") + "\">" + inputString + validationString + "</div></div>");
        }

        /// <summary>
        /// Takes the label from the expression's metadata. ValidationMessageFor with an empty
        /// message shows the model-state error text for that property.
        /// </summary>
        public static MvcHtmlString EditRowFor<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression, MvcHtmlString inputHtmlString, bool doubleColumn = false)
        {
            return EditRowFor(htmlHelper,
                htmlHelper.EditRowLabelFor(expression, doubleColumn).ToString(),
                inputHtmlString.ToString(),
                htmlHelper.ValidationMessageFor(expression, "", new { @class = "text-danger" }).ToString(), doubleColumn);
        }

        /// <summary>
        /// Shows labelText in place of the metadata label. Validation is still bound to the
        /// expression.
        /// </summary>
        public static MvcHtmlString EditRowFor<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression, MvcHtmlString inputHtmlString, string labelText, bool doubleColumn = false)
        {
            return EditRowFor(htmlHelper,
                htmlHelper.EditRowLabel( labelText, doubleColumn).ToString(),
                inputHtmlString.ToString(),
                htmlHelper.ValidationMessageFor(expression, "", new { @class = "text-danger" }).ToString(), doubleColumn);
        }

        /// <summary>
        /// Does the same as the overload above with the label and input arguments swapped. The
        /// customLabel overload of the typed EditRowFor resolves to this one.
        /// </summary>
        public static MvcHtmlString EditRowFor<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression, string labelText, MvcHtmlString inputHtmlString, bool doubleColumn = false)
        {
            return EditRowFor(htmlHelper,
                htmlHelper.EditRowLabel(labelText, doubleColumn).ToString(),
                inputHtmlString.ToString(),
                htmlHelper.ValidationMessageFor(expression, "", new { @class = "text-danger" }).ToString(), doubleColumn);
        }

        /// <summary>
        /// Chooses the input by the property's compile-time type. Enums get a dropdown, bool gets
        /// the default editor without the form-control class, and anything else gets EditorFor with
        /// form-control. A nullable type such as bool? or an enum wrapped in Nullable matches
        /// neither check and falls to the last branch.
        /// </summary>
        public static MvcHtmlString EditRowFor<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression, bool doubleColumn = false)
        {
            var type = typeof(TProperty);
            if (type.IsEnum)
            {
                // Passing the enum Type lets DropDownListForEnum list every member and preselect
                // the current value.
                return htmlHelper.EditRowFor(expression, htmlHelper.DropDownListForEnum(type, expression), doubleColumn);
            }
            else if (type == typeof(bool) || type == typeof(bool))
            {
                return htmlHelper.EditRowFor(expression, htmlHelper.EditorFor(expression), doubleColumn);
            }
            else
            {
                // The nested htmlAttributes object is the form EditorFor needs to pass attributes
                // into the built-in editor templates.
                return htmlHelper.EditRowFor(expression, htmlHelper.EditorFor(expression, new { htmlAttributes = new { @class = "form-control" } }), doubleColumn);
            }
        }
        
        /// <summary>
        /// customLabel reaches only the last branch; enum and bool properties are still labelled
        /// from metadata.
        /// </summary>
        public static MvcHtmlString EditRowFor<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression, string customLabel, bool doubleColumn = false)
        {
            var type = typeof(TProperty);
            if (type.IsEnum)
            {
                return htmlHelper.EditRowFor(expression, htmlHelper.DropDownListForEnum(type, expression), doubleColumn);
            }
            else if (type == typeof(bool) || type == typeof(bool))
            {
                return htmlHelper.EditRowFor(expression, htmlHelper.EditorFor(expression), doubleColumn);
            }
            else
            {
                return htmlHelper.EditRowFor(expression, customLabel, htmlHelper.EditorFor(expression, new { htmlAttributes = new { @class = "form-control" } }), doubleColumn);
            }
        }

        /// <summary>
        /// Renders a group of checkboxes that share one input name, so a post binds the checked
        /// keys as a list. Each box's value is the dictionary key and its caption is the encoded
        /// dictionary value, in the dictionary's enumeration order. No validation message is
        /// attached.
        /// </summary>
        public static MvcHtmlString EditRowFor<TModel>(this HtmlHelper<TModel> htmlHelper, string labelString, string inputName, IDictionary<int, string> checkboxList, IList<int> selectedIds = null, bool doubleColumn = false)
        {
            StringBuilder groupBoxes = new StringBuilder();
            foreach (var key in checkboxList.Keys)
            {
                var checkedString = "";
                // For example, with checkboxList {1:"Red", 2:"Blue"} and selectedIds [2], only the
                // box with value 2 starts checked. A null selectedIds leaves every box unchecked.
                if (selectedIds != null && selectedIds.Contains(key))
                {
                    checkedString = " checked=\"checked\"";
                }
                // The int key is written unencoded; the input name and the caption are
                // HTML-encoded before insertion.
                groupBoxes.AppendLine(String.Format("<input type=\"checkbox\" name=\"{0}\" value=\"{1}\" {2} /> {3}<br />", HttpUtility.HtmlEncode(inputName), key, checkedString, HttpUtility.HtmlEncode(checkboxList[key])));
            }
            // Reuses the labelString parameter to hold the rendered label HTML, which is then
            // passed to the string-based EditRowFor.
            labelString = htmlHelper.EditRowLabel(labelString, doubleColumn).ToString();
            return htmlHelper.EditRowFor(labelString, groupBoxes.ToString(), "", doubleColumn);
        }

        /// <summary>
        /// Renders a select named name whose options are read from ViewData under that name,
        /// because the select list argument is null. optionLabel becomes a first option with an
        /// empty value. The expression supplies only the row label and the validation message.
        /// </summary>
        public static MvcHtmlString EditRowDropdownFor<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression, 
            string name, string optionLabel, bool doubleColumn = false)
        {
            var dropdownForHtml = htmlHelper.DropDownList(name, null, optionLabel, new { @class = "form-control" });
            return EditRowFor(htmlHelper, expression, dropdownForHtml, doubleColumn);          
        }

        /// <summary>
        /// Builds the same dropdown row as the overload above.
        /// </summary>
        public static MvcHtmlString EditRowDropdownFor<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression,
            string name, string optionLabel, string labelText, bool doubleColumn = false)
        {
            var dropdownForHtml = htmlHelper.DropDownList(name, null, optionLabel, new { @class = "form-control" });
            return EditRowFor(htmlHelper, expression, dropdownForHtml, doubleColumn);
        }

        /// <summary>
        /// Builds a read-only row: the formatted value from DisplayFor sits in a bold control-label
        /// where an input would go, with no validation message.
        /// </summary>
        public static MvcHtmlString EditRowDisplayFor<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, System.Linq.Expressions.Expression<Func<TModel, TProperty>> expression, bool doubleColumn = false)
        {
            return htmlHelper.EditRowFor(htmlHelper.EditRowLabelFor(expression, doubleColumn).ToString(),
                "<label class=\"control-label\"><strong>" + htmlHelper.DisplayFor(expression).ToString() + "</strong></label>", "", doubleColumn);
        }

        /// <summary>
        /// Builds the same read-only row with labelDisplay as the label text.
        /// </summary>
        public static MvcHtmlString EditRowDisplayFor<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression, string labelDisplay, bool doubleColumn = false)
        {
            return htmlHelper.EditRowFor(htmlHelper.EditRowLabel(labelDisplay, doubleColumn).ToString(),
                "<label class=\"control-label\"><strong>" + htmlHelper.DisplayFor(expression).ToString() + "</strong></label>", "", doubleColumn);
        }

        /// <summary>
        /// Shows displayString instead of the model value and puts style into an inline style
        /// attribute; both are inserted as raw HTML. doubleColumn is passed to the label only, so
        /// the value column uses EditRowFor's default width of 4.
        /// </summary>
        public static MvcHtmlString EditRowDisplayFor<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression, string displayString, string style, bool doubleColumn = false)
        {
            return htmlHelper.EditRowFor(htmlHelper.EditRowLabelFor(expression, doubleColumn).ToString(),
                "<label class=\"control-label\" style=\"" + style + "\"><strong>" + displayString + "</strong></label>", "");
        }
        
        /// <summary>
        /// A model-free variant for values computed in the view. As in the overload above,
        /// doubleColumn sets only the label width.
        /// </summary>
        public static MvcHtmlString EditRowDisplayFor<TModel>(this HtmlHelper<TModel> htmlHelper, string labelString, string displayString, string style = "", bool doubleColumn = false)
        {
            return htmlHelper.EditRowFor(htmlHelper.EditRowLabel(labelString, doubleColumn).ToString(),
                "<label class=\"control-label\" style=\"" + style + "\"><strong>" + displayString + "</strong></label>", "");
        }

        /// <summary>
        /// Builds one dt/dd pair for a definition list: the display name comes from nameExpression
        /// and the formatted value from valueExpression.
        /// </summary>
        public static MvcHtmlString DeleteRowFor<TModel, TProperty, TProperty2>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> nameExpression, System.Linq.Expressions.Expression<Func<TModel, TProperty2>> valueExpression)
        {
            string labelContent = htmlHelper.DisplayNameFor(nameExpression).ToString();
            string editorContent = htmlHelper.DisplayFor(valueExpression).ToString();
            // A blank or whitespace-only value becomes a non-breaking space, so the dd element
            // always has content.
            if (string.IsNullOrWhiteSpace(editorContent)) editorContent = "&nbsp;";
            return new MvcHtmlString(string.Format("<dt>{0}</dt>\n<dd>{1}</dd>\n", labelContent, editorContent));

        }

        /// <summary>
        /// Covers the common case where one property supplies both the name and the value.
        /// </summary>
        public static MvcHtmlString DeleteRowFor<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression)
        {
            return htmlHelper.DeleteRowFor(expression, expression);
        }

        /// <summary>
        /// A thin wrapper that adds the form-control class to DropDownListFor over the given items.
        /// </summary>
        public static MvcHtmlString DavidsDropDownList<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper,
            System.Linq.Expressions.Expression<Func<TModel, TProperty>> expression, IEnumerable<SelectListItem> allItems)
        {
            return htmlHelper.DropDownListFor(expression, allItems, new { @class = "form-control" });
        }

        /// <summary>
        /// Builds the enum dropdown used by EditRowFor. Options use the member name for both text
        /// and value, so a posted name binds back to the enum property by name.
        /// </summary>
        public static MvcHtmlString DropDownListForEnum<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper,
            Type TEnum, Expression<Func<TModel, TProperty>> expression, Enum defaultValue = null)
        {
            // TEnum is a Type argument rather than a generic parameter, so the enum check can only
            // happen at run time.
            if (!TEnum.IsEnum)
            {
                throw new InvalidOperationException("Type is not Enum");
            }
            // defaultValue stays selected when the model is null or when reading the property
            // throws.
            Enum selectedValue = defaultValue;
            if (htmlHelper.ViewData.Model != null)
            {
                try
                {
                    // Compiles the expression on every call and invokes it on the model. The cast
                    // to Enum also succeeds when the property returns null, which then selects
                    // nothing.
                    selectedValue = (Enum)((LambdaExpression)expression).Compile().DynamicInvoke(htmlHelper.ViewData.Model);
                }
                catch (Exception)
                {
                }
            }

            var items = new List<SelectListItem>();
            foreach (var name in Enum.GetNames(TEnum))
            {
                // Parsing each name back yields the boxed member, so it can be compared with the
                // selected value.
                var item = (Enum)Enum.Parse(TEnum, name);


                var newItem = new SelectListItem
                {
                    Text = item.ToString(),
                    Value = item.ToString(),
                    Selected = Equals(item, selectedValue)
                };
                items.Add(newItem);
            }
            return htmlHelper.DropDownListFor(expression, items, new { @class = "form-control" });
        }
      
        /// <summary>
        /// Unlike DropDownListForEnum, option values are the members' integer values, so a member
        /// Active = 2 gives Value "2" and Text "Active". Convert.ToInt32 throws OverflowException
        /// for a member whose value does not fit in an int.
        /// </summary>
        public static List<SelectListItem> SelectItemListForEnum<TModel>(this HtmlHelper<TModel> htmlHelper,Type TEnum, Enum selectedValue = null)
        {
            if (!TEnum.IsEnum)
            {
                throw new InvalidOperationException("Type is not Enum");
            }
            var items = new List<SelectListItem>();
            foreach (var name in Enum.GetNames(TEnum))
            {
                var item = (Enum)Enum.Parse(TEnum, name);

                var newItem = new SelectListItem
                {
                    Text = item.ToString(),
                    Value = Convert.ToInt32(item).ToString(),
                    Selected = Equals(item, selectedValue)
                };
                items.Add(newItem);
            }
            return items;
        }

        //button helpers
        public static MvcHtmlString CreateButton(this HtmlHelper helper)
        {
            // A centered submit button labelled Create, in a full-width paragraph.
            return new MvcHtmlString("<p class=\"col-md-12 text-center\">\n" +
             "<button type=\"submit\" class=\"btn btn-success\">\n" +
             "<span class=\"glyphicon glyphicon-ok\"></span> Create\n</button>\n" +
            "</p>");
        }

        /// <summary>
        /// Save submits the enclosing form. Delete is a plain button that navigates by GET to
        /// deleteActionName in the current controller, passing id as a string route value.
        /// </summary>
        public static MvcHtmlString EditAndDeleteButtons(this HtmlHelper helper, string deleteActionName, object id)
        {
            UrlHelper urlHelper = new UrlHelper(helper.ViewContext.RequestContext);
            return new MvcHtmlString("<p class=\"col-md-12 text-center\">\n" +
            "<button type=\"submit\" class=\"btn btn-success\">\n" +
            "<span class=\"glyphicon glyphicon-ok\"></span> Save\n</button>\n" +
            "<button type=\"button\" onclick=\"location.href='" + urlHelper.Action(deleteActionName, new { id = id.ToString() }) + "';\" class=\"btn btn-danger\">\n" +
            "<span class=\"glyphicon glyphicon-remove\"></span> Delete\n</button>\n" +
            "</p>");
        }

        /// <summary>
        /// A submit button whose caption is HTML-encoded and defaults to Save.
        /// </summary>
        public static MvcHtmlString EditButton(this HtmlHelper helper, string label = "Save")
        {
            UrlHelper urlHelper = new UrlHelper(helper.ViewContext.RequestContext);
            return new MvcHtmlString("<p class=\"col-md-12 text-center\">\n" +
            "<button type=\"submit\" class=\"btn btn-success\">\n" +
            "<span class=\"glyphicon glyphicon-ok\"></span> " + HttpUtility.HtmlEncode(label) + "\n</button>\n" +
            "</p>");
        }

        /// <summary>
        /// For delete confirmation forms: Delete submits the form, and Back to List links to the
        /// Index action of the current controller.
        /// </summary>
        public static MvcHtmlString DeleteButton(this HtmlHelper helper)
        {
            return new MvcHtmlString("<div class=\"form-actions no-color col-md-12 text-center\"><button type=\"submit\" class=\"btn btn-danger\">\n" +
             "<span class=\"glyphicon glyphicon-remove\"></span> Delete\n</button>\n" +
             helper.ActionLink("Back to List", "Index", null, new { @class = "btn btn-default" })
             + "</div>");

        }

        /// <summary>
        /// The Back to List link goes to backAction with backObjectId as its id route value.
        /// </summary>
        public static MvcHtmlString DeleteButton(this HtmlHelper helper, string backAction, int backObjectId)
        {
            return new MvcHtmlString("<div class=\"form-actions no-color col-md-12 text-center\"><button type=\"submit\" class=\"btn btn-danger\">\n" +
             "<span class=\"glyphicon glyphicon-remove\"></span> Delete\n</button>\n" +
             helper.ActionLink("Back to List", backAction, new { @id = backObjectId },
                    new { @class = "btn btn-default" })
                        + "</div>");
        }

        /// <summary>
        /// The same navigating Delete button as in EditAndDeleteButtons, without the Save button.
        /// </summary>
        public static MvcHtmlString DeleteButton(this HtmlHelper helper, string deleteActionName, object id)
        {
            UrlHelper urlHelper = new UrlHelper(helper.ViewContext.RequestContext);
            return new MvcHtmlString("<p class=\"col-md-12 text-center\">\n" +
            "<button type=\"button\" onclick=\"location.href='" + urlHelper.Action(deleteActionName, new { id = id.ToString() }) + "';\" class=\"btn btn-danger\">\n" +
            "<span class=\"glyphicon glyphicon-remove\"></span> Delete\n</button>\n" +
            "</p>");
        }

        /// <summary>
        /// Like the parameterless DeleteButton, except that Back to List targets the BatchManager
        /// action.
        /// </summary>
        public static MvcHtmlString DeleteBatchButton(this HtmlHelper helper, string deleteActionName, object id)
        {
            return new MvcHtmlString("<div class=\"form-actions no-color col-md-12 text-center\"><button type=\"submit\" class=\"btn btn-danger\">\n" +
             "<span class=\"glyphicon glyphicon-remove\"></span> Delete\n</button>\n" +
             helper.ActionLink("Back to List", "BatchManager", null, new { @class = "btn btn-default" })
             + "</div>");

        }


        public static string CurrentVersion(this HtmlHelper helper)
        {
            try
            {
                System.Version v = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                return "V" + v.Major + "." + v.Minor + "." + v.Build + "." + v.Revision;
            }
            catch (Exception)
            {
                return "?.?.?";
            }
        }

        public static MvcHtmlString CurrentBuild(this HtmlHelper helper)
        {
            // The build time is the assembly file's last write time on disk, so copying or
            // redeploying the file changes it.
            DateTime buildDateTime = System.IO.File.GetLastWriteTime(System.Reflection.Assembly.GetExecutingAssembly().Location);

            // String.Format renders the DateTime in the current culture's default format.
            String buildString = String.Format("<span>{0}</span>", buildDateTime);
            return new MvcHtmlString(buildString);
        }

        /// <summary>
        /// Gets <see cref="RouteValueDictionary"/> with combined route values for the view (i.e. action overrides values passed to controller
        /// action method within <see cref="ActionResult"/>) and newly given route values. Use this method to generate paging links for listings, so
        /// current sorting options and filters stay preserved.
        /// </summary>
        /// <param name="viewContext">HTML view context</param>
        /// <param name="newRouteValues">new route values</param>
        /// <returns>combined route values</returns>
        public static RouteValueDictionary GetCombinedRouteValues(this ViewContext viewContext, object newRouteValues)
        {
            // Query string values are copied first and newRouteValues are written after them, so a
            // key in both ends up with the new value. For example, ?sort=name&page=3 plus new {
            // page = 4 } gives sort=name and page=4.
            var result = new RouteValueDictionary();

            // Preserve existing route values from query string
            NameValueCollection qs = viewContext.RequestContext.HttpContext.Request.QueryString;
            foreach (string key in qs.AllKeys.Where(key => key != null) /* key == null for .../Home/Index */)
            {
                // These two we want to ignore completely.
                if (key == "X-Requested-With" || key == "page") continue;

                // A repeated key such as ?tag=a&tag=b keeps both values as a string array; a
                // single value is stored as a plain string.
                var values = qs.GetValues(key);
                if (values.Count() > 1)
                {
                    result[key] = values; // This will return a string[] value
                }
                else
                {
                    result[key] = qs[key];
                }
            }

            // Include new values; these take preference
            if (newRouteValues != null)
            {
                // TypeDescriptor reads the public properties of the anonymous object. A property
                // whose value is null is still written, so it replaces any query string value with
                // the same key.
                foreach (PropertyDescriptor descriptor in TypeDescriptor.GetProperties(newRouteValues))
                {
                    result[descriptor.Name] = descriptor.GetValue(newRouteValues);
                }
            }


            return result;
        }

    }
}
