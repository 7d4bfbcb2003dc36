/*
 * Holds one transport agent's identity, enabled state, priority, source computer, assembly path
 * and factory name, plus validity and criticality flags.
 */
namespace LannoBex.Common.Helper
{
    public class TransportAgentInfo
    {
        public string Identity { get; set; }
        public bool Enabled { get; set; }
        public int Priority { get; set; }
        public string PSComputerName { get; set; }
        public bool IsCritical { get; set; }
        public bool IsValid { get; set; }
        public string AssemblyPath { get; set; }
        public string TransportAgentFactory { get; set; }
    }
}
