// The game's helper namespace, which ServerLogin imports; nothing in it is called.
namespace Utility
{
}
