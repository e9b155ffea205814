// Namespaces that the files name in using lines only; nothing from them is used.
namespace Zentelix.Mars.Common.Interface.Log { }
