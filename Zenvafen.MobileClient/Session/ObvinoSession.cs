/*
 * Declares the ObvinoSession class, which has no members or behavior.
 */
namespace Zenvafen.MobileClient.Session
{
    public class ObvinoSession
    {
    }
}
