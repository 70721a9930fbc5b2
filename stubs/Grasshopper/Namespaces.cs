// Stand-in for the Grasshopper host: namespaces of the host that the plug-in imports and does not use.
// This file is compiled into the plug-in, since an empty namespace does not pass between assemblies.
namespace Grasshopper.Kernel.Types { }
namespace Grasshopper.GUI.Canvas { }
