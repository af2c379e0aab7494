/*
 * Delegate type for callbacks that take a single string message.
 */
namespace ElbeRen.IO
{
    public delegate void MessageSendCallback(string message);

}
