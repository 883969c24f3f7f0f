using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ContextMenuVaultApp
{
    [DataContract]
    public class WebApiCredentials
    {
        [DataMember]
        [JsonConfEditor(HelpText = "Required for M-Files Cloud installations", Label = "Api URL")]
        [Security(ChangeBy = MFiles.VAF.Configuration.SecurityAttribute.UserLevel.vault)]
        public string ApiURL;

        [DataMember]
        [JsonConfEditor(HelpText = "Required for on-premise and M-Files Cloud installations", Label = "Api UserName")]
        [Security(ChangeBy = MFiles.VAF.Configuration.SecurityAttribute.UserLevel.structure)]
        public string ApiUsername { get; set; }

        [DataMember]
        [JsonConfEditor(HelpText = "Required for on-premise and M-Files Cloud installations", Label = "Api Password")]
        [Security(ChangeBy = MFiles.VAF.Configuration.SecurityAttribute.UserLevel.structure, IsPassword = true)]
        public string ApiPassword { get; set; }
    }



    public class XMLDashboard
    {
        [XmlRoot(Namespace = "", IsNullable = false, ElementName = "XMLDashboard")]
        [XmlType(AnonymousType = true)]
        public class DashBoardDetails
        {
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
