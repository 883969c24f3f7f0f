/*
 * Bundles an MFilesAPI Vault with an integer user ID, both freely settable.
 */
using MFilesAPI;
using System;

namespace ContextMenuVaultApp.src
{
    public class ContextMenuModel
    {

        public Vault vault { get; set; }
        public Int32 CurrentUserID { get; set; }
    }
}
