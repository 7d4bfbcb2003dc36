// Program.cs imports these namespaces; no assembly holds a type in them, and a namespace with no
// type is not visible across assemblies, so they are declared here.
namespace LannoBex.Common.Api { }
namespace LannoBex.Common.Constant { }
namespace LannoBex.Common.Model { }
