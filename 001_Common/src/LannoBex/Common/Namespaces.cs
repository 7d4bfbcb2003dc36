// Namespaces that files of this library import but that hold none of its types. A namespace
// without a type is visible only inside this assembly.
namespace LannoBex.Common.Configuration { }
namespace LannoBex.Common.Diagnostics { }
namespace LannoBex.Common.Enums { }
namespace LannoBex.Common.Services { }
namespace LannoBex.Common.Controls { }
namespace LannoBex.Common.Libs { }
namespace LannoBex.Common.Model { }
namespace LannoBex.Common.Interface { }
namespace Microsoft.Exchange.Data.Common { }
