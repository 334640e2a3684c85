/*
 * Declares the MobileSession class, which has no members or behavior.
 */
namespace Zenvafen.MobileClient.Session
{
    public class MobileSession
    {
    }
}
