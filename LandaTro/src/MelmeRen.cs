/*
 * Writes a carpet's order data as an XML document in a fixed namespace, and provides a helper that
 * reads a number from the first child element with a given name. DateiSchreibe builds the tree
 * from the top down: DocInfo with version 1.3, then Order with its header fields, sixteen address
 * fields from the carpet and a Product element. It then saves the result in one step. Any
 * exception while building or saving is shown in a message box and reported as false.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using XMLExt;


namespace LandaTro
{
    public class MelmeRen
    {
        // ========================================================================
        private static double GetDblValfromList(XmlNodeList ChildNodes, string key, out bool succ)
        {
            // Only the first child whose Name equals key counts, and that name includes any
            // namespace prefix.
            for (int i_child = 0; i_child < ChildNodes.Count; i_child++)
            {
                XmlNode child = ChildNodes[i_child];
                if (child.Name == key)
                {
                    succ = true;
                    // succ is true whenever the element exists, whatever its text holds.
                    return child.InnerText.TParsedbl(0.0);
                }
            }
            // A missing key also returns 0.0, so succ is the only way to tell absence from a
            // stored zero.
            succ = false;
            return 0.0;
        }
        public static bool DateiSchreibe(string pxmlFile, Carpet cp)
        {
            try
            {
                XmlDocument doc = new XmlDocument();

                string schema = "http://progress-m.com/ProgressXML/Version1";
                string prNr = "prNr";
                string btNr = "btNr";

                // The declaration names UTF-8 as the encoding, which XmlDocument.Save then uses
                // for the file.
                XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", System.Text.Encoding.UTF8.BodyName, null);
                XmlElement root = doc.DocumentElement;
                // DocumentElement is still null here, so InsertBefore adds the declaration as the
                // first node of the empty document.
                doc.InsertBefore(xmldecl, root);
                XmlNode pxml = doc.CreateElement(string.Empty, "PXML_Document", schema);
                doc.AppendChild(pxml);

                XmlElement docInfo = doc.CreateElement(string.Empty, "DocInfo", schema);

                XmlElement child = doc.CreateElement(string.Empty, "MajorVersion", schema);
                child.InnerText = "1";
                docInfo.AppendChild(child);

                child = doc.CreateElement(string.Empty, "MinorVersion", schema);
                child.InnerText = "3";
                docInfo.AppendChild(child);

                pxml.AppendChild(docInfo);

                XmlElement Order = doc.CreateElement(string.Empty, "Order", schema);

                XmlElement orderInfo = doc.CreateElement(string.Empty, "OrderNo", schema);
                // OrderNo and DrawingNo get the fixed texts held in prNr and btNr, not values from
                // cp.
                orderInfo.InnerText = prNr;
                Order.AppendChild(orderInfo);

                orderInfo = doc.CreateElement(string.Empty, "Component", schema);
                orderInfo.InnerText = "Bauteilbezeichnung";
                Order.AppendChild(orderInfo);

                orderInfo = doc.CreateElement(string.Empty, "DrawingDate", schema);
                // The local date at the time of writing, as day, month and four-digit year
                // separated by dots.
                orderInfo.InnerText = System.DateTime.Today.ToString("dd.MM.yyyy");
                Order.AppendChild(orderInfo);

                orderInfo = doc.CreateElement(string.Empty, "DrawingAuthor", schema);
                orderInfo.InnerText = "Drawingauthor";
                Order.AppendChild(orderInfo);

                orderInfo = doc.CreateElement(string.Empty, "DrawingNo", schema);
                orderInfo.InnerText = btNr;
                Order.AppendChild(orderInfo);

                string genericInfoPrefix = "GenericOrderInfo";
                // Apart from this field, only the sixteen address elements below take data from
                // cp.
                orderInfo = doc.CreateElement(string.Empty, genericInfoPrefix + "01", schema);
                orderInfo.InnerText = cp.BtData.ProjBez;
                Order.AppendChild(orderInfo);


                for (int i = 0; i < 4; i++)
                {
                    CAddress add = null;
                    // Four elements for each i, sixteen in all. add starts null for each i, so
                    // GetGenInfoLabel must set it through the ref parameter before GetIndexedValue
                    // reads from it.
                    for (int j = 0; j < 4; j++)
                    {
                         string labName = cp.GetGenInfoLabel(i, j, ref add);
                        orderInfo = doc.CreateElement(string.Empty, labName, schema);
                        orderInfo.InnerText = add.GetIndexedValue(j);
                        Order.AppendChild(orderInfo);
                    }
                }

                orderInfo = doc.CreateElement(string.Empty, "ApplicationName", schema);
                orderInfo.InnerText = "BAMCAD";
                Order.AppendChild(orderInfo);

                orderInfo = doc.CreateElement(string.Empty, "ApplicationVersion", schema);
                orderInfo.InnerText = "2.36";
                Order.AppendChild(orderInfo);

                orderInfo = doc.CreateElement(string.Empty, "ApplicationGUID", schema);
                orderInfo.InnerText = "BAMCAD 2.36";
                Order.AppendChild(orderInfo);

                XmlElement Product = doc.CreateElement(string.Empty, "Product", schema);

                XmlElement ProductInfo = doc.CreateElement(string.Empty, "ElementNo", schema);
                ProductInfo.InnerText = "LFNR";
                Product.AppendChild(ProductInfo);

                ProductInfo = doc.CreateElement(string.Empty, "TotalThickness", schema);
                ProductInfo.InnerText = "BTDICKE";
                Product.AppendChild(ProductInfo);

                ProductInfo = doc.CreateElement(string.Empty, "PieceCount", schema);
                ProductInfo.InnerText = "1";
                Product.AppendChild(ProductInfo);

                // Product is nested inside Order, and Order joins the root only after all its
                // children exist.
                Order.AppendChild(Product);
                pxml.AppendChild(Order);

                doc.Save(pxmlFile);
            }
            catch (System.Exception e)
            {
                // The message names the target file; when the failure happens before Save, no file
                // is written.
                MessageBox.Show("Error saving " + pxmlFile + " " + e.Message);
                return false;   
            }
            return true;
        }
    }
}
