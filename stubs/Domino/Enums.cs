// Stand-in for the Notes client's COM type library (Domino), which needs the Notes client installed.
// Only the enum members the program uses.
namespace Domino
{
    public enum ACLLEVEL
    {
        ACLLEVEL_READER = 2
    }

    public enum EOL_TYPE
    {
        EOL_NONE = 5
    }

    public enum MIME_ENCODING
    {
        ENC_IDENTITY_8BIT = 1729
    }

    public enum EMBED_TYPE
    {
        EMBED_ATTACHMENT = 1454
    }
}
