// The game imports this namespace; nothing in it is named.
namespace Renbemex.Util
{
}
