/*
 * Holds the API address and login credentials as serialized vault configuration edited in the
 * M-Files configuration editor.
 */
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;

namespace ContextMenuVaultApp
{
    [DataContract]
    public class WebApiCredentials
    {
        /// <summary>
        /// Vault-level users may change the address. Username and password need structure-level
        /// rights, and the password is masked in the editor.
        /// </summary>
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
}
