/*
 * Declares the BlindSession class, which has no members or behavior.
 */
namespace Zenvafen.MobileClient.Session
{
    public class BlindSession
    {
    }
}
