/*
 * Holds one Active Directory filter and prints it as the quoted attribute, the lowercased
 * condition type name and the quoted value.
 */
namespace LannoBex.Common.Dtos
{
    public class SharedActiveDirectoryFilterDto
    {
        public string Attribute { get; set; }
        public ActiveDirectoryFilterConditionType ActiveDirectoryFilterConditionType { get; set; }
        public string Value { get; set; }
        public override string ToString()
        {
            return $"\"{Attribute}\" {ActiveDirectoryFilterConditionType.ToString().ToLower()} \"{Value}\"";
        }
    }
}
