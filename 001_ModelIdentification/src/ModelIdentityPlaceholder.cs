/*
 * Declares an empty public class, with no members, in the shared namespace.
 */
namespace Model_Identification
{
    public class ModelIdentityPlaceholder
    {

    }
}
