/*
 * Enumerates the message sub-types; by declaration order Chat is 0, FILE_LEVEL_COMMENT is 1 and
 * SYSTEM_INTERNAL_LOG_ENTRY is 2.
 */
namespace MessagesPCL
{
    public enum MessageSubTypes
    {
        Chat,
        FILE_LEVEL_COMMENT,
        SYSTEM_INTERNAL_LOG_ENTRY,
    }
}
