// Namespaces that the files name in using lines only; nothing from them is used.
namespace Zentelix.Mars.Common.Logging { }
namespace Zentelix.Mars.Common.Advanced { }
namespace Zentelix.Mars.Common.Security.Cryptography { }
namespace Zentelix.SettingCenter.SysConfig.OM { }
namespace Zentelix.Common.Util { }
namespace Zentelix.Common.Advanced { }
namespace Zentelix.EsClient.Common { }
namespace Zentelix.EsClient.Mars { }
namespace Zentelix.EsClient.Utilities { }
namespace Zentelix.EsClient.Encryption { }
namespace Zentelix.Mars.AutoUpdate.CoreCommons { }
