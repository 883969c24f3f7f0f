/*
 * Pairs an action name with a procedure name; ActionList keeps one static list of these pairs for
 * the whole process.
 */
using System.Collections.Generic;

namespace ContextMenuVaultApp.src
{
    public class ActionDetailsModel
    {
        public string ActionName { get; set; }
        public string ProcedureName { get; set; }
    }
    public class ActionList
    {
        public static List<ActionDetailsModel> lstActions = new List<ActionDetailsModel>();
    }
}
