/*
 * Declares an empty public class, Constant, with no members.
 */
namespace Renbemex
{
   public class Constant
    {
    }
}
