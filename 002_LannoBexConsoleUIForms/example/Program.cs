using System;
using System.Linq;
using System.Windows.Forms;
using LannoBex.Common.Models;

namespace LannoBex.Console.UI.Forms.Example
{
    /// <summary>
    /// Plays the management console's part: opens the rule-test dialog on the rules in
    /// Data/AllContainerModel.json (beside LannoBex.Common.dll).
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// With no argument all rules run (the first rule is named); with a rule guid only that rule runs.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            var useAllRules = args.Length == 0;
            // No rules leaves FirstOrDefault at Guid.Empty; an argument that is not a guid makes
            // Guid.Parse throw before any window opens.
            var ruleGuid = useAllRules ? ModelHelper.LoadModel().Rules.Select(x => x.RuleGuid).FirstOrDefault() : Guid.Parse(args[0]);

            Application.EnableVisualStyles();
            new frmPolicyTester(ruleGuid, useAllRules).ShowDialog();
        }
    }
}
