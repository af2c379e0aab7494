// Namespaces that files of this part import without using any type from them; declared here so
// the imports resolve.
namespace FecpakG2DataSync.Sync.Bases { }
namespace FecpakG2DataSync.Extensions { }
namespace FecpakG2DataSync.EntityFramework { }
namespace DalbeNia.Context { }
namespace LorvaTec.Shared.Messages.Shared { }
