// Aspose.Email namespaces the program imports but calls nothing from: empty, so the using lines
// resolve. (The stand-ins with content are in the other files of this folder.)
namespace Aspose.Email.Mime { internal class NamespacePlaceholder { } }
namespace Aspose.Email.Mapi.Exceptions { internal class NamespacePlaceholder { } }
namespace Aspose.Email.Exceptions { internal class NamespacePlaceholder { } }
namespace Aspose.Email.Options { internal class NamespacePlaceholder { } }
namespace Aspose.Email.Live { internal class NamespacePlaceholder { } }
namespace Aspose.Email.Complex { internal class NamespacePlaceholder { } }
namespace Aspose.Email.Storage.Nsf { internal class NamespacePlaceholder { } }
namespace Aspose.Email.Clients.Ews { internal class NamespacePlaceholder { } }
namespace Aspose.Email.Clients.EAS { internal class NamespacePlaceholder { } }
namespace Aspose.Email.Clients.Imap { internal class NamespacePlaceholder { } }
namespace Aspose.Email.Clients.Pop3 { internal class NamespacePlaceholder { } }
