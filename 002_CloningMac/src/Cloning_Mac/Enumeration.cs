/*
 * Maps each StatusCode to its display text by using the code's integer value as an index into a
 * fixed array, so the two orders must match.
 */
namespace Cloning_Mac
{
    //Progress status
    static class Enumeration
    {
        public static string SetStatus(this StatusCode statuscode)
        {
            string[] Data = {"Read: Completed", "Read: Error", "Write:Completed", "Write:Error", "Unlock:Success", "Unlock:Error",
                "Lock:Success", "Lock:Error", "Password:Success", "Password:Error", "Password setting:Error", "No password", "Unlock", "Lock",
                "Occupied", "Prohibited" };

            return Data[(int)statuscode];
        }


    }
}
