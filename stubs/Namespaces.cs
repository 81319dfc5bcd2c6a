// Placeholder namespaces, to be replaced by the stand-ins.
namespace Office365BusinessUsers { internal class NamespacePlaceholder { } }
