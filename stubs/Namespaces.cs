// A namespace the program imports but calls nothing from: empty, so its using line resolves.
namespace Office365BusinessUsers { internal class NamespacePlaceholder { } }
