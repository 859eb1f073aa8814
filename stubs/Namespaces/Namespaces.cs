// Stand-ins for outside namespaces the module imports and takes nothing from (platform SDK, host UI libraries),
// and for the host's Algorithm.MPDoubleComboBox, imported with `using static` and otherwise unused.
namespace Sense.Client.Model { }
namespace Sense.Client.Modules.Proto { }
namespace Sense.Common { }
namespace Sense.Common.Config { }
namespace Sense.Common.TcpClientBase { }
namespace Sense.Grpc.Contracts { }
namespace Traceability { }
namespace Algorithm { public class MPDoubleComboBox { } }
