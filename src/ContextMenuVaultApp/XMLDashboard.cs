/*
 * Declares the shape of an XML document for XmlSerializer: a root element named XMLDashboard, with
 * no namespace, holding DashboardItem elements, each with Title, Description, HelpLink and
 * Helptext child elements.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ContextMenuVaultApp
{
    public class XMLDashboard
    {
        [XmlRoot(Namespace = "", IsNullable = false, ElementName = "XMLDashboard")]
        [XmlType(AnonymousType = true)]
        public class DashBoardDetails
        {
            /// <summary>
            /// XmlElement on a list writes each item directly under the root with no wrapping list
            /// element, so a null or empty list writes no DashboardItem elements at all.
            /// </summary>
            [XmlElement("DashboardItem")]
            public List<DashboardItem> List { get; set; }
        }

        [XmlRoot(ElementName = "DashboardItem")]
        public class DashboardItem
        {
            [XmlElement(ElementName = "Title")]
            public string Title { get; set; }

            [XmlElement(ElementName = "Description")]
            public string Description { get; set; }

            [XmlElement(ElementName = "HelpLink")]
            public string HelpLink { get; set; }

            [XmlElement(ElementName = "Helptext")]
            public string Helptext { get; set; }
        }
    }
}
