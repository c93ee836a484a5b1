/*
 * Route segments for the registration and chat controllers, as compile-time strings.
 */
namespace Chat.Common
{
    public static class ControllerNames
    {
        // /reg
        public const string Registration = "reg";

        // /chat
        public const string Chat = "chat";
    }
}
