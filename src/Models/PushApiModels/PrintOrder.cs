/*
 * Builds a print request that names a printer and carries label data for order lines, along with
 * its CSV export. ToCSV writes one row for each PrintOrderDetail, prefixed by the quoted printer
 * name and IsPrePick. These classes have no DataContract attributes, unlike the neighbouring push
 * models. PrintOrderDetail's ToCSV and ToHeaderCSV already end in a newline, and PrintOrder
 * appends another after each one, so every header or detail line is followed by an empty line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TabletDirector.Models.PushApiModels
{
    public class PrintOrder
    {
        public string PrinterName { get; set; }
        public bool IsPrePick { get; set; }
        public List<PrintOrderDetail> OrderDetailLabels { get; set; }

        public string ToCSV()
        {
            // IsPrePick is written unquoted, as True or False.
            string sItem = string.Format("\"{0}\",{1}"
                , PrinterName
                , IsPrePick
                );

            // With no detail labels, the result is a single two-column row followed by a newline.
            if (OrderDetailLabels == null || OrderDetailLabels.Count == 0)
            {
                return sItem + Environment.NewLine;
            }
            else
            {
                System.Text.StringBuilder sbReturn = new System.Text.StringBuilder();
                // Each label gets its own row, 2+14 = 16 columns, and repeats the printer prefix.
                foreach (PrintOrderDetail p in OrderDetailLabels)
                {
                    sbReturn.Append(sItem);
                    sbReturn.Append(",");
                    sbReturn.Append(p.ToCSV());
                    sbReturn.AppendLine("");
                }

                return sbReturn.ToString();
            }
        }

        public string ToHeaderCSV()
        {
            string sItem = string.Format("{0},{1}"
                , "PrinterName"
                , "IsPrePick"
            );

            if (OrderDetailLabels == null || OrderDetailLabels.Count == 0)
            {
                return sItem + Environment.NewLine;
            }
            else
            {
                System.Text.StringBuilder sbReturn = new System.Text.StringBuilder();
                // Detail header names do not depend on values, so the first entry is enough.
                // Calling First is safe because Count is above zero.
                PrintOrderDetail p = OrderDetailLabels.First();

                sbReturn.Append(sItem);
                sbReturn.Append(",");
                sbReturn.Append(p.ToHeaderCSV());
                sbReturn.AppendLine("");

                return sbReturn.ToString();
            }
        }
    }

    /// <summary>
    /// Holds the label and shipping data for one order line in a print request.
    /// </summary>
    public class PrintOrderDetail
    {
        public string OrderNumber { get; set; }
        public int HostId { get; set; }
        public string ItemNumber { get; set; }
        public string ItemDepartment { get; set; }
        public string Location { get; set; }
        public string Zone { get; set; }
        public string BOLNumber { get; set; }
        public string ProNumber { get; set; }
        public string CustomerName { get; set; }
        public string CustomerNumber { get; set; }
        public string CustomerAddress { get; set; }
        public string CustomerCity { get; set; }
        public string CustomerState { get; set; }
        public string CustomerZip { get; set; }
        public int Quantity { get; set; }

        public string ToCSV()
        {
            // The thirteen text fields are quoted and Quantity is bare. HostId is not exported,
            // and the returned line already ends with a newline.
            return string.Format("\"{0}\",\"{1}\",\"{2}\",\"{3}\",\"{4}\",\"{5}\",\"{6}\",\"{7}\",\"{8}\",\"{9}\",\"{10}\",\"{11}\",\"{12}\",{13}{14}"
                 , OrderNumber
                 , ItemNumber
                 , ItemDepartment
                 , Location
                 , Zone
                 , BOLNumber
                 , ProNumber
                 , CustomerName
                 , CustomerNumber
                 , CustomerAddress
                 , CustomerCity
                 , CustomerState
                 , CustomerZip
                 , Quantity
                 , Environment.NewLine
                 );
        }

        public string ToHeaderCSV()
        {
            // The header has fourteen names in the same order as ToCSV, also ending with a
            // newline.
            return string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11},{12},{13}{14}"
                 , "OrderNumber"
                 , "ItemNumber"
                 , "ItemDepartment"
                 , "Location"
                 , "Zone"
                 , "BOLNumber"
                 , "ProNumber"
                 , "CustomerName"
                 , "CustomerNumber"
                 , "CustomerAddress"
                 , "CustomerCity"
                 , "CustomerState"
                 , "CustomerZip"
                 , "Quantity", Environment.NewLine);
        }
    }
}
